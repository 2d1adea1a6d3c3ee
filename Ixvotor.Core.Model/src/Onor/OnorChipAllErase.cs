/*
 * Holds four codes; its OperationType, OnorStateCode and BramBytes values equal those in OnorWen.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Onor
{
    public enum OnorChipAllErase
    {
        OperationType = 0x0004,
        OnorStateCode = 0X11,
        OnorCmdCode = 0x60C7,
        BramBytes = 0x0001
    }
}
