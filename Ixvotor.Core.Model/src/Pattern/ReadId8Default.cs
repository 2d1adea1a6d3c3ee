/*
 * OperationType and ConfigByte both equal 4, and BramBytes 0 is also this enum's default value;
 * OnorCmdCode matches ReadIdDefault's.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum ReadId8Default
    {
        MemAddr = 0X02,
        OperationType = 0X04,
        OnorStateCode = 0X24,
        OnorCmdCode = 0x9F60,
        BramBytes = 0x00,
        ConfigByte = 0X04
    }
}
