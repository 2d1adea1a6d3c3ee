/*
 * Matches OnorChipAllErase in every member except OnorCmdCode.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Onor
{
    public enum OnorWen
    {
        OperationType = 0x0004,
        OnorStateCode = 0X11,
        OnorCmdCode = 0x06F9,
        BramBytes = 0x0001
    }
}
