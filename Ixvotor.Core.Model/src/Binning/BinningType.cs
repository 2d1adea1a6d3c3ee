/*
 * Kinds of binning condition: Numerical is 0, Boolean is 1 and None is 2. The AliasName attributes
 * tie older spellings to these members.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Binning
{
    /// <summary>
    /// 判断条件类型
    /// </summary>
    [Alias]
    public enum BinningType
    {
        /// <summary>
        /// 数值型，只能进行区间比较。Primary=PpmuSetting。可以转换为1BIT的Primary=Code。
        /// </summary>
        [AliasName("DCMeasure", Description = "Deprecated v1100")]
        [AliasName("ReadFreq", Description = "Deprecated v1100")]
        [AliasName("PpmuSetting", Description = "Deprecated v1100")]
        [AliasName("Code", Description = "Deprecated v1100")]
        Numerical = 0,
        /// <summary>
        /// 单个BIT，只能进行逻辑比较
        /// </summary>
        [AliasName("ReadError", Description = "Deprecated v1100")]
        Boolean = 1,
        /// <summary>
        /// 用来保存Pass或Fail
        /// </summary>
        None = 2,
        /// <summary>
        /// BOOLEAN and Functional both hold 1, the value of Boolean, so they compare equal to it,
        /// and ToString may print any of the three names.
        /// </summary>
        BOOLEAN = Boolean,
        Functional = Boolean,
        /// <summary>
        /// RANGE_VALUE holds 0 and is therefore the same value as Numerical.
        /// </summary>
        RANGE_VALUE = Numerical
    }
}
