/*
 * Two voltage ranges, 5 V as 0 and 20 V as 1, each with a digit-first alias.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.DCLevel
{
    [Alias]
    public enum DCOffsetMVRange
    {
        [AliasName("5V", Default = true)]
        _5V = 0,
        [AliasName("20V", Default = true)]
        _20V = 1
    }
}
