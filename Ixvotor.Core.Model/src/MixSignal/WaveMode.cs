/*
 * Has two modes by position: DAC = 0, which is the default, and DUT_DAC = 1.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum WaveMode
    {
        DAC,
        DUT_DAC
    }
}
