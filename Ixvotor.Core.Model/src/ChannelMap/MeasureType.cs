/*
 * Combinable flag bits 1, 2 and 4; for example Max|Min gives 6. No member is 0.
 */
using System;

namespace Ixvotor.Core.Model.ChannelMap
{
    [Flags]
    public enum MeasureType
    {
        Average = 0x01,
        Max = 0x02,
        Min = 0x04,
        FMVI_Forces_Iclamps_Measure_V = Average
    }
}
