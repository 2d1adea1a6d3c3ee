/*
 * Turns AC timing definitions into FPGA channel and DDS clock commands, and also builds
 * free-running clock and keep-alive command pages. Definitions arrive either as named ACTimingInfo
 * entries from the flow catalog or as ACTimingSetting lists. Each channel's edges pass through the
 * same chain: delay and TDR shifts on the open edge, a compare-strobe table that can replace it,
 * then additive per-channel table offsets, before quantization into NumberType steps with open
 * split into an integer Cross and a fractional Open. A per-channel CHX/CPX cache, positioned by
 * channel number minus one, holds the last state and must be filled by InitializeFPGAChannel
 * before any FPGA build. Each build compares new entries with the cache, resets channels that fell
 * out of use, copies defaults, applies clock taps and asks the hardware layer for a buffer
 * covering the whole cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Datalog.Interfaces;
using Ixvotor.Core.Gramar;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Model;
using Ixvotor.Core.Hardware.Model.RegConfigV3;
using Ixvotor.Core.Hardware.Utils;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.FPGA;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.Extension;
using Ixvotor.Core.Primitives.Service.Pattern;
using Ixvotor.Core.Primitives.Utils;
using Ixvotor.Core.Primitives.Service;
using Ixvotor.Core.Model.Xml;
using PatternVersionType = Ixvotor.Core.Model.PatternVersion;

namespace Ixvotor.Core.Primitives.Service.AcTiming
{
    /// <summary>
    /// Stateful per slot context: the two channel caches persist between calls, so repeated builds
    /// only flag channels whose settings changed since the previous build.
    /// </summary>
    public class ACTimingCommandFactoryV4 : IACTimingCommandFactory
    {
        /// <summary>
        /// Source of flow configuration, channel map, offset tables, frequency table, catalog and
        /// communicator; almost every method reads from it.
        /// </summary>
        private IFlowRunnerContext FlowRunnerContext { get; set; }

        /// <summary>
        /// Hardware layer that serializes the cached CHX/CPX/CLK entries and DDS settings into byte
        /// commands.
        /// </summary>
        public IActimingHardware Hardware { get; }
        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        //记录单个Period下的DriverOn,Data,Return
        private const int DEFAULT_MAX_K7_CHANNEL_COUNT = 64;
        /// <summary>
        /// Cache of the last CHX state per channel; entry k is expected to describe channel number
        /// k+1, the layout InitializeFPGAChannel creates and CompareLast relies on.
        /// </summary>
        List<FPGACHXInfo> _chxInfoByChannel = new List<FPGACHXInfo>();
        /// <summary>
        /// Cache of the last CPX state per channel, kept parallel to the CHX cache with the same
        /// position for the same channel number.
        /// </summary>
        List<FPGACPXInfo> _cpxInfoByChannel = new List<FPGACPXInfo>();

        /// <summary>
        /// Stores the dependencies only; the caches stay empty until InitializeFPGAChannel fills
        /// them, so a build before that throws in CompareLast.
        /// </summary>
        public ACTimingCommandFactoryV4(IActimingHardware hardware, IFlowRunnerContext acTimingContext)
        {
            Hardware = hardware;
            FlowRunnerContext = acTimingContext;
        }

        /// <summary>
        /// Empties both caches without repopulating them; after this every CompareLast call with at
        /// least one channel throws _10160 until InitializeFPGAChannel runs again.
        /// </summary>
        public void Initialize()
        {
            _chxInfoByChannel = new List<FPGACHXInfo>();
            _cpxInfoByChannel = new List<FPGACPXInfo>();
        }

        /// <summary>
        /// Merges freshly built entries into the caches. The two lists must be parallel, with
        /// position i in both describing the same channel, which holds because both are filled in
        /// the same loop.
        /// </summary>
        private void CompareLast(List<FPGACHXInfo> fPGAChxes, List<FPGACPXInfo> fPGACpxes)
        {
            var fpgaChxCnt = fPGAChxes.Count;
            for (var i = 0; i < fpgaChxCnt; i++)
            {
                // Channel numbers are 1-based, so channel 5 lives at cache position 4.
                var index = fPGAChxes[i].ChannelInfo.No - 1;
                // A channel number outside the initialized cache range is rejected here instead of
                // failing later on the list indexer.
                if (!_chxInfoByChannel.Any(x => x.ChannelInfo.No == fPGAChxes[i].ChannelInfo.No))
                {
                    throw new IxvotorException(Level.Error, Module.Hardware, Resource._10160, null, fPGAChxes[i].ChannelInfo.No);
                }

                // A true result is treated as "unchanged"; only a false result replaces the cached
                // entry and marks it for sending.
                var chxComparedResult = _chxInfoByChannel[index].CompareToChx(fPGAChxes[i]);
                var cpxComparedResult = _cpxInfoByChannel[index].CompareToCpx(fPGACpxes[i]);

                //20181000M1实现100ps边沿调整能力
                if (fPGAChxes[i].Period < FlowRunnerContext.FlowConfiguration.SingleEdgePeriod || Math.Abs(fPGAChxes[i].Period - FlowRunnerContext.FlowConfiguration.SingleEdgePeriod) < 10E-6f)
                {
                    // At or below SingleEdgePeriod, with a 1e-5 tolerance, both entries are always
                    // resent even when identical. For example, with SingleEdgePeriod 10, periods 8
                    // and 10.000001 force a resend and 12 does not.
                    chxComparedResult = false;
                    cpxComparedResult = false;
                }

                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"channel: {fPGAChxes[i].ChannelInfo.No}, Compare with previous,CHX={chxComparedResult}，CPX={cpxComparedResult}");
                }
                // The new object replaces the cached one, so fields set earlier on the cached
                // instance, such as TapsType or KeepAlive, are not carried over; ChangeCache
                // reapplies TapsType afterwards.
                if (!chxComparedResult)
                {
                    _chxInfoByChannel[index] = fPGAChxes[i];
                    _chxInfoByChannel[index].Status = ChannelStatus.Modified;
                    _chxInfoByChannel[index].IsSend = true;
                }
                // IsDriverSend is raised together with IsSend for CPX entries, both here and in
                // CompareInit.
                if (!cpxComparedResult)
                {
                    _cpxInfoByChannel[index] = fPGACpxes[i];
                    _cpxInfoByChannel[index].Status = ChannelStatus.Modified;
                    _cpxInfoByChannel[index].IsDriverSend = true;
                    _cpxInfoByChannel[index].IsSend = true;
                }
            }

        }

        /// <summary>
        /// Resets cached channels that the current build does not use. A channel is reset only
        /// once, when its status is still something other than Unused, so later builds leave it
        /// alone.
        /// </summary>
        private void CompareInit(List<FPGACHXInfo> fPGAChxes)
        {
            //初始默认值
            int[] channels = fPGAChxes.Select(t => t.ChannelInfo.No).ToArray();
            //当前没用到的Pin
            List<FPGACHXInfo> notUsedChxes = _chxInfoByChannel.FindAll(t => !channels.Contains(t.ChannelInfo.No)).ToList();
            // Pairs by position with notUsedChxes below, which relies on both caches holding the
            // same channel numbers in the same order.
            List<FPGACPXInfo> notUsedCpxes = _cpxInfoByChannel.FindAll(t => !channels.Contains(t.ChannelInfo.No)).ToList();

            // Collects every unused channel number, whether or not it was reset, as candidates for
            // CopyDefalutChannel.
            var lstCopyScrChannel = new List<int>();
            for (int i = 0; i < notUsedChxes.Count; i++)
            {
                var info = notUsedChxes[i].ChannelInfo;
                var index = info.No - 1;
                lstCopyScrChannel.Add(info.No);

                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Not use Channel: {info.No} Status:{ notUsedChxes[i].Status}");
                }

                var comparePeriod = true;
                //比较通道时间
                if (notUsedChxes[i].Status != ChannelStatus.Unused && !_chxInfoByChannel[index].KeepAlive)
                {
                    // Channels marked KeepAlive through SetKeepAlive keep their CHX state; the CPX
                    // branch below has no such check.
                    _chxInfoByChannel[index] = new FPGACHXInfo(info);
                    _chxInfoByChannel[index].Status = ChannelStatus.Unused;
                    var period = _chxInfoByChannel[index].Period;
                    if (period < FlowRunnerContext.FlowConfiguration.SingleEdgePeriod || Math.Abs(period - FlowRunnerContext.FlowConfiguration.SingleEdgePeriod) < 10E-6f)
                    {
                        comparePeriod = false;
                    }
                    // The fresh entry's own default Period decides the flag: a period at or below
                    // SingleEdgePeriod sends nothing for it.
                    _chxInfoByChannel[index].IsSend = comparePeriod;
                }
                // If the CHX branch already cleared comparePeriod, it stays false here, since this
                // branch can only clear it, never set it.
                if (notUsedCpxes[i].Status != ChannelStatus.Unused)
                {
                    // Reads the CHX cache entry, which is the freshly reset one if the branch
                    // above ran, otherwise the still-cached CHX entry.
                    var period = _chxInfoByChannel[index].Period;
                    if (period < FlowRunnerContext.FlowConfiguration.SingleEdgePeriod || Math.Abs(period - FlowRunnerContext.FlowConfiguration.SingleEdgePeriod) < 10E-6f)
                    {
                        comparePeriod = false;
                    }
                    // The CPX entry is rebuilt from the cached channel info, so cross, open and
                    // close fall back to the defaults of a new FPGACPXInfo.
                    _cpxInfoByChannel[index] = new FPGACPXInfo(info);
                    _cpxInfoByChannel[index].Status = ChannelStatus.Unused;
                    _cpxInfoByChannel[index].IsSend = comparePeriod;
                    _cpxInfoByChannel[index].IsDriverSend = comparePeriod;
                }
            }

            // Default-channel copying runs only for pattern version Type_1_3 and later.
            if (FlowRunnerContext.FlowConfiguration.PatternVersion >= PatternVersionType.Type_1_3)
            {
                CopyDefalutChannel(lstCopyScrChannel);
            }
        }

        /// <summary>
        /// Writes each clock entry's TapsType onto the cached CHX of every channel its signal maps
        /// to. Channels are converted with the K7 mapping first, so the cache is indexed by
        /// converted number.
        /// </summary>
        private void ChangeCache(List<FPGACLKInfo> fPGAClks, IChannelMapProvider channelMapProvider)
        {
            for (int i = 0; i < fPGAClks.Count; i++)
            {
                var channels = channelMapProvider.GetChannelInfos(fPGAClks[i].SignalName).Select(t => t.No).ToArray();
                channels = ChannelMapConverter.K7Convert(channels, FlowRunnerContext.FlowContext.ChannelMapType).ToArray();

                for (int c = 0; c < channels.Length; c++)
                {
                    var channel = channels[c];
                    // A converted channel number of zero or beyond the cache size would throw on
                    // the indexer, so the conversion must stay within the initialized range.
                    _chxInfoByChannel[channel - 1].TapsType = fPGAClks[i].TapsType;
                }
            }
        }

        /// <summary>
        /// For each fixed default channel that is unused in this build, takes the CPX two channel
        /// numbers higher (65 uses 67) as the source. If that source has Open _0 or Coefficient 0,
        /// or does not exist, it falls back to the first cached CPX with both non-zero.
        /// </summary>
        public void CopyDefalutChannel(List<int> notUsed)
        {
            // The fixed list is checked in order; channels missing from notUsed are skipped
            // entirely.
            var defalutChanges = new[] { 1, 2, 65, 66, 129, 130, 193, 194 };
            for (int i = 0; i < defalutChanges.Length; i++)
            {
                var chanel = defalutChanges[i];
                if (notUsed.Any(x => x == chanel))
                {
                    FPGACPXInfo source;

                    // The Any check guarantees the following FirstOrDefault finds an entry, so
                    // source is non-null on this branch before the fallback.
                    if (_cpxInfoByChannel.Any(x => x.ChannelInfo.No == chanel + 2))
                    {
                        source = _cpxInfoByChannel.FirstOrDefault(x => x.ChannelInfo.No == chanel + 2);

                        if (source.Open == NumberType._0 || source.Coefficient == 0)
                        {
                            source = _cpxInfoByChannel.FirstOrDefault(x => x.Open != NumberType._0 && x.Coefficient != 0);
                        }

                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"CopyDefalutChannel Source {chanel} Find {chanel + 2}");
                        }
                    }
                    else
                    {
                        // With no qualifying CPX in the cache at all, source stays null and this
                        // channel is left unchanged.
                        source = _cpxInfoByChannel.FirstOrDefault(x => x.Open != NumberType._0 && x.Coefficient != 0);

                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"CopyDefalutChannel Source {chanel} Find {source?.ChannelInfo.No}");
                        }
                    }

                    var dest = _cpxInfoByChannel.FirstOrDefault(x => x.ChannelInfo.No == chanel);

                    // CopyVal is called on the source with the destination as argument; nothing is
                    // done when either side is missing.
                    if (dest != null && source != null)
                    {
                        source.CopyVal(dest);
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"CopyDefalutChannel Source {chanel} Copy success");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 临时初始化FPGA通道--解决P1器件切换AC时序命令显示同步问题
        /// </summary>
        public void InitializeFPGAChannel()
        {
            // Rebuilds both caches from scratch with one default entry per channel, numbered 1 to
            // MAX_K7_COUNT × 64. With MAX_K7_COUNT 4 that is 256 entries, and entry k holds
            // channel k+1.
            var flowConfig = FlowRunnerContext.FlowConfiguration;

            int MaxKSum = flowConfig.MAX_K7_COUNT;//获取K7到7的数量
            int MaxChannelCount = MaxKSum * DEFAULT_MAX_K7_CHANNEL_COUNT;//默认K7的通道数量 64

            // Fresh lists replace the old ones, discarding KeepAlive flags, statuses and TapsType
            // from earlier builds.
            _chxInfoByChannel = new List<FPGACHXInfo>();
            _cpxInfoByChannel = new List<FPGACPXInfo>();

            // The loop starts at 1 so the number matches position + 1, the indexing rule every
            // other cache access depends on.
            for (int i = 1; i <= MaxChannelCount; i++)
            {
                _chxInfoByChannel.Add(new FPGACHXInfo(new IOChannelInfo { No = i }));
                _cpxInfoByChannel.Add(new FPGACPXInfo(new IOChannelInfo { No = i }));
            }
        }

        /// <summary>
        /// Builds CHX/CPX/CLK entries for every ACTimingInfo whose name equals functionName,
        /// appending to the caller's lists. Returns true if at least one entry matched; several
        /// entries with the same name are all processed in list order.
        /// </summary>
        private bool SelectAndSet(string functionName, List<FPGACHXInfo> fPGAChxes, List<FPGACPXInfo> fPGACpxes, List<FPGACLKInfo> fPGAClks, List<ACTimingInfo> acTimings)
        {
            var retVal = false;

            // Counts non-NR timings that produced a clock entry; it becomes each clock's TapsType
            // and limits the count.
            int i = 0;

            foreach (var acTiming in acTimings)
            {
                // String.Equals here is ordinal and case-sensitive.
                if (acTiming.Name.Equals(functionName))
                {
                    if (logger.IsDebugEnabled)
                        logger.Debug("ACTimingName=" + functionName + "," +
                                     $"periodIn={acTiming.Period}," +
                                     $"Format={acTiming.Format}，" +
                                     $"DriverOn={acTiming.DriveOn}" +
                                     $"DriverOff={acTiming.DriveOff}" +
                                     $"DriverData={acTiming.DriveData}" +
                                     $"DriverReturn={acTiming.DriveReturn}" +
                                     $"CompareMode={acTiming.EdgeMode}" +
                                     $"openIn={acTiming.Open}" +
                                     $"Close={acTiming.Close}");
                    // Open and Close must be equal because a single edge value feeds both; a
                    // mismatch throws _10007 after logging.
                    if (!acTiming.Open.Equals(acTiming.Close))
                    {
                        var except = new FormatException("ACTiming Name:" + functionName + "," +
                                                            $"CompareMode={acTiming.EdgeMode} " +
                                                            $"openIn={acTiming.Open} " +
                                                            $"Close={acTiming.Close} Open和Close不相等,请修改相等！！！");
                        logger.Error(except);

                        throw new IxvotorException(Level.Error, Module.Hardware, "_10007", except, functionName);
                    }
                    retVal = true;

                    #region 取13配置数据
                    var signalNames = acTiming.GetSignalNames();
                    // UpdateStatus receives the unconverted channel infos, while the FPGA entries
                    // below use the K7-converted ones.
                    var channelInfosNoneConvert = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(signalNames);
                    FlowRunnerContext.UpdateStatus(acTiming, channelInfosNoneConvert);
                    var channelInfos = channelInfosNoneConvert.OfType<IOChannelInfo>().ToList();
                    channelInfos = ChannelMapConverter.K7Convert(channelInfosNoneConvert, FlowRunnerContext.FlowContext.ChannelMapType).OfType<IOChannelInfo>().ToList();

                    // Item1 of the frequency table lookup becomes every entry's Coefficient; an
                    // out-of-range period throws _10006 here before any channel is built.
                    var retrunCoefficient = GetDDSRemainFrenqence((double)acTiming.Period).Item1;
                    // Declared outside the loop so that after it ends they hold the last channel's
                    // adjusted values, which the clock entry below uses; with no channels they
                    // keep the raw values.
                    double driverData = (float)acTiming.DriveData;
                    double driverReturn = (float)acTiming.DriveReturn;
                    for (int channelIndex = 0; channelIndex < channelInfos.Count; channelIndex++)
                    {
                        // Frequency is 1e6 divided by period; for example period 250 gives 4000,
                        // which selects the frequency-dependent delay.
                        double frequency = 1000d / (double)acTiming.Period * 1000;
                        double delayFromFrequency = FlowRunnerContext.OffsetManager.GetACTimingOffsetByFrequency(frequency);

                        // Each channel starts again from the raw timing values, so one channel's
                        // table offsets never leak into the next.
                        double driverOn = (float)acTiming.DriveOn;
                        driverData = (float)acTiming.DriveData;
                        driverReturn = (float)acTiming.DriveReturn;
                        double open = (float)acTiming.Open;

                        //表格的(开时间,闭时间)

                        (open, driverOn) = JustOpenTable(acTiming, channelInfos, channelIndex, delayFromFrequency, open);

                        //比较的基准点移动
                        open = JustCompareStrobebyTable(acTiming, channelInfos, channelIndex, open);

                        //AC时序的值调整
                        (double justdriverOn, double justdriverData, double justdriverReturn, double justopen) = JustACALLbyTable(acTiming, channelInfos, channelIndex, open);
                        // Table offsets from JustACALLbyTable are added on top of the
                        // delay-adjusted values; with no table entry they are all zero.
                        driverOn = driverOn + justdriverOn;
                        driverData = driverData + justdriverData;
                        driverReturn = driverReturn + justdriverReturn;
                        open = open + justopen;

                        // Close is taken from the final open, so Close and Open always carry the
                        // same fraction.
                        double close = open;

                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"Ac Just (able): ChannelNo:{channelInfos[channelIndex].No},OpenBefore: {acTiming.Open},CloseBefore: {acTiming.Close},justDelay:{delayFromFrequency + channelInfos[channelIndex].ACTimingOffsetInfo.Delay}, justVaule: {(delayFromFrequency + channelInfos[channelIndex].ACTimingOffsetInfo.Delay) / (double)acTiming.Period},Open:{open}");
                        }

                        #region 设置Chx信息
                        // Each value is stored twice: as a quantized NumberType step for the
                        // hardware and, for data, return and drive-on, as the raw double.
                        var chx = new FPGACHXInfo(channelInfos[channelIndex]);
                        chx.Fmt = acTiming.Format;
                        chx.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverOn)).type;
                        chx.DriverOff = NumConvert(FlowRunnerContext.FlowConfiguration.DIGITALCARD_INPUT_DELAY.ToUpper());
                        chx.CompareMode = acTiming.EdgeMode;
                        // Only the fractional part of open goes into Open; for open 2.375 the
                        // NumberType comes from 0.375 and Cross below gets 2.
                        chx.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle(open % 1)).type;
                        chx.Coefficient = retrunCoefficient;
                        chx.DriverDataValue = driverData;
                        chx.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverData)).type;
                        chx.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverReturn)).type;
                        chx.DriveReturnValue = driverReturn;
                        chx.DriveOnValue = driverOn;

                        // Period is what CompareLast and CompareInit check against
                        // SingleEdgePeriod.
                        chx.Period = (double)acTiming.Period;

                        fPGAChxes.Add(chx);
                        #endregion 设置Chx信息

                        #region 设置Cpx信息
                        // Built for the same channel and at the same list position as the CHX
                        // above, which CompareLast depends on.
                        var cpx = new FPGACPXInfo(channelInfos[channelIndex]);
                        cpx.CompareMode = acTiming.EdgeMode;
                        cpx.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle(open % 1)).type;
                        cpx.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverOn)).type;
                        // Cross is the whole-period part of open, truncated toward zero.
                        cpx.Cross = (int)open;
                        cpx.Period = (double)acTiming.Period;
                        cpx.Close = NumberTypeHelper.GetNumberType(Convert.ToSingle(close % 1)).type;
                        cpx.Coefficient = retrunCoefficient;

                        fPGACpxes.Add(cpx);
                        #endregion 设置Cpx信息
                    }
                    //应用
                    if (acTiming.Format != FmtMode.NR) //NR模式，不需要生成fPGAClks
                    {
                        // Only two clock entries are allowed: the first non-NR timing gets
                        // TapsType 0, the second 1, and a third throws _10008.
                        if (i > 1) { var except = new IxvotorException(Level.Error, Module.Hardware, "_10008", null, functionName); logger.Error(except); throw except; }

                        var clk = new FPGACLKInfo();
                        clk.SignalName = acTiming.GetSignalNames();
                        // TapsType is the running count cast to the enum, so its value follows the
                        // order the timings appear in.
                        clk.TapsType = (TapsType)i;
                        clk.Coefficient = retrunCoefficient;
                        clk.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverData)).type;
                        clk.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverReturn)).type;
                        fPGAClks.Add(clk);
                        i++;
                    }
                    #endregion 取13配置数据
                }
            }
            return retVal;
        }

        /// <summary>
        /// Looks up a replacement open edge keyed by period, channel, drive-on phase and the raw
        /// Open. On a hit the returned value replaces open outright instead of being added,
        /// discarding the earlier delay and TDR shifts.
        /// </summary>
        private double JustCompareStrobebyTable(ACTimingInfo acTiming, List<IOChannelInfo> channelInfos, int channelIndex, double open)
        {
            //比较基准点
            var phase = GetDriveOnPhase((float)acTiming.DriveOn);//计算phase 只需要小数点后

            // The key uses the ToString forms of period and Open, so table keys must match those
            // exact string renderings.
            ComPareStrobeOffset key = new ComPareStrobeOffset { Period = acTiming.Period.ToString(), Channel = channelInfos[channelIndex].No, Phase = phase.ToString(), ComPareStrobe = acTiming.Open.ToString() };

            if (FlowRunnerContext.ComPareStrobeOffsetOFFSET != null)
            {
                if (FlowRunnerContext.ComPareStrobeOffsetOFFSET.ContainsKey(key))
                {
                    // Throws FormatException if the table text, after trimming, does not parse as
                    // a double.
                    open = double.Parse(FlowRunnerContext.ComPareStrobeOffsetOFFSET[key].Trim());

                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"ComPareStrobe Just (Table): ChannelNo:{channelInfos[channelIndex].No},Phase:{phase},ComPareStrobe:{acTiming.Open},Open:{open}");
                    }
                }
            }

            // Without a table or a matching key, open passes through unchanged.
            return open;
        }

        /// <summary>
        /// Returns additive corrections for drive-on, data, return and edge, keyed by period string
        /// and channel; all four are zero when the table is absent or has no entry.
        /// </summary>
        private (double justdriverOn, double justdriverData, double justdriverReturn, double acTimingEdge) JustACALLbyTable(ACTimingInfo acTiming, List<IOChannelInfo> channelInfos, int channelIndex, double open)
        {
            double driverOn = 0, driverData = 0, driverReturn = 0, acTimingEdge = 0;

            ACOffsetKey key = new ACOffsetKey { Period = acTiming.Period.ToString(), Channel = channelInfos[channelIndex].No };
            if (FlowRunnerContext.ACOffsetOFFSETAll != null)
                if (FlowRunnerContext.ACOffsetOFFSETAll.ContainsKey(key))
                {
                    // Each stored field is parsed separately; any field that does not parse as a
                    // double throws.
                    driverOn = double.Parse(FlowRunnerContext.ACOffsetOFFSETAll[key].DriverOn);
                    driverData = double.Parse(FlowRunnerContext.ACOffsetOFFSETAll[key].DriverData);
                    driverReturn = double.Parse(FlowRunnerContext.ACOffsetOFFSETAll[key].DriverReturn);
                    acTimingEdge = double.Parse(FlowRunnerContext.ACOffsetOFFSETAll[key].Edge);

                    logger.Debug($"JustACALLbyTable Just（Table）：ChannelNo:{channelInfos[channelIndex].No},driverOn:{driverOn},driverData:{driverData},driverReturn:{driverReturn},open:{acTimingEdge}");
                }

            return (driverOn, driverData, driverReturn, acTimingEdge);
        }

        /// <summary>
        /// Same lookup as JustCompareStrobebyTable, but phase and strobe come from the setting's
        /// EdgeInfo.
        /// </summary>
        private double JustCompareStrobebyCode(ACTimingSetting acTiming, List<IOChannelInfo> channelInfos, int channelIndex, double open)
        {
            //比较基准点
            var phase = GetDriveOnPhase(acTiming.EdgeInfo.DriverOn);//计算phase 只需要小数点后

            // Period and EdgeInfo.Open are turned into strings here as well, so they must render
            // exactly as the table keys do.
            ComPareStrobeOffset key = new ComPareStrobeOffset { Period = acTiming.Period.ToString(), Channel = channelInfos[channelIndex].No, Phase = phase.ToString(), ComPareStrobe = acTiming.EdgeInfo.Open.ToString() };

            if (FlowRunnerContext.ComPareStrobeOffsetOFFSET != null)
            {
                if (FlowRunnerContext.ComPareStrobeOffsetOFFSET.ContainsKey(key))
                {
                    open = double.Parse(FlowRunnerContext.ComPareStrobeOffsetOFFSET[key].Trim());

                    if (logger.IsDebugEnabled)
                        logger.Debug($"ComPareStrobe Just(Code): ChannelNo:{channelInfos[channelIndex].No},Phase:{phase},ComPareStrobe:{acTiming.EdgeInfo.Open},Open:{open}");
                }
            }

            return open;
        }

        /// <summary>
        /// Same additive table lookup as JustACALLbyTable, keyed by the setting's period string and
        /// the channel.
        /// </summary>
        private (double justdriverOn, double justdriverData, double justdriverReturn, double acTimingEdge) JustACALLbyCode(ACTimingSetting acTiming, List<IOChannelInfo> channelInfos, int channelIndex, double open)
        {
            double driverOn = 0, driverData = 0, driverReturn = 0, acTimingEdge = 0;

            ACOffsetKey key = new ACOffsetKey { Period = acTiming.Period.ToString(), Channel = channelInfos[channelIndex].No };
            if (FlowRunnerContext.ACOffsetOFFSETAll != null)
                if (FlowRunnerContext.ACOffsetOFFSETAll.ContainsKey(key))
                {
                    driverOn = double.Parse(FlowRunnerContext.ACOffsetOFFSETAll[key].DriverOn);
                    driverData = double.Parse(FlowRunnerContext.ACOffsetOFFSETAll[key].DriverData);
                    driverReturn = double.Parse(FlowRunnerContext.ACOffsetOFFSETAll[key].DriverReturn);
                    acTimingEdge = double.Parse(FlowRunnerContext.ACOffsetOFFSETAll[key].Edge);

                    logger.Debug($"JustACALLbyTable Just（Table）：ChannelNo:{channelInfos[channelIndex].No},driverOn:{driverOn},driverData:{driverData},driverReturn:{driverReturn},open:{acTimingEdge}");
                }

            return (driverOn, driverData, driverReturn, acTimingEdge);
        }

        /// <summary>
        /// 获取DriveOn phase（相位对应值）
        /// </summary>
        /// <param name="driveOnSource">1:45:16</param>
        /// <returns></returns>
        private static ushort GetDriveOnPhase(double driveOnSource)
        {
            // Quantizes drive-on to a NumberType step, turns it back into a double and scales by
            // 8; a value of 0.5 gives phase 4.
            var phase = (ushort)Math.Round(NumberTypeHelper.EnumToDouble(NumberTypeHelper.GetNumberType(Convert.ToSingle(driveOnSource)).type) * 8);
            // A result of 8 is clamped to 7, so the phase always falls in 0 to 7.
            if (phase == 8) { return 7; } else { return phase; } //不存在8相位的值
        }

        /// <summary>
        /// Shifts open by the frequency delay plus the channel's own delay, each divided by the
        /// period, then quantizes the fraction. When the channel has a TDR range covering the
        /// period, open restarts from the raw Open and only the TDR shifts apply.
        /// </summary>
        private (double open, double driverOn) JustOpenTable(ACTimingInfo acTiming, List<IOChannelInfo> channelInfos, int channelIndex, double delayFromFrequency, double open)
        {
            double driverOn = (float)acTiming.DriveOn;
            // Both delays are expressed in periods: with period 100, delayFromFrequency 5 and
            // channel delay 3, open moves by 0.08.
            var JustValue = GetJustOpen((float)acTiming.Open, (float)(delayFromFrequency / (double)acTiming.Period) + (float)(channelInfos[channelIndex].ACTimingOffsetInfo.Delay / (double)acTiming.Period));
            var justV = (int)JustValue;
            // Integer part kept and only the fraction snapped by GetStepValue, so 2.37 keeps 2 and
            // quantizes 0.37.
            var ff = NumberTypeHelper.GetStepValue((float)JustValue % 1);
            open = justV + ff;

            // TDR correction runs only when the per-channel TDR table has at least one entry.
            if (FlowRunnerContext.TDROFFSET != null && FlowRunnerContext.TDROFFSET.Any())
            {
                var frequencyDou = 1000d / (double)acTiming.Period * 1000;
                if (FlowRunnerContext.TDROFFSET.ContainsKey(channelInfos[channelIndex].No))
                {
                    // Takes the first range whose TMin..TMax includes the period, inclusive at
                    // both ends; a default pair with a null Key means no range matched.
                    var target = FlowRunnerContext.TDROFFSET[channelInfos[channelIndex].No].FirstOrDefault(t => t.Key.TMin <= (double)acTiming.Period && (double)acTiming.Period <= t.Key.TMax);
                    if (target.Key != null)
                    {
                        // Max and min are taken over every channel's value for that same range, so
                        // each channel is aligned relative to the whole slot.
                        var tdrMax = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Max(x => x.Value);
                        var tdrMin = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Min(x => x.Value);
                        var tdrOffSet = target.Value;
                        // Resetting to the raw Open here drops the frequency and channel delay
                        // applied above.
                        JustValue = (float)acTiming.Open;
                        // The edge moves by (own − min) / period; with values 10, 14, 20 and
                        // period 100, the channel at 14 moves by 0.04 and the one at 10 not at
                        // all.
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDREdge)
                        {
                            JustValue = GetJustOpen((float)acTiming.Open, (tdrOffSet - tdrMin) / (double)acTiming.Period);
                        }
                        // Drive-on moves by (max − own) / period; with the same values the channel
                        // at 14 moves by 0.06 and the one at 20 not at all.
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDRDriverOn)
                        {
                            driverOn = GetJustOpen((float)acTiming.DriveOn, (tdrMax - tdrOffSet) / (double)acTiming.Period);
                        }

                        // Re-quantized from the TDR-based value even if neither flag is set, in
                        // which case it equals the quantized raw Open.
                        justV = (int)JustValue;
                        ff = NumberTypeHelper.GetStepValue((float)JustValue % 1);
                        open = justV + ff;

                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},tdn={target.Value},min={tdrMin},max={tdrMax}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},Open={JustValue},frequency={frequencyDou},Delay={(tdrOffSet - tdrMin) / (double)acTiming.Period}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},DriveOnBefore={acTiming.DriveOn},DriveOnAfter={driverOn},Delay={(tdrMax - tdrOffSet) / (double)acTiming.Period}");
                        }
                    }
                }
            }
            return (open, driverOn);
        }

        /// <summary>
        /// Setting-based variant of JustOpenTable; the initial shift uses only the frequency delay,
        /// not the channel's ACTimingOffsetInfo delay.
        /// </summary>
        private (double open, double driverOn) JustOpenCode(double period, EdgeInfo edgeInfo, List<IOChannelInfo> channelInfos, int channelIndex, double open, double delayFromFrequency)
        {
            var driverOn = edgeInfo.DriverOn;
            open = edgeInfo.Open;
            // GetJustOpen keeps the raw open when the shift would make it negative.
            var JustValue = GetJustOpen(open, delayFromFrequency / period);
            var justV = (int)JustValue;
            var ff = NumberTypeHelper.GetStepValue((float)JustValue % 1);
            open = justV + ff;

            // Same TDR handling as JustOpenTable: inclusive period range, max and min across all
            // channels for that range, with the edge and drive-on shifts controlled by separate
            // flags.
            if (FlowRunnerContext.TDROFFSET != null && FlowRunnerContext.TDROFFSET.Any())
            {
                if (FlowRunnerContext.TDROFFSET.ContainsKey(channelInfos[channelIndex].No))
                {
                    var frequencyDou = 1000 / period * 1000;
                    var target = FlowRunnerContext.TDROFFSET[channelInfos[channelIndex].No].FirstOrDefault(t => t.Key.TMin <= period && period <= t.Key.TMax);
                    if (target.Key != null)
                    {
                        // When a TDR range applies, open starts again from the raw edge value.
                        open = edgeInfo.Open;
                        var tdrMax = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Max(x => x.Value);
                        var tdrMin = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Min(x => x.Value);
                        var tdrOffSet = target.Value;
                        // Without ActiveTDREdge the raw edge value is used as-is and only
                        // quantized below.
                        JustValue = open;
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDREdge)
                        {
                            JustValue = GetJustOpen(open, (tdrOffSet - tdrMin) / period);
                        }
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDRDriverOn)
                        {
                            driverOn = GetJustOpen(edgeInfo.DriverOn, (tdrMax - tdrOffSet) / period);
                        }

                        justV = (int)JustValue;
                        ff = NumberTypeHelper.GetStepValue((float)JustValue % 1);
                        open = justV + ff;

                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},tdn={target.Value},min={tdrMin},max={tdrMax}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},frequency={frequencyDou},Open={JustValue},Delay={(tdrOffSet - tdrMin) / period}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},DriveOnBefore={edgeInfo.DriverOn},DriveOnAfter={driverOn},Delay={(tdrMax - tdrOffSet) / period}");
                        }
                    }
                }
            }
            return (open, driverOn);
        }

        /// <summary>
        /// Computes the compare cross for one channel: applies the per-channel table edge offset,
        /// the frequency and caller delays, quantization and optional TDR edge shift, then rounds
        /// the integer part up by one when the fractional delay nearly fills a full coefficient.
        /// </summary>
        public int GetCrossByPinName(double openIn, double periodIn, double delay = 0, int channel = 0)
        {
            // 1e6 / period again; with period 250 this is 4000.
            double frequency = 1000 / periodIn * 1000;
            double delayFromFrequency = FlowRunnerContext.OffsetManager.GetACTimingOffsetByFrequency(frequency);

            // Only an existing, non-empty table is consulted, and its Edge value is added to open
            // instead of replacing it.
            if (FlowRunnerContext.ACOffsetOFFSETAll != null && FlowRunnerContext.ACOffsetOFFSETAll.Any())
            {
                ACOffsetKey key = new ACOffsetKey { Period = periodIn.ToString(), Channel = channel };
                if (FlowRunnerContext.ACOffsetOFFSETAll != null)
                    if (FlowRunnerContext.ACOffsetOFFSETAll.ContainsKey(key))
                    {
                        openIn = openIn + double.Parse(FlowRunnerContext.ACOffsetOFFSETAll[key].Edge);
                        logger.Debug($"ACOffsetOFFSETAll Just（GetCross）：ChannelNo:{channel},openin:{openIn}");
                    }
            }

            var justV = (int)openIn;
            // Caller's delay and the frequency delay are both divided by the period; a negative
            // total that would push open below zero is ignored.
            var JustValue = GetJustOpen(openIn, (float)(delayFromFrequency / periodIn) + (float)(delay / periodIn));
            var justValue = (int)JustValue;
            var ff = NumberTypeHelper.GetStepValue((float)JustValue % 1);
            openIn = justValue + ff;

            // Unlike JustOpenTable, the TDR shift here starts from the already adjusted open, and
            // drive-on is not computed.
            if (FlowRunnerContext.TDROFFSET != null && FlowRunnerContext.TDROFFSET.Any() && FlowRunnerContext.TDROFFSET.ContainsKey(channel))
            {
                var target = FlowRunnerContext.TDROFFSET[channel].FirstOrDefault(t => t.Key.TMin <= periodIn && periodIn <= t.Key.TMax);
                if (target.Key != null)
                {
                    var tdrMax = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Max(x => x.Value);
                    var tdrMin = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Min(x => x.Value);
                    var tdrOffSet = target.Value;
                    // Without ActiveTDREdge, open only goes through quantization again.
                    JustValue = openIn;
                    if (FlowRunnerContext.FlowConfiguration.ActiveTDREdge)
                    {
                        JustValue = GetJustOpen(openIn, (tdrOffSet - tdrMin) / periodIn);
                    }
                    justValue = (int)JustValue;
                    ff = NumberTypeHelper.GetStepValue((float)JustValue % 1);
                    openIn = justValue + ff;

                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channel},frequency={frequency},Delay={target.Value / periodIn}");
                    }
                }
            }

            int cross = (int)openIn;
            // Same table coefficient used for the FPGA entries, so an out-of-range period throws
            // _10006.
            var retrunCoefficient = GetDDSRemainFrenqence(periodIn).Item1;

            int comparedCross = cross;
            logger.Debug("GetCross(SetCross):open:{0},coefficient:{1},cross{2},just:{3}", openIn, retrunCoefficient, cross, delay);

            // Only the fractional part drives the decision below; for open 3.9 the remainder is
            // 0.9 and the base cross is 3.
            var remainder = openIn % 1;
            var fpgaEnum = new FPGAEnum();
            // Rounds up when the delay result reaches coefficient − 1; with coefficient 8 a result
            // of 7 or more yields cross + 1.
            if (fpgaEnum.GetIutputDelayValueResult(remainder, retrunCoefficient) >= retrunCoefficient - 1)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"GetCross(Adjust):(delaycycle>first.Coefficient - 1):delaycycle:{new FPGAEnum().GetIutputDelayValueResult(remainder, retrunCoefficient)},coefficient:{retrunCoefficient}");
                }
                comparedCross += 1;
            }
            logger.Debug($"GetCross(Final):{comparedCross}");

            return comparedCross;
        }

        /// <summary>
        /// 修正偏移后值
        /// </summary>
        /// <param name="Open">偏移基准值</param>
        /// <param name="just">修正</param>
        /// <returns></returns>
        public double GetJustOpen(double Open, double just)
        {
            var retVal = Open + just;
            // A negative sum returns the unshifted value: Open 1.25 with just −0.5 gives 0.75, but
            // with just −2 stays 1.25.
            if (retVal < 0) { return Convert.ToDouble(Open); } //保持原来的值
            return retVal;
        }

        /// <summary>
        /// Setting-based counterpart of SelectAndSet: every setting is processed without name
        /// filtering and without an Open/Close check, returning new lists instead of filling the
        /// caller's.
        /// </summary>
        private (List<FPGACHXInfo> chxInfos, List<FPGACPXInfo> cpxInfos, List<FPGACLKInfo> clkInfos) FPGAInfoInitial(IFlowRunnerContext context, List<ACTimingSetting> settings)
        {
            List<FPGACHXInfo> chxInfos = new List<FPGACHXInfo>(); //结果
            List<FPGACPXInfo> cpxInfos = new List<FPGACPXInfo>();
            List<FPGACLKInfo> clkInfos = new List<FPGACLKInfo>();

            // Counts clock entries across settings; it sets TapsType and limits the count to two,
            // as in SelectAndSet.
            int i = 0;
            foreach (var acTiming in settings)
            {
                var signalNames = acTiming.PinName;
                var periodIn = acTiming.Period;
                var edgeInfo = acTiming.EdgeInfo;
                var fmtmode = acTiming.FmtMode;

                var channelInfosNoneConvert = context.ChannelMapProvider.GetChannelInfos(signalNames);
                FlowRunnerContext.UpdateStatus(acTiming, channelInfosNoneConvert);
                var channelInfos = channelInfosNoneConvert.OfType<IOChannelInfo>().ToList();
                channelInfos = ChannelMapConverter.K7Convert(channelInfosNoneConvert, FlowRunnerContext.FlowContext.ChannelMapType).OfType<IOChannelInfo>().ToList();
                // Computed once per setting because every channel of a setting shares its period.
                var retrunCoefficient = GetDDSRemainFrenqence(periodIn).Item1;

                //模拟端口对应的值
                double driverData = edgeInfo.DriverData;
                double driverReturn = edgeInfo.DriverReturn;

                #region 取13配置数据
                // For every channel, each value is first reset to the raw EdgeInfo values, then
                // run through open and TDR shifts, strobe replacement and additive table offsets,
                // in that order.
                for (int channelIndex = 0; channelIndex < channelInfos.Count; channelIndex++)
                {
                    #region 通过FLOWTABLE的值获取的实际值

                    double frequency = 1000 / periodIn * 1000;
                    double delayFromFrequency = context.OffsetManager.GetACTimingOffsetByFrequency(frequency);

                    var driverOn = edgeInfo.DriverOn;
                    driverData = edgeInfo.DriverData;
                    driverReturn = edgeInfo.DriverReturn;
                    var open = edgeInfo.Open;

                    //表格的(开时间,闭时间)
                    (open, driverOn) = JustOpenCode(periodIn, edgeInfo, channelInfos, channelIndex, open, delayFromFrequency);

                    //比较的基准点移动
                    open = JustCompareStrobebyCode(acTiming, channelInfos, channelIndex, open);

                    //AC时序的值调整
                    (double justdriverOn, double justdriverData, double justdriverReturn, double justopen) = JustACALLbyCode(acTiming, channelInfos, channelIndex, open);

                    // Adjusted values for this channel; after the loop driverData and driverReturn
                    // hold the last channel's values for the clock entry.
                    driverOn = driverOn + justdriverOn;
                    driverData = driverData + justdriverData;
                    driverReturn = driverReturn + justdriverReturn;
                    open = open + justopen;

                    double close = open;

                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"Ac Just(Code): ChannelNo:{channelInfos[channelIndex].No},OpenBefore: {edgeInfo.Open},CloseBefore: {edgeInfo.Close},justDelay:{delayFromFrequency + channelInfos[channelIndex].ACTimingOffsetInfo.Delay}, justVaule: {(delayFromFrequency + channelInfos[channelIndex].ACTimingOffsetInfo.Delay) / periodIn},Open:{open}");
                    }
                    #endregion

                    #region 设置Chx信息
                    // Field assignment matches SelectAndSet, so both entry paths yield comparable
                    // CHX entries for CompareLast.
                    var chxInfo = new FPGACHXInfo(channelInfos[channelIndex]);
                    chxInfo.Fmt = fmtmode;
                    chxInfo.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverOn)).type;
                    // DIGITALCARD_INPUT_DELAY is upper-cased before NumConvert, so "na" and "NA"
                    // both give _32_32.
                    chxInfo.DriverOff = NumConvert(context.FlowConfiguration.DIGITALCARD_INPUT_DELAY.ToUpper());
                    chxInfo.CompareMode = edgeInfo.CompareMode;
                    chxInfo.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle(open % 1)).type;
                    chxInfo.Coefficient = retrunCoefficient;
                    chxInfo.DriverDataValue = driverData;
                    chxInfo.DriveOnValue = driverOn;
                    chxInfo.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverData)).type;
                    chxInfo.DriveReturnValue = driverReturn;
                    chxInfo.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverReturn)).type;
                    chxInfo.Period = periodIn;

                    chxInfos.Add(chxInfo);
                    #endregion 设置Chx信息

                    #region 设置Cpx信息
                    var cpxInfo = new FPGACPXInfo(channelInfos[channelIndex]);
                    cpxInfo.CompareMode = edgeInfo.CompareMode;
                    cpxInfo.Period = periodIn;
                    cpxInfo.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverOn)).type;
                    cpxInfo.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle(open % 1)).type;
                    cpxInfo.Close = NumberTypeHelper.GetNumberType(Convert.ToSingle(close % 1)).type;
                    cpxInfo.Coefficient = retrunCoefficient;
                    // Cross is the truncated integer part of open and Open above its fractional
                    // part.
                    cpxInfo.Cross = (int)open;
                    cpxInfos.Add(cpxInfo);
                    #endregion 设置Cpx信息
                }
                //应用
                if (fmtmode != FmtMode.NR) //NR模式，不需要生成fPGAClks
                {
                    // A third non-NR setting throws _10008; this message carries no function name.
                    if (i > 1) { var except = new IxvotorException(Level.Error, Module.Hardware, "_10008", null); logger.Error(except); throw except; }

                    var clk = new FPGACLKInfo();
                    clk.SignalName = signalNames;
                    // First non-NR setting gets TapsType 0, the second 1.
                    clk.TapsType = (TapsType)i;
                    clk.Coefficient = retrunCoefficient;
                    clk.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverData)).type;
                    clk.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverReturn)).type;
                    clkInfos.Add(clk);
                    i++;
                }
                #endregion 取13配置数据   
            }

            return (chxInfos, cpxInfos, clkInfos);
        }

        /// <summary>
        /// Returns only DDS clock commands for the named timing's period; no channel commands are
        /// built, and the FPGA caches are left untouched.
        /// </summary>
        public List<List<byte>> GetACTimingCmdByName(string functionName)
        {
            ACTimingInfo activeFunction = FlowRunnerContext.FlowCatalog.GetByName<ACTimingInfo>(functionName);
            #region 存储当前AC时序模式
            // Records the active timing in the catalog under a key built from the slot number and
            // the ACTiming enum name, so each slot has its own entry.
            FlowRunnerContext.FlowCatalog.SetObject($"Slot_{FlowRunnerContext.SlotNo}_" + MyFunctionType.ACTiming.ToString(), activeFunction);
            #endregion

            double period = Convert.ToDouble(activeFunction.Period);
            List<List<byte>> activeFunCmd = GetDDSConfigCmd(period);
            return activeFunCmd;
        }

        /// <summary>
        /// Combines DDS commands followed by FPGA channel commands. Only the first setting's period
        /// configures the DDS, and an empty list throws at the first settings[0].
        /// </summary>
        public List<List<byte>> GetACTimingCmdBySetting(List<ACTimingSetting> settings)
        {
            var SingleEdgePeriod = FlowRunnerContext.FlowConfiguration.SingleEdgePeriod;
            var periodIn = settings[0].Period;

            // Runs the full cache comparison, so calling this changes the cached channel state
            // even if the returned commands are not sent.
            var cmdLinkedList = GetFPGACmdsByPinNames(settings);
            List<List<byte>> ddsCfgCmd = GetDDSConfigCmd(settings[0].Period);
            var retList = new List<List<byte>>();
            retList.AddRange(ddsCfgCmd);
            // Each command from the linked list is turned into a byte list so DDS and FPGA
            // commands share one result type.
            retList.AddRange(cmdLinkedList.Select(x => x.ToList()).ToList());
            return retList;
        }

        /// <summary>
        /// Delegates DDS command building to the hardware layer with the period's coefficient and
        /// flow-configuration switches.
        /// </summary>
        public List<List<byte>> GetDDSConfigCmd(double period)
        {
            var retCmd = new List<List<byte>>();
            var flowConfig = FlowRunnerContext.FlowConfiguration;

            var retrunCoefficient = GetDDSRemainFrenqence(period).Item1;
            // The boolean flag is true for pattern version Type_1_2 and later.
            return Hardware.GetDDSConfigCmd(period, retrunCoefficient, FlowRunnerContext.FlowConfiguration.StartK7Type, flowConfig.PatternVersion >= PatternVersionType.Type_1_2, FlowRunnerContext.FlowConfiguration.FrequencyDoubling, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod, FlowRunnerContext.FlowConfiguration.IDELAYTOTAPE);
        }

        /// <summary>
        /// 返回一个ushort[],第一个整数，第2个小数点后分子
        /// </summary>
        /// <param name="period"></param>
        /// <returns></returns>
        public (ushort, ushort) GetDDSRemainFrenqence(double period)
        {
            // Assumes the frequency table is sorted so its first entry has the lowest minimum and
            // its last the highest maximum; an empty table makes the index −1 and throws.
            int maxKIndex = FlowRunnerContext.FlowContext.FrequenceXmlInfos.Count - 1;

            // Truncated to an int: period 250 gives 4000, and period 3 gives 333333.
            int freq = (int)(1000000 / period);//计算频率

            var maxFreq = FlowRunnerContext.FlowContext.FrequenceXmlInfos[maxKIndex].PortFrequenceMax;
            var minFreq = FlowRunnerContext.FlowContext.FrequenceXmlInfos[0].PortFrequenceMin;
            // Bounds converted back to periods for the error message only.
            var min = 1000000 / maxFreq;
            var max = 1000000 / minFreq;

            // Range check against the overall table bounds, inclusive at both ends.
            if (freq >= FlowRunnerContext.FlowContext.FrequenceXmlInfos[0].PortFrequenceMin
                    && freq <= FlowRunnerContext.FlowContext.FrequenceXmlInfos[maxKIndex].PortFrequenceMax)
            //周期在频率最小值和最大值的范围中
            {
                foreach (var frequenceListItem in FlowRunnerContext.FlowContext.FrequenceXmlInfos)
                {
                    // The first entry whose inclusive range contains the frequency wins when
                    // ranges overlap.
                    if (freq < frequenceListItem.PortFrequenceMin || freq > frequenceListItem.PortFrequenceMax) continue;
                    var coffientRet = (ushort)frequenceListItem.Coefficient;
                    var subCoffientRet = (ushort)frequenceListItem.SubCoefficient;
                    return (coffientRet, subCoffientRet);
                }
            }
            else
            {
                throw new IxvotorException(Level.Error, Module.Hardware, "_10006", null, min, max, period);
            }
            // Reached when the frequency lies within the overall bounds but in a gap between
            // entries, reporting the same _10006 error.
            throw new IxvotorException(Level.Error, Module.Hardware, "_10006", null, min, max, period);
        }

        /// <summary>
        /// Sets KeepAlive on the cached CHX of each mapped channel and sends each channel's CHX
        /// command right away; while set, CompareInit will not reset those CHX entries when the
        /// channel goes unused.
        /// </summary>
        public void SetKeepAlive(string[] pinNames, bool keepAlive)
        {
            var infos = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames);
            var channelInfos = ChannelMapConverter.K7Convert(infos, FlowRunnerContext.FlowContext.ChannelMapType).OfType<IOChannelInfo>().ToList();

            // Only channels present in the cache are touched; mapped channels outside it are
            // skipped silently.
            _chxInfoByChannel.Where(x => channelInfos.Any(y => y.No == x.ChannelInfo.No)).ToList().ForEach(x =>
              {
                  x.KeepAlive = keepAlive;
                  var cmd = Hardware.ResultChx(x);
                  FlowRunnerContext.Communicator.Send(cmd);
              });
        }

        /// <summary>
        /// 保持数字信号的状态
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="isEnable"></param>
        /// <returns></returns>
        public List<byte[]> KeepAlive(string[] pinNames, bool isEnable)
        {
            // Channel numbers here come from the map without K7 conversion, unlike
            // ClockGeneration.
            var channels = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames).Select(x => x.No).ToArray();
            // An unknown pin set is only logged at debug level and returns null instead of
            // throwing.
            if (channels.Length == 0)
            {
                var exception = new IxvotorException(Level.Error, Module.ACTiming, "_10040", null, FlowRunnerContext.ChannelMapProvider.SlotInfo.No, nameof(KeepAlive), string.Join(",", pinNames));
                logger.Debug(exception);
                return null;
            }
            // Commands are sent before the state is recorded, so the state map reflects what was
            // requested even if sending has no visible result.
            var retCmd = FlowRunnerContext.FreeRunningStateManager.KeepAlive(channels, isEnable);
            FlowRunnerContext.Communicator.Send(retCmd);
            for (var m = 0; m < channels.Length; m++)
            {
                var channel = channels[m];
                // The indexer stores or overwrites the flag per channel, so a channel listed twice
                // just keeps the last value.
                FlowRunnerContext.FreeRunningStateManager.KeepAliveState[channel] = isEnable;
            }
            if (logger.IsDebugEnabled)
            {
                logger.Debug(FlowRunnerContext.FreeRunningStateManager.ToString());
            }
            return retCmd;
        }

        /// <summary>
        /// free runing压发
        /// </summary>
        /// <param name="pinNames"></param> 需要working的通道
        /// <param name="isEnable"></param>
        /// <returns></returns>
        public List<byte[]> ClockGeneration(string[] pinNames, bool isEnable)
        {
            //switch to k7 channel
            var channels = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames).Select(x => x.No).ToArray();
            // Converted to K7 channel numbers before building the page; there is no empty-channel
            // check here.
            channels = ChannelMapConverter.K7Convert(channels, FlowRunnerContext.FlowContext.ChannelMapType).ToArray();
            //start mode 0            
            var retCmd = FreeRunningClkPage(channels, isEnable);
            // The page is sent immediately and also returned to the caller.
            FlowRunnerContext.Communicator.Send(retCmd);
            for (var m = 0; m < channels.Length; m++)
            {
                var channel = channels[m];
                // Free-running state is recorded per converted channel number.
                FlowRunnerContext.FreeRunningStateManager.FreeRunningState[channel] = isEnable;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug(FlowRunnerContext.FreeRunningStateManager.ToString());
            }
            return retCmd;
        }
        /// <summary>
        /// Single-page variant: the reset-enable and reset-release commands use the default 0xF
        /// mask and wrap fixed register writes plus the state manager's free-running data.
        /// </summary>
        private List<byte[]> FreeRunningClkPage(int[] channels, bool isEnable)
        {
            var retCmd = new List<byte[]>();
            var data = FlowRunnerContext.FreeRunningStateManager.FreeRunning(channels, isEnable);
            // Every write in the page sits between the reset-enable command here and the
            // reset-release command at the end.
            retCmd.Add(GetSocRstConfig(true, 0xF));
            retCmd.Add(new byte[] { 0xE, 0xE6, 0x18, 0, 0xcb, 0x01, 0x0, 0x08, 0x17, 0x1d });
            retCmd.Add(new byte[] { 0xE, 0xE6, 0x18, 0, 0xcc, 0x01, 0x0, 0x09, 0x0, 0x0 });
            retCmd.Add(new byte[] { 0xE, 0xE6, 0x18, 0, 0x80, 0x01, 0x0, 0x00, 0x0, 0x4 });
            retCmd.AddRange(data);
            retCmd.Add(GetSocRstConfig(false, 0xF));

            return retCmd;
        }

        /// <summary>
        /// free runing压发
        /// </summary>
        /// <param name="period">周期</param>
        /// <param name="pinNames"></param> 需要working的通道
        /// <param name="isEnable"></param>
        /// <returns></returns>
        public List<byte[]> ClockGeneration(double period, string[] pinNames, bool isEnable)
        {
            // Period must lie within 7.5 to 420 inclusive; outside that range _50023 is thrown
            // after logging.
            if (period < 7.5 || period > 420) { var except = new IxvotorException(Level.Error, Module.ACTiming, "_50023", null, period, 7.5, 420d); logger.Error(except); throw except; }

            // A null or empty pin list throws _50024.
            if (pinNames == null || pinNames.Length == 0) { var except = new IxvotorException(Level.Error, Module.ACTiming, "_50024", null); logger.Error(except); throw except; }
            //switch to k7 channel
            var channels = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames).Select(x => x.No).ToArray();
            // Pins that map to no channel only log at debug and return null.
            if (channels.Length == 0)
            {
                var exception = new IxvotorException(Level.Error, Module.ACTiming, "_10040", null, FlowRunnerContext.ChannelMapProvider.SlotInfo.No, nameof(ClockGeneration), string.Join(",", pinNames));
                logger.Debug(exception);
                return null;
            }

            // Conversion happens after the empty check, so the page is grouped by converted
            // numbers.
            channels = ChannelMapConverter.K7Convert(channels, FlowRunnerContext.FlowContext.ChannelMapType).ToArray();
            //start mode 0            
            var retCmd = FreeRunningClkPage(period, channels, isEnable);
            FlowRunnerContext.Communicator.Send(retCmd);
            for (var m = 0; m < channels.Length; m++)
            {
                var channel = channels[m];
                // State is stored under the converted channel numbers, like the parameterless
                // overload.
                FlowRunnerContext.FreeRunningStateManager.FreeRunningState[channel] = isEnable;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug(FlowRunnerContext.FreeRunningStateManager.ToString());
            }
            return retCmd;
        }

        /// <summary>
        /// Finds the multiplier and integer divider that best approximate the requested frequency,
        /// then emits one command page per K7 group that has channels, each split into
        /// reset-bracketed register blocks.
        /// </summary>
        private List<byte[]> FreeRunningClkPage(double period, int[] channels, bool isEnable)
        {
            var retCmd = new List<byte[]>();
            // Frequency is 1000 / period rounded to three decimals; period 10 gives 100.
            var freq = Math.Round(1000 / period, 3);

            var freeRunningModes = new List<FreeRunningMode>();
            // Groups channels by K7 index before building any commands.
            var dic = GetK7Index(channels);

            #region MAX DIVM<7>
            // Tries multipliers 6 to 16, each scaled by 100.
            for (int m = 6; m <= 16; m++)
            {
                var freeMValue = m * 100;
                var divCount = freeMValue / freq / 2;
                // Only dividers from 2 to 126 are kept; period 420 gives freq 2.381, for which m 6
                // yields about 126.0 and larger m are dropped.
                if (divCount < 2 || divCount > 126) continue;
                // Achieved frequency is freeMValue / 2 / rounded divider; for period 10, m 6 gives
                // divider 3 and exactly 100.
                var intDivCount = Math.Round(divCount);
                freeRunningModes.Add(new FreeRunningMode(m, intDivCount, Math.Round(freeMValue / 2 / intDivCount, 3)));
            }
            #endregion

            // LINQ OrderBy is stable, so among equally close candidates the smallest multiplier
            // wins; for period 10, m 6 and m 8 both hit 100 and m 6 is chosen.
            var order = freeRunningModes.OrderBy(n => Math.Abs(n.Freq - freq));
            var target = order.First();

            if (target.MValue == 0 || target.divCount == 0)
            {
                var except = new IxvotorException(Level.Error, Module.ACTiming, "_50023", null, period, 7.5, 420d);
                logger.Error(except);
                throw except;
            }
            // The multiplier, not the divider, is split into halves for the first register: m 6
            // gives (3, 3) and packs to 0x10C3.
            var evenOdd = CalculateRiseAndFall(target.MValue);
            var flag = evenOdd.mValue;
            var divnum = evenOdd.divValue;
            // Packs ((64 | flag) << 6) | divnum into a ushort; the bytes are emitted index 1
            // first, so on a little-endian host the high byte leads.
            var mCipDivCntValue = BitConverter.GetBytes((ushort)((DEFAULT_MAX_K7_CHANNEL_COUNT | flag) << 6 | divnum));

            // Iterates every K7 index from 0 to MAX_K7_COUNT − 1 in order.
            foreach (var item in dic)
            {
                // K7 groups without any requested channel get no commands at all.
                if (item.Value.Count == 0) continue;
                // One bit per K7: index 0 gives 1, index 2 gives 4.
                byte k7Index = (byte)Math.Pow(2, item.Key);
                var strobeOnData = new byte[] { 0xE, 0xE6, 0x18, 0, 0x80, k7Index, 0x0, 0x0, 0x0, 0x4 };
                // Free-running data covers only this group's channels and is generated before the
                // commands that embed it.
                var freeRunningData = FlowRunnerContext.FreeRunningStateManager.FreeRunning(item.Value.ToArray(), isEnable);
                // Each register block below sits between a reset-enable and a reset-release
                // command for this K7.
                retCmd.Add(GetSocRstConfig(true, k7Index));
                retCmd.Add(new byte[] { 0xE, 0xE6, 0x18, 0, 0xcb, k7Index, 0x0, 0x14, mCipDivCntValue[1], mCipDivCntValue[0] });

                retCmd.Add(new byte[] { 0xE, 0xE6, 0x18, 0, 0xcc, k7Index, 0x0, 0x15, 0x80, 0x80 });
                retCmd.Add(strobeOnData);
                retCmd.Add(GetSocRstConfig(false, k7Index));
                retCmd.Add(GetSocRstConfig(true, k7Index));
                // The divider is used whole for addresses 8, 12 and 14, and halved for address 10.
                retCmd.Add(GetCfgParas(target.divCount, 8, k7Index));
                retCmd.Add(new byte[] { 0xE, 0xE6, 0x18, 0, 0xcc, k7Index, 0x0, 0x9, 0x0, 0x0 });
                retCmd.Add(strobeOnData);
                retCmd.AddRange(freeRunningData);
                retCmd.Add(GetSocRstConfig(false, k7Index));

                retCmd.Add(GetSocRstConfig(true, k7Index));
                // Halving a double and truncating in GetCfgParas: divider 3 gives 1.5, which
                // becomes 1.
                retCmd.Add(GetCfgParas(target.divCount / 2, 10, k7Index));
                retCmd.Add(new byte[] { 0xE, 0xE6, 0x18, 0, 0xcc, k7Index, 0x0, 0x0b, 0x0, 0x0 });
                retCmd.Add(strobeOnData);
                retCmd.Add(GetSocRstConfig(false, k7Index));

                retCmd.Add(GetSocRstConfig(true, k7Index));
                retCmd.Add(GetCfgParas(target.divCount, 12, k7Index));
                retCmd.Add(new byte[] { 0xE, 0xE6, 0x18, 0, 0xcc, k7Index, 0x0, 0xd, 0x0, 0x0 });
                retCmd.Add(strobeOnData);
                retCmd.Add(GetSocRstConfig(false, k7Index));

                retCmd.Add(GetSocRstConfig(true, k7Index));
                retCmd.Add(GetCfgParas(target.divCount, 14, k7Index));
                retCmd.Add(new byte[] { 0xE, 0xE6, 0x18, 0, 0xcc, k7Index, 0x0, 0xF, 0x0, 0x0 });
                retCmd.Add(strobeOnData);
                retCmd.Add(GetSocRstConfig(false, k7Index));

            }

            return retCmd;
        }

        /// <summary>
        /// Maps each K7 index to the channels it owns, with an empty list pre-created for every
        /// index up to MAX_K7_COUNT.
        /// </summary>
        private Dictionary<int, List<int>> GetK7Index(int[] channels)
        {
            Dictionary<int, List<int>> dic = new Dictionary<int, List<int>>();
            for (var j = 0; j < FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT; j++)
            {
                dic.Add(j, new List<int>());
            }
            for (var i = 0; i < channels.Length; i++)
            {
                int chanel = channels[i]; ;
                // Channels are 1-based, 64 per K7: 1 to 64 go to index 0 (64 % 64 == 0 gives 64 /
                // 64 − 1 = 0), 65 to 128 to index 1.
                var index = chanel % DEFAULT_MAX_K7_CHANNEL_COUNT == 0 ? chanel / DEFAULT_MAX_K7_CHANNEL_COUNT - 1 : chanel / DEFAULT_MAX_K7_CHANNEL_COUNT;
                dic[index].Add(chanel);
            }
            return dic;
        }

        /// <summary>
        /// Builds one divider register write for the given address and K7 mask.
        /// </summary>
        private byte[] GetCfgParas(double drvCnt, byte addr, byte k7Index = 0xF)
        {
            // The divider is truncated to an int before being split into halves.
            var evenOdd = CalculateRiseAndFall((int)drvCnt);
            var flag = evenOdd.mValue;
            var divnum = evenOdd.divValue;
            // For divider 7: halves (3, 4), (64 | 3) << 6 | 4 = 4292 = 0x10C4.
            var mCipDivCntValue = BitConverter.GetBytes((ushort)((DEFAULT_MAX_K7_CHANNEL_COUNT | flag) << 6 | divnum));

            // Shares the fixed header of the other register writes, with the address and packed
            // bytes at the end.
            return new byte[] { 0xE, 0xE6, 0x18, 0, 0xcb, k7Index, 0x0, addr, mCipDivCntValue[1], mCipDivCntValue[0] };
        }

        /// <summary>
        /// 计算高低电频 节点 n/2 n/2+1 用于CB 16
        /// </summary>
        /// <param name="integerPart"></param>
        private (int mValue, int divValue) CalculateRiseAndFall(int integerPart)
        {
            // Even values split equally: 6 gives (3, 3).
            if (integerPart % 2 == 0)
            {
                var equal = integerPart / 2;
                return (equal, equal);
            }
            else
            {
                // Odd values put the extra unit in the second half: 7 gives (3, 4).
                var lowHalf = (integerPart - 1) / 2;
                return (lowHalf, lowHalf + 1);
            }
        }


        /// <summary>
        /// Reset command for the K7 mask; ResInf 1 when enabling and 0 when releasing, appended
        /// after a fixed header.
        /// </summary>
        private byte[] GetSocRstConfig(bool isEnable, byte k7Index = 0xF)
        {
            var retCmd = new List<byte> { 0xE, 0xE6, 0x18, 0, 0xaa, k7Index };
            var cmd = new SocRstConfig();
            cmd.ResInf = isEnable ? (ushort)1 : (ushort)0;
            retCmd.AddRange(cmd.GetBytes());
            return retCmd.ToArray();

        }

        /// <summary>
        /// Setting-based build pipeline; the steps must run in this order and all mutate the
        /// caches.
        /// </summary>
        public LinkedList<byte[]> GetFPGACmdsByPinNames(List<ACTimingSetting> settings)
        {
            var slotNo = FlowRunnerContext.SlotNo;

            // slotNo above is not read afterwards; the three lists come from FPGAInfoInitial.
            var (fPGAChxesSend, fPGAChannelsSend, fPGAClks) = FPGAInfoInitial(FlowRunnerContext, settings);

            // CompareLast updates used channels before CompareInit, so the CPX source
            // CopyDefalutChannel reads already holds this build's values.
            CompareLast(fPGAChxesSend, fPGAChannelsSend);
            CompareInit(fPGAChxesSend);
            // Clock taps are applied last, because CompareLast may replace cached CHX objects and
            // would otherwise drop a TapsType set earlier.
            ChangeCache(fPGAClks, FlowRunnerContext.ChannelMapProvider);
            // The hardware buffer is built from the whole caches, not just the entries of this
            // build; per-entry send flags decide what is included.
            return Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, fPGAClks, FlowRunnerContext.FlowConfiguration.StartK7Type, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod);
        }

        /// <summary>
        /// Forces every cached channel to period 250 in NR format with zero edges, marks all for
        /// sending, then builds and starts packaged commands directly.
        /// </summary>
        public void SetAc4M_NR()
        {
            // Throws _10006 if the frequency table does not cover period 250.
            var retrunCoefficient = GetDDSRemainFrenqence(250).Item1;

            // Acts on whatever the cache holds; with an empty cache only DDS commands are
            // produced.
            foreach (var chx in _chxInfoByChannel)
            {
                chx.Period = 250;
                chx.Coefficient = retrunCoefficient;
                chx.Status = ChannelStatus.Modified;
                chx.IsSend = true;
                chx.Fmt = FmtMode.NR;
                chx.Open = NumberType._0;
                chx.DriverOn = NumberType._0;
                chx.DriverData = NumberType._0;
                chx.DriverReturn = NumberType._0;
            }

            foreach (var cpx in _cpxInfoByChannel)
            {
                cpx.Period = 250;
                cpx.Coefficient = retrunCoefficient;
                cpx.Open = NumberType._0;
                cpx.DriverOn = NumberType._0;
                cpx.Cross = 0;
                cpx.Status = ChannelStatus.Modified;
                cpx.IsSend = true;
                cpx.IsDriverSend = true;
            }

            // An empty clock list is passed because NR format needs no clock entries.
            var cmdLinkedList = Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, new List<FPGACLKInfo>(), FlowRunnerContext.FlowConfiguration.StartK7Type, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod);
            var ddsCoefficient = GetDDSRemainFrenqence(250).Item1;
            // Recomputes the same coefficient for the DDS commands, which are appended after the
            // channel commands.
            var ddsCmd = Hardware.GetDDSConfigCmd(250, ddsCoefficient, FlowRunnerContext.FlowConfiguration.StartK7Type, FlowRunnerContext.FlowConfiguration.PatternVersion >= PatternVersionType.Type_1_2, FlowRunnerContext.FlowConfiguration.FrequencyDoubling, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod, FlowRunnerContext.FlowConfiguration.IDELAYTOTAPE);
            foreach (var item in ddsCmd)
            {
                cmdLinkedList.AddLast(item.ToArray());
            }

            // CmdPacker receives the combined command list, is asked to package it and then starts
            // the trim flow.
            CmdPacker cmdPacker = new CmdPacker(FlowRunnerContext, 0XFF, 238, cmdLinkedList.Select(x => x.ToList()).ToList());
            cmdPacker.GetPackagedCmds();
            cmdPacker.StartTrimFlow();
        }

        /// <summary>
        /// Named-timing build pipeline with the same order as GetFPGACmdsByPinNames.
        /// </summary>
        public LinkedList<byte[]> GetFPGACmdsByFunctionName(string functionName, List<ACTimingInfo> acTimings = null)
        {
            // Defaults to every ACTimingInfo in the catalog when the caller passes none.
            if (acTimings == null)
                acTimings = FlowRunnerContext.FlowCatalog.GetAll<ACTimingInfo>();
            var fPGAChxesSend = new List<FPGACHXInfo>();

            var fPGAChannelsSend = new List<FPGACPXInfo>();

            var fPGAClks = new List<FPGACLKInfo>();
            // No matching timing name throws _10009.
            if (!SelectAndSet(functionName, fPGAChxesSend, fPGAChannelsSend, fPGAClks, acTimings)) { var except = new IxvotorException(Level.Error, Module.Hardware, "_10009", null, functionName); logger.Error(except); throw except; };
            var slotNo = FlowRunnerContext.SlotNo;

            #region 比较寄存器中的数据
            CompareLast(fPGAChxesSend, fPGAChannelsSend);
            #endregion

            // Resets unused channels only after used ones are merged, for the same reason as in
            // the setting-based pipeline.
            CompareInit(fPGAChxesSend);
            // TapsType is written after the comparison steps so that replaced CHX objects still
            // get it.
            ChangeCache(fPGAClks, FlowRunnerContext.ChannelMapProvider);
            return Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, fPGAClks, FlowRunnerContext.FlowConfiguration.StartK7Type, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod);
        }

        /// <summary>
        /// 数字符号转换
        /// </summary>
        /// <param name="numStr"></param>
        /// <returns></returns>
        public NumberType NumConvert(string numStr)
        {
            // Matching is exact and case-sensitive after trimming; a null string throws
            // NullReferenceException on Trim.
            switch (numStr.Trim())
            {
                // "NA" maps to the same value as "1" and as any unrecognized text.
                case "NA":
                    return NumberType._32_32;
                case "0":
                    return NumberType._0;
                case "1/32":
                    return NumberType._1_32;
                case "2/32":
                    return NumberType._2_32;
                case "3/32":
                    return NumberType._3_32;
                case "4/32":
                    return NumberType._4_32;
                case "5/32":
                    return NumberType._5_32;
                case "6/32":
                    return NumberType._6_32;
                case "7/32":
                    return NumberType._7_32;
                case "8/32":
                    return NumberType._8_32;
                case "9/32":
                    return NumberType._9_32;
                case "10/32":
                    return NumberType._10_32;
                case "11/32":
                    return NumberType._11_32;
                case "12/32":
                    return NumberType._12_32;
                case "13/32":
                    return NumberType._13_32;
                case "14/32":
                    return NumberType._14_32;
                case "15/32":
                    return NumberType._15_32;
                case "16/32":
                    return NumberType._16_32;
                case "17/32":
                    return NumberType._17_32;
                case "18/32":
                    return NumberType._18_32;
                case "19/32":
                    return NumberType._19_32;
                case "20/32":
                    return NumberType._20_32;
                case "21/32":
                    return NumberType._21_32;
                case "22/32":
                    return NumberType._22_32;
                case "23/32":
                    return NumberType._23_32;
                case "24/32":
                    return NumberType._24_32;
                case "25/32":
                    return NumberType._25_32;
                case "26/32":
                    return NumberType._26_32;
                case "27/32":
                    return NumberType._27_32;
                case "28/32":
                    return NumberType._28_32;
                case "29/32":
                    return NumberType._29_32;
                case "30/32":
                    return NumberType._30_32;
                case "31/32":
                    return NumberType._31_32;
                // The full step is written as "1" rather than "32/32".
                case "1":
                    return NumberType._32_32;
                // Any unlisted string, such as "32/32" or "1.0", maps to _32_32.
                default:
                    return NumberType._32_32;
            }
        }

        /// <summary>
        /// Scales the frequency by the period's coefficient and divides by a fixed divider.
        /// </summary>
        public int GetDDsFreq(double period)
        {
            var flowConfig = FlowRunnerContext.FlowConfiguration;

            // Fixed divider applied to every result.
            var ddsDivider = 4;

            var coefficients = GetDDSRemainFrenqence(period);
            var coefficient = coefficients.Item1;

            // Period 250 with coefficient 8 gives 4000 × 8 / 4 = 8000, truncated to an int.
            return (int)(1000 / period * 1000 * coefficient / ddsDivider);
        }
    }
}
