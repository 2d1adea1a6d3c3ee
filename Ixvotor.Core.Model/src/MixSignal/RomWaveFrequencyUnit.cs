/*
 * HZ is 1 and KHZ is 2; the default value 0 names neither.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum RomWaveFrequencyUnit
    {
        HZ=1,
        KHZ
    }
}
