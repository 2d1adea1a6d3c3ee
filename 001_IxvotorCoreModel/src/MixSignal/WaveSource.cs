using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Common.Tool;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum WaveSource
    {
        /// <summary>
        /// ArmGenerate is 0 and is the default.
        /// </summary>
        ArmGenerate,
        Load
    }
}
