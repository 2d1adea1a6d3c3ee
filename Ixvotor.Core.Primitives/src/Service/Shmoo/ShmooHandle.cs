/*
 * Runs one point of a two-axis shmoo on the tester. Each instance holds a site and an X/Y pair,
 * and it applies each axis value to the hardware setting that its XType or YType selects: period,
 * DPS, DC level, driver parameter or free-running clock. It then runs the pattern and reports the
 * fail count for that site. GetResult applies both axes, GetXResult applies only Y around
 * AC-timing sends, and SetXYValue applies both axes without running anything. Every result call
 * appends a point to a static ShmooModel shared by all instances, and SaveShmooInfos writes that
 * model to JSON and resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.FPGA;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.Shmoo;
using Ixvotor.Core.Primitives.Interface;


namespace Ixvotor.Core.Primitives.Service.Shmoo
{
    public sealed class ShmooHandle : ShmooHandleBase
    {
        public ShmooHandle(ShmooData data, int site, double xValue, double yValue) : base(data, true, false, false)
        {
            Site = site;
            XValue = xValue;
            YValue = yValue;
        }
        /// <summary>
        /// Leaves Site at its default of 0, so results are read and recorded for site 0.
        /// </summary>
        public ShmooHandle(ShmooData data,  double xValue, double yValue) : base(data, true, false, false)
        {
            XValue = xValue;
            YValue = yValue;
        }
        /// <summary>
        /// Same as the first constructor, but the caller chooses the first base flag, which the
        /// other constructors fix.
        /// </summary>
        public ShmooHandle(ShmooData data, int site, double xValue, double yValue,bool isDebugTool) : base(data, isDebugTool, false, false)
        {
            Site = site;
            XValue = xValue;
            YValue = yValue;
        }

        /// <summary>
        /// Only Y is set here and XValue stays 0. isPinMargin and its negation are passed as the
        /// last two base flags, so those two flags are always opposite.
        /// </summary>
        public ShmooHandle(ShmooData data, int site, double yCoef,bool isPinMargin) : base(data, false, isPinMargin, !isPinMargin)
        {
            Site = site;
            YValue = yCoef;
        }
        private const string DRIVERONDELAY = "driverOnDelay";
        private const string DRIVERRETURNDELAY = "driverReturnDelay";
        private const string CELLDELAY = "CellDelay";
        private int Site { get; set; }
        private double XValue { get; }
        private double YValue { get; }

        public (uint, Result) GetResult(CancellationToken token = default)
        {
   
            // When X is the period axis and Y is a DC level, Y is applied before X; every other
            // combination applies X first.
            if (XType.Equals(XType.RISING) && (YType.Equals(YType.DCVCH) || YType.Equals(YType.DCVCL) ||
              YType.Equals(YType.DCVCMPH) ||    YType.Equals(YType.DCVCMPL)))
            {
                HandleY(YValue,token);
                HandleX(XValue,token);
            }
            else
            {
                HandleX(XValue,token);
                HandleY(YValue,token);
            }


            var ret = ReturnResult(Context, token);
            // Clock generation is aborted after the run for each axis whose type is FRC, using the
            // same value and signal names that axis was applied with.
            if (IsFRC)
            {
                if (XType == XType.FRC)
                {
                    Context.Pattern.AbortClockGeneration(XValue, XSignalNames);
                }

                if (YType == YType.FRC)
                {
                    Context.Pattern.AbortClockGeneration(YValue, YSignalNames);
                }
            }

            
            if (logger.IsDebugEnabled)
            {
                logger.Debug(
                    $"Slot:{Context.SlotNo},PatternName:{PatternName} Site:{Site},XType:{XType.Format()},XValue={XValue},YType:{YType.Format()},YValue={YValue} -----Result:{ret}");
            }
            
            
            // The settings on the shared model are overwritten on every call, so a saved file
            // carries the settings of the last point, while Value gains one entry per call.
            _ShmooInfos.PatternName = PatternName;
            _ShmooInfos.StilPath = FlowContext.FlowCatalog.GetObject<string>("STIL_FILE_PATH");
            _ShmooInfos.Setting.Site = Site;
            _ShmooInfos.Setting.ACTimingName = ACTimingName;
            if (DPSNames != null)
            {
                _ShmooInfos.Setting.DPSName = string.Join(",", DPSNames);
            }

            _ShmooInfos.Setting.XType = XType;
            _ShmooInfos.Setting.YType = YType;
            // The raw XValue and YValue are stored, not the spec-scaled copies that HandleX and
            // HandleY may compute locally.
            _ShmooInfos.Value.Add(new ShmooInfo(XValue, YValue, ret.Item1));
            return ret;
        }

        /// <summary>
        /// Applies only the Y value; XValue is never sent to hardware here and is only logged and
        /// recorded.
        /// </summary>
        public (uint, Result) GetXResult(CancellationToken token=default )
        {
            // The AC timing is built once and sent once unconditionally. It is sent once more
            // before the Y step when IsPinMargin is set, and once after it when IsVMinVMax is set.
            List<byte[]> actiming = HandleACTiming(ACTimingName, _actimings);

            if (IsPinMargin)
            {
                Context.Communicator.Send(actiming,default);
            }


            Context.Communicator.Send(actiming, default);
            HandleY(YValue,token);

            if(IsVMinVMax)
            {
                Context.Communicator.Send(actiming, default);
            }

       
            var ret = ReturnResult(Context,token);

            if (logger.IsDebugEnabled)
            {
                logger.Debug(
                    $"IsPinMargin:{IsPinMargin},Slot:{Context.SlotNo},PatternName:{PatternName} Site:{Site},XType:{XType.Format()},XValue={XValue},YType:{YType.Format()},YValue={YValue} -----Result:{ret}");
            }


            _ShmooInfos.PatternName = PatternName;
            _ShmooInfos.StilPath =
                FlowContext.FlowCatalog.GetObject("STIL_FILE_PATH").ToString();
            _ShmooInfos.Setting.Site = Site;
            _ShmooInfos.Setting.ACTimingName = ACTimingName;
            if (DPSNames != null)
            {
                _ShmooInfos.Setting.DPSName = string.Join(",", DPSNames);
            }

            _ShmooInfos.Setting.XType = XType;
            _ShmooInfos.Setting.YType = YType;
            _ShmooInfos.Value.Add(new ShmooInfo(XValue, YValue, ret.Item1));
            return ret;
        }

        /// <summary>
        /// Sets both axes without running the pattern or recording a point; the AC timing is sent
        /// between the X and Y steps.
        /// </summary>
        public void SetXYValue(CancellationToken token=default)
        {
            HandleX(XValue,token);
            List<byte[]> actiming = HandleACTiming(ACTimingName, _actimings);
            Context.Communicator.Send(actiming,default);
            HandleY(YValue,token);
        }

     

        /// <summary>
        /// Shared by every instance; points accumulate here until SaveShmooInfos writes and clears
        /// them.
        /// </summary>
        private static ShmooModel _ShmooInfos = new ShmooModel();
        /// <summary>
        /// Suffix appended to every save folder name; it stays the same until InitialTrue replaces
        /// it.
        /// </summary>
        private static string guid = Guid.NewGuid().ToString();



        /// <summary>
        /// Dispatches X by XType; any type not listed is logged and then thrown as
        /// NotSupportEnumException.
        /// </summary>
        private void HandleX(double xValue, CancellationToken token)
        {
            switch ( XType)
            {
                case XType.RISING:
                    if (!IsDebugTool && XSpecName != null )
                    {
                        // If the first initial AC timing's period expression mentions the spec
                        // variable, the value is divided by that variable's current value. For
                        // example, an X of 20 with a spec of 10 gives 2. A spec of 0 leaves the
                        // value unchanged, and only the local copy is changed.
                        if (_actimingsInitial[0].Period.Value.Contains(XSpecName))
                        {
                            double spec = (double) Context.FlowCatalog.GetVariableValue(XSpecName);
                            xValue = spec != 0 ? xValue / spec : xValue;
                        }
                    }
                    
                    HandlePeriod(xValue);
                    break;
                case XType.DPS:
                    HandleDPS(xValue, XSpecName,token);
                    break;

                case XType.DCVCH:
                    HandleDCLevel(DCLevelParaType.VCH, xValue);
                    break;
                case XType.DCVCL:
                    HandleDCLevel(DCLevelParaType.VCL, xValue);
                    break;
                case XType.DCVCMPH:
                    HandleDCLevel(DCLevelParaType.VCompH, xValue);
                    break;
                case XType.DCVCMPL:
                    HandleDCLevel(DCLevelParaType.VCompL, xValue);
                    break;
                case XType.FRC:
                    HandleFreeRunning(xValue, XSignalNames);
                    break;
                default:
                    var ex = new NotSupportEnumException<XType>(Module.Primitive, XType);
                    logger.Error(ex);
                    throw ex;
            }
        }

        /// <summary>
        /// Mirrors HandleX and also accepts the four driver-parameter types, which HandleX rejects.
        /// </summary>
        private void HandleY(double yValue,CancellationToken token)
        {
            switch (YType)
            {
                case YType.RISING:
                    if (!IsDebugTool && YSpecName != null)
                    {
                        // As in the X branch, YSpecName is checked for null before this
                        // lookup.
                        if (_actimingsInitial[0].Period.Value.Contains(YSpecName))
                        {
                            double spec = (double) Context.FlowCatalog.GetVariableValue(YSpecName);
                            yValue = spec != 0 ? yValue / spec : yValue;
                        }
                    }

                    HandlePeriod(yValue);
                    break;
                case YType.DPS:
                    HandleDPS(yValue, YSpecName,token);
                    break;

                case YType.DCVCH:
                    HandleDCLevel(DCLevelParaType.VCH, yValue);
                    break;
                case YType.DCVCL:
                    HandleDCLevel(DCLevelParaType.VCL, yValue);
                    break;
                case YType.DCVCMPH:
                    HandleDCLevel(DCLevelParaType.VCompH, yValue);
                    break;
                case YType.DCVCMPL:
                    HandleDCLevel(DCLevelParaType.VCompL, yValue);
                    break;

                case YType.SPDO:
                    HandleDriverValue(yValue, ParameterType.OnTime,token);
                    break;
                case YType.SPDL:
                    HandleDriverValue(yValue, ParameterType.VOL,token);
                    break;
                case YType.SPDH:
                    HandleDriverValue(yValue, ParameterType.VOH,token);
                    break;
                case YType.SPEC:
                    HandleDriverValue(yValue, ParameterType.VT,token);
                    break;
                case YType.FRC:
                    HandleFreeRunning(yValue, YSignalNames);
                    break;
                default:
                    var ex = new NotSupportEnumException<YType>(Module.Primitive,YType );
                    logger.Error(ex);
                    throw ex;
            }
        }

        /// <summary>
        /// Runs the pattern for Site and turns the error memory into a count. It returns 0 when the
        /// site passes, otherwise the summed error-memory counts. When PinNames is set, it instead
        /// returns the number of error messages read back for this site's channels.
        /// </summary>
        private (uint, Result) ReturnResult(IFlowRunnerContext context, CancellationToken token)
        {
            // AC timing is sent here only when neither axis is RISING.
            if (!XType.Equals(XType.RISING) && !YType.Equals(YType.RISING))
            {
                List<byte[]> actiming = HandleACTiming(ACTimingName, _actimings);
                context.Communicator.Send(actiming, default);
            }
            // Error memory is cleared before the pattern starts. The busy check, built from the
            // pattern name and the first AC timing's period, is sent before error memory is read.
            SendDebug();
            context.System.Delay(1);
            ClearAllErrorMemory();
            context.System.Delay(10);
            context.Pattern.CommandFactory.ExecutionCommand.StartPattern(PatternName);

            context.System.Delay(2);
            var scbyte = context.System.CommandFactory.GetSystemCheckBusyCmdByPatternName(PatternName,(double)_actimings?.FirstOrDefault().Period);
            context.System.CommandFactory.SendCheckBusyCmd(scbyte.Item2, scbyte.Item1.ToArray());
     
            var result =
                context.Pattern.CommandFactory.ReadCommand.ReadErrorMemory(PatternName, new[] {Site}, 1, false, true,null);
            if (result.FailSites.Contains(Site))
            {
                // Sums all per-entry counts in parallel, honouring the token; for example, counts
                // of 3 and 5 give 8.
                var failCount=(uint)result.DicErrorMemoryCount.AsParallel().WithCancellation(token).Sum(item => item.Value);

                string cellDelay = FlowContext.ShmooDebugTool.GetDebugToolConfigValue(CELLDELAY);
               
                // Waits for the debug tool's CellDelay setting; a missing or non-integer value
                // means no delay.
                context.System.Delay(int.TryParse(cellDelay, out int tmpCellDelay) ? tmpCellDelay : 0);
                
                if (PinNames != null && PinNames.Length > 0&& failCount>0)
                {
                    // The re-read depth is the largest single count, with 1 raised to 2; counts of
                    // 3 and 5 give 5. A depth above MAX_READ_ERROR_COUNT skips the re-read and
                    // returns the summed count.
                    uint readCount = result.DicErrorMemoryCount.Values.Max();
                    readCount = readCount == 1 ? 2 : readCount;
                    if (readCount > Constants.MAX_READ_ERROR_COUNT || readCount < 1)
                    {
                        return (failCount, result);
                    }
                    
                 
                    
                    var newResult = context.Pattern.CommandFactory.ReadCommand.ReadErrorMemory(PatternName,
                        PinNames, (int) readCount, false, true, null);
                    uint cmpErrorCount = 0;
                    // Counts the read-back messages for each channel of this site only. The token
                    // is checked before each channel, so cancellation throws between channels.
                    // This count, not failCount, is what gets returned.
                    foreach (var channel in context.ChannelMapProvider.GetChannelInfos(PinNames, false)
                        .Where(t => t.SiteNo == Site).ToList())
                    {
                        CheckCancelFlagAndThrowException(token);
                            var readErrMsg =
                                newResult.ReadErrorMsgs.Where(x => x.ChannelInfo.No.Equals(channel.No)).ToList();
                            cmpErrorCount += (uint) readErrMsg.Count;
                    }

                    return (cmpErrorCount, newResult);
                }

                return (failCount, result);
            }
            return (0, result);
        }

        /// <summary>
        /// Writes the accumulated points to JSON in a folder named from the axis ranges, then
        /// resets the shared model. At least one point must be recorded, since First throws on an
        /// empty sequence.
        /// </summary>
        public static void SaveShmooInfos(IFlowContext flowContext, string fileName = null)
        {
            // Time uses DateTime's default ToString under the current culture. When no file name
            // is given, the same moment formatted as yyyy-MM-dd-HH-mm-ss is used.
            DateTime now = DateTime.Now;
            string time = now.ToString();
            _ShmooInfos.Time = time;
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = now.ToString("yyyy-MM-dd-HH-mm-ss");
            }

            // The sequence named yValue holds the distinct X values and xValue holds the Y values.
            // They are compared as strings, so 9 and 10 sort as 10 then 9, and first and last
            // follow that order rather than numeric order.
            var yValue = _ShmooInfos.Value.Select(x => GetIndex(x.XValue.ToString())).Distinct().OrderBy(x => x);
            var xfirst = yValue.First();
            var xlast = yValue.Last();
            var xcount = yValue.Count();
            var xValue = _ShmooInfos.Value.Select(x => GetIndex(x.YValue.ToString())).Distinct().OrderBy(x => x);
            var yfirst = xValue.First();
            var ylast = xValue.Last();
            var ycount = xValue.Count();

            // Example: X points 1.5 and 2 with Y points 10 and 20 give
            // x-<XType>-1_5-2-2-y-<YType>-10-20-2, followed directly by the guid with no
            // separator.
            string folderName = $"x-{_ShmooInfos.Setting.XType.Format()}-{xfirst}-{xlast}-{xcount}" +
                       $"-y-{_ShmooInfos.Setting.YType.Format()}-{yfirst}-{ylast}-{ycount}";
            folderName = folderName + guid;
            string path = flowContext.PatternContext.PatternStorageService.GetPatternShmooPath(folderName);
            if (logger.IsDebugEnabled)
            {
                logger.Debug(path + fileName);
            }

            new InfoStorageWithSlotPerName<ShmooModel>(string.Empty).SaveToJson(
                path, fileName, _ShmooInfos);

            // Resetting after the save lets the next shmoo start with an empty point list and
            // default settings.
            _ShmooInfos.StilPath = string.Empty;
            _ShmooInfos.Setting = new ShmooSetting();
            _ShmooInfos.PatternName = string.Empty;
            _ShmooInfos.Time = string.Empty;
            _ShmooInfos.Value.Clear();
        }

        /// <summary>
        /// Replaces dots with underscores, so 0.75 becomes 0_75; strings without a dot, such as
        /// those formatted with a comma decimal separator, are returned unchanged.
        /// </summary>
        private static string GetIndex(string str)
        {
            if (str.Contains("."))
            {
                str = str.Replace('.', '_');
            }

            return str;
        }
        /// <summary>
        /// Gives later saves a new folder suffix, so points saved afterwards do not land in the
        /// previous folder.
        /// </summary>
        public static void InitialTrue()
        {
            guid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Delegates straight to the AC-timing command factory and touches none of the shared shmoo
        /// state.
        /// </summary>
        public static void InitializationFPGAChannel(IFlowRunnerContext context)
        {
            context.Pattern.ACTiming.CommandFactory.InitializeFPGAChannel();
        }
    }
}
