/*
 * Current ranges numbered 0 to 5, from 5 uA up to 1 A. Each AliasName gives the digit-first
 * spelling, which a C# identifier needs the leading underscore to hold.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.DCLevel
{
    [Alias]
    public enum DCOffsetMIRange
    {
        [AliasName("5UA", Default = true)]
        _5UA = 0,
        [AliasName("20UA", Default = true)]
        _20UA = 1,
        [AliasName("200UA", Default = true)]
        _200UA = 2,
        [AliasName("2MA", Default = true)]
        _2MA = 3,
        [AliasName("60MA", Default = true)]
        _60MA = 4,
        [AliasName("1A", Default = true)]
        _1A = 5
    }
}
