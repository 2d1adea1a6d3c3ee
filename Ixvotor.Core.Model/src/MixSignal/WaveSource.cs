/*
 * Has two sources by position: ArmGenerate = 0, which is the default, and Load = 1.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum WaveSource
    {
        ArmGenerate,
        Load
    }
}
