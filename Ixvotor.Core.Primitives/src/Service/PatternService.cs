/*
 * Acts as a facade that forwards pattern operations to command objects from an injected factory:
 * trim and compare edits, burst execution with error-memory readback, RAM, capture and frequency
 * reads, execution-time queries, and clock or keep-alive control. Most calls go through
 * CommandFactory or the cached executionCommand, while the Burst and clock paths reach the command
 * factories through Context.Pattern instead. Several trim and compare methods first check the
 * TTR_TRIM configuration flag, and when it is off they log and throw an IxvotorException with code
 * "_50008". A burst clears error memory based on the requested depth, starts the pattern,
 * optionally waits for it to stop, then reads error memory.
 */
using System;
using System.Collections.Generic;

using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.Pattern;
using Ixvotor.Core.Primitives.Service.Pattern.Execution;
using Ixvotor.Core.Primitives.Service.Pattern.Read;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Common;


namespace Ixvotor.Core.Primitives.Service
{
    public sealed class PatternService : IPattern, IService<IPatternCommandFactory, IPatternHardware>
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #region Public Properties
        public IFlowRunnerContext Context { get; }

        public IACTiming ACTiming { get; }

        public IDCLevel DCLevel { get; }

        public IPatternCommandFactory CommandFactory { get; }

        /// <summary>
        /// Not stored; each read returns whatever the factory's Hardware property holds at that
        /// moment.
        /// </summary>
        public IPatternHardware Hardware => CommandFactory.Hardware;

        /// <summary>
        /// Taken from the factory once in the constructor and used by StartPattern and
        /// GetPatternExecutionTime.
        /// </summary>
        private IExecutionCommand executionCommand { get; }
        #endregion

        #region Constructors
        public PatternService(IFlowRunnerContext context, IACTiming acTiming, IDCLevel dCLevel, IPatternCommandFactory commandFactory)
        {
            Context = context;
            ACTiming = acTiming;
            DCLevel = dCLevel;
            CommandFactory = commandFactory;
            // The factory must already expose its ExecutionCommand here, because it is read only
            // once, at construction.
            executionCommand = commandFactory.ExecutionCommand;
        }
        #endregion

        #region Trim

        /// <summary>
        /// Forwards straight to the single-column trim, with no TTR_TRIM check, unlike the
        /// char-array overloads below.
        /// </summary>
        public void Update(string patternName, string pinName, int siteNumber, OpCode opcode, long updateValue)
        {
            CommandFactory.TrimCommand.TrimChangeSingleColumnWithOpCode(patternName, pinName, siteNumber, opcode, updateValue);
        }

        /// <summary>
        /// 更新pattern的compare数据，数据宽度大于1
        /// </summary>
        /// <param name="patternName">pattern的名称</param>
        /// <param name="pinName">单bit数据指定compare pin的名称，多bit数据指定的pin必须是某个mpat包含</param>
        /// <param name="siteNumber">site的编号</param>
        /// <param name="opcode">set compare指令</param>
        /// <param name="updateValue"></param>
        public void Update(string patternName, string pinName, int siteNumber, OpCode opcode, char[] updateValue)
        {
            // The same guard appears in the other TTR_TRIM-gated methods: the exception is logged
            // before it is thrown, so the failure is recorded even if the caller catches it.
            if (!Context.FlowCatalog.Configuration.TTR_TRIM)
            {
                IxvotorException ixvotorException = new IxvotorException(Level.ERROR, Module.NEXUS_FLOW, "_50008", null);
                logger.Error(ixvotorException);
                throw ixvotorException;
            }
            else
            {
                CommandFactory.TrimCommand.Update(patternName, pinName, siteNumber, opcode, updateValue);
            }
        }

        /// <summary>
        /// Writes updateValue into updateDeep lines starting at startLine for one pin and site, but
        /// only when TTR_TRIM is enabled.
        /// </summary>
        public void Update(string patternName, string pinName, int siteNumber, int startLine, int updateDeep, char[] updateValue)
        {
            if (!Context.FlowCatalog.Configuration.TTR_TRIM)
            {
                IxvotorException ixvotorException = new IxvotorException(Level.ERROR, Module.NEXUS_FLOW, "_50008", null);
                logger.Error(ixvotorException);
                throw ixvotorException;
            }
            else
            {
                CommandFactory.TrimCommand.Update(patternName, pinName, siteNumber, startLine,updateDeep, updateValue);
            }
        }

        /// <summary>
        /// The opcode-specific refresh skips the TTR_TRIM check, while the parameterless Refresh
        /// below enforces it.
        /// </summary>
        public void Refresh(string patternName, OpCode opcode)
        {
            CommandFactory.TrimCommand.SendTrimInfoWithOpcode(patternName, opcode);
        }
        public void Refresh()
        {
            if (!Context.FlowCatalog.Configuration.TTR_TRIM)
            {
                IxvotorException ixvotorException = new IxvotorException(Level.ERROR, Module.NEXUS_FLOW, "_50008", null);
                logger.Error(ixvotorException);
                throw ixvotorException;
            }
            else
            {
                CommandFactory.TrimCommand.Refresh();
            }
        }
        #endregion

        #region Burst
        ///<summary>
        /// 从一个pattern起点开始启动直至跑到halt或end结束
        ///</summary>
        ///<param name="haltWait">超时时间单位ms,等待pattern运行结束，如果超过 haltWait就认为核心挂死</param>
        ///<param name="clearFailHistory">开始测试之前是否清楚fail mem</param>
        ///<param name="failHistoryDepth">读出错误的深度 1-8(如果使用vector ram则无限大)</param>
        ///<param name="clearAllDelay">读取之前清除历史缓存延时(ms)</param>
        ///<param name="clearFailFlag">开始测试之前是否清除fail log status</param>
        public Ixvotor.Core.Model.Pattern.Result Burst(string patternName, string[] signalNames, int failHistoryDepth = 1, bool haltWait = true, bool clearFailHistory = false, int clearAllDelay = 10, bool clearFailFlag = true)
        {
            // The caller's clearFailHistory and clearFailFlag values are replaced here, so
            // clearing is decided only by depth. For example, depth 1 sets both flags false and
            // nothing is cleared. Depth 4 sets both flags true, so all error memory is cleared
            // followed by a sleep of at least 10 ms.
            var clearFlag = failHistoryDepth > 1;
            clearFailFlag = clearFlag;
            clearFailHistory = clearFlag;
            if (!clearFlag)
            {
                clearFailHistory = false;
                clearFailFlag = false;
            }
            else
            {
                // Clamps the delay to a minimum of 10 ms. A request of 3 becomes 10, and 25 stays
                // 25.
                clearAllDelay = clearAllDelay < 10 ? 10 : clearAllDelay;
            }

            if (clearFailFlag && clearFailHistory)
            {
                Context.Pattern.CommandFactory.ExecutionCommand.ClearAllErrorMemory();
                DelayHelper.Sleep(clearAllDelay, "Burst");
            }
            else if (clearFailFlag)
            {
                Context.Pattern.CommandFactory.ExecutionCommand.ClearErrorMemory();
            }
            else if (clearFailHistory)
            {
                Context.Pattern.CommandFactory.ExecutionCommand.ClearAllErrorMemory();
                DelayHelper.Sleep(clearAllDelay, "Burst");
            }

            // Clearing has to finish before the start, or the fail results from the previous run
            // would mix into this burst's readback.
            Context.Pattern.CommandFactory.ExecutionCommand.StartPattern(patternName);
            if (haltWait)
            {
                // From pattern version V3 the status check is given the pattern name. Older
                // versions use the parameterless check.
                if (Context.FlowConfiguration.PatternVersion >= Model.PatternVersion.V3)
                {
                    Context.Pattern.CommandFactory.ExecutionCommand.CheckPatternStatus(patternName);
                }
                else
                {
                    Context.Pattern.CommandFactory.ExecutionCommand.CheckPatternStatus();
                }
            }

            // A depth of 0 skips readback and returns null. The two-argument Burst relies on this.
            if (failHistoryDepth > 0)
            {
                if (signalNames == null)
                {
                    // When no signal names are given, every pin associated with the pattern in
                    // storage is read.
                    signalNames = Context.FlowContext.PatternContext.PatternStorageService
                        .GetPinNameFromPatternName(patternName).ToArray();
                }
                return Context.Pattern.CommandFactory.ReadCommand.ReadErrorMemory(
                    patternName,
                    signalNames,
                    failHistoryDepth);
            }

            return null;
        }

        public void Burst(string patternName, bool haltWait = true)
        {
            // Runs with depth 0, so no error memory is cleared or read and the result is
            // discarded.
            Burst(patternName, null, 0, haltWait);
        }

        public Ixvotor.Core.Model.Pattern.Result Burst(string patternName, string[] signalNames, string startLabel, string endLabel, 
            int failHistoryDepth = 1, bool haltWait = true, bool clearFailHistory = false, int clearAllDelay = 10, bool clearFailFlag = true)
        {
            // Blank labels default to "__FIRST__" and "__LAST__". The start label must appear in
            // StartLabels and the end label in NormalLabels, otherwise a plain Exception is
            // thrown.
            PatternRecordLoad patternRecordLoad = Context.FlowContext.PatternContext.PatternStorageService.GetPatternRecord(patternName);
            if (string.IsNullOrWhiteSpace(startLabel))
            {
                startLabel = "__FIRST__";
            }
            if (string.IsNullOrWhiteSpace(endLabel))
            {
                endLabel = "__LAST__";
            }
            if (!patternRecordLoad.StartLabels.Contains(startLabel))
            {
                throw new Exception("未找到子pattern 开始label:" + startLabel);
            }
            if (!patternRecordLoad.NormalLabels.Contains(endLabel))
            {
                throw new Exception("未找到子pattern 结束label:" + endLabel);
            }
            // Builds a derived name and bursts it as a pattern. For example, pattern "P" with
            // blank labels gives "P_Child___FIRST_____LAST__".
            var childPatternName = patternRecordLoad.PatternName + "_Child_" + startLabel + "_" + endLabel;
            return Burst(childPatternName, signalNames, failHistoryDepth, haltWait, clearFailHistory, clearAllDelay, clearFailFlag);
        }


        
        /// <summary>
        /// 启动pattern 并判断测试结果，注意 会将pattern运行至end或halt
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="signalNames"></param>
        /// <returns></returns>
        public Dictionary<int, bool> Burst(string patternName, List<string> signalNames)
        {
            // Uses the default depth of 1, so error memory is read. A site listed in both
            // PassSites and FailSites ends up false, because the fail loop runs second and
            // overwrites the entry.
            var result = Burst(patternName, signalNames.ToArray());
            Dictionary<int, bool> res = new Dictionary<int, bool>();
            foreach (var site in result.PassSites)
            {
                res[site] = true;
            }
            foreach (var site in result.FailSites)
            {
                res[site] = false;
            }

            return res;
        }

        #endregion

        #region Read
        public Dictionary<string, byte[]> ReadRAMMemory(IFlowRunnerContext context, string patternName)
        {
            // Only the pattern name is passed on; the context argument is not used.
            return CommandFactory.RAMCommand.ReadRAMMemory(patternName);
        }

        public Result GetPatternResult(string patternName,string pinName,uint testNo, int grabErrorCount = 1, bool isUpdateSiteResult = true,bool readLinesFlag=true)
        {
            // The test number selects the binning info that is handed to the error-memory read
            // along with the site-update and line-read flags.
            var binningInfo = Context.BinHandler.GetBinningByTestNo(testNo);
            return CommandFactory.ReadCommand.ReadErrorMemory(patternName, new string[] { pinName }, grabErrorCount, isUpdateSiteResult, readLinesFlag, binningInfo);

        }

        public List<SiteInfo> MeasureFrequency(string[] pinNames, uint frequencyOffset, double t, bool judge, uint testNo, FrequencyRange frequencyRange = FrequencyRange.Range_6000MHZ)
        {
            // Passed through unchanged; the frequency range defaults to Range_6000MHZ.
            return CommandFactory.ReadCommand.MeasureFrequency(pinNames, frequencyOffset, t, judge, testNo, frequencyRange);
        }
        /// <summary>
        /// 自动抓取pinNames pin所有fail cycle pattern(deprecated )
        /// </summary>
        /// <param name="patternName">需要执行的pattern 名称</param>
        /// <param name="pinNames">抓取cycle的pin 列表</param>
        /// <param name="opcode">对应的opcode值，用于判断</param>
        /// <returns>返回抓到的cycle，null表示没有抓到对应的cycle(null 不能判断true，false)</returns>
        [Obsolete]
        public List<CaptureResult> CaptureFailedCycle(string patternName, string[] pinNames, OpCode opcode)
        {
            // Results from all pins are merged into one list. A pin whose capture returns null
            // contributes nothing.
            List<CaptureResult> captureResult = new List<CaptureResult>();

            foreach (var pinName in pinNames)
            {
                List<CaptureResult> captureResult1 = CommandFactory.ReadCommand.CatchBitValue(patternName, pinName, opcode.ToString());

                if (captureResult1 != null)
                {
                    captureResult.AddRange(captureResult1);
                }
            }

            // If no pin captured anything, null is returned and capture memory is left as it is.
            // Capture memory is cleared only after a non-empty result.
            if (captureResult.Count == 0)
            {
                return null;
            }
            CommandFactory.ReadCommand.ClearCaptureMemory();
            return captureResult;
        }

        public DigCapResult DigCap(string patternName)
        {
            // The cast to byte[] selects the DigCap overload that takes a byte array, passing null
            // for it.
            return CommandFactory.ReadCommand.DigCap(patternName, (byte[])null);
        }

        public DigCapResult DigCap(string patternName, string startLabel, string endLabel)
        {
            // Label-bounded capture, resolved through the same byte[] cast as the single-name
            // overload.
            return CommandFactory.ReadCommand.DigCap(patternName, startLabel, endLabel, (byte[])null);
        }
        #endregion
        public double GetPatternExecutionTime(string actimingName, string patternName)
        {
            // Execution time for the pattern under an AC timing looked up by name. The next
            // overload takes the timing info object directly.
            return executionCommand.GetExecutionTime(actimingName, patternName);
        }

        public double GetPatternExecutionTime(Model.ACTiming.ACTimingInfo aCTimingInfo, string patternName)
        {
            return executionCommand.GetExecutionTime(aCTimingInfo, patternName);
        }

        public PatternInfo Clone(string patternName)
        {
            // Looks the pattern up in the flow catalog and returns its Clone result, so the caller
            // receives a separate PatternInfo rather than the catalog's entry.
            PatternInfo patternInfo = Context.FlowCatalog.GetByName<PatternInfo>(patternName);
            if (patternInfo == null)
            {
                throw new KeyNotFoundException("Cannot find pattern: [" + patternName + "]");
            }
            return patternInfo.Clone();
        }


        public void StartPattern(string patternName)
        {
            // Only starts the pattern: no error memory is cleared, no status is waited on and
            // nothing is read back, unlike Burst.
            executionCommand.StartPattern(patternName);
        }

        public void UpdatePatternCache(string patternName, string pinName, int site, int numberLine, char trimValue)
        {
            // The pattern-cache overloads carry no TTR_TRIM check. This one updates a single line
            // with one trim character.
            CommandFactory.TrimCommand.UpdatePatternCache(patternName, pinName, site, numberLine, trimValue);
        }
        public void UpdatePatternCache(string patternName, string pinName, int site, int[] numberLines, char[] trimValues)
        {
            // Pairs numberLines with trimValues by position, and always passes false as the final
            // argument.
            CommandFactory.TrimCommand.UpdatePatternCache(patternName, pinName, site, numberLines, trimValues, false);
        }

        public void UpdatePatternCache(string patternName, string pinName, int site, OpCode opCode, char[] trimValues)
        {
            CommandFactory.TrimCommand.UpdatePatternCache(patternName, pinName, site, opCode, trimValues);
        }

        public void RefreshPatternMemory()
        {
            // Refreshes pattern memory after cache updates, with no TTR_TRIM check.
            CommandFactory.TrimCommand.RefreshPatternMemory();
        }

        #region Compare Trim

        public void ModifyVectorData(string patternName, string pinName, int siteNumber, OpCode opcode, char[] updateValue)
        {
            // Throws only when TTR_TRIM is off and the hardware abstraction version is V16 or
            // later. With an earlier version the compare update proceeds even when TTR_TRIM is
            // off.
            if (!Context.FlowCatalog.Configuration.TTR_TRIM && Context.FlowConfiguration.HardwareAbstractVersion >= Model.HardwareAbstractVersion.V16)
            {
                IxvotorException ixvotorException = new IxvotorException(Level.ERROR, Module.NEXUS_FLOW, "_50008", null);
                logger.Error(ixvotorException);
                throw ixvotorException;
            }
            else
            {
                CommandFactory.TrimCommand.UpdateCompare(patternName, pinName, siteNumber, opcode, updateValue);
            }
        }

        /// <summary>
        /// Unlike the opcode overload, this range form requires TTR_TRIM regardless of hardware
        /// version.
        /// </summary>
        public void ModifyVectorData(string patternName, string pinName, int siteNumber, int startLine, int updateDeep, char[] updateValue)
        {
            if (!Context.FlowCatalog.Configuration.TTR_TRIM)
            {
                IxvotorException ixvotorException = new IxvotorException(Level.ERROR, Module.NEXUS_FLOW, "_50008", null);
                logger.Error(ixvotorException);
                throw ixvotorException;
            }
            else
            {
                CommandFactory.TrimCommand.UpdateCompare(patternName, pinName, siteNumber, startLine, updateDeep, updateValue);
            }
        }

        public void FlushVectorData()
        {
            // Pushes the pending compare edits through RefreshCompare, and only when TTR_TRIM is
            // enabled.
            if (!Context.FlowCatalog.Configuration.TTR_TRIM)
            {
                IxvotorException ixvotorException = new IxvotorException(Level.ERROR, Module.NEXUS_FLOW, "_50008", null);
                logger.Error(ixvotorException);
                throw ixvotorException;
            }
            else
            {
                CommandFactory.TrimCommand.RefreshCompare();
            }
        }
        #endregion

        #region deprecated
        public void StartClockGeneration(double period, params string[] pinNames)
        {
            // The same ClockGeneration call starts generation with true and stops it with false at
            // the given period.
            Context.Pattern.ACTiming.CommandFactory.ClockGeneration(period, pinNames, true);
        }

        public void AbortClockGeneration(double period, params string[] pinNames)
        {
            Context.Pattern.ACTiming.CommandFactory.ClockGeneration(period, pinNames, false);
        }

        public void StartClockGeneration(params string[] pinNames)
        {
            // The overloads without a period do not generate a clock at a chosen rate; they start
            // or stop keep-alive on the pins instead.
            StartKeepAlive(pinNames);
        }

        public void AbortClockGeneration(params string[] pinNames)
        {
            AbortKeepAlive(pinNames);
        }

        public void StartKeepAlive(params string[] pinNames)
        {
            // KeepAlive with true starts it on the pins, and AbortKeepAlive passes false to stop
            // it.
            Context.Pattern.ACTiming.CommandFactory.KeepAlive(pinNames, true);
        }

        public void AbortKeepAlive(params string[] pinNames)
        {
            Context.Pattern.ACTiming.CommandFactory.KeepAlive(pinNames, false);
        }
        #endregion
    }
}
