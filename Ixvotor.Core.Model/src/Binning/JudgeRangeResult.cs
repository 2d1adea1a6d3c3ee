namespace Ixvotor.Core.Model.Binning
{
    /// <summary>
    /// 判定区间枚举（用于多种模型验证中进行区间判定时，返回的判定结果
    /// </summary>
    public enum JudgeRangeResult
    {
        /// <summary>
        /// 在区间内
        /// </summary>
        InRange = 0,
        /// <summary>
        /// 小于最小值
        /// </summary>
        Lower = 1,
        /// <summary>
        /// 大于最大值
        /// </summary>
        Higher = 2,
        /// <summary>
        /// 小于等于最小值
        /// </summary>
        LowEqual = 3,
        /// <summary>
        /// 大于等于最大值
        /// </summary>
        HighEqual = 4
    }
}
