/*
 * Holds a pattern's run outcome: an overall pass flag, pass and fail sites, per-channel results,
 * failing pins per site, error memory counts and read errors, plus binning data. The full
 * constructor copies the name and cycle count from the loaded pattern record. It also rebuilds the
 * channel and pin dictionaries from key-sorted pairs. ToString renders the FTR summary table
 * followed by the REL error table from ReadErrorMsgs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Binning;

namespace Ixvotor.Core.Model.Pattern
{
    public class Result
    {
        #region 成员
        /// <summary>
        /// 通道比较结果，Key是通道No值，Bool是比较结果为true|false
        /// </summary>
        public Dictionary<int, bool> ChannelsResults { get; }


        /// <summary>
        /// 失败的Pin绑定关系字典:key是Site(Position)值,value是失败的Pin名列表
        /// </summary>
        public Dictionary<int, List<string>> FailPins { get; }

        public string PatternName { get; set; } = "";
        /// <summary>
        /// 当前Pattern的Cycle值，循环个数+0.5（INT类型循环的情况下会有）
        /// </summary>
        public int PatternCycleCount { get; }

        public int[] PassSites { get; set; } = Array.Empty<int>();
        public int[] FailSites { get; set; } = Array.Empty<int>();
        #endregion

        #region ATE直接返回的结果
        /// <summary>
        /// Pattern的综合比较结果
        /// </summary>
        public bool PatternResult { get; }

        /// <summary>
        /// 存储Pattern比较失败的位置与memory的数据使用
        /// </summary>
        [DocBrowsable(DocBrowsableState.Never)]
        public Dictionary<ReadMemoryFlag, uint> DicErrorMemoryCount { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        public ReadErrorMsgs ReadErrorMsgs { get; }
        #endregion

        #region 后期加的属性
        public BinningInfo BinningInfo { get; set; }
        #endregion

        /// <summary>
        /// Leaves the get-only collections null and PatternCycleCount 0; ToString needs
        /// ReadErrorMsgs, which only the full constructor sets.
        /// </summary>
        public Result()
        {

        }

        public Result(PatternRecordLoad pattern, BinningInfo binningInfo, bool patternResult, int[] passSites, int[] failSites,
            List<ReadErrorMsg> readErrorMsgs,
            Dictionary<ReadMemoryFlag, uint> dict,
            Dictionary<int, bool> channelsResults,
            Dictionary<int, List<string>> failPins)
        {
            PatternName = pattern.PatternName;
            PatternCycleCount = pattern.Cycle;
            // A null binning info stays null; otherwise a clone is stored rather than the caller's
            // instance.
            BinningInfo = binningInfo?.Clone();
            PatternResult = patternResult;
            PassSites = passSites;
            FailSites = failSites;
            // Wraps the items in a new ReadErrorMsgs list, so readErrorMsgs must not be null.
            ReadErrorMsgs = new ReadErrorMsgs(readErrorMsgs);
            DicErrorMemoryCount = dict;
            // Both dictionaries are rebuilt from key-sorted pairs, so channelsResults and failPins
            // must not be null.
            ChannelsResults = channelsResults.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
            FailPins = failPins.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
        }

        private void FormatFTR(StringBuilder sb)
        {
            sb.AppendLine();
            sb.AppendLine($"----------  ---  ----  -------------------------------------------  --------  --------------  --------------------------------------------------");
            sb.Append($"{"Test_No.",10}").Append(' ', 2).Append($"P/F").Append(' ', 2).Append($"Site").Append(' ', 2)
                .Append($" {"Pattern",-42}").Append(' ', 2).Append($" {"Count",-7}").Append(' ', 2)
                .Append($" {"ScanVec:Bit",-13}").Append(' ', 2)
                .Append($" {"Test_Description",-49}").AppendLine();
            sb.AppendLine($"----------  ---  ----  -------------------------------------------  --------  --------------  --------------------------------------------------");

            // Without binning info, rows print test number 0 and an empty description.
            var testNo = BinningInfo?.TestNo ?? 0;
            var testName = BinningInfo?.TestName ?? "";

            // Passing sites are listed first in ascending order, then failing sites; a site
            // present in both arrays gets two rows.
            foreach (int pass in PassSites.OrderBy(t => t))
            {
                // Each row right-aligns the test number and site and shows the cycle count; the
                // ScanVec:Bit column is always blank, as 14 spaces.
                sb.Append($"{testNo,10}").Append(' ', 2).Append(" P ").Append(' ', 2).Append($"{pass,4}").Append(' ', 2)
                .Append($" {PatternName,-42}").Append(' ', 2).Append($" {PatternCycleCount,7}").Append(' ', 2)
                .Append($"{"",-14}").Append(' ', 2)
                .Append($" {testName,-49}").AppendLine();
            }
            foreach (int fail in FailSites.OrderBy(t => t))
            {
                sb.Append($"{testNo,10}").Append(' ', 2).Append($"*F*").Append(' ', 2).Append($"{fail,4}").Append(' ', 2)
                .Append($" {PatternName,-42}").Append(' ', 2).Append($" {PatternCycleCount,7}").Append(' ', 2)
                .Append($"{"",-14}").Append(' ', 2)
                .Append($" {testName,-49}").AppendLine();
            }
            sb.AppendLine($"-----------------------------------------------------------------------------------------------------------------------------------------------");
        }
        public override string ToString()
        {
            StringBuilder sb = new();
            // FTR comes first, then REL appends its table to the same builder.
            FormatFTR(sb);
            ReadErrorMsgs.FormatREL(sb);
            return sb.ToString();
        }
    }
}
