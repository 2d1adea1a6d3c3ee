/*
 * Sine is 1, Square 2 and Ramp 3, one higher than the same names in WaveformLoadType.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum PrimitiveWaveType
    {
        Sine=1,
        Square,
        Ramp
    }
}
