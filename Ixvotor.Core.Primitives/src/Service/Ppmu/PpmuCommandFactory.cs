/*
 * Builds the byte command sequences for the PPMU hardware from pin names, channel numbers or named
 * catalog entries. Pin names are turned into channel numbers through Context.ChannelMapProvider.
 * Clamp values outside the valid range are moved to a range bound, taken from the validator or
 * from the flow configuration. Hardware then encodes the bytes. Force commands first write mode,
 * range and force onto the channel infos, and most then ask Context.PpmuRegStatusManager for a
 * register flag. A full catalog entry expands to clamp-low, clamp-high and force commands, in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NLog;

using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Primitives.Service.Extension;


namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    /// <summary> PPMU 命令语句对象工厂类 </summary>
    public class PpmuCommandFactory : PpmuCommandFactoryBase
    {
        #region Static    
        private const Int32 DEFAULT_STEP_COUNT = 1;
        private const Double DEFAULT_STEP_VALUE = 0;
        /// <summary>
        /// Used as the delay in nanoseconds for the single-shot force-all command, matching the
        /// default delayNanoSec of the per-channel overloads.
        /// </summary>
        private const Int32 DEFAULT_STEP_DELAY = 1920;
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        /// <summary>
        /// Suffix removed from a mode name before the register status key is built, so a force-all
        /// mode and its per-channel counterpart share one key.
        /// </summary>
        private const String REPLACE_STR = "_all";

        public PpmuCommandFactory(IFlowRunnerContext context, IPpmuHardware hardware)
            : base(context, hardware)
        {

        }
        #region PPMU CLAMP private methods

        /// <summary>
        /// Builds one clamp side for either the named pins or, in a force-all mode, every PPMU
        /// channel. An out-of-range clampValue is replaced by the range bound on the clamped side.
        /// For example, if the range is [-2, 6], a high clamp of 9 becomes 6 and a low clamp of -5
        /// becomes -2.
        /// </summary>
        private List<List<Byte>> GetPPMUClampCmd(String[] pinNames, PpmuMode mode, PpmuIRange iRange, VRange vRange, Double clampValue, bool isClampHigh, bool isOSPinToPin)
        {
            var cmds = new List<List<Byte>>();

            var channelMapProvider = Context.ChannelMapProvider;
            // The valid range depends on both mode and current range, so the same value can be
            // kept in one range and corrected in another.
            var range = Context.FlowCatalog.Validator.GetValidPPMUClampRange(mode, iRange);
            var validClampValue = isClampHigh ? range.Max : range.Min;

            // In force-all mode pinNames is ignored, so the command covers every PPMU channel in
            // the map.
            var channels = (mode.IsForceAll()
                       ? channelMapProvider.GetChannelInfos(AllSignalType.Ppmu, false)
                       : channelMapProvider.GetChannelInfos(pinNames, false)).Select(t => t.No).ToArray();

            if (!range.IsInRange(clampValue)) clampValue = validClampValue;

            // 这里入参是 IsClampHigh，是为了保持和 python 兼容
            var clampCmds = Hardware.GetPpmuClampCmd(channels, mode, iRange, vRange, clampValue, isClampHigh, isOSPinToPin);
            cmds.AddRange(clampCmds);
            return cmds;
        }

        /// <summary>
        /// PPMU 钳位兼容日本存储格式, value + unit 都以字符串方式存储
        /// </summary>
        private List<List<Byte>> GetPPMUClampCmd(String[] pinNames, PpmuMode mode, PpmuIRange iRange, VRange vRange, Double clamp, String clampUnit, bool isClampHigh)
        {
            var clampCmds = new List<List<Byte>>();

            // A missing unit means this clamp side is not set, and an empty list is returned, so
            // no command is produced for that side.
            if (!String.IsNullOrEmpty(clampUnit))
            {
                // Number and unit are joined into one string before parsing, for example clamp 2
                // with unit "mA" gives "2mA". This is the same text form the string-based public
                // overloads take.
                var clampValue = FunctionHandler.ConvertVoltageCurrentStrToDouble(string.Format("{0}{1}", clamp, clampUnit));
                clampCmds = GetPPMUClampCmd(pinNames, mode, iRange, vRange, clampValue, isClampHigh, false);
            }
            return clampCmds;
        }
        #endregion

        /// <summary>
        /// 更新 VI 状态的方法
        /// </summary>
        /// <typeparam name="T">“通道更新参数类型” 支持： <see cref="String[]" /> 和 <see cref="Int32[]" /></typeparam>
        /// <param name="data">“通道更新参数”，支持： <see cref="String[]" /> 和 <see cref="Int32[]" /></param>
        /// <param name="mode">PPMU 模式“ForceI” 或者 “ForceU”</param>
        /// <param name="range">PPMU 模式档位</param>
        /// <param name="force">PPMU 源输出</param>
        /// <returns>更新后的通道信息列表。</returns>
        private List<IOChannelInfo> UpdatePPMUStatus<T>(T data, PpmuMode mode, PpmuIRange range, VRange vRange, Double force)
        {
            var result = new List<IOChannelInfo>();

            if (mode.IsForceAll())
            {
                result = Context.ChannelMapProvider.GetAllChannelInfos().OfType<IOChannelInfo>().ToList();
                result.UpdateModeIRangeVRange(mode, range, vRange, force);
            }
            else
            {
                var pinNames = data as String[];
                if (pinNames != null)
                {
                    result = Context.ChannelMapProvider.GetChannelInfos(pinNames.ToList(), false).OfType<IOChannelInfo>().ToList();
                    result.UpdateModeIRangeVRange(mode, range, vRange, force);
                }
                var channels = data as Int32[];
                if (channels != null)
                {
                    result = Context.ChannelMapProvider.GetChannelInfos(channels, false).OfType<IOChannelInfo>().ToList();
                    result.UpdateModeIRangeVRange(mode, range, vRange, force);
                }
            }
            return result;
        }

        /// <summary>
        /// 正确的的钳位值范围（钳位值超出档位时校正为档位边界值）
        /// </summary>
        private Double GetRightClampRangeValue(PpmuClampMode clampMode, Double clamp)
        {
            var conf = Context.FlowConfiguration;
            // This first assignment is always replaced by one of the two branches below.
            var clampRange = conf.ClampHighVoltageRange;
            var highVoltageMode = conf.HighVoltageMode;

            var unitStr = "A";
            var isHighMode = clampMode.IsClampHighMode();

            if (clampMode == PpmuClampMode.ClampIH || clampMode == PpmuClampMode.ClampIL)
            {
                clampRange = highVoltageMode ? conf.ClampHighVoltageCurrent60mARange : conf.ClampLowVoltageCurrent60mARange;
            }
            else
            {
                unitStr = "V";
                if (highVoltageMode) clampRange = conf.ClampHighVoltageRange;
                else clampRange = conf.ClampLowVoltageRange;
            }

            if (!clampRange.IsInRange(clamp))
            {
                var err = new IxvotorException(Level.WARN, Module.Flow, "_20019", null, new Object[] {
                    clampMode.ToString(),
                    clamp,
                    String.Format("[{0}{1},{2}{3}]", clampRange.Min, unitStr, clampRange.Max, unitStr)
                });
                logger.Warn(err);
                if (!isHighMode) return clampRange.Min;
                else return clampRange.Max;
            }

            return clamp;
        }
        #region PPMU public methods

        /// <inheritdoc />
        /// <remarks>
        /// 鉴于目前所有的情况，这里返回的 List<List<Byte>>，既 ListList 只有 1 列，所以暂时不考虑资源切换的情况，这里可以写的更简单。
        /// </remarks>
        public override List<List<byte>> GetForceCmdsByChannel(Int32[] channels, PpmuMode mode, Double force, PpmuIRange range, VRange vRange, Boolean offset = false, Int32 repeatCount = 1, Int32 delayNanoSec = 1920, Double repeatOffset = 0.0)
        {
            // The result holds exactly one command, the force setting for the given channels.
            List<List<byte>> cmds = new List<List<byte>>();

            //用于解决PPMU外的Controller每次都会调用这个方法导致档位number队列累计的问题
            this.UpdatePPMUStatus(channels, mode, range, vRange, force);
            // Unlike the pin-name and force-all paths, the register flag here is passed as 0x00
            // rather than read from the register status manager.
            List<Byte> ppmuCmd = Hardware.GetPpmuCmd(channels, mode, force, range, vRange, 0.0, 0.0, 0x00, offset, repeatCount, delayNanoSec, repeatOffset);
            cmds.Add(ppmuCmd);

            return cmds;
        }

        /// <inheritdoc />
        public override List<Byte> GetForceCmdByAll(PpmuMode mode, Double force, PpmuIRange range, VRange vRange, Boolean offset = false)
        {
            //用于解决PPMU外的Controller每次都会调用这个方法导致档位number队列累计的问题           
            this.UpdatePPMUStatus<Int32[]>(null, mode, range, vRange, force);
            // Null channels together with mode.IsForceAll() tell the status manager that the flag
            // is for all channels.
            var regFlag = GetPpmuRegFlag(null, mode, range, vRange, force);
            // Fixed to one repeat, with the default delay and a zero repeat offset, so a force-all
            // command never steps.
            List<Byte> result = Hardware.GetPpmuCmd((Int32[])null, mode, force, range, vRange, 0.0, 0.0, regFlag, offset, 1, DEFAULT_STEP_DELAY, DEFAULT_STEP_VALUE);
            return result;
        }


        /// <inheritdoc />
        /// <remarks>
        /// 鉴于目前所有的情况，这里返回的 List<List<Byte>>，既 ListList 只有 1 列，所以暂时不考虑资源切换的情况，这里可以写的更简单。
        /// </remarks>
        public override List<List<byte>> GetForceCmdsByPinName(String[] pinName, PpmuMode mode, Double force, PpmuIRange range, VRange vRange, Boolean offset = false, Int32 repeatCount = 1, Int32 delayNanoSec = 1920, Double repeatOffset = 0.0)
        {
            List<List<byte>> cmds = new List<List<byte>>();

            // Channel numbers come from the status update itself, so the command targets exactly
            // the channels whose state was just recorded. Unknown pin names therefore drop out
            // instead of failing.
            var channels = this.UpdatePPMUStatus(pinName, mode, range, vRange, force).Select(t => t.No).ToArray();
            // The flag must be computed after the status update, because the manager may depend on
            // the state just written.
            var regFlag = GetPpmuRegFlag(channels, mode, range, vRange, force);

            List<Byte> ppmuCmd = Hardware.GetPpmuCmd(channels, mode, force, range, vRange, 0.0, 0.0, regFlag, offset, repeatCount, delayNanoSec, repeatOffset);
            cmds.Add(ppmuCmd);

            return cmds;
        }

        /// <inheritdoc />
        public override List<List<Byte>> GetPpmuCmdsByInfo(PpmuInfo ppmuInfo, Boolean offset)
        {
            var cmds = new List<List<Byte>>();

            var mode = ppmuInfo.Mode;
            var iRange = ppmuInfo.IRange;
            var vRange = ppmuInfo.VRange;
            var force = ppmuInfo.Force;

            // One signal list is shared by both clamp sides and the force, so all three commands
            // address the same pins.
            var signalNames = ppmuInfo.GetSignalNames();

            // The low clamp is emitted before the high clamp, and both come before the force. A
            // side with no unit adds nothing.
            var clampLowCmd = GetPPMUClampCmd(signalNames, mode, iRange, vRange, (Double)ppmuInfo.ClampMin, ppmuInfo.ClampMinUnit, false);
            var clampHighCmd = GetPPMUClampCmd(signalNames, mode, iRange, vRange, (Double)ppmuInfo.ClampMax, ppmuInfo.ClampMaxUnit, true);

            cmds.AddRange(clampLowCmd);
            cmds.AddRange(clampHighCmd);


            // This goes through GetForceCmdsByPinName, so building the commands also updates the
            // channel status and register flag as a side effect.
            var forceCmd = GetForceCmdsByPinName(signalNames, mode, (Double)force, iRange, vRange, offset);

            cmds.AddRange(forceCmd);
            return cmds;
        }

        /// <inheritdoc />
        public override List<List<byte>> GetPpmuCmdsByFunctionName(String ppmu, Boolean offset)
        {
            var ppmuInfo = Context.FlowCatalog.GetByName<PpmuInfo>(ppmu);
            // A missing catalog name fails at once instead of producing an empty command list.
            if (ppmuInfo == null) throw new KeyNotFoundException("Can not find PPMU=" + ppmu);
            return GetPpmuCmdsByInfo(ppmuInfo, offset);
        }

        /// <inheritdoc />
        public override byte GetPpmuRegFlag(Int32[] channels, PpmuMode mode, PpmuIRange range, VRange voltageRange, Double force)
        {
            var isVoltageHighRange = voltageRange == VRange.HighRange ? true : false;
            // The key is the mode name with "_all" removed, then an underscore and the current
            // range. For example, a mode named X_all with range R gives "X_R", the same key as
            // mode X with range R.
            var key = $"{mode.ToString().Replace(REPLACE_STR, "")}_{range}";
            // Force-all is signalled separately, so the manager can tell all-channel requests
            // apart from per-channel ones under the same key.
            return Context.PpmuRegStatusManager.GetPpmuRegFlag(channels, key, force, mode.IsForceAll(), isVoltageHighRange);
        }


        /// <summary> 获得 PPMU Mark 设定的命令语句 </summary>
        public override List<Byte> GetPpmuSettingMarkCmd()
        {
            var stopOnFail = Context.FlowConfiguration.StopOnFail;
            // Failed or NG site channels on the PPMU resource are folded into the mark command
            // together with the stop-on-fail setting.
            var failNGSiteChannel = Context.Judger.GetFailNGSiteChannel(AllSignalType.Ppmu);
            return Hardware.GetPpmuSettingMarkCmd(failNGSiteChannel, stopOnFail);
        }

        /// <inheritdoc />
        public override List<Byte> GetTriggerSettingCmd(String[] pinNames, Int32 averageCount, Int32 delay)
        {
            // Channels are sorted by number before encoding, so the trigger command lists them in
            // ascending order whatever order the pin names came in.
            var channels = this.GetAllStatusChannelInfoByPinNames(pinNames).Select(t => t.No).ToArray();
            return Hardware.GetPpmuTriggerCmd(channels, averageCount, delay);
        }

        /// <inheritdoc />
        public override List<Byte> GetTriggerReadCmd(IFlowRunnerContext context)
        {
            return Hardware.GetPpmuTriggerReadCmd();
        }


        /// <summary> 通过 PinName 获取编序之后的通道信息列表 </summary>
        public override List<IOChannelInfo> GetAllStatusChannelInfoByPinNames(String[] pinNames)
        {
            // Entries that are not IOChannelInfo are dropped, and the rest are sorted by channel
            // number. The other setting methods rely on this order.
            return Context.ChannelMapProvider.GetChannelInfos(pinNames, false).OfType<IOChannelInfo>().OrderBy(t => t.No).ToList();
        }

        /// <inheritdoc />
        public override List<Byte> GetReadAverageCmd(Int32 times, Double intervalTime, Boolean update)
        {
            return Hardware.GetReadAverageCmd(times, intervalTime, update);
        }


        /// <inheritdoc />
        public override List<List<byte>> GetClampCmds(PpmuClampMode clampMode, Double clampValue)
        {
            // The value is corrected, with a warning logged, before encoding, so the hardware only
            // ever receives an in-range clamp.
            clampValue = GetRightClampRangeValue(clampMode, clampValue);
            return Hardware.GetPpmuClampCmd(clampMode, clampValue);
        }



        /// <inheritdoc />
        public override List<Byte> GetStartFigureCollectionCmd(Int32 channel, Int32 sampleCount, Int32 sampleIntervalUs)
        {
            // Figure collection and signal-generator commands are passed straight to the analog
            // PPMU hardware, with no channel mapping or status update.
            return _PpmuAnalogHardware.GetStartFigureCollectionCmd(channel, sampleCount, sampleIntervalUs);
        }

        /// <inheritdoc />
        public override List<byte> GetFigureCollectionStatisticCmd(Int32 channel)
        {
            return _PpmuAnalogHardware.GetFigureCollectionStatisticCmd(channel);
        }

        /// <inheritdoc />
        public override List<Byte> GetFigureCollectionValueCmd(Int32 channel, Int32 groupId)
        {
            return _PpmuAnalogHardware.GetFigureCollectionValueCmd(channel, groupId);
        }

        /// <inheritdoc />
        public override List<Byte> GetStartSignalGenneratorConfigCmd(SignalType signalType, double frequency, double amplitude, Double offset, Double dutyRatio, int channel)
        {
            return _PpmuAnalogHardware.GetStartSignalGenneratorConfigCmd(signalType, frequency, amplitude, offset, dutyRatio, channel);
        }

        /// <inheritdoc />
        public override List<Byte> GetStopSignalGenneratorCmd(Int32 channel)
        {
            return _PpmuAnalogHardware.GetStopSignalGenneratorCmd(channel);
        }


        /// <inheritdoc />
        public override List<Byte> GetPPMUReadAnalogCmd(Int32[] channels, Int32 readTimes, Int32 readInterval, MeasureType measureType, Int32 readGroup = 0)
        {
            return Hardware.GetPPMUReadAnalogCmd(channels, readTimes, readInterval, measureType, readGroup);
        }

        /// <inheritdoc />
        public override List<byte> GetPinToPinPpmuSettingCmd(Int32[] channels, PpmuMode ppmuMode, PpmuIRange ppmuRange, Double value, Double delayUs)
        {
            return this.Hardware.GetPinToPinPpmuSettingCmd(channels, ppmuMode, value, ppmuRange, delayUs);
        }

        /// <inheritdoc />
        public override List<List<byte>> GetPPMUClampCmd(string[] pinNames, PpmuMode mode, PpmuIRange iRange, VRange vRange, String clampH, String clampL)
        {
            var cmds = new List<List<byte>>();
            if (clampL != String.Empty && clampL != "NA")
            {
                Double? clampValue = FunctionHandler.ConvertVoltageCurrentStrToDouble(clampL);
                var clampCmds = GetPPMUClampCmd(pinNames, mode, iRange, vRange, (Double)clampValue, false, false);
                cmds.AddRange(clampCmds);
            }
            if (clampH != String.Empty && clampH != "NA")
            {
                Double? clampValue = FunctionHandler.ConvertVoltageCurrentStrToDouble(clampH);
                var clampCmds = GetPPMUClampCmd(pinNames, mode, iRange, vRange, (Double)clampValue, true, false);
                cmds.AddRange(clampCmds);
            }
            return cmds;
        }

        /// <summary>
        /// Same as GetPPMUClampCmd, but each side is encoded with the open/short pin-to-pin flag
        /// set.
        /// </summary>
        public override List<List<byte>> GetPPMUOSPinToPinClampCmd(string[] pinNames, PpmuMode mode, PpmuIRange iRange, VRange vRange, string clampH, string clampL)
        {
            var cmds = new List<List<byte>>();
            if (clampL != String.Empty && clampL != "NA")
            {
                Double? clampValue = FunctionHandler.ConvertVoltageCurrentStrToDouble(clampL);
                var clampCmds = GetPPMUClampCmd(pinNames, mode, iRange, vRange, (Double)clampValue, false, true);
                cmds.AddRange(clampCmds);
            }
            if (clampH != String.Empty && clampH != "NA")
            {
                Double? clampValue = FunctionHandler.ConvertVoltageCurrentStrToDouble(clampH);
                var clampCmds = GetPPMUClampCmd(pinNames, mode, iRange, vRange, (Double)clampValue, true, true);
                cmds.AddRange(clampCmds);
            }
            return cmds;
        }

        /// <inheritdoc />
        public override List<Byte> GetPPMUReadCmd()
        {
            return Hardware.GetPPMUReadCmd();
        }

        /// <inheritdoc />
        public override List<List<byte>> GetArmForceOffsetParaCmd()
        {
            var cmds = new List<List<byte>>();
            // The offset settings are only read when the configuration is the concrete
            // FlowConfiguration type. Otherwise the list is empty.
            var conf = Context.FlowConfiguration as FlowConfiguration;
            if (conf != null)
            {
                // The configured values are narrowed to UInt16 before being encoded.
                var ppmuDelayUs = (UInt16)conf.FVMIDelayUs;
                var ppmuAverageTimes = (UInt16)conf.FVMIAvgTimes;
                var ppmuAverageDelay = (UInt16)conf.FVMIAvgDelayUs;
                // A zero delay means no force-offset delay command, so the result can hold zero,
                // one or two commands.
                if (ppmuDelayUs != 0)
                {
                    cmds.Add(Hardware.GetForceOffsetConfigCmd(ppmuDelayUs));
                }
                // The averaged read setting needs both a count and a delay. If either is zero,
                // that command is left out.
                if (ppmuAverageTimes != 0 && ppmuAverageDelay != 0)
                {
                    cmds.Add(Hardware.GetForceOffsetReadConfigCmd(ppmuAverageTimes, ppmuAverageDelay));
                }
            }
            return cmds;
        }




        /// <summary> 获得 PPMU 设定的命令语句 </summary>
        public override List<Byte> GetPPMUSettingCmd(string[] pinNames, PpmuMode mode, double force, PpmuIRange range, VRange vRange,
            double delayUs, TestMode testMode, Double otherPinVoltage)
        {
            // Channels are grouped by pin name, so a pin mapped to several channels becomes one
            // inner list. Each inner list keeps the ascending channel order from
            // GetAllStatusChannelInfoByPinNames.
            var channels = GetAllStatusChannelInfoByPinNames(pinNames).GroupBy(t => t.Name)
                    .Select(t => t.Select(o => o.No).ToList()).ToList();
            return Hardware.GetPPMUSettingCmd(channels, mode, force, range, vRange, delayUs, testMode, otherPinVoltage);
        }

        /// <summary> 获得 PPMU 设定的命令语句 </summary>
        public override List<Byte> GetPpmuSettingCmd(String[] pinNames, PpmuMode mode, Double force, PpmuIRange range, Double delayUs)
        {
            // Unlike the force methods, the setting methods do not update channel status or
            // compute a register flag.
            var channels = GetAllStatusChannelInfoByPinNames(pinNames).Select(t => t.No).ToArray();
            return Hardware.GetPpmuSettingCmd(channels, mode, force, range, delayUs);
        }

        /// <summary> 获得 PPMU 设定的命令语句 </summary>
        public override List<byte> GetPpmuSettingCmd(string[] pinNames, PpmuMode mode, double force, PpmuIRange range,
            PpmuSettingMeasureMode measureMode, Double delay)
        {
            var channels = GetAllStatusChannelInfoByPinNames(pinNames).Select(t => t.No).ToArray();
            return Hardware.GetPpmuSettingCmd(channels, mode, force, range, measureMode, delay);
        }
        #endregion
    }
}
