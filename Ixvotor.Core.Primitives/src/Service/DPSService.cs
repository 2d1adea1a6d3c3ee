/*
 * Drives device power supply (DPS) channels on a slot. Every operation turns pin names into byte
 * commands through the command factory and sends them over the shared context's communicator.
 * Force, clamp and relay methods only send commands. The measure methods run a read inside
 * StartSlotResourceMultiples, convert the reply with CalcValueByDpsStatusInfo, pass the values to
 * the judger and return all site infos from the channel map. On the 8.x hardware abstraction,
 * HVRelay stores per-channel init values under "DPSGainInitValue", which GainMeasure's current
 * conversion later reads back.
 */
using Ixvotor.Core.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Primitives.Interface;
using Module = Ixvotor.Core.Globalization.Module;
using Ixvotor.Core.Primitives.Management;
using Ixvotor.Core.Primitives.Utils;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Primitives.Service.Dps;
using Ixvotor.Core.Primitives.Service.Extension;
using Ixvotor.Core.Model.LoadBoard;

namespace Ixvotor.Core.Primitives.Service
{
    /// <summary>
    /// DPS，设备电源（一种供应资源）驱动类
    /// </summary>
    public sealed class DPSService : DCServiceBase, IDPS, IService<IDpsCommandFactory, IDpsHardware>
    {
        #region field
        /// <summary>
        /// Defaults shared by CreateBatch and the Force overloads: one step, a step delay of 1920
        /// and a step value of 0.
        /// </summary>
        private const double DEFAULT_STEP_COUNT = 1d;
        private const double DEFAULT_STEP_VALUE = 0;
        private const double DEFAULT_STEP_DELAY = 1920d;
        #endregion

        #region IService 成员
        public IDpsCommandFactory CommandFactory { get; }

        /// <summary>
        /// Taken from the command factory on each access, so the service and its factory always
        /// refer to the same hardware object.
        /// </summary>
        public IDpsHardware Hardware => CommandFactory.Hardware;
        #endregion

        #region IDPS 成员

        /// <summary>
        /// The base class receives the factory's context, so this service and its command factory
        /// use one communicator, judger and configuration.
        /// </summary>
        public DPSService(IDpsCommandFactory commandFactory) : base(commandFactory.Context)
        {
            this.CommandFactory = commandFactory;
        }

        /// <summary>
        /// DpsBatch takes the defaults in the order count, delay, value, which differs from the
        /// order of the Force parameters.
        /// </summary>
        public IDPSBatch CreateBatch() => new DpsBatch(this, DEFAULT_STEP_COUNT, DEFAULT_STEP_DELAY, DEFAULT_STEP_VALUE);

        /// <summary>
        /// 按指定状态切换DPS继电器
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="dpsRelayState"></param>
        public void Relay(string[] pinNames, DpsRelayState dpsRelayState)
        {
            // Only delegates; both names send the same relay commands.
            this.SwitchRelay(pinNames, dpsRelayState);
        }

        public void SwitchRelay(string[] pinNames, DpsRelayState dpsRelayState)
        {
            var cmd = CommandFactory.GetDpsRelayCmdsByPinNames(pinNames, dpsRelayState);
            base.Context.Communicator.Send(cmd);
        }

        [Obsolete]
        public void Force(string[] pinNames, double value, DpsMode mode, DpsIRange range, VRange vRange, string clamp, double waitTime = 0)
        {
            // Forces a single step with the default step delay and no step value, and sends
            // nothing when the factory returns no commands.
            var cmds = CommandFactory.GetForceCmdByPinName(pinNames, mode, value, range, vRange, false, 1, (int)DEFAULT_STEP_DELAY, 0);
            if (cmds.Count != 0)
            {
                base.Context.Communicator.Send(cmds);
            }
        }

        public void Force(string[] pinNames, double startValue, DpsMode mode, DpsIRange range, VRange vRange, double stepCount = 1, double stepDelay = DEFAULT_STEP_DELAY, double stepValue = 0)
        {
            // stepCount and stepDelay are truncated by the int cast, so a stepCount of 2.9 becomes
            // 2 steps.
            var cmds = CommandFactory.GetForceCmdByPinName(pinNames, mode, startValue, range, vRange, false, (int)stepCount, (int)stepDelay, stepValue);
            if (cmds.Count != 0)
            {
                base.Context.Communicator.Send(cmds);
            }
        }

        public void Force(string[] pinNames, double startValue, DpsMode mode, DpsIRange range, VRange vRange, string clampH, string clampL, double stepCount = 1, double stepDelay = DEFAULT_STEP_DELAY, double stepValue = 0)
        {
            // Builds one ordered command list: clamp limits first, then relay switching for the
            // mode and range, then an optional flow delay, then the force commands, all sent in a
            // single Send.
            var clampCmds = this.CommandFactory.GetClampCmdsByPinName(pinNames, mode, range, vRange, clampH, clampL);
            var switchCmds = this.CommandFactory.GetDpsRelayCmdsByPinNames(pinNames, mode, range);
            clampCmds.AddRange(switchCmds);
            var cmds = CommandFactory.GetForceCmdByPinName(pinNames, mode, startValue, range, vRange, false, (int)stepCount, (int)stepDelay, stepValue);
            // A configured delay of 0 adds no delay command, so the force commands follow the
            // relay switching directly.
            var delayUs = Context.FlowCatalog.Configuration.DPSForceSwicthRelayDelayUs;

            if (delayUs != 0)
            {
                clampCmds.Add(DefaultCmd.FlowDelay(delayUs).ToList());
            }

            // Even when there are no force commands, the clamp and relay commands are still sent.
            if (cmds.Count != 0)
            {
                clampCmds.AddRange(cmds);
            }

            base.Context.Communicator.Send(clampCmds);
        }

        public List<SiteInfo> Measure(string[] pinNames, bool judge, uint testNo, int stepCount = 1, double intervalTime = 0)
        {
            // Resolves the binning for the test number, then uses the BinningInfo overload.
            var binningInfo = base.Context.BinHandler.GetBinningByTestNo(testNo);
            return this.Measure(pinNames, judge, binningInfo, stepCount, intervalTime);
        }

        public List<SiteInfo> Measure(string[] pinNames, bool judge, BinningInfo binning, int stepCount = 1, double intervalTime = 0)
        {
            // Measured-pin state in the judger is reset before the slot resources are started and
            // the callback runs.
            base.Context.Judger.InitMeasurePin();
            this.StartSlotResourceMultiples();
            var channelInfos = this.GetChannelInfoByNames<SupplyChannelInfo>(pinNames);
            this.StartSlotResourceMultiples(channelInfos, judge, () =>
            {
                // Every pin's raw value is converted with the mode and ranges of the first
                // resolved channel only.
                var dpsChannelInfo = channelInfos.FirstOrDefault();
                var datas = new double[0];
                // A step count of 1 uses the plain DpsRead command. Any other count asks the
                // hardware for an average over stepCount samples spaced by intervalTime.
                if (stepCount == 1)
                {
                    var data = base.Context.Communicator.Send(DefaultCmd.DpsRead);
                    datas = CalcValueByDpsStatusInfo(data, dpsChannelInfo.DPSStatusInfo);
                }
                else
                {
                    var cmd = this.CommandFactory.GetReadAverageCmd(stepCount, intervalTime);
                    var calcData = base.Context.Communicator.Send(cmd);
                    datas = CalcValueByDpsStatusInfo(calcData, dpsChannelInfo.DPSStatusInfo);
                }
                base.Context.Judger.UpdateChannelResult(datas, channelInfos);
                // Results are always stored on the channels, but they are judged against the
                // binning only when judge is true.
                if (judge) base.Context.Judger.JudgeMeasure(channelInfos, binning);
            });
            return Context.ChannelMapProvider.GetAllSiteInfos();
        }

        public List<SiteInfo> Measure(string[] pinNames, int numberOfSamples, int intervalTimeUs, JudgeType judgeType, MeasureType measureType, BinningInfo binning)
        {
            base.Context.Judger.InitMeasurePin();
            this.StartSlotResourceMultiples();
            var channelInfos = this.GetChannelInfoByNames<SupplyChannelInfo>(pinNames);
            // Judging is enabled for every judge type except NoJudge.
            this.StartSlotResourceMultiples(channelInfos, judgeType != JudgeType.NoJudge, () =>
            {
                var dpsChannelInfo = channelInfos.FirstOrDefault();
                var pinNumbers = channelInfos.Select(t => t.No).ToArray();
                // The command carries the channel numbers, and the reply is split by the hardware
                // parser into one raw data set per measure type.
                var cmd = this.CommandFactory.GetReadDPSAnalogDataCmd(pinNumbers, numberOfSamples, intervalTimeUs, measureType);
                var data = base.Context.Communicator.Send(cmd);
                var parseRes = this.Hardware.ParserAnalogRawData(data, pinNumbers, measureType);
                for (int measureIndex = 0; measureIndex < parseRes.MeasureType.Count; measureIndex++)
                {
                    var measureData = parseRes.RawData[measureIndex];
                    var type = parseRes.MeasureType[measureIndex];
                    // Every measure type's data is converted with the first channel's mode
                    // settings, so the voltage or current formula chosen depends on that mode and
                    // not on the measure type.
                    var datas = CalcValueByDpsStatusInfo(measureData, dpsChannelInfo.DPSStatusInfo);
                    base.Context.Judger.UpdateChannelResult(datas, channelInfos, type);
                }
                // After all types are stored, each channel's final result is chosen from its
                // per-type values according to judgeType.
                channelInfos.OfType<ChannelInfo>().ToList().SetResultByMeasureType(judgeType);
                if (judgeType != JudgeType.NoJudge) base.Context.Judger.JudgeMeasure(channelInfos, binning);
            });

            return Context.ChannelMapProvider.GetAllSiteInfos();
        }

        public void SetClamp(string[] pinNames, DpsMode mode, DpsIRange range, VRange vRange, string clampH, string clampL)
        {
            var cmds = this.CommandFactory.GetClampCmdsByPinName(pinNames, mode, range, vRange, clampH, clampL);
            base.Context.Communicator.Send(cmds);
        }

        public double[] ReadTemperature()
        {
            // Sends the fixed temperature read command, decodes the reply into one value per
            // sensor, and logs the formatted text through a delegate.
            var cmd = DefaultCmd.ReadDpsTemperature;
            var data = base.Context.Communicator.Send(cmd);
            var temps = TemperatureUtils.GetTemperature(data);
            base.Context.Log.LogRawText(() => TemperatureUtils.GetDpsTemperatureString(temps));
            return temps;
        }

        /// <summary>
        /// 根据名称返回一个新的DPS对象
        /// </summary>
        /// <param name="dpsName">需要克隆的DPS名称</param>
        /// <returns></returns>
        public DpsInfo Clone(string dpsName)
        {
            // A name missing from the flow catalog throws KeyNotFoundException instead of
            // returning null.
            var dps = Context.FlowCatalog.GetByName<DpsInfo>(dpsName);
            if (dps == null) throw new KeyNotFoundException($"Cannot find DPS [{dpsName}]");
            return dps.Clone();
        }

        #endregion

        #region HVRelay
        /// <summary>
        /// Does something only on the 8.x hardware abstraction. It forces channel pairs 1/2 and 3/4
        /// to zero, reads averaged values, and stores them as the gain init values that
        /// CalcValueByDpsStatusInfo uses for gain current measurements.
        /// </summary>
        public void HVRelay(string[] pinNames, int numberOfSamples = 10, int intervalTimeUs = 20, bool isSwicthToOpen = true, int delayMs = 1)
        {
            //硬件平台版本为8.x时特殊处理,版本为9.x时不在此处理
            if (Context.FlowConfiguration.HardwareAbstractVersion == HardwareAbstractVersion._8_X)
            {
                int[] pinNos = Context.ChannelMapProvider.GetChannelInfos(pinNames).Select(t => t.No).ToArray();
                // Takes any previously stored gain init values out of the manager. They are
                // patched below and written back with Update at the end.
                var initData = Context.AllPinInitDataManager.TryRemove("DPSGainInitValue");
                int[] pin1Nos = { 1 };
                int[] pin2Nos = { 2 };

                int[] pin3Nos = { 3 };
                int[] pin4Nos = { 4 };

                var cmds = new List<List<byte>>();
                var cmdFactory = Context.DPS.CommandFactory;
                // delayMs is multiplied by 1000, matching the microsecond value FlowDelay receives
                // in Force. For example, a delayMs of 1 gives a delay of 1000.
                var delayCmd = DefaultCmd.FlowDelay(delayMs * 1000).ToList();
                var loadRelayService = Context.System.LoadBoardRelay;
                var relayCmdFactory = loadRelayService.CommandFactory;

                // One averaged-read command is built once and reused for both channel pairs.
                var readValueZeroCmd = cmdFactory.GetReadAverageCmd(numberOfSamples, intervalTimeUs).ToArray();
                // A null pinNames runs both pairs. Otherwise a pair runs when channel 1 or channel
                // 2 is among the resolved pins.
                if (pinNames == null || pinNos.Contains(pin2Nos[0]) || pinNos.Contains(pin1Nos[0]))
                {
                    #region LoadBoard 0 Control
                    var lbcCmds = relayCmdFactory.GetLoadBoardRelayCmd(LoadBoardRelayMode.Open, new int[] { 7 });
                    // The first channel of the pair is forced to 0 in FV mode and the second to 0
                    // in FI mode, with the flow delay after each force.
                    var channel1DpsCmds = cmdFactory.GetForceCmdByChannel(pin1Nos, DpsMode.FV, 0, DpsIRange._15_MA, VRange.V10, false);
                    var channel2DpsCmds = cmdFactory.GetForceCmdByChannel(pin2Nos, DpsMode.FI, 0, DpsIRange._15_MA, VRange.V10, false);
                    cmds.Add(lbcCmds);
                    cmds.AddRange(channel1DpsCmds);
                    cmds.Add(delayCmd);
                    cmds.AddRange(channel2DpsCmds);
                    cmds.Add(delayCmd);
                    Context.Communicator.Send(cmds);
                    var temp = ReadBackDataCalculator.CalcInitValue(Context.Communicator.Send(readValueZeroCmd));
                    // When earlier values exist, only channel 2's entry (index 1) is replaced.
                    // Otherwise the whole freshly read array becomes the init data.
                    if (initData != null)
                    {
                        initData[pin2Nos[0] - 1] = temp[pin2Nos[0] - 1];
                    }
                    else
                    {
                        initData = temp;
                    }
                    #endregion
                }

                if (pinNames == null || pinNos.Contains(pin4Nos[0]) || pinNos.Contains(pin3Nos[0]))
                {
                    #region LoadBoard 1 Control
                    // The command list is reused, so it is cleared before the 3/4 pair is built.
                    cmds.Clear();
                    var lbcCmds = relayCmdFactory.GetLoadBoardRelayCmd(LoadBoardRelayMode.Open, new int[] { 3 });
                    var channel3DpsCmds = cmdFactory.GetForceCmdByChannel(pin3Nos, DpsMode.FV, 0, DpsIRange._15_MA, VRange.V10, false);
                    var channel4DpsCmds = cmdFactory.GetForceCmdByChannel(pin4Nos, DpsMode.FI, 0, DpsIRange._15_MA, VRange.V10, false);
                    cmds.Add(lbcCmds);
                    cmds.AddRange(channel3DpsCmds);
                    cmds.Add(delayCmd);
                    cmds.AddRange(channel4DpsCmds);
                    cmds.Add(delayCmd);
                    Context.Communicator.Send(cmds);
                    var temp = ReadBackDataCalculator.CalcInitValue(Context.Communicator.Send(readValueZeroCmd));
                    if (initData != null)
                    {
                        // Only channel 4's entry (index 3) is replaced here, keeping any value
                        // already read for channel 2.
                        initData[pin4Nos[0] - 1] = temp[pin4Nos[0] - 1];
                    }
                    else
                    {
                        initData = temp;
                    }
                    #endregion
                }

                // Closes the load board relays after measuring, unless the caller asks to keep
                // them open.
                if (isSwicthToOpen)
                {
                    var cmd = relayCmdFactory.GetLoadBoardRelayCmd(LoadBoardRelayMode.Close);
                    Context.Communicator.Send(cmd);
                }
                Context.AllPinInitDataManager.Update("DPSGainInitValue", initData);
                // The dump is built only when debug logging is on, with one line per channel
                // numbered from 1.
                if (logger.IsDebugEnabled)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine("DPSGainInitValue").Append(":");
                    for (int i = 0; i < initData.Length; i++)
                    {
                        stringBuilder.AppendLine($"channel={i + 1},value={initData[i]}");
                    }
                    string content = stringBuilder.ToString();
                    logger.Debug(content);
                }
            }
        }
        #endregion

        #region Gain
        public void GainForce(string[] pinNames, double force, DpsMode mode, HIRange iRange, HVRange vRange)
        {
            // Uses the default step count and delay. Each command is sent with its own Send call
            // instead of as one batch.
            var cmds = CommandFactory.GetForceCmdByPinNameGain(pinNames, mode, force, iRange, vRange, false, (int)DEFAULT_STEP_COUNT, (int)DEFAULT_STEP_DELAY, 0);
            if (cmds.Count != 0)
            {
                foreach (var cmd in cmds)
                {
                    Context.Communicator.Send(cmd);
                }
            }
        }

        public List<SiteInfo> GainMeasure(string[] pinNames, bool judge, BinningInfo binning, int numberOfSamples = 1, double intervalTimeUs = 0)
        {
            base.Context.Judger.InitMeasurePin();
            var channelInfos = this.GetChannelInfoByNames<SupplyChannelInfo>(pinNames);
            this.StartSlotResourceMultiples();
            // Always uses an averaged read and converts in gain mode, which switches to the gain
            // current formula and applies SwapGainMeasureValues.
            this.StartSlotResourceMultiples(channelInfos, judge, () =>
            {
                var dpsChannelInfo = channelInfos.FirstOrDefault();
                var cmd = this.CommandFactory.GetReadAverageCmd(numberOfSamples, intervalTimeUs);
                var data = base.Context.Communicator.Send(cmd);
                var datas = CalcValueByDpsStatusInfo(data, dpsChannelInfo.DPSStatusInfo, true);
                base.Context.Judger.UpdateChannelResult(datas, channelInfos);
                if (judge) base.Context.Judger.JudgeMeasure(channelInfos, binning);
            });

            return Context.ChannelMapProvider.GetAllSiteInfos();
        }
        #endregion
        #region private
        /// <summary>
        /// Copies each odd-index value onto the even index before it and leaves odd indexes
        /// unchanged. For example, [a,b,c,d] becomes [b,b,d,d], and [a,b,c] becomes [b,b,c].
        /// </summary>
        private void SwapGainMeasureValues(List<double> values)
        {
            for (int i = 0; i < values.Count - 1; i++)
            {
                if (((i + 1) % 2) == 1)
                {
                    values[i] = values[i + 1];
                }
            }
        }

        /// <summary>
        /// Converts a reply with two bytes per channel, high byte first, into one value per
        /// channel. It uses a per-channel init value and the mode and ranges in dpsStatusInfo, then
        /// applies a DC gain and offset when one is stored.
        /// </summary>
        private double[] CalcValueByDpsStatusInfo(byte[] data, DPSStatusInfo dpsStatusInfo, bool isGainMode = false)
        {
            try
            {
                bool isHardwareAbstractVersion_8_x = Context.FlowConfiguration.HardwareAbstractVersion == HardwareAbstractVersion._8_X;
                var allPinInitDataMgr = Context.AllPinInitDataManager;
                var offsetMgr = Context.OffsetManager;
                DpsMode mode = dpsStatusInfo.DpsMode;
                DpsIRange iRange = dpsStatusInfo.DpsRange;
                VRange vRange = dpsStatusInfo.VRange;
                var resistance = iRange.GetResistanceValue(Context.FlowContext.FlowConfiguration.BurninDps60MaResistance);
                // Init values are looked up per mode, current range and voltage range and indexed
                // by channel. A null result makes every channel use the 22412 fallback.
                var allPinInitDatas = allPinInitDataMgr.Get(mode, iRange, vRange);

                var dcOffsetInfos = offsetMgr.GetDCOffsetInfos(mode, iRange, vRange);
                var irOffsetInfo = offsetMgr.GetIROffset(AllSignalType.Supply);

                int dcOffsetInfosLength = dcOffsetInfos.Length;
                var datas = new List<double>();
                var dbgInfo = new StringPrint(new StringBuilder());
                var initVoltage_22_4_12_Volage = 22412;  //使用22.412初识电源避免减出现负数
                // On 8.x, current measurements in gain mode use the values HVRelay stored instead
                // of the per-range table.
                if (isGainMode && isHardwareAbstractVersion_8_x && !mode.IsMeasureVoltage())
                {
                    allPinInitDatas = allPinInitDataMgr.Get("DPSGainInitValue");
                }
                dbgInfo.AppendLine(() => $"Slot={Context.SlotNo} DPS Measure Result:");
                dbgInfo.AppendLine(() => $"DpsMode={mode} DpsIRange={iRange} VRange={vRange} Force={dpsStatusInfo.Force}");
                // pinNo advances by two bytes per channel, so pinNo/2 and dcOffsetIndex both give
                // the channel index. For example, an 8-byte reply yields 4 channels.
                for (int pinNo = 0, dcOffsetIndex = 0; pinNo < data.Length; pinNo += 2, dcOffsetIndex++)
                {
                    var initValue = allPinInitDatas == null ? initVoltage_22_4_12_Volage : allPinInitDatas[pinNo / 2];
                    var highByte = data[pinNo];
                    var lowByte = data[pinNo + 1];
                    double tempValue = 0d;
                    if (mode.IsMeasureVoltage())
                    {
                        // The V3Voltage range has its own high-precision formula, and all other
                        // voltage ranges share CalcVoltage.
                        if (vRange == VRange.V3Voltage)
                        {
                            tempValue = ReadBackDataCalculator.CalcHighPrecisionVoltage(highByte, lowByte, initValue);
                        }
                        else
                        {
                            tempValue = ReadBackDataCalculator.CalcVoltage(highByte, lowByte, initValue);
                        }
                        dbgInfo.AppendLine(() => $"{vRange.ToString()} CalcVoltage:Channel={dcOffsetIndex + 1} HighByte={highByte.ToString("X")} " +
                        $"LowByte={lowByte.ToString("X")} InitValue={initValue} Voltage={tempValue}");
                    }
                    else
                    {
                        // The gain current formula takes no resistance. The normal one uses the
                        // resistance derived from the current range and the configured
                        // BurninDps60MaResistance.
                        if (isGainMode)
                        {
                            tempValue = ReadBackDataCalculator.CalcCurrentGain(highByte, lowByte, initValue);
                        }
                        else
                        {
                            tempValue = ReadBackDataCalculator.CalcCurrent(highByte, lowByte, initValue, resistance);
                        }
                        dbgInfo.AppendLine(() => $"{vRange.ToString()} CalcCurrent:Channel={dcOffsetIndex + 1} HighByte={highByte.ToString("X")} LowByte={lowByte.ToString("X")} " +
                                               $"InitValue={initValue} Resistance={resistance} Current={tempValue}");
                    }

                    // The DC correction is skipped entirely when no offsets are stored for this
                    // mode and range combination.
                    if (dcOffsetInfosLength != 0)
                    {
                        var dcOffsetInfo = dcOffsetInfos[dcOffsetIndex];
                        tempValue = ReadBackDataCalculator.GetDCOffsetValue(dcOffsetInfo.Gain, dcOffsetInfo.Offset, tempValue, dbgInfo.GetStringBuilder());
                    }
                    datas.Add(tempValue);
                }
                // Runs after all channels are converted, so the copying works on the final
                // corrected values.
                if(isGainMode)
                {
                    SwapGainMeasureValues(datas);
                }
                dbgInfo.PrintDebug();
                return datas.ToArray();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                // Any failure is logged and rethrown as an IxvotorException with code "_30010",
                // carrying the original exception and the formatted mode.
                throw new IxvotorException(Level.Error, Module.PrimitiveService, "_30010", ex, dpsStatusInfo.DpsMode.Format());
            }
        }
        #endregion
    }
}
