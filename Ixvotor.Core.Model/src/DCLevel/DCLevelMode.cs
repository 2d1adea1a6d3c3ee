/*
 * DC level setting modes: All_Pin is 0 and Per_Pin is 1. The AliasName attributes map older
 * spellings onto these two members.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.DCLevel
{
    /// <summary>
    /// DC-Level设置模式
    /// </summary>
    [Alias]
    public enum DCLevelMode
    {
        /// <summary>
        /// 所有通道设置相同的值（默认，用于时间）
        /// </summary>
        [AliasName("Set_All_Channel", Description = "Deprecated v1100")]
        All_Pin = 0,
        /// <summary>
        /// 每个通道设置独立的值
        /// </summary>
        [AliasName("Set_Per_Pin", Description = "Deprecated v1100")]
        Per_Pin = 1,
        /// <summary>
        /// Force_All and OP both hold 0, so they are the same value as All_Pin.
        /// </summary>
        Force_All = All_Pin,
        OP = All_Pin,
        /// <summary>
        /// PerPin, Force and FS all hold 1, so they are the same value as Per_Pin.
        /// </summary>
        PerPin = Per_Pin,
        Force = Per_Pin,
        FS = Per_Pin
    }
}
