/*
 * Runs a burst on K7 V2 hardware and waits for it to finish. Burst starts the pattern through the
 * base class, then optionally waits with a hardware check-busy command whose timeout scales with
 * the estimated execution time, reads error memory, and optionally clears it. When no errors are
 * requested, nothing after the start runs. A second wait path polls a K7 configuration register a
 * fixed number of times until every K7 reports a zero status byte. On timeout, that path either
 * throws or sends a K7 reset, depending on the logging level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Common;

namespace Ixvotor.Core.Primitives.Service.Pattern.Execution
{
    public sealed class ExecutionCommandK7V2 : ExecutionCommandBase, IExecutionCommand
    {
        /// <summary>
        /// Assigned the same context as the base class fields.
        /// </summary>
        private IFlowRunnerContext FlowRunnerContext;

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public ExecutionCommandK7V2(IFlowRunnerContext context)
              : base(context)
        {
            FlowRunnerContext = context;
        }

        public Ixvotor.Core.Model.Pattern.Result Burst(string patternName, string[] signalNames, int grabErrorCount = 1, bool checkPattern = true, bool clearFailCycle = false)
        {
            Model.Pattern.Result result = new Model.Pattern.Result();
            StartPattern(patternName);
            // With grabErrorCount of 0 or less, the empty Result is returned without any status
            // check or error-memory read.
            if (grabErrorCount > 0)
            {
                if (checkPattern)
                {
                    CheckPatternStatus(patternName);
                }
                // Error memory is read only after the optional status check, so it reflects the
                // completed run when checkPattern is true.
                result = FlowRunnerContext.Pattern.CommandFactory.ReadCommand.ReadErrorMemory(patternName, signalNames, grabErrorCount, true, true);
                if (clearFailCycle)
                {
                    ClearAllErrorMemory();
                }
            }
            return result;
        }

        public void CheckPatternStatus()
        {
            int timeOut = FlowRunnerContext.FlowConfiguration.CheckBusyTimeout;
            int delay = FlowRunnerContext.FlowConfiguration.CheckCrcDelayTime;
            // CheckBusyTimeout is used here as a poll count, not milliseconds, and
            // CheckCrcDelayTime is the wait before each poll.
            GetPatternStatus(K7Type.K7U1, RegListType.InstructionConfig, timeOut, delay);
        }

        public void CheckPatternStatus(string patternName)
        {
            List<string> pinNames = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetPinNameFromPatternName(patternName);
            // The period comes from the first channel whose name is one of the pattern's pins; if
            // no channel matches, _10112 is thrown with the pin list.
            ChannelInfo model = FlowRunnerContext.ChannelMapProvider.GetAllChannelInfos().Where(t => pinNames.Contains(t.Name)).FirstOrDefault();

            if (model != null)
            {
                double period = (model as IOChannelInfo).ACTimingStatusInfo.Period;
                // Wraps the channel's period in a temporary ACTimingInfo so the base estimate can
                // be reused without a catalog name.
                ACTimingInfo aCTimingInfo = new ACTimingInfo()
                {
                    Period = new Expressionable<double>(period)
                };

                double executionTime = GetExecutionTime(aCTimingInfo, patternName); // ms
                double gain = FlowRunnerContext.FlowConfiguration.CheckBusyTimeGain;
                // Rounds up twice. For example, an execution time of 12.3 ms with a gain of 1.5
                // gives 13 × 1.5 = 19.5, which becomes a 20 ms timeout.
                double checkBusyTimeout = Math.Ceiling(executionTime) * gain;
                checkBusyTimeout = Math.Ceiling(checkBusyTimeout);// ms

                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Pattern Burst CheckBusy Timeout={checkBusyTimeout}(ms) pattern executionTime={executionTime}  CheckBusyTimeGain={gain} patternName={patternName} Period={period}");
                }


                //Send check busy cmd
                List<byte> cmd = FlowRunnerContext.System.CommandFactory.GetSystemCheckBusyCmd((int)checkBusyTimeout);

                //Check Pattern status
                byte[] data = FlowRunnerContext.System.CommandFactory.SendCheckBusyCmd(checkBusyTimeout, cmd.ToArray());

                // Only a two-byte reply whose first byte is the timeout flag is fatal (_10110),
                // and the reply is logged in hex. Any other reply is treated as finished.
                if (data.Length == ExecutionCommandBase.BURST_CHECK_BUSY_DADA_LENGTH && data[0] == ExecutionCommandBase.PATTERN_EXCUTE_TIMEOUT_FLAG)
                {
                    IxvotorException ixvotorException = new IxvotorException(Level.FATAL, Module.PATTERN, "_10110", null, patternName, period, HexHelper.ByteToHexStr(data, true));
                    logger.Error(ixvotorException);
                    throw ixvotorException;
                }
            }
            else
            {
                IxvotorException ixvotorException = new IxvotorException(Level.FATAL, Module.PATTERN, "_10112", null, string.Join(",", pinNames));
                logger.Error(ixvotorException);
                throw ixvotorException;
            }
        }

        private void GetPatternStatus(K7Type k7Type, RegListType regListType, int timeOut, int delay, bool writeEnable = false)
        {
            int k7Count = FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT;
            // On Ltx hardware only the first K7's status is checked.
            if (FlowRunnerContext.FlowConfiguration.HardwareAbstractVersion == HardwareAbstractVersion.Ltx)
            {
                k7Count = 1;
            }

            string type = "";
            byte[] resetInstruction = new byte[] { };

            //Check ADDR_K7U1_CFG
            byte[] data = new Hardware.Implementation.PatternHardware(PatternVersion.Fpga_V2).GetCfgBytes(writeEnable, k7Type, regListType);
            data[1] = 0xB2;
            resetInstruction = DefaultCmd.Rst_K7V2;
            byte[] ack = null;
            var c = FlowRunnerContext.Communicator;
            // Each pass waits first and then sends, so the worst case is about timeOut × delay;
            // for example, 100 polls at 10 ms is about 1 s plus send time.
            for (int i = 0; i < timeOut; i++)
            {
                FlowRunnerContext.System.Delay(delay);
                ack = c.Send(data);
                try
                {
                    int runningCountInOk = 0;
                    for (int k = 0; k < k7Count; k++)
                    {
                        // The status byte of K7 k sits at offset 3 + 4k (3, 7, 11, …). The loop
                        // stops early only when every checked K7 reads 0.
                        if (ack[3 + k * 4] == 0)
                        {
                            runningCountInOk++;
                        }
                    }
                    if (runningCountInOk == k7Count)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading the reply, such as a reply too short for the
                    // offsets, is wrapped in _10047.
                    throw new IxvotorException(Level.FATAL, Module.PATTERN, "_10047", ex);
                }
            }

            // Re-evaluates the last reply, so a poll that ended early passes here, and only a poll
            // that ran out of retries reaches the branch below.
            int runningCount2 = 0;
            for (int k = 0; k < k7Count; k++)
            {
                if (ack[3 + k * 4] == 0)
                {
                    runningCount2++;
                }
            }
            if (runningCount2 != k7Count)
            {
                string ip = c.ServerIP.ToString();

                // When debug logging is enabled, a timeout is fatal (_10048). Otherwise it logs a
                // warning, sends Rst_K7V2, and returns normally.
                if (logger.IsDebugEnabled)
                {
                    logger.Error("slot {} ip {} error status {} busy , time out {} count ,delay {} ms , status byte {} {} {} {}\r", FlowRunnerContext.Communicator.SlotNo, ip, type, timeOut, delay, ack[0], ack[1], ack[2], ack[3]);
                    throw new IxvotorException(Level.FATAL, Module.PATTERN, "_10048", null, type.ToString());
                }
                else
                {
                    logger.Warn("slot {} ip {} error status {} busy , time out {} count ,delay {} ms , status byte {} {} {} {}\r", FlowRunnerContext.Communicator.SlotNo, ip, type, timeOut, delay, ack[0], ack[1], ack[2], ack[3]);
                    //reset
                    c.Send(resetInstruction);
                }
            }
        }
    }
}
