/*
 * OperationType and BramBytes both equal 4, so converting 4 back to this enum cannot tell which
 * member was meant.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Onor
{
    public enum ReadCrDefault
    {
        OperationType = 0x0004,
        OnorStateCode = 0X48,
        OnorCmdCode = 0x15EA,
        BramBytes = 0x0004

    }
}
