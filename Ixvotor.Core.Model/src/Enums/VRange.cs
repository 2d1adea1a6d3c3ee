using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Enums
{
    [Alias]
    public enum VRange
    {
        /// <summary>
        /// The aliases keep the old names, and the "None" alias maps to Normal.
        /// </summary>
        [AliasName("VoltageHighPrecision", Description = "Deprecated v1100")]
        HighPrecision = 0x00,
        [AliasName("None", Description = "Deprecated v1100")]
        Normal = 0x01,
        V10 = 0x02,
        Auto = 0x03,
        /// <summary>
        /// Spellings of the other versions: the high-precision (small) voltage range and the normal one.
        /// </summary>
        V1 = HighPrecision, V3Voltage = HighPrecision, VRANGE_15V = HighPrecision, HighRange = HighPrecision,
        V2 = Normal, VRANGE_7_5V = Normal, Value1 = Normal
    }
}
