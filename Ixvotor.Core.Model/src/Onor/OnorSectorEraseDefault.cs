/*
 * Uses the same OperationType 4 as the other Onor code sets but has no BramBytes member.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Onor
{
    public enum OnorSectorEraseDefault
    {
        OperationType = 0x0004,
        OnorStateCode = 0XC0,
        OnorCmdCode = 0xDC23
    }
}
