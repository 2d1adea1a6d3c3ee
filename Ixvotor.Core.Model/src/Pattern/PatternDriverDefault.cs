/*
 * MemAddr and OperationType share the value 2, so converting 2 back to this enum is ambiguous.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum PatternDriverDefault
    {
        MemAddr = 0X02,
        OperationType = 0X02,
        OnorStateCode = 0X0C,
        OnorCmdCode = 0XEE11    
    }
}
