/*
 * Runs shmoo sweeps: a two-axis grid (Result), a pin margin sweep and a VMin/VMax sweep. Each runs
 * a pattern once per point through ShmooOperation and writes a fixed-width text table to the log
 * in one LogRawText call. For the grid, GetResult calls HandleXSearchMode, which walks the X steps
 * and passes each column to HandleYSearchMode. That method calls the per-point Execute for every Y
 * step and adds one cell to each row builder. Every sweep checks the cancellation token between
 * points and throws OperationCanceledException. RecoverFlowStatus replays the snapshot last taken
 * by RecordFlowCurrentStatus, so it has to be called after it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.Shmoo;
using System;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Datalog.Interfaces;

namespace Ixvotor.Core.Primitives.Service.Shmoo
{
    public class ShmooCommandFactory : ShmooCommandBase
    {
        /// <summary>
        /// Snapshot of channel infos. It stays empty until RecordFlowCurrentStatus runs, so
        /// recovering before recording passes an empty list.
        /// </summary>
        private List<ChannelInfo> _flowStatusRecordByChannelInfoList = new List<ChannelInfo>();

        public ShmooCommandFactory(IFlowRunnerContext context) : base(context)
        {
        }

        public void RecordFlowCurrentStatus()
        {
            // The list holds clones rather than the live channel info objects.
            _flowStatusRecordByChannelInfoList = Context.ChannelMapProvider.GetAllChannelInfos().Select(t => t.Clone()).ToList();
        }

        /// <summary>
        /// 回复压测前记录下的Dps状态
        /// </summary>
        public void RecoverFlowStatus()
        {
            Context.DPS.CommandFactory.RecoverFlowDPSStatus(_flowStatusRecordByChannelInfoList);
        }

        /// <summary>
        /// 执行时序扫描
        /// </summary>
        /// <param name="shmooParam"></param>
        /// <param name="IsWriteErrorCycle"></param>
        /// <param name="token"></param>
        /// <exception cref="NotSupportEnumException"></exception>
        public void Result(ShmooParameters shmooParam, bool IsWriteErrorCycle = false, CancellationToken token = default)
        {
            // Validation runs before any point executes: CheckShmooData, then the first AC timing,
            // then the DPS names, which are checked only when either axis sweeps a DPS level.
            shmooParam.CheckShmooData();
            CheckACTimingName(shmooParam.ACTimingNames?.FirstOrDefault().Key);
            if (shmooParam.XType.Equals(XType.DCDPSLevel) || shmooParam.YType.Equals(YType.DCDPSLevel))
            {
                CheckDPSNames(shmooParam.DPSNames);
            }

            // Outside the debug tool, the current X and Y spec variable values are read so the
            // matching grid cell can be marked * or #. In debug mode, XCurValue and YCurValue keep
            // whatever the caller set.
            if (!shmooParam.IsDebugTool)
            {
                shmooParam.XCurValue = (double)Context.FlowCatalog.GetVariableValue(shmooParam.XSpecName);
                shmooParam.YCurValue = (double)Context.FlowCatalog.GetVariableValue(shmooParam.YSpecName);
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(shmooParam.BeginInfo(shmooParam.Site));
            // Adds the grid rows, already ordered with the last Y step at the top.
            sb.Append(GetResult(shmooParam, IsWriteErrorCycle, token));
            // An empty 8-wide cell under the Y label column, so the X coefficient labels that
            // follow line up with the grid columns.
            sb.Append(string.Format("{0,8}", ""));
            for (int i = 0; i <= shmooParam.XSpecStep; i++)
            {
                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                sb.Append(PadStr(shmooParam.GetXCoef(i)));
            }
            sb.Append(shmooParam.EndInfo);

            //AC Timing Reset
            ResetACTimings(shmooParam.ACTimingNames?.First().Key);
            Context.Log.LogRawText(() => sb);
        }

        /// <summary>
        /// The first row holds the results of points run with GetCoef(i, true). The second row
        /// holds GetCoef(i, false) values as labels below them. No AC timing check beyond the name
        /// is done, and the timing is reset at the end.
        /// </summary>
        public void PinMargin(PinMarginParameters pinMargin, bool IsWriteErrorCycle = false, CancellationToken token = default)
        {
            CheckACTimingName(pinMargin.ACTimingName);
            StringBuilder sb = new StringBuilder();
            sb.Append(pinMargin.BeginInfo(pinMargin.Site));
            for (int i = 0; i <= pinMargin.SpecStep; i++)
            {
                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                var result = Execute(pinMargin, pinMargin.GetCoef(i, true), IsWriteErrorCycle);
                sb.Append(PadStr(result));
            }
            sb.AppendLine();
            for (int i = 0; i <= pinMargin.SpecStep; i++)
            {
                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                sb.Append(PadStr(pinMargin.GetCoef(i, false)));
            }
            sb.Append(pinMargin.EndInfo);
            ResetACTimings(pinMargin.ACTimingName);
            Context.Log.LogRawText(() => sb);
        }

        /// <summary>
        /// First sweeps the DPS level over SpecStep+1 points. Execute stores each error count in
        /// DicResult for the site. GetValue is then called for the site before VMin and VMax are
        /// read.
        /// </summary>
        public void VMinVMax(VMinVMaxParameters vMinVMax, bool IsWriteErrorCycle = false, CancellationToken token = default)
        {
            CheckACTimingName(vMinVMax.ACTimingName);
            CheckDPSNames(vMinVMax.DPSNames);
            StringBuilder sb = new StringBuilder();
            sb.Append(vMinVMax.BeginInfo(vMinVMax.Site));

            for (int i = 0; i <= vMinVMax.SpecStep; i++)
            {
                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                var result = Execute(vMinVMax, vMinVMax.GetCoef(i), IsWriteErrorCycle);
                sb.Append(PadStr(result));
            }
            sb.AppendLine();
            for (int i = 0; i <= vMinVMax.SpecStep; i++)
            {
                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                sb.Append(PadStr(vMinVMax.GetCoef(i)));
            }
            sb.AppendLine("\t" + vMinVMax.SpecName);

            vMinVMax.GetValue(vMinVMax.Site);

            // Continuous mode refines each edge. It scans the site's results in coefficient order,
            // and where an entry equals VMin (with a lower neighbour) or VMax (with a higher
            // neighbour), it sweeps the range between the two points again, widened by FloatCoef,
            // using StepAgain steps.
            if (vMinVMax.IsContinuous)
            {
                // The loop scans a sorted copy, so refinement points added to DicResult during the
                // loop do not change the entries being scanned.
                var dic = new SortedDictionary<double, uint>(vMinVMax.DicResult[vMinVMax.Site]);
                for (int i = 0; i < dic.Count(); i++)
                {
                    if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                    var item = dic.ElementAt(i);
                    if (item.Key.Equals(vMinVMax.VMin))
                    {
                        var index = i - 1;
                        if (index >= 0)
                        {
                            // For example, results at 0.9, 1.0 and 1.1 with VMin 1.0 and FloatCoef
                            // 0.01 give a new range of 0.89 to 1.01. SpecFrom, SpecTo and SpecStep
                            // on the caller's parameters are overwritten.
                            vMinVMax.SpecFrom = dic.ElementAt(index).Key - vMinVMax.FloatCoef;
                            vMinVMax.SpecTo = item.Key + vMinVMax.FloatCoef;
                            vMinVMax.SpecStep = vMinVMax.StepAgain;
                            for (int j = 0; j <= vMinVMax.SpecStep; j++)
                            {
                                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                                var result = Execute(vMinVMax, vMinVMax.GetCoef(j), IsWriteErrorCycle);
                                sb.Append(PadStr(result));
                            }
                            sb.AppendLine();
                            for (int j = 0; j <= vMinVMax.SpecStep; j++)
                            {
                                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                                sb.Append(PadStr(vMinVMax.GetCoef(j)));
                            }
                            sb.AppendLine("\t" + vMinVMax.SpecName);
                        }
                    }
                    if (item.Key.Equals(vMinVMax.VMax))
                    {
                        var index = i + 1;
                        if (index < dic.Count())
                        {
                            // Mirrors the VMin case, from VMax minus FloatCoef to the next higher
                            // point plus FloatCoef. A VMax at the last point is not refined.
                            vMinVMax.SpecFrom = item.Key - vMinVMax.FloatCoef;
                            vMinVMax.SpecTo = dic.ElementAt(index).Key + vMinVMax.FloatCoef;
                            vMinVMax.SpecStep = vMinVMax.StepAgain;
                            for (int j = 0; j <= vMinVMax.SpecStep; j++)
                            {
                                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                                var result = Execute(vMinVMax, vMinVMax.GetCoef(j), IsWriteErrorCycle);
                                sb.Append(PadStr(result));
                            }
                            sb.AppendLine();
                            for (int j = 0; j <= vMinVMax.SpecStep; j++)
                            {
                                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                                sb.Append(PadStr(vMinVMax.GetCoef(j)));
                            }
                            sb.AppendLine("\t" + vMinVMax.SpecName);
                        }
                    }
                }
            }

            sb.Append(vMinVMax.EndInfo(vMinVMax.Site));
            Context.Log.LogRawText(() => sb);
        }

        private StringBuilder GetResult(ShmooParameters shmooParam, bool IsWriteErrorCycle, CancellationToken token)
        {
            var stringBuilders = HandleXSearchMode(shmooParam, IsWriteErrorCycle, token);

            StringBuilder result = new StringBuilder();
            // Rows are added from the last Y step down to the first, so the highest Y index is
            // printed at the top. With YSpecStep 2, the order is row 2, row 1, row 0.
            for (int i = stringBuilders.Length - 1; i >= 0; i--)
            {
                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                result.AppendLine(stringBuilders[i].ToString());
            }

            return result;
        }

        /// <summary>
        /// 处理X轴的搜索模式
        /// </summary>
        /// <param name="shmooParam"></param>
        /// <param name="IsWriteErrorCycle"></param>
        /// <returns></returns>
        private StringBuilder[] HandleXSearchMode(ShmooParameters shmooParam, bool IsWriteErrorCycle, CancellationToken token)
        {
            // Makes YSpecStep+1 row builders, each starting with its padded Y coefficient label.
            // They are then filled column by column, one X step per HandleYSearchMode call.
            var length = shmooParam.YSpecStep + 1;
            var stringBuilders = new StringBuilder[length];

            for (int i = 0; i <= shmooParam.YSpecStep; i++)
            {
                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                stringBuilders[i] = new StringBuilder();
                stringBuilders[i].Append(PadStr(shmooParam.GetYCoef(i)));
            }

            for (int step = 0; step <= shmooParam.XSpecStep; step++)
            {
                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                HandleYSearchMode(shmooParam, IsWriteErrorCycle, stringBuilders, step, token);
            }

            return stringBuilders;
        }

        /// <summary>
        /// Runs every Y point for one X step and adds that step's cell to each row. The column's
        /// slice results are raised through EventResult before they are added to
        /// ShmooToolSliceResult.
        /// </summary>
        private void HandleYSearchMode(ShmooParameters shmooParam, bool IsWriteErrorCycle, StringBuilder[] stringBuilders, int xStep, CancellationToken token)
        {
            var shmooToolSliceResultLineModels = new List<ShmooToolSliceResult>();
            for (int yStep = 0; yStep <= shmooParam.YSpecStep; yStep++)
            {
                if (token.IsCancellationRequested) { throw new OperationCanceledException(); }
                //执行pattern后得到的全新result
                var (result, resultChar) = Execute(shmooParam, xStep, yStep, IsWriteErrorCycle);
                stringBuilders[yStep].Append(PadStr(resultChar));
                shmooToolSliceResultLineModels.Add(result);
            }

            shmooParam.EventResult?.Invoke(this, shmooToolSliceResultLineModels);
            shmooParam.ShmooToolSliceResult.AddRange(shmooToolSliceResultLineModels);
        }

        /// <summary>
        /// pattern搜索模式时同时间另外ACTiming也搜索
        /// ac搜索模式时同时间另外pattern也搜索
        /// </summary>
        /// <param name="shmooParam"></param>
        /// <param name="xStep"></param>
        /// <param name="yStep"></param>
        /// <param name="IsWriteErrorCycle"></param>
        /// <returns>当前点运行的pattern的result结果</returns>
        private (ShmooToolSliceResult, string) Execute(ShmooParameters shmooParam, int xStep, int yStep, bool IsWriteErrorCycle)
        {
            var xCoef = shmooParam.GetXCoef(xStep);
            var yCoef = shmooParam.GetYCoef(yStep);
            //根据配置计算出需要的实际值
            var xActualValue = shmooParam.IsDebugTool ? xCoef : GetXActualValue(shmooParam, xCoef);
            var yActualValue = shmooParam.IsDebugTool ? yCoef : GetYActualValue(shmooParam, yCoef);

            var patternName = shmooParam.PatternNames.Keys.ToArray().FirstOrDefault();
            var acTimingName = shmooParam.ACTimingNames.Keys.ToArray().FirstOrDefault();
            // By default the first pattern and AC timing keys are used. In YSearch mode, the entry
            // whose [FromVddCore, Vddcore_to) range contains xCoef is chosen; in XSearch mode, the
            // one containing yCoef. Enumerable.First throws InvalidOperationException when no
            // range contains the coefficient.
            switch (shmooParam.PatternSearchMode)
            {
                case PatternSearchMode.YSearch:
                    patternName = shmooParam.PatternNames.First(pattern => xCoef >= pattern.Value.FromVddCore && xCoef < pattern.Value.Vddcore_to).Key;
                    acTimingName = shmooParam.ACTimingNames.First(ac => xCoef >= ac.Value.FromVddCore && xCoef < ac.Value.Vddcore_to).Key;
                    break;
                case PatternSearchMode.XSearch:
                    patternName = shmooParam.PatternNames.First(pattern => yCoef >= pattern.Value.FromVddCore && yCoef < pattern.Value.Vddcore_to).Key;
                    acTimingName = shmooParam.ACTimingNames.First(ac => yCoef >= ac.Value.FromVddCore && yCoef < ac.Value.Vddcore_to).Key;
                    break;
            }

            // A new operation is built for every point, so each point runs with the pattern and
            // timing chosen above.
            var shmooOperation = new ShmooOperation(new ShmooData(Context,
                patternName, acTimingName, shmooParam.DCLevelName,
                shmooParam.XType, shmooParam.YType,
                shmooParam.X_DUT_PinNames, shmooParam.Y_DUT_PinNames,
                shmooParam.XSpecName, shmooParam.YSpecName, shmooParam.SelectPins, shmooParam.DPSNames));

            //PrePoint
            shmooParam?.PrePoint?.Invoke();
            //执行运行pattern得到result
            var (errorCount, result) = shmooOperation.GetResult(xActualValue, yActualValue, shmooParam.Site, shmooParam.IsDebugTool);
            shmooParam?.PostPoint?.Invoke();

            // At the current spec point, the cell is * for pass and # for fail; elsewhere it is P
            // for pass and . for fail, where pass means zero errors. Coefficients are compared by
            // exact double equality.
            var resultChar = xCoef == shmooParam.XCurValue && yCoef == shmooParam.YCurValue ? errorCount == 0 ? "*" : "#" : errorCount == 0 ? "P" : ".";
            // With IsWriteErrorCycle, the error count replaces the mark.
            var resultStr = IsWriteErrorCycle ? errorCount.ToString() : resultChar;

            // Waits CellDelay after each point before the caller runs the next one.
            Context.System.Delay(shmooParam.CellDelay);
            return (new ShmooToolSliceResult(shmooParam.Site, xCoef, yCoef, errorCount, result?.ReadErrorMsgs), resultStr);
        }

        private string Execute(PinMarginParameters pinMargin, double yCoef, bool IsWriteErrorCycle)
        {
            var shmooOperation = new ShmooOperation(new ShmooData(Context, pinMargin.PatternName, pinMargin.ACTimingName, pinMargin.PinNames, pinMargin.SpecName, pinMargin.SpecType));
            //PrePoint
            pinMargin?.PrePoint?.Invoke();
            //执行运行pattern得到result
            var (errorCount, _) = shmooOperation.GetResult(pinMargin.Site, yCoef, true);
            pinMargin?.PostPoint?.Invoke();

            // The reference point for pin margin is the coefficient equal to Roff.
            var resultChar = yCoef == pinMargin.Roff ? errorCount == 0 ? "*" : "#" : errorCount == 0 ? "P" : ".";
            var resultStr = IsWriteErrorCycle ? errorCount.ToString() : resultChar;
            Context.System.Delay(pinMargin.CellDelay);
            return resultStr;
        }

        private string Execute(VMinVMaxParameters vMinVMax, double yCoef, bool IsWriteErrorCycle)
        {
            var shmooOperation = new ShmooOperation(new ShmooData(Context, vMinVMax.PatternName, vMinVMax.ACTimingName, vMinVMax.SpecName, vMinVMax.DPSNames, YType.DCDPSLevel));
            //PrePoint
            vMinVMax?.PrePoint?.Invoke();
            //执行运行pattern得到result
            var (errorCount, _) = shmooOperation.GetResult(vMinVMax.Site, yCoef, false);
            vMinVMax?.PostPoint?.Invoke();

            // VMin/VMax cells carry no current-point mark.
            var resultStr = IsWriteErrorCycle ? errorCount.ToString() : errorCount == 0 ? "P" : ".";
            if (!vMinVMax.DicResult.ContainsKey(vMinVMax.Site))
                vMinVMax.DicResult.Add(vMinVMax.Site, new Dictionary<double, uint>());
            // Dictionary.Add throws ArgumentException if the same coefficient is recorded twice
            // for a site. That happens, for example, when a refinement point equals an earlier one
            // or when DicResult still holds a previous run.
            vMinVMax.DicResult[vMinVMax.Site].Add(yCoef, errorCount);
            Context.System.Delay(vMinVMax.CellDelay);
            return resultStr;
        }
    }
}
