/*
 * Differs from ReadIdOsrDefault only in OnorStateCode; OperationType and BramBytes both hold 4.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Onor
{
    public enum ReadIdDefault
    {
        OperationType = 0x0004,
        OnorStateCode = 0X48,
        OnorCmdCode = 0x9F60,
        BramBytes = 0x0004
    }
}
