/*
 * BramAddr 0x380 equals PreSettingMemAddr.PreSettingDir, and BramBytes 3 shares its value with
 * OperationType.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum PreSettingDefault
    {
        MemAddr = 0X01,
        OperationType = 0X03,
        BramAddr = 0x380,
        BramBytes = 3,
    }
}
