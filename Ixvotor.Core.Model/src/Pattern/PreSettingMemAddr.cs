/*
 * Holds three consecutive addresses from 0x380: implicit increments give PreSettingDriverValue
 * 0x381 and PreSettingCPLD 0x382.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum PreSettingMemAddr
    {
        PreSettingDir = 0x380,
        PreSettingDriverValue,
        PreSettingCPLD
    }
}
