/*
 * Records one pattern run's item name, pattern name, period and row count. From these it derives
 * the run time in milliseconds and a one-line text summary, recomputed on every read.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// 直流卡启动PatternET耗时统计
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class PatternETInfo
    {
        /// <summary>
        /// /直流卡启动PatternET耗时统计
        /// </summary>
        /// <param name="itemName">项目名</param>
        /// <param name="patternName">PatternName</param>
        /// <param name="period">Period</param>
        /// <param name="rowCount">行数</param>
        public PatternETInfo(string itemName, string patternName, double period, int rowCount)
        {
            ItemName = itemName;
            PatternName = patternName;
            Period = period;
            RowCount = rowCount;
        }

        public PatternETInfo()
        {
        }

        public string ItemName { get; set; } = "";

        public string PatternName { get; set; } = "";

        public int RowCount { get; set; }

        public double Period { get; set; }

        public double Millisecond
        {
            get
            {
                // Computes Period × RowCount / 1,000,000 in double arithmetic, so Period is
                // treated as nanoseconds per row. For example, 20 × 50,000 gives 1,000,000, which
                // is 1 ms.
                return this.Period * RowCount / 1000000;
            }
        }

        public string Info
        {
            get
            {
                // Reads Millisecond on each call, so the text always reflects the current property
                // values.
                return $"ItemName:{ItemName} , PatternName:{ PatternName} , Period:{Period} , RowCount:{RowCount} , RunTime(ms):{Millisecond}";
            }
        }
    }
}
