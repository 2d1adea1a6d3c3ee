/*
 * Holds one member, MemAddr, at 0, which is also this enum's default value.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum Pattern0BDefault
    {
        MemAddr = 0X00,
    }
}
