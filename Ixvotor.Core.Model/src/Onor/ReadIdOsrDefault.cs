/*
 * Has the same command code and byte count as ReadIdDefault; only OnorStateCode, 0x12, differs.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Onor
{
    public enum ReadIdOsrDefault
    {
        OperationType = 0x0004,
        OnorStateCode = 0X12,
        OnorCmdCode = 0x9F60,
        BramBytes = 0x0004
    }
}
