/*
 * Reads back triggered PPMU measurements and turns the raw reply into per-channel voltages or
 * currents. Measure sends the factory's trigger-read command once and cuts the reply into groups
 * of two bytes per IO channel. For each group, CalcTriggerData converts every reading with that
 * channel's init value, applies DC gain/offset and, for FIMV voltage readings, IR correction, then
 * writes the value into a channel list shared across groups. After each group the enabled channels
 * are copied out with their results, so the caller gets one list per group. The other public
 * methods wrap Measure to flatten results, pass them to the judger, or re-correct FIMV readings
 * against reference pins; Setting only sends the trigger setup command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using NLog;

using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Management;
using Ixvotor.Core.Primitives.Utils;

namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    public class PpmuTrigger : ITrigger
    {
        #region Fields

        /// <summary>
        /// Each channel's reading is two bytes, high byte first as the debug text labels them, so
        /// four channels need eight bytes per group.
        /// </summary>
        private const int PER_CHANNEL_BYTE_COUNT = 2;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion Fields

        #region Constructors

        public PpmuTrigger(IPpmuCommandFactory commandFactory)
        {
            this.CommandFactory = commandFactory;
        }

        #endregion Constructors

        #region Properties

        public IPpmuCommandFactory CommandFactory { get; }

        /// <summary>
        /// Taken from the command factory on each access, so the trigger and its factory work on
        /// the same context.
        /// </summary>
        public IFlowRunnerContext Context
        {
            get { return CommandFactory.Context; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// 指定Pin名称和测量模式进行测量
        /// </summary>
        /// <param name="pinNames">测试Pin名称</param>
        /// <param name="ppmuMode">测试模式</param>
        /// <param name="iRange">测试电流格</param>
        /// <param name="vRange">测试电压格</param>
        /// <param name="IROffsetCurrent">IR补偿电流大小(单位:A)</param>
        /// <returns>测量结果(单位:V/A)</returns>
        public List<double[]> MeasureByPinNames(string[] pinNames, PpmuMode ppmuMode, PpmuIRange iRange, VRange vRange, double IROffsetCurrent = 0.0)
        {
            // Each group becomes an array of results in ascending channel-number order, matching
            // the sort done by GetAllStatusChannelInfoByPinNames.
            List<List<IOChannelInfo>> resultInfos = Measure(pinNames, ppmuMode, iRange, vRange, IROffsetCurrent);
            List<double[]> resultInfosList = new List<double[]>();
            foreach (List<IOChannelInfo> items in resultInfos)
            {
                resultInfosList.Add(items.Select(t => t.Result).ToArray());
            }
            return resultInfosList;
        }

        /// <summary>
        /// 指定Pin名称和测量模式进行测量
        /// </summary>
        /// <param name="pinNames">测试Pin名称</param>
        /// <param name="triggerModeRanges">PPMU触发测量数据模式列表对象</param>
        /// <returns>测量结果(单位:V/A)</returns>
        public List<double[]> MeasureByPinNames(string[] pinNames, List<TriggerModeRange> triggerModeRanges)
        {
            // Same flattening as the single-mode overload, but each group was converted with its
            // own mode and range.
            List<List<IOChannelInfo>> resultInfos = Measure(pinNames, triggerModeRanges);
            List<double[]> resultInfosList = new List<double[]>();
            foreach (List<IOChannelInfo> items in resultInfos)
            {
                resultInfosList.Add(items.Select(t => t.Result).ToArray());
            }
            return resultInfosList;
        }

        /// <summary>
        /// 指定Pin名称和测量模式进行测量
        /// </summary>
        /// <param name="pinNames">测试Pin名称</param>
        /// <param name="ppmuMode">测试模式</param>
        /// <param name="iRange">测试电流格</param>
        /// <param name="vRange">测试电压格</param>
        /// <param name="IROffsetCurrent">IR补偿电流大小(单位:A)</param>
        /// <returns>测量结果(单位:V/A)</returns>
        public List<List<IOChannelInfo>> Measure(string[] pinNames, PpmuMode ppmuMode, PpmuIRange iRange, VRange vRange, double IROffsetCurrent = 0.0)
        {
            // IOChannelInfos holds only IO channels sorted by No and is rewritten on every
            // CalcTriggerData pass. enableChannels holds the numbers of every channel of the pins
            // and decides which of those entries are reported.
            List<IOChannelInfo> IOChannelInfos = this.CommandFactory.GetAllStatusChannelInfoByPinNames(pinNames);
            int[] enableChannels = Context.ChannelMapProvider.GetChannelInfos(pinNames, false).Select(t => t.No).ToArray();
            byte[] cmds = this.CommandFactory.GetTriggerReadCmd(Context).ToArray();
            TriggerModeRange triggerModeRange = new TriggerModeRange(ppmuMode, iRange, vRange, IROffsetCurrent);
            // Init values and the current-range resistance stay the same for every group in this
            // overload; initValues is indexed by channel No minus one.
            double[] initValues = Context.AllPinInitDataManager.Get(ppmuMode, iRange, vRange);
            int resistance = iRange.GetResistanceValue();
            // The whole reply arrives from one Send; its length is checked only per group, inside
            // CalcTriggerData.
            byte[] receiveData = Context.Communicator.Send(cmds);
            List<List<byte>> results = DataGroupingByChannelCount(receiveData, IOChannelInfos.Count());
            List<List<IOChannelInfo>> allResultInfos = new List<List<IOChannelInfo>>();
            for (int i = 0; i < results.Count; i++)
            {
                // Each pass overwrites Result on the same IOChannelInfos objects, so this group's
                // values are taken into resultInfos at once. The loop below pairs copies and
                // sources by position.
                CalcTriggerData(IOChannelInfos, results[i].ToArray(), resistance, initValues, triggerModeRange);
                List<IOChannelInfo> enableChannelInfo = IOChannelInfos.Where(t => enableChannels.Contains(t.No)).ToList();
                List<IOChannelInfo> resultInfos = DataHelper.CopyList(enableChannelInfo);
                for (int item = 0; item < enableChannelInfo.Count; item++)
                {
                    resultInfos[item].SetResult(enableChannelInfo[item].Result);
                }
                allResultInfos.Add(resultInfos);
            }
            return allResultInfos;
        }

        /// <summary>
        /// Like the single-mode overload, but each reply group has its own TriggerModeRange, so
        /// init values, resistance and offsets are looked up per group. The number of ranges must
        /// equal the number of groups: with four channels a 16-byte reply gives two groups, and
        /// passing three ranges throws _20007 with both counts.
        /// </summary>
        public List<List<IOChannelInfo>> Measure(string[] pinNames, List<TriggerModeRange> triggerModeRanges)
        {
            List<IOChannelInfo> IOChannelInfos = this.CommandFactory.GetAllStatusChannelInfoByPinNames(pinNames);
            int[] enableChannels = Context.ChannelMapProvider.GetChannelInfos(pinNames, false).Select(t => t.No).ToArray();
            byte[] cmds = this.CommandFactory.GetTriggerReadCmd(Context).ToArray();
            AllPinInitDataManager allPinInitDataManager = Context.AllPinInitDataManager;
            byte[] receiveData = Context.Communicator.Send(cmds);
            List<List<byte>> results = DataGroupingByChannelCount(receiveData, IOChannelInfos.Count());

            if (triggerModeRanges.Count != results.Count)
            {
                throw new IxvotorException(Level.Exception, Module.Runtime, "_20007", null, triggerModeRanges.Count, results.Count);
            }
            List<List<IOChannelInfo>> allResultInfos = new List<List<IOChannelInfo>>();
            for (int i = 0; i < results.Count; i++)
            {
                TriggerModeRange triggerModeRange = triggerModeRanges[i];
                double[] initValues = allPinInitDataManager.Get(triggerModeRange.PpmuMode, triggerModeRange.PpmuIRange, triggerModeRange.VRange);
                int resistance = triggerModeRange.PpmuIRange.GetResistanceValue();
                CalcTriggerData(IOChannelInfos, results[i].ToArray(), resistance, initValues, triggerModeRange);
                // Logs the shared channel list after conversion and the copied list after
                // SetResult, so the two can be compared in the debug log.
                logger.Debug("Before Trigger Copy");
                PrintLog(IOChannelInfos);
                List<IOChannelInfo> enableChannelInfo = IOChannelInfos.Where(t => enableChannels.Contains(t.No)).ToList();
                List<IOChannelInfo> resultInfos = DataHelper.CopyList(enableChannelInfo);
                for (int item = 0; item < enableChannelInfo.Count; item++)
                {
                    resultInfos[item].SetResult(enableChannelInfo[item].Result);
                }
                logger.Debug("After Trigger Copy");
                PrintLog(resultInfos);
                allResultInfos.Add(resultInfos);
            }
            return allResultInfos;
        }

        /// <summary>
        /// 指定Pin名称和测量模式进行测量
        /// </summary>
        /// <param name="pinNames">测试Pin名称</param>
        /// <param name="ppmuMode">测试模式</param>
        /// <param name="iRange">测试电流格</param>
        /// <param name="vRange">测试电压格</param>
        /// <param name="testNo">测试编号</param>
        /// <param name="IROffsetCurrent">IR补偿电流大小(单位:A)</param>
        public void Measure(string[] pinNames, PpmuMode ppmuMode, PpmuIRange iRange, VRange vRange, uint testNo, double IROffsetCurrent = 0.0)
        {
            // Each reply group is written into dstChannelInfos by matching channel No; a channel
            // with no match keeps its earlier result. The judger then updates and judges once per
            // group with the same testNo, so a reply of three groups is judged three times.
            List<List<IOChannelInfo>> channelInfos = Measure(pinNames, ppmuMode, iRange, vRange, IROffsetCurrent);
            List<ChannelInfo> dstChannelInfos = this.Context.ChannelMapProvider.GetChannelInfos(pinNames.ToList(), false);
            foreach (List<IOChannelInfo> channelInfo in channelInfos)
            {
                foreach (ChannelInfo dstChannelInfo in dstChannelInfos)
                {
                    IOChannelInfo srcChannelInfo = channelInfo.FirstOrDefault(t => t.No == dstChannelInfo.No);

                    if (srcChannelInfo != null)
                    {
                        dstChannelInfo.SetResult(srcChannelInfo.Result);
                    }
                }
                Context.Judger.UpdateChannelResult(channelInfo, dstChannelInfos);
                Context.Judger.JudgeMeasure(dstChannelInfos, testNo);
            }
        }

        /// <summary>
        /// 触发读回数据设置
        /// </summary>
        /// <param name="pinNames">Pin名称数组</param>
        /// <param name="averageCount">均值次数</param>
        /// <param name="delayUs">延迟时间(单位:us)</param>
        public void Setting(string[] pinNames, int averageCount, int delayUs)
        {
            // The setup frame is sent in one call, and the bytes returned by Send are not read
            // here.
            List<byte> cmds = CommandFactory.GetTriggerSettingCmd(pinNames, averageCount, delayUs);
            Context.Communicator.Send(cmds.ToArray());
        }

        /// <summary>
        /// Converts one reply group in place. The group must hold exactly two bytes per channel,
        /// otherwise _20008 is thrown; with four channels, a 6-byte tail group fails. Bytes are
        /// taken by list position, while init values and offsets are taken by channel number. For
        /// channels 1, 3, 5, the reading for channel 3 comes from data[2] and data[3] but uses
        /// initValues[2], dCOffsetInfos[2] and iROffsetInfos[2].
        /// </summary>
        private double[] CalcTriggerData(List<IOChannelInfo> channelInfos, byte[] data, int resistance, double[] initValues, TriggerModeRange triggerModeRange)
        {
            if (channelInfos.Count() * PER_CHANNEL_BYTE_COUNT != data.Count())
            {
                throw new IxvotorException(Level.Exception, Module.Runtime, "_20008", null, channelInfos.Count, data.Count());
            }
            List<double> result = new List<double>();
            StringBuilder stringBuilder = new StringBuilder();
            // The heading is built only with debug logging on; the final logger.Debug call still
            // runs and is dropped by NLog when debug is off.
            if (logger.IsDebugEnabled)
            {
                string forceStr = triggerModeRange.PpmuMode.IsFIMV() ? $"Force={triggerModeRange.IROffsetCurrent}" : "";
                stringBuilder.AppendLine($"Slot={Context.SlotNo} PPMU Trigger Measure Result:");
                stringBuilder.AppendLine($"PpmuMode={triggerModeRange.PpmuMode} PpmuIRange={triggerModeRange.PpmuIRange} VRange={triggerModeRange.VRange} {forceStr}");
            }
            // Both offset tables are indexed by channel No minus one. An empty DC table skips DC
            // correction for every channel, and an empty IR table skips IR correction.
            IROffsetInfo[] iROffsetInfos = Context.OffsetManager.GetIROffset(AllSignalType.IO);
            DCOffsetInfo[] dCOffsetInfos = Context.OffsetManager.GetDCOffsetInfos(triggerModeRange.PpmuMode, triggerModeRange.PpmuIRange, triggerModeRange.VRange);
            int DCOffsetCount = dCOffsetInfos.Length;
            // Voltage readings get DC gain/offset first and then, only in FIMV mode, IR correction
            // from the group's IROffsetCurrent and the channel's IR. Current readings use the
            // range resistance and get DC correction only.
            if (triggerModeRange.PpmuMode.IsMeasureVoltage())
            {
                for (int i = 0, j = 0; i < channelInfos.Count; i++, j += PER_CHANNEL_BYTE_COUNT)
                {
                    int index = channelInfos[i].No - 1;
                    double initValue = initValues[index];
                    double voltage = ReadBackDataCalculator.CalcVoltage(data[j], data[j + 1], initValue);
                    // Logged before any correction, so the voltage shown is the raw conversion.
                    if (logger.IsDebugEnabled)
                    {
                        stringBuilder.AppendLine($"CalcVoltage:Channel={channelInfos[i].No} HighByte={data[j].ToString("X")} " +
                            $"LowByte={data[j + 1].ToString("X")} InitValue={initValue} Voltage={voltage}");
                    }
                    if (DCOffsetCount != 0)
                    {
                        DCOffsetInfo dCOffsetInfo = dCOffsetInfos[index];
                        voltage = ReadBackDataCalculator.GetDCOffsetValue(dCOffsetInfo.Gain, dCOffsetInfo.Offset, voltage, stringBuilder);
                    }
                    if (triggerModeRange.PpmuMode.IsFIMV() && iROffsetInfos.Length != 0)
                    {
                        voltage = ReadBackDataCalculator.GetIROffsetValue(triggerModeRange.IROffsetCurrent, iROffsetInfos[index].IR, voltage, stringBuilder);
                    }
                    channelInfos[i].SetResult(voltage);
                    result.Add(voltage);
                }
            }
            else
            {
                for (int i = 0, j = 0; i < channelInfos.Count; i++, j += PER_CHANNEL_BYTE_COUNT)
                {
                    int index = channelInfos[i].No - 1;
                    double initValue = initValues[index];
                    double current = ReadBackDataCalculator.CalcCurrent(data[j], data[j + 1], initValue, resistance);
                    if (DCOffsetCount != 0)
                    {
                        DCOffsetInfo dCOffsetInfo = dCOffsetInfos[index];
                        current = ReadBackDataCalculator.GetDCOffsetValue(dCOffsetInfo.Gain, dCOffsetInfo.Offset, current, stringBuilder);
                    }
                    // Unlike the voltage branch, this is logged after DC correction, so the
                    // current shown is already corrected.
                    if (logger.IsDebugEnabled)
                    {
                        stringBuilder.AppendLine($"CalcCurrent:Channel={index + 1} HighByte={data[j].ToString("X")} LowByte={data[j + 1].ToString("X")} " +
                            $"InitValue={initValue} Resistance={resistance} Current={current}");
                    }
                    channelInfos[i].SetResult(current);
                    result.Add(current);
                }
            }
            logger.Debug(stringBuilder);

            return result.ToArray();
        }

        /// <summary>
        /// Cuts the reply into chunks of channelCount × 2 bytes and keeps any shorter tail as a
        /// chunk of its own. With four channels, a 20-byte reply gives chunks of 8, 8 and 4 bytes,
        /// and the last one then fails the length check in CalcTriggerData. An empty reply gives no
        /// chunks. Zero channels with a non-empty reply throw DivideByZeroException in the modulo.
        /// </summary>
        private List<List<byte>> DataGroupingByChannelCount(byte[] receiveData, int channelCount)
        {
            logger.Debug("Trigger data count={0}", receiveData.Length);
            List<List<byte>> result = new List<List<byte>>();
            List<byte> resultData = new List<byte>();
            int valueSize = receiveData.Length;
            int splitSize = channelCount * 2;
            for (int i = 0; i < valueSize; i++)
            {
                resultData.Add(receiveData[i]);
                if ((i + 1) % splitSize == 0 || i == valueSize - 1)
                {
                    result.Add(resultData);
                    resultData = new List<byte>();
                }
            }
            return result;
        }

        /// <summary>
        /// Writes one debug line per channel with its number, site, result and pin name; nothing is
        /// built when debug logging is off.
        /// </summary>
        private void PrintLog(List<IOChannelInfo> channelInfos)
        {
            if (logger.IsDebugEnabled)
            {
                StringBuilder log = new StringBuilder();
                foreach (var channelInfo in channelInfos)
                {
                    log.AppendLine($"Channel={channelInfo.No} " +
                                   $"Site={channelInfo.SiteInfo.No} Result={channelInfo.Result} " +
                                   $"PinName={channelInfo.Name}");
                }
                logger.Debug(log);
            }
        }

        /// <summary>
        /// Runs the multi-range Measure. Only when isOffset is set and both pin arrays have the
        /// same length are FIMV groups re-corrected against reference pins; otherwise results come
        /// back as measured. The reference pin is the entry of referencePins at the position of the
        /// result's pin name in testPins, looked up on the result's own site. With testPins A, B
        /// and referencePins RA, RB, a result on pin B uses RB. A result whose name is not in
        /// testPins gives index -1, and the array access throws.
        /// </summary>
        public List<List<IOChannelInfo>> Measure_FIMV_Offset(string[] testPins, string[] referencePins, List<TriggerModeRange> triggerModeRanges, bool isOffset)
        {
            List<List<IOChannelInfo>> allResultInfos = Measure(testPins, triggerModeRanges);
            if (isOffset && testPins.Length == referencePins.Length)
            {
                IROffsetInfo[] iROffsetInfos = Context.OffsetManager.GetIROffset(AllSignalType.IO);
                IChannelMapProvider channelMapProvider = Context.ChannelMapProvider;
                StringBuilder sb = new StringBuilder();
                if (logger.IsDebugEnabled)
                {
                    sb.AppendLine("Trigger Measure_FIMV_Offset");
                }
                for (int i = 0; i < triggerModeRanges.Count; i++)
                {
                    TriggerModeRange triggerModeRange = triggerModeRanges[i];
                    if (triggerModeRange.PpmuMode.IsFIMV() && iROffsetInfos.Length != 0)
                    {
                        foreach (var item in allResultInfos[i])
                        {
                            int index = Array.IndexOf(testPins, item.Name);
                            var referenceChannelInfo = channelMapProvider.GetChannelInfo(item.SiteNo, referencePins[index], false);
                            if (logger.IsDebugEnabled)
                            {
                                sb.AppendLine($"testPinchannelNo={item.No} testPinName={item.Name} " +
                                    $"referencePinchannelNo={referenceChannelInfo.No} referencePinName={referenceChannelInfo.Name}");
                            }
                            // The line resistance comes from the reference pin's channel, not the
                            // measured channel: the measured channel's correction, already made in
                            // CalcTriggerData, is given back.
                            var iROffset = iROffsetInfos[referenceChannelInfo.No - 1];
                            item.Result = ReadBackDataCalculator.GetIROffsetValue(triggerModeRange.IROffsetCurrent, iROffset.IR - iROffsetInfos[item.No - 1].IR, item.Result, sb);
                        }
                    }
                }
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(sb);
                }
            }
            return allResultInfos;
        }
        #endregion Methods
    }
}
