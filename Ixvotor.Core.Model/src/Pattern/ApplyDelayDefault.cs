/*
 * Holds two fixed codes, MemAddr 0x02 and BramBytes 0x01, each read as a number through an int
 * cast.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum ApplyDelayDefault
    {
        MemAddr = 0X02,
        BramBytes = 0X01,    
    }
}
