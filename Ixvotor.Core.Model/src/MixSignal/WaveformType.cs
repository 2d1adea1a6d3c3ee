/*
 * Runs from RomSin = 1 to RomRamp = 4; RandomWave aliases WaveformLoad, so both names share the
 * value 2.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum WaveformType
    {
        RomSin=1,
        WaveformLoad,
        StaticVoltage,
        RomRamp,
        RandomWave = WaveformLoad
    }
}
