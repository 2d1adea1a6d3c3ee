/*
 * MemAddr 0 equals the default value; OperationType is 8 and BramAddr is 0x200.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum PatternDirSumDefault
    {
        MemAddr = 0X00,
        OperationType = 0X08,
        BramAddr = 0X200,
    }
}
