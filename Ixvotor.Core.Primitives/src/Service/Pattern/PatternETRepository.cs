/*
 * For every enabled Pattern function in the effective flow, finds the nearest enabled Check
 * function before it. It records the AC timing period named by that Check, together with the
 * pattern's line count. PrintLog drives a walk over FlowInfo.Items that keeps its position in the
 * ItemIndex and FunctionIndex fields. HandleFunctions searches backward from that position, first
 * within the same item and then through earlier items. Results accumulate in patternETInfo and are
 * written at trace level.
 */
using NLog;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Pattern;
using System.Collections.Generic;
using System.Linq;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class PatternETRepository
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        
        FlowInfo FlowInfo;
        IFlowContext FlowContext;
        int ItemIndex, FunctionIndex;
        /// <summary>
        /// Neither this list nor ItemIndex is ever reset, so only the first PrintLog call on an
        /// instance walks the flow from its first item.
        /// </summary>
        List<PatternETInfo> patternETInfo = new List<PatternETInfo>();
        public PatternETRepository(IFlowContext flowContext)
        {
            FlowContext = flowContext;
            FlowInfo = FlowContext.FlowCatalog.GetEffectiveFlow();
        }

        public void PrintLog()
        {
            // The walk fills patternETInfo whether or not trace logging is enabled; only the
            // output depends on it.
            FlowInfo.Items.ForEach(GetFlowItemNodeInfo);
            if (logger.IsTraceEnabled)
            {
                patternETInfo.ForEach(pattern =>
                {
                    logger.Trace(pattern.Info);

                });
            }

        }

        private void GetFlowItemNodeInfo(FlowItemNodeInfo flowItemInfo)
        {
            if (!flowItemInfo.IsEnabled || flowItemInfo.Functions.Count == 0)
            {
                ItemIndex++;
                return;
            }
            FunctionIndex = 0;
            flowItemInfo.Functions.ForEach(GetFlowItemInfo);
            // ItemIndex advances for every item, including skipped ones, so it matches the
            // item's position in FlowInfo.Items.
            ItemIndex++;
        }

        private void GetFlowItemInfo(FlowFunctionNodeInfo flowFunctionNodeInfo)
        {
            if (!flowFunctionNodeInfo.IsEnabled)
                return;
            if (flowFunctionNodeInfo.Type.Equals(MyFunctionType.Pattern.ToString()))
            {
                string patternName = flowFunctionNodeInfo.Func;
                // FunctionIndex counts only enabled functions, because disabled ones return before
                // the increment.
                int patternIndex = FunctionIndex;
                HandleFunctions(patternName, patternIndex, ItemIndex);
            }
            FunctionIndex++;
        }

        /// <summary>
        /// 处理图案
        /// </summary>
        private void HandleFunctions(string patternName, int patternIndex, int itemIndex)
        {
            var flag = false;
            var funs = FlowInfo.Items[itemIndex].Functions;
            // Considers functions whose Index is at most patternIndex, nearest first, and stops at
            // the first enabled Check.
            foreach (var fun in funs.Where(x => x.Index <= patternIndex).Reverse().ToList())
            {
                var (item1, item2) = GetBackAcTiming(fun);
                if (item1)
                {
                    flag = true;
                    // First throws InvalidOperationException if no PatternInfo in the catalog has
                    // this name.
                    PatternInfo patternInfo = FlowContext.FlowCatalog.GetEnumerable<PatternInfo>().First(x => x.PatternName.Equals(patternName));
                    // The recorded item name is that of the item where the Check was found, which
                    // is an earlier item when the search had to go back.
                    patternETInfo.Add(new PatternETInfo(FlowInfo.Items[itemIndex].Name, patternName, item2,
                        patternInfo.PatternLines));
                    break;
                }
            }
            //在本Item里没有重读校正
            if (!flag)
            {
                // If item 0 has no Check either, the pattern gets no record.
                if (itemIndex == 0)
                    return;
                itemIndex--;
                // Passing the previous item's function count makes every function in that item a
                // candidate, searched from its end. A pattern in item 2 whose only earlier Check
                // is in item 0 searches items 2, 1 and 0 in turn.
                var currentFunIndex = FlowInfo.Items[itemIndex].Functions.Count;
                HandleFunctions(patternName, currentFunIndex, itemIndex);
            }
        }

        /// <summary>
        /// 找到重读校正 返回true与需要改变的值
        /// </summary>
        private (bool, double) GetBackAcTiming(FlowFunctionNodeInfo flowFunctionNodeInfo)
        {
            if (!flowFunctionNodeInfo.IsEnabled)
                return (false, 0);
            if (flowFunctionNodeInfo.Type.Equals(MyFunctionType.Check.ToString()))
            {
                // The Check function's Name selects the ACTimingInfo whose Period is returned.
                var actimingName = flowFunctionNodeInfo.Name;
                var period = FlowContext.FlowCatalog.GetEnumerable<ACTimingInfo>().Where(x => x.Name == actimingName).FirstOrDefault().Period;
                return (true, period);
            }
            return (false, 0);
        }
    }
}
