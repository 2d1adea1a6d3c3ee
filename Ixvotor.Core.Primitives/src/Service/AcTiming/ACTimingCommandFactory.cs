/*
 * Turns AC timing settings into FPGA channel commands and DDS clock setup commands for the tester
 * hardware. A request comes either as a list of settings or as a timing name looked up in the flow
 * catalog. It is expanded into per-channel CHX and CPX records and, for non-normal formats, CLK
 * divider records. These are merged into two per-channel caches that persist between calls, so
 * each cached entry reflects the latest timing applied to that channel. The whole cache is then
 * handed to the hardware layer, which builds the byte buffers. InitializeFPGAChannel must size the
 * caches before any command is built, because every merge step indexes them by channel number
 * minus one.
 */
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Gramar;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Model;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.FPGA;
using Ixvotor.Core.Model.Xml;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.Extension;
using Ixvotor.Core.Primitives.Service.Pattern;
using TesterPatternVersion = Ixvotor.Core.Model.PatternVersion;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvotor.Core.Primitives.Service.AcTiming
{

    /// <summary>
    /// ACTime基础指令工厂
    /// </summary>
    public class ACTimingCommandFactory : IACTimingCommandFactory, ICommandFactory<IActimingHardware>
	{
		private readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies the flow configuration, catalog, channel map, frequency table and slot number
        /// that every command builder reads; it is set once in the constructor.
        /// </summary>
        private IFlowRunnerContext FlowRunnerContext { get; set; }
        public IActimingHardware Hardware { get; }
        //缓存前一条ACtiming指令的FPGA的CHx、CPx、CLK情况，算下一条指令时，比对与上一条的变化，若为发生变化，则不下发。
        private List<FPGACHXInfo> _chxInfoByChannel = new List<FPGACHXInfo>(); 
        /// <summary>
        /// Together with the CHX cache above, holds one entry per hardware channel, at index
        /// channel number minus one. Both lists are rebuilt together so the same index refers to
        /// the same channel in each, which CompareInit relies on when it pairs their filtered
        /// results.
        /// </summary>
        private List<FPGACPXInfo> _cpxInfoByChannel = new List<FPGACPXInfo>();

        /// <summary>
        /// Cache size is boards times this count, for example 2 boards give 128 entries for
        /// channels 1 to 128.
        /// </summary>
        private const int DEFAULT_MAX_K7_CHANNEL_COUNT = 64;//每板的最大通道数

        #region Initialize
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="hardware">底层硬件类</param>
        /// <param name="acTimingContext">ActiveTime FPGA管理类</param>
        public ACTimingCommandFactory(IActimingHardware hardware, IFlowRunnerContext acTimingContext)
		{
			// The caches start empty here, so InitializeFPGAChannel has to run before any of the
			// GetFPGACmds methods or SetAc4M_NR.
			Hardware = hardware;
            FlowRunnerContext = acTimingContext;
		}


        /// <summary>
        /// Leaves both caches empty rather than sized; after this only InitializeFPGAChannel
        /// restores the per-channel entries the compare steps index into.
        /// </summary>
        public void Initialize()
        {
            //缓存前一条ACtiming指令的FPGA的CHx、CPx、CLK情况，算下一条指令时，比对与上一条的变化，若为发生变化，则不下发。
            _chxInfoByChannel = new List<FPGACHXInfo>();
            _cpxInfoByChannel = new List<FPGACPXInfo>();
        }
        #endregion

        #region 比较时序项变化，记录下所改变的通道信息
        
        /// <summary>
        /// 比较时序项，记录下所改变的通道信息
        /// </summary>
        /// <param name="fPGAChxes">通道时募集</param>
        /// <param name="fPGACpxes">通道触发</param>
        /// <param name="slotNo"></param>
        private void CompareLast(List<FPGACHXInfo> fPGAChxes, List<FPGACPXInfo> fPGACpxes, int slotNo)
        {
            // The CHX and CPX lists are built in step, so item i of each belongs to the same
            // channel. A channel number above the cache size throws from the List indexer.
            for (int i = 0, count = fPGAChxes.Count; i < count; i++)
            {
                int channleNo = fPGAChxes[i].ChannelInfo.No - 1;
                // When a channel appears twice in the input, the second record is compared against
                // the cache already updated by the first, so the later one wins if they differ.
                bool compareToChx = _chxInfoByChannel[channleNo].CompareToChx(fPGAChxes[i]); //前后数据队比较，相同返回 true, 不同为false
                bool compareToCpx = _cpxInfoByChannel[channleNo].CompareToCpx(fPGACpxes[i]);

                if (logger.IsDebugEnabled)
                    logger.Debug(string.Format("channel:{0}, Compare with previous,CHX={1}，CPX={2}", fPGAChxes[i].ChannelInfo.No, compareToChx, compareToCpx));
                // On a change the new record object itself replaces the cached one and is flagged
                // for sending. When it matches, the cached object and its flags are left as they
                // were.
                if (!compareToChx)
                {
                    _chxInfoByChannel[channleNo] = fPGAChxes[i];
                    _chxInfoByChannel[channleNo].Status = ChannelStatus.Valid;
                    _chxInfoByChannel[channleNo].IsSend = true;
                }
                if (!compareToCpx)
                {
                    _cpxInfoByChannel[channleNo] = fPGACpxes[i];
                    _cpxInfoByChannel[channleNo].Status = ChannelStatus.Valid;
                    _cpxInfoByChannel[channleNo].IsSend = true;
                    // CPX changes additionally set IsDriverSend, which the CHX branch has no
                    // counterpart for.
                    _cpxInfoByChannel[channleNo].IsDriverSend = true;
                }
            }


        }

        /// <summary>
        /// 初始化磁墙配置
        /// </summary>
        /// <param name="fPGAChxes"></param>
        /// <param name="slotNo"></param>
        private void CompareInit(List<FPGACHXInfo> fPGAChxes, int slotNo)
        {
            //缓存前一条ACtiming指令的FPGA的CHx、CPx、CLK情况，算下一条指令时，比对与上一条的变化，若为发生变化，则不下发。
            int[] channels = fPGAChxes.Select(t => t.ChannelInfo.No).ToArray();

            //不等于，为清楚前次active time磁墙设置，并把通道设置为默认低
            var notUsefpgaChx = _chxInfoByChannel.FindAll(            //设置无用磁墙的通道头状态参数           
              t => !channels.Contains(t.ChannelInfo.No)).ToList();

            var notUsefpgaCpx = _cpxInfoByChannel.FindAll(        //设置无用磁墙的通道触发状态参数
               t => !channels.Contains(t.ChannelInfo.No)).ToList();

            // Every cached channel not named in the current request is reset to a default record.
            // Channels already in the New state are skipped, so a channel left idle across several
            // calls is reset and flagged for sending only once. The CPX match for item j is taken
            // by position, which holds because both caches list the same channel numbers in the
            // same order.
            for (int j = 0; j < notUsefpgaChx.Count; j++)
            {
                var channelInfo = notUsefpgaChx[j].ChannelInfo;
                int channleNo = channelInfo.No - 1;
                if (logger.IsDebugEnabled)
                    logger.Debug(string.Format("Not use channel：{0} Status:{1}", channelInfo.No, notUsefpgaChx[j].Status));
                if (notUsefpgaChx[j].Status != ChannelStatus.New)
                {
                    // A fresh record built from just the channel info replaces whatever timing the
                    // channel held before.
                    _chxInfoByChannel[channleNo] = new FPGACHXInfo((IOChannelInfo)channelInfo);
                    _chxInfoByChannel[channleNo].Status = ChannelStatus.New;
                    _chxInfoByChannel[channleNo].IsSend = true;
                }
                if (notUsefpgaCpx[j].Status != ChannelStatus.New)
                {
                    _cpxInfoByChannel[channleNo] = new FPGACPXInfo((IOChannelInfo)channelInfo);
                    _cpxInfoByChannel[channleNo].Status = ChannelStatus.New;
                    _cpxInfoByChannel[channleNo].IsSend = true;
                    _cpxInfoByChannel[channleNo].IsDriverSend = true;
                }
            }

            

        }

        /// <summary>
        /// 保存通道分频情况
        /// </summary>
        /// <param name="fPGAClks"></param>
        /// <param name="slotNo"></param>
        private void ChangeCache(List<FPGACLKInfo> fPGAClks, int slotNo, IChannelMapProvider channelMapProvider)
        {
            // Runs after CompareLast, so the divider type is written onto the cached CHX objects,
            // which may be the records just produced for this request.
            for (int i = 0; i < fPGAClks.Count; i++)
            {
                //获取通道信息
                int[] channleNos = channelMapProvider.GetChannelInfos(fPGAClks[i].SignalName, false).Select(t => t.No).ToArray();
                //需配置CLK的通道
                foreach (var channel in channleNos) //channel相当于是通道No
                {
                    // A channel named by several CLK records keeps the TapsType of the last one.
                    _chxInfoByChannel[channel - 1].TapsType = fPGAClks[i].TapsType; //TapsType是当前通道分频系数
                }
            }
        }
        #endregion

        #region 通道信息初始化
        /// <summary>
        /// 按板数初始化全部通道的缓存信息
        /// </summary>
        public void InitializeFPGAChannel()
        {
            // Discards any previous cache contents and creates one default CHX and one default CPX
            // record per channel, numbered from 1, in matching order.
            var flowConfiguration = FlowRunnerContext.FlowConfiguration;
            _chxInfoByChannel = new List<FPGACHXInfo>();
            _cpxInfoByChannel = new List<FPGACPXInfo>();
            // For example MAX_K7_COUNT of 4 gives 4 * 64 = 256 channels.
            int channelCount = flowConfiguration.MAX_K7_COUNT * DEFAULT_MAX_K7_CHANNEL_COUNT;
            for (int channelNo = 1; channelNo <= channelCount; channelNo++)
            {
                _chxInfoByChannel.Add(new FPGACHXInfo(new IOChannelInfo { No = channelNo }));
                _cpxInfoByChannel.Add(new FPGACPXInfo(new IOChannelInfo { No = channelNo }));
            }
        }

        /// <summary>
        /// 初始化Chx，Cpx，Clk
        /// </summary>
        /// <param name="context"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        private (List<FPGACHXInfo> fPGAChxes, List<FPGACPXInfo> fPGACpxes, List<FPGACLKInfo> fPGAClks) FPGAInfoInitial(IFlowRunnerContext context, List<ACTimingSetting> settings)
        {
            //FPGA通道信息
            List<FPGACHXInfo> fPGAChxes = new List<FPGACHXInfo>();
            List<FPGACPXInfo> fPGACpxes = new List<FPGACPXInfo>();
            List<FPGACLKInfo> fPGAClks = new List<FPGACLKInfo>();

            int index = 0;
            // Each setting expands to one CHX and one CPX record per IO channel its pins map to.
            // Non-IO channel infos are dropped by OfType.
            foreach (ACTimingSetting setting in settings)
            {
                //ACTime参数获取
                string[] pinName = setting.PinName;
                double period = setting.Period;
                EdgeInfo edgeInfo = setting.EdgeInfo;
                FmtMode fmt = setting.FmtMode;
                //ChannelInfo GetChannelInfo from pinNames
                var channelInfos = context.ChannelMapProvider.GetChannelInfos(pinName).OfType<IOChannelInfo>().ToList();

                // Updates the flow's AC timing status from this setting before its channels are
                // built.
                setting.UpdateFlowACTimingStatus(FlowRunnerContext);

                //频率更新，对应32个通道使用
                var dDSConfigResult = GetDDSRemainFrenqence(period);
                // Only the integer coefficient from the frequency table is used; an out-of-range
                // period throws from GetDDSRemainFrenqence before any channel is built.
                double ddsFreq = dDSConfigResult.Item1;

                //获取ACtiming的CHx参数并完善FPGAInfos信息
                for (int i = 0; i < channelInfos.Count; i++)
                {
                    //CHx
                    var chx = new FPGACHXInfo(channelInfos[i])
                    {
                        Fmt = fmt,
                        DriverOn = NumberTypeHelper.GetNumberType((float)edgeInfo.DriverOn).type,
                        DriverOff = NumConvert(context.FlowConfiguration.DIGITALCARD_INPUT_DELAY.ToUpper()),
                        CompareMode = edgeInfo.CompareMode,
                        Open = NumberTypeHelper.GetNumberType((float)(edgeInfo.Open % 1)).type,
                        Coefficient = ddsFreq
                    };
                    //修正for TimeIndex(2017-11-09)
                    fPGAChxes.Add(chx);
                    // The record is already in the list, but the list holds the same object, so
                    // these later assignments still reach it.
                    chx.DriverData = NumberTypeHelper.GetNumberType((float)edgeInfo.DriverData).type;
                    chx.DriverReturn = NumberTypeHelper.GetNumberType((float)edgeInfo.DriverReturn).type;

                    //CPx
                    FPGACPXInfo cPX = new FPGACPXInfo(channelInfos[i]);
                    cPX.CompareMode = edgeInfo.CompareMode;
                    // Open is split in two: the fractional part becomes the delay step and the
                    // whole part becomes Cross. For example Open 2.25 gives Cross 2 and a delay
                    // from 0.25.
                    cPX.Open = NumberTypeHelper.GetNumberType((float)(edgeInfo.Open % 1)).type;
                    cPX.Close = NumberTypeHelper.GetNumberType((float)(edgeInfo.Close % 1)).type;
                    cPX.Coefficient = ddsFreq;
                    cPX.Cross = (int)edgeInfo.Open;
                    //Driver延迟设置(2017-11-16)
                    cPX.DriverOn = NumberTypeHelper.GetNumberType((float)(edgeInfo.DriverOn)).type;

                    fPGACpxes.Add(cPX);
                }

                #region 更新通道分频情况
                // Only non-normal formats add a CLK record, which ChangeCache later uses to set
                // the divider type on the channels of these pins.
                if (fmt != FmtMode.FMT_Normal)
                {
                    if (index > 1)
                    {
                        var ex = new IxvotorException(Level.Error, Globalization.Module.INSTRUMENT, "_10008", null);
                        logger.Error(ex);
                        throw ex;
                    }
                    var fPGAClk = new FPGACLKInfo();
                    fPGAClk.SignalName = pinName;
                    fPGAClk.TapsType = (TapsType)index;
                    fPGAClk.Coefficient = ddsFreq;
                    fPGAClk.DriverData = NumberTypeHelper.GetNumberType((float)edgeInfo.DriverData).type;
                    fPGAClk.DriverReturn = NumberTypeHelper.GetNumberType((float)edgeInfo.DriverReturn).type;
                    fPGAClks.Add(fPGAClk);
                }
                #endregion
            }

            // Returns only this request's records; merging into the caches is left to the caller.
            return (fPGAChxes, fPGACpxes, fPGAClks);
        }
        #endregion

        
        /// <summary>
        /// Builds only the DDS clock commands from the named timing's period; no channel caches are
        /// touched.
        /// </summary>
        public List<List<byte>> GetACTimingCmdByName(string functionName)
        {
            //获取时间设置
            double period = FlowRunnerContext.FlowCatalog.GetByName<ACTimingInfo>(functionName).Period;

            return GetDDSConfigCmd(period);
        }

        #region 获取ACtiming指令集（byte格式 List<List<byte>>）
        /// <summary>
        /// Channel commands come first in the result, then the DDS commands. The DDS part uses only
        /// the first setting's period, so an empty list throws at settings[0] after the caches have
        /// already been updated.
        /// </summary>
        public List<List<byte>> GetACTimingCmdBySetting(List<ACTimingSetting> settings)
        {
            LinkedList<byte[]> bytesList = GetFPGACmdsByPinNames(settings);
            List<List<byte>> fpgaDataCommand = GetDDSConfigCmd(settings[0].Period);

            List<List<byte>> fpgaByteCommand = new List<List<byte>>();
            fpgaByteCommand.AddRange(bytesList.Select(x => x.ToList()).ToList());
            fpgaByteCommand.AddRange(fpgaDataCommand);
            return fpgaByteCommand;
        }

        /// <summary>
        /// 根据Period，获取dds配置指令（List<List<byte>>）
        /// </summary>
        /// <param name="period"></param>
        /// <returns></returns>
        public List<List<byte>> GetDDSConfigCmd(double period)
		{
            //初始化起始字串
            List<List<byte>> fpgaByteCommand = new List<List<byte>>();
            // The integer coefficient from the frequency table is passed to the hardware along
            // with the board type, a pattern-version flag, frequency doubling and IDELAYTOTAPE
            // from the configuration.
            var flowConfiguration = FlowRunnerContext.FlowConfiguration;

            var ddsConfigResult = GetDDSRemainFrenqence(period);
            ushort integer = ddsConfigResult.Item1;
            return Hardware.GetDDSConfigCmd(period, integer, FlowRunnerContext.FlowConfiguration.StartK7Type,
                                             flowConfiguration.PatternVersion >= TesterPatternVersion.Version_2, FlowRunnerContext.FlowConfiguration.FrequencyDoubling,
                                             FlowRunnerContext.FlowConfiguration.IDELAYTOTAPE);
        }

        /// <summary>
        /// 根据Period，获取DDS频率
        /// </summary>
        /// <param name="period"></param>
        /// <returns></returns>
        public int GetDDsFreq(double period)
        {
            // Frequency is (1000 / period) * 1000 * coefficient / doubling. For example period 250
            // with table coefficient 2 and doubling 1 gives 4 * 1000 * 2 / 1 = 8000.
            int frequencyDoubling = FlowRunnerContext.FlowContext.FlowConfiguration.FrequencyDoubling;
            ushort integer = GetDDSRemainFrenqence(period).Item1;
            return (int)(1000.0 / period * 1000.0 * integer / frequencyDoubling);
        }

        /// <summary>
        /// 根据Period，从频率表中获取DDS系数（整数部分、子系数）
        /// </summary>
        /// <param name="period"></param>
        /// <returns></returns>
        public (ushort, ushort) GetDDSRemainFrenqence(double period)
        {
            // The period is turned into a frequency by 1000000 / period, truncated; for example
            // period 250 gives 4000.
            int frequence = (int)(1000000.0 / period);
            var frequenceInfos = FlowRunnerContext.FlowContext.FrequenceXmlInfos;
            // The first entry's minimum and the last entry's maximum bound the whole table, so the
            // table is expected in ascending order. An empty table fails on the first index access
            // before any lookup.
            if (frequence >= frequenceInfos[0].PortFrequenceMin && frequence <= frequenceInfos[frequenceInfos.Count - 1].PortFrequenceMax)
            {
                // The first entry whose range contains the frequency wins; both coefficients are
                // cast to ushort.
                foreach (var info in frequenceInfos)
                {
                    if (frequence >= info.PortFrequenceMin && frequence <= info.PortFrequenceMax)
                    {
                        return ((ushort)info.Coefficient, (ushort)info.SubCoefficient);
                    }
                }
            }
            // A frequency outside the table, or in a gap between entries, ends here. The error
            // reports the allowed period range derived from the table bounds, for example a
            // maximum frequency of 8000 gives a minimum period of 125.
            int minPeriod = 1000000 / frequenceInfos[frequenceInfos.Count - 1].PortFrequenceMax;
            int maxPeriod = 1000000 / frequenceInfos[0].PortFrequenceMin;
            throw new IxvotorException(Level.Error, Globalization.Module.INSTRUMENT, "_10006", null, minPeriod, maxPeriod, period);
        }

        /// <summary>
        /// 根据Period，获取FPGA的通道配置指令（byte[]）
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public LinkedList<byte[]> GetFPGACmdsByPinNames(List<ACTimingSetting> settings)
        {
            //FPGA通道信息
            List<FPGACHXInfo> fPGAChxes = new List<FPGACHXInfo>();
            List<FPGACPXInfo> fPGACpxes = new List<FPGACPXInfo>();
            List<FPGACLKInfo> fPGAClks = new List<FPGACLKInfo>();

            // The order below matters: CompareLast stores changed records, CompareInit then resets
            // channels not in this request, and ChangeCache sets the divider types on the merged
            // cache. The hardware buffer is built from the full caches, not just this request's
            // records.
            int slotNo = FlowRunnerContext.SlotNo;

            //FPGA指令初始化
            var fPGAInfos = FPGAInfoInitial(FlowRunnerContext, settings);
            fPGAChxes = fPGAInfos.fPGAChxes;
            fPGACpxes = fPGAInfos.fPGACpxes;
            fPGAClks = fPGAInfos.fPGAClks;

            //比较上条指令，避免重发
            CompareLast(fPGAChxes, fPGACpxes, slotNo);

            //磁墙去重
            CompareInit(fPGAChxes, slotNo);

            //分频器保持默认配置
            ChangeCache(fPGAClks, slotNo, FlowRunnerContext.ChannelMapProvider);

            //获取FPGA指令
            return Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, fPGAClks,
                FlowRunnerContext.FlowConfiguration.StartK7Type, 1000.0 / 15);
        }

        /// <summary>
        /// 根据FunctionName的值，获取对应的FPGA配置FPGA指令
        /// </summary>
        /// <param name="functionName"></param>
        /// <returns></returns>
        public LinkedList<byte[]> GetFPGACmdsByFunctionName(string functionName, List<ACTimingInfo> acTimings = null)
        {
            // Without an explicit list every AC timing in the catalog is searched.
            if (acTimings == null)
            {
                acTimings = FlowRunnerContext.FlowCatalog.GetAll<ACTimingInfo>();
            }
            //FPGA通道信息
            var fPGAChxes = new List<FPGACHXInfo>();
            var fPGACpxes = new List<FPGACPXInfo>();
            var fPGAClks = new List<FPGACLKInfo>();

            // A name with no match throws before the caches are touched.
            if (!SelectAndSet(functionName, fPGAChxes, fPGACpxes, fPGAClks, acTimings))
            {
                var ex = new IxvotorException(Level.Error, Globalization.Module.INSTRUMENT, "_10009", null, functionName);
                logger.Error(ex);
                throw ex;
            }
            // Same merge order as GetFPGACmdsByPinNames: compare, reset unused channels, apply
            // dividers, then build from the full caches.
            int slotNo = FlowRunnerContext.SlotNo;
            CompareLast(fPGAChxes, fPGACpxes, slotNo);
            CompareInit(fPGAChxes, slotNo);
            ChangeCache(fPGAClks, slotNo, FlowRunnerContext.ChannelMapProvider);
            return Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, fPGAClks,
                FlowRunnerContext.FlowConfiguration.StartK7Type, 1000.0 / 15);
        }

		#endregion

        #region 将255指令组T加入FPGA使其生效
        /// <summary>
        /// 设置Pattern模式下为4M还是2M进入Hold状态
        /// </summary>
        public void SetAc4M_NR()
        {
            // Overwrites every cached channel in place with period 250, normal format and zero
            // delays, and flags each one for sending. Later compares therefore run against these
            // reset values.
            var fPGAClks = new List<FPGACLKInfo>();
            // The coefficient is looked up for period 250, so that period must fall inside the
            // frequency table or this throws before the caches change.
            var ddsConfigResult = GetDDSRemainFrenqence(250);
            ushort integer = ddsConfigResult.Item1;
            var period = 250;
            //根据Pattern2M启用设置AC时间指令
            foreach (var item in _chxInfoByChannel)
            {
                item.Period = period;
                item.Coefficient = integer;
                item.Status = ChannelStatus.Valid;
                item.IsSend = true;
                item.Fmt = FmtMode.FMT_Normal;
                item.Open = NumberType.Delay0;
                item.DriverOn = NumberType.Delay0;
                item.DriverData = NumberType.Delay0;
                item.DriverReturn = NumberType.Delay0;
            }
            foreach (var item in _cpxInfoByChannel)
            {
                item.Period = period;
                item.Coefficient = integer;
                item.Open = NumberType.Delay0;
                item.DriverOn = NumberType.Delay0;
                item.Cross = 0;
                item.Status = ChannelStatus.Valid;
                item.IsSend = true;
                item.IsDriverSend = true;
            }

            // No CLK records are passed, and SingleEdgePeriod from the configuration replaces the
            // fixed value used by the other builders.
            var bytesList = Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, new List<FPGACLKInfo>(),
                FlowRunnerContext.FlowConfiguration.StartK7Type, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod);

            var flowConfiguration = FlowRunnerContext.FlowConfiguration;
            var dDSConfigResult = GetDDSRemainFrenqence(250);
            ushort frelInt = dDSConfigResult.Item1;
            // This overload also takes SingleEdgePeriod; its DDS commands are appended after the
            // channel commands in the same list.
            foreach (var item in Hardware.GetDDSConfigCmd(250, frelInt, FlowRunnerContext.FlowConfiguration.StartK7Type,
                                         flowConfiguration.PatternVersion >= TesterPatternVersion.Version_2,
                                         FlowRunnerContext.FlowConfiguration.FrequencyDoubling,
                                         FlowRunnerContext.FlowConfiguration.SingleEdgePeriod,
                                         FlowRunnerContext.FlowConfiguration.IDELAYTOTAPE))
            {
                // Each command list is copied to an array so it can join the LinkedList that holds
                // the channel buffers.
                bytesList.AddLast(item.ToArray());
            }

            //打包指令
            Service.Pattern.CmdPacker patGen = new Service.Pattern.CmdPacker(FlowRunnerContext, (byte)0xFF, (byte)0xEE,
                                                    bytesList.Select(x => x.ToList()).ToList());
            // The combined command lists are packed with the two marker bytes given above, then
            // StartTrimFlow runs to make the new timing take effect.
            patGen.GetPackagedCmds();
            //加时使其生效
            patGen.StartTrimFlow();
        }
		#endregion

		#region Private方法
		/// <summary>
		/// 根据functionName设置FPGA的状态，SelectAndSet会改变相应的复合信息FPGACHX的Status
		/// </summary>
		/// <param name="functionName"></param>
		/// <returns></returns>
		private bool SelectAndSet(string functionName,List<FPGACHXInfo> fPGAChxes, List<FPGACPXInfo> fPGACpxes, List<FPGACLKInfo> fPGAClks, List<ACTimingInfo> acTimings)
		{
            // Returns true when at least one timing matches. Every entry with the given name is
            // processed, so duplicate names append records for each match. Name matching is exact
            // and case-sensitive.
            bool result = false;
            // Counts the non-normal-format matches that decide each CLK record's TapsType.
            int index = 0;
            foreach (var item in acTimings) //遍历ACTiming2017-08-28修改为KVP Catalog GetAll
            {
                if (item.Name.Equals(functionName)) //找到指定的ACTiming
                {
                    if (logger.IsDebugEnabled) 
                        logger.Debug("ACTimingName=" + functionName + "," +
                        $"Period={item.Period}," +
                        $"Format={item.Format}，" +
                        $"DriverOn={item.DriveOn}" +
                        $"DriverOff={item.DriveOff}" +
                        $"DriverData={item.DriveData}" +
                        $"DriverReturn={item.DriveReturn}" +
                        $"CompareMode={item.EdgeMode}" +
                        $"Open={item.Open}" +
                        $"Close={item.Close}"
                        );

                    //Open != Close直接报错
                    if (!item.Open.Equals(item.Close))
                    {
                        var ex = new FormatException("ACTiming Name:" + functionName + "," +
                           $"CompareMode={item.EdgeMode} " +
                           $"Open={item.Open} " +
                           $"Close={item.Close} Open和Close不相等,请修改相等！！！");
                        logger.Error(ex);
                        throw new IxvotorException(Level.Error, Globalization.Module.INSTRUMENT, "_10007", ex, functionName);
                    }

                    //FPGA通道信息初始化
                    result = true;
                    // Channel records are built from the timing's own signal names through the
                    // channel map, keeping only IO channels.
                    string[] pinNames = item.GetSignalNames();
                    var channelInfos = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames)
                      .OfType<IOChannelInfo>().ToList();

                    //FlowStatus根据时序项状态改变
                    item.UpdateFlowACTimingStatus(FlowRunnerContext);

                    //频率更新，对应32个通道使用
                    var integer = GetDDSRemainFrenqence(item.Period).Item1;
                    //获取ACtiming的CHx参数并完善FPGAInfos信息
                    for (int i = 0; i < channelInfos.Count; i++)
                    {
                        //CHx当前获取ACTime参数放进fpgaCHXInfo中，编辑"Coefficient = integer"为当前ACTIME的FREQ单位MHz
                        FPGACHXInfo cHXInfo = new FPGACHXInfo(channelInfos[i]);
                        cHXInfo.Fmt = item.Format;
                        cHXInfo.DriverOn = NumberTypeHelper.GetNumberType((float)item.DriveOn).type;
                        // Same driver-off delay for every channel, taken from the configuration
                        // string.
                        cHXInfo.DriverOff = NumConvert(FlowRunnerContext.FlowConfiguration.DIGITALCARD_INPUT_DELAY.ToUpper());
                        cHXInfo.CompareMode = item.EdgeMode;
                        // Only the fractional part of Open is used for the delay; its whole part
                        // goes to the CPX Cross below.
                        cHXInfo.Open = NumberTypeHelper.GetNumberType((float)(item.Open % 1)).type;
                        //修正(2017-09-15)

                        cHXInfo.Coefficient = integer;
                        cHXInfo.DriverData = NumberTypeHelper.GetNumberType((float)item.DriveData).type;
                        cHXInfo.DriverReturn = NumberTypeHelper.GetNumberType((float)item.DriveReturn).type;
                        fPGAChxes.Add(cHXInfo);

                        //CPx
                        FPGACPXInfo cpxInfo = new FPGACPXInfo(channelInfos[i]);
                        cpxInfo.CompareMode = item.EdgeMode;
                        cpxInfo.Open = NumberTypeHelper.GetNumberType((float)(item.Open % 1)).type;
                        cpxInfo.Close = NumberTypeHelper.GetNumberType((float)(item.Close % 1)).type;

                        cpxInfo.Coefficient = integer;
                        // For example Open 1.5 gives Cross 1 and a CPX delay from 0.5.
                        cpxInfo.Cross = (int)item.Open; ; //for FMT_4M
                        cpxInfo.DriverOn = NumberTypeHelper.GetNumberType((float)item.DriveOn).type;

                        fPGACpxes.Add(cpxInfo);
                    }

                    //非普通格式时设置分频
                    if (item.Format != FmtMode.FMT_Normal)
                    {
                        //Setting the multi-cycle in the IC
                        int maxTapIndex = FlowRunnerContext.FlowCatalog.Configuration.AC_FMT_MODE ? 3 : 1;
                        // The check runs before the increment. With AC_FMT_MODE on, the first
                        // non-normal match is tagged TapsType 1, the next 2, and so on; with it
                        // off index stays 0, so every such match is tagged 0.
                        if (index > maxTapIndex)
                        {
                            IxvotorException ex = new IxvotorException(Level.Error, Globalization.Module.INSTRUMENT, "_10008", null, functionName, maxTapIndex);
                            logger.Error(ex);
                            throw ex;
                        }
                        if (FlowRunnerContext.FlowCatalog.Configuration.AC_FMT_MODE)
                            index++;
                        FPGACLKInfo fPGAClk = new FPGACLKInfo();
                        //修正XbarX颠倒(2017-11-30)
                        fPGAClk.SignalName = item.GetSignalNames();
                        fPGAClk.TapsType = (TapsType)index;

                        fPGAClk.Coefficient = integer;
                        fPGAClk.DriverData = NumberTypeHelper.GetNumberType((float)item.DriveData).type;
                        fPGAClk.DriverReturn = NumberTypeHelper.GetNumberType((float)item.DriveReturn).type;
                        fPGAClks.Add(fPGAClk);
                    }
                }//end if .Name
            } //end foreach 
            return result;
		}
        #endregion

        /// <summary>
        /// 将延时字符串转换为NumberType
        /// </summary>
        public Ixvotor.Core.Model.FPGA.NumberType NumConvert(string numStr)
        {
            // Only surrounding whitespace is trimmed, so matching is case-sensitive and callers
            // uppercase first; a null string throws on Trim.
            switch (numStr.Trim())
            {
                // "NA", "1" and any unmatched text all give Delay32; "k/32" for k from 1 to 31
                // gives Delayk, for example " 5/32 " gives Delay5.
                case "NA":
                    return NumberType.Delay32;
                case "0":
                    return NumberType.Delay0;
                case "1/32":
                    return NumberType.Delay1;
                case "2/32":
                    return NumberType.Delay2;
                case "3/32":
                    return NumberType.Delay3;
                case "4/32":
                    return NumberType.Delay4;
                case "5/32":
                    return NumberType.Delay5;
                case "6/32":
                    return NumberType.Delay6;
                case "7/32":
                    return NumberType.Delay7;
                case "8/32":
                    return NumberType.Delay8;
                case "9/32":
                    return NumberType.Delay9;
                case "10/32":
                    return NumberType.Delay10;
                case "11/32":
                    return NumberType.Delay11;
                case "12/32":
                    return NumberType.Delay12;
                case "13/32":
                    return NumberType.Delay13;
                case "14/32":
                    return NumberType.Delay14;
                case "15/32":
                    return NumberType.Delay15;
                case "16/32":
                    return NumberType.Delay16;
                case "17/32":
                    return NumberType.Delay17;
                case "18/32":
                    return NumberType.Delay18;
                case "19/32":
                    return NumberType.Delay19;
                case "20/32":
                    return NumberType.Delay20;
                case "21/32":
                    return NumberType.Delay21;
                case "22/32":
                    return NumberType.Delay22;
                case "23/32":
                    return NumberType.Delay23;
                case "24/32":
                    return NumberType.Delay24;
                case "25/32":
                    return NumberType.Delay25;
                case "26/32":
                    return NumberType.Delay26;
                case "27/32":
                    return NumberType.Delay27;
                case "28/32":
                    return NumberType.Delay28;
                case "29/32":
                    return NumberType.Delay29;
                case "30/32":
                    return NumberType.Delay30;
                case "31/32":
                    return NumberType.Delay31;
                case "1":
                    return NumberType.Delay32;
                default:
                    return NumberType.Delay32;
            }
        }

        #region Clock输出

        /// <summary>
        /// 获取指令进行Clock输出
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="keepAlive"></param>
        /// <returns></returns>
        public void SetKeepAlive(string[] pinNames, bool keepAlive)
        {
            // Free-running clock output has no implementation here; every call logs and throws
            // error _70139 naming FreeRunningClk.
            var ex = new IxvotorException(Level.Error, Globalization.Module.PRIMITIVES, "_70139", null, "FreeRunningClk", Globalization.Module.INSTRUMENT);
            logger.Error(ex);
            throw ex;
        }

        public int GetCrossByPinName(double openIn, double periodIn, double delay = 0)
        {
            // Returns 0 for any input, without reading its arguments.
            return 0;
        }

        /// <summary>
        /// 获取指令进行Clock输出
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="keepAlive"></param>
        /// <returns></returns>
        public List<byte[]> ClockGeneration(string[] pinNames, bool keepAlive)
        {
            // Like the other clock methods, always logs and throws _70139 instead of building
            // commands.
            var ex = new IxvotorException(Level.Error, Globalization.Module.PRIMITIVES, "_70139", null, "FreeRunningClk", Globalization.Module.INSTRUMENT);
            logger.Error(ex);
            throw ex;
        }

        /// <summary>
        /// 获取指令进行Clock Keep Alive
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="isEnable"></param>
        /// <returns>不支持，报错</returns>
        public List<byte[]> KeepAlive(string[] pinNames, bool isEnable)
        {
            // Keep-alive is not supported; every call throws _70139, so the return value is never
            // produced.
            var ex = new IxvotorException(Level.Error, Globalization.Module.PRIMITIVES, "_70139", null, "FreeRunningClk", Globalization.Module.INSTRUMENT);
            logger.Error(ex);
            throw ex;
        }

        /// <summary>
        /// 设置clock信号频率
        /// </summary>
        /// <param name="period"></param>
        /// <param name="pinNames"></param>
        /// <param name="keepAlive"></param>
        /// <returns></returns>
        public List<byte[]> ClockGeneration(double period, string[] pinNames, bool keepAlive)
        {
            // The period overload behaves the same way and throws _70139 for any arguments.
            var ex = new IxvotorException(Level.Error, Globalization.Module.PRIMITIVES, "_70139", null, "FreeRunningClk", Globalization.Module.INSTRUMENT);
            logger.Error(ex);
            throw ex;
        }

        public int GetCrossByPinName(double openIn, double periodIn, double delay = 0, int channel = 0)
        {
            // The overload with a channel argument also returns 0 regardless of its inputs.
            return 0;
        }
        #endregion
    }
}
