/*
 * Holds three codes with OperationType 4, like the other Onor sets, and has no BramBytes member.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Onor
{
    public enum SpiFastReadFFDefault
    {
        OperationType = 0x0004,
        OnorStateCode = 0X09,
        OnorCmdCode = 0xC0C
    }
}
