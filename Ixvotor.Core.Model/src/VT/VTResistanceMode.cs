/*
 * Two VT resistances, zero for 10K and one for 100K, each with two names.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.VT
{
    [Alias]
    public enum VTResistanceMode
    {
        [AliasName("10K", Default = true)] _10K = 0,
        [AliasName("100K", Default = true)] _100K = 1,
        LowResistance_10K = _10K,
        HighResistance_100K = _100K
    }
}
