/*
 * Holds only two codes, OperationType 4 and OnorStateCode 0x81, and has no command code member.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Onor
{
    public enum OnorResetDefault
    {
        OperationType = 0x0004,
        OnorStateCode = 0X81
    }
}
