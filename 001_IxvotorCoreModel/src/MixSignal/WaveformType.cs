using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Common.Tool;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum WaveformType
    {
        /// <summary>
        /// The values run from 1 to 4.
        /// </summary>
        RomSin=1,
        WaveformLoad,
        StaticVoltage,
        RomRamp
    }
}
