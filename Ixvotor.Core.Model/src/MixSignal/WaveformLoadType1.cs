/*
 * ROM is 1, RandomWave 2 and StaticVoltage 3; zero names no member.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum WaveformLoadType1
    {
        ROM=1,
        RandomWave,
        StaticVoltage
    }
}
