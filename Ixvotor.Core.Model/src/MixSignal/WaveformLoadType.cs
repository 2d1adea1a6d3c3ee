/*
 * Sine is 0, Square 1 and Ramp 2, one lower than the same names in PrimitiveWaveType.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum WaveformLoadType
    {
        Sine=0,
        Square,
        Ramp
    }
}
