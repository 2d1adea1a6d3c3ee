/*
 * Lists DPS versions stored as ushort. Each numbered member's value equals its alias, for example
 * Dps32 is 32. HXSE_32UA and HXSE_128UA have no explicit value, so they take 65 and 66 after
 * Dps64.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model {
    [Alias]
    public enum DpsVersion : ushort {
        [AliasName("4", Default = true)]
        Dps4 = 4,
        [AliasName("12", Default = true)]
        Dps12 = 12,
        [AliasName("32", Default = true)]
        Dps32 = 32,
        [AliasName("40", Default = true)]
        Dps40 = 40,
        [AliasName("64", Default = true)]
        Dps64 = 64,
        HXSE_32UA,
        HXSE_128UA
    }
}
