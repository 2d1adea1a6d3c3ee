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
        Normal = 0x01
    }
}
