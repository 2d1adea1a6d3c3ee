/*
 * Turns AC timing definitions, either named timings from the flow catalog or ad hoc settings, into
 * FPGA command frames for a digital channel card. Each timing's pins are mapped to card channel
 * numbers. Edge positions are shifted by a frequency-based offset and per-channel delays, or by a
 * TDR table, then split into whole cycles (Cross) and a fraction, and stored as paired CHX and CPX
 * entries. A per-channel cache holds the last values; each build merges new entries into it,
 * closes channels the timing leaves out, and passes the whole cache to the hardware object to make
 * the buffer. InitializeFPGAChannel must fill the cache before any build. DDS frames come from a
 * frequency table of coefficients, and the free-running clock and keep-alive helpers send their
 * own frames and record state in the context.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Model;
using Ixvotor.Core.Model.FPGA;
using Ixvotor.Core.Hardware.Enums;
using Ixvotor.Core.Model;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Primitives.Service.Extension;
using Ixvotor.Core.Model.Xml;
using Ixvotor.Core.Primitives.Utils;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Service.Pattern;
using Ixvotor.Core.Hardware.Model.RegConfigV3;

namespace Ixvotor.Core.Primitives.Service.AcTiming
{
    /// <summary>
    /// 特殊情况判断
    /// 1、ACTiming存在
    /// 2、Open等于Close
    /// </summary>
    public class ACTimingCommandFactoryNew : IACTimingCommandFactory, ICommandFactory<IActimingHardware>
    {
        /// <summary>
        /// Channels per K7 unit. InitializeFPGAChannel sizes both caches as MAX_K7_COUNT times
        /// this, so with MAX_K7_COUNT 2 the caches hold channels 1 to 128.
        /// </summary>
        private const int DEFAULT_MAX_K7_CHANNEL_COUNT = 64;

        /// <summary>
        /// Shared context read by nearly every method: channel map, offset manager, TDR table,
        /// configuration, flow catalog, communicator, slot number and free-running state manager.
        /// </summary>
        private IFlowRunnerContext FlowRunnerContext { get; set; }

        /// <summary>
        /// Turns the cached CHX/CPX entries and the clock entries into byte frames and builds the
        /// DDS configuration frames.
        /// </summary>
        public IActimingHardware Hardware { get; }

        /// <summary>
        /// Debug messages are guarded by IsDebugEnabled, so their interpolated strings are only
        /// built when debug logging is on.
        /// </summary>
        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region 构造函数


        /// <summary>
        /// Cache of the last CHX values per channel, where the entry at index No-1 belongs to
        /// channel No. CompareLast, CompareInit and ChangeCache all index it that way. The
        /// constructor and Initialize leave it empty, so InitializeFPGAChannel must fill it before
        /// a build.
        /// </summary>
        private List<FPGACHXInfo> _chxInfoByChannel = new List<FPGACHXInfo>();
        /// <summary>
        /// CPX counterpart with the same index rule. Every method here that resets one cache resets
        /// the other, which keeps the two the same length and lets CompareInit walk them in step.
        /// </summary>
        private List<FPGACPXInfo> _cpxInfoByChannel = new List<FPGACPXInfo>();

        /// <summary>
        /// Only stores the hardware object and the context. No cache entries exist until
        /// InitializeFPGAChannel runs.
        /// </summary>
        public ACTimingCommandFactoryNew(IActimingHardware hardware, IFlowRunnerContext acTimingContext)
        {
            Hardware = hardware;
            FlowRunnerContext = acTimingContext;
        }
        #endregion

        #region 初始化化参数
        /// <summary>
        /// Empties both caches. After this, a build that touches any channel throws _10160 in
        /// CompareLast until InitializeFPGAChannel refills them.
        /// </summary>
        public void Initialize()
        {
            _chxInfoByChannel = new List<FPGACHXInfo>();
            _cpxInfoByChannel = new List<FPGACPXInfo>();
        }
        /// <summary>
        /// 管脚上一次使用的ACTiming记录
        /// </summary>
        /// <param name="fPGAChxes"></param>
        /// <param name="fPGACpxes"></param>
        private void CompareLast(List<FPGACHXInfo> fPGAChxes, List<FPGACPXInfo> fPGACpxes)
        {
            // Merges freshly built entries into the cache. fPGAChxes and fPGACpxes are paired by
            // position, because SelectAndSet and FPGAInfoInitial add one CHX and one CPX per
            // channel in the same order.
            var count = fPGAChxes.Count();
            for (int i = 0; i < count; i++)
            {
                var no = fPGAChxes[i].ChannelInfo.No - 1;
                // A channel number with no cache entry throws _10160; this happens when the cache
                // is empty or the number is above its size. The check searches by number with Any,
                // but the lines below rely on the No-1 index rule.
                if (!_chxInfoByChannel.Any(x => x.ChannelInfo.No == fPGAChxes[i].ChannelInfo.No))
                {
                    throw new IxvotorException(Level.Error, Module.FW, Resource._10160, null, fPGAChxes[i].ChannelInfo.No);
                }

                // The cached entry is compared with the new one, for example channel 5 against
                // _chxInfoByChannel[4]. A false result replaces the cached entry below; a true
                // result keeps the old object and its flags.
                var chx = _chxInfoByChannel[no].CompareToChx(fPGAChxes[i]);
                var cpx = _cpxInfoByChannel[no].CompareToCpx(fPGACpxes[i]);
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"channel:{fPGAChxes[i].ChannelInfo.No}, Compare with previous,CHX={chx}，CPX={cpx}");
                }

                // The new object itself becomes the cache entry and is marked OpenDrive and
                // IsSend. Later builds then compare against it.
                if (chx == false)
                {
                    _chxInfoByChannel[no] = fPGAChxes[i];
                    _chxInfoByChannel[no].Status = ChannelStatus.OpenDrive;
                    _chxInfoByChannel[no].IsSend = true;
                }

                // CPX replacement also sets IsDriverSend, which the CHX branch has no counterpart
                // for.
                if (cpx == false)
                {
                    _cpxInfoByChannel[no] = fPGACpxes[i];
                    _cpxInfoByChannel[no].Status = ChannelStatus.OpenDrive;
                    _cpxInfoByChannel[no].IsDriverSend = true;
                    _cpxInfoByChannel[no].IsSend = true;
                }
            }
        }

        /// <summary>
        /// Closes channels the current timing does not use. Every cached entry whose channel number
        /// is missing from fPGAChxes is reset to a fresh Close entry and flagged for sending,
        /// unless it is already Close.
        /// </summary>
        private void CompareInit(List<FPGACHXInfo> fPGAChxes)
        {
            var channels = fPGAChxes.Select(t => t.ChannelInfo.No).ToArray();

            // Both lists are filtered from caches of equal length holding the same channel numbers
            // in the same order. So position i in notOpenForChx and notOpenForCpx names the same
            // channel.
            var notOpenForChx = _chxInfoByChannel.FindAll(t => !(channels.Contains(t.ChannelInfo.No))).ToList();
            var notOpenForCpx = _cpxInfoByChannel.FindAll(t => !(channels.Contains(t.ChannelInfo.No))).ToList();
            for (int i = 0; i < notOpenForChx.Count; i++)
            {
                var chxInfo = notOpenForChx[i].ChannelInfo;
                var no = chxInfo.No - 1;

                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Not use Channel: {chxInfo.No} Status:{notOpenForChx[i].Status}");
                }

                // Entries already Close are skipped, so a channel closed by an earlier build is
                // not flagged again. A CHX entry with KeepAlive set by SetKeepAlive is also left
                // open, while its CPX entry below is still closed.
                if (notOpenForChx[i].Status != ChannelStatus.Close)
                {
                    //当前的管脚是打开的。。那么进行清零赋值
                    if (_chxInfoByChannel[no].KeepAlive == false)
                    {
                        _chxInfoByChannel[no] = new FPGACHXInfo(chxInfo);
                        _chxInfoByChannel[no].Status = ChannelStatus.Close;
                        _chxInfoByChannel[no].IsSend = true;
                    }
                }

                // CPX reset ignores KeepAlive and sets both IsSend and IsDriverSend. The new entry
                // is built from the CHX entry's channel info, which is valid because the positions
                // match.
                if (notOpenForCpx[i].Status != ChannelStatus.Close)
                {
                    _cpxInfoByChannel[no] = new FPGACPXInfo(chxInfo);
                    _cpxInfoByChannel[no].Status = ChannelStatus.Close;
                    _cpxInfoByChannel[no].IsSend = true;
                    _cpxInfoByChannel[no].IsDriverSend = true;
                }
            }
        }

        #endregion

        #region ACTiming命令组包

        /// <summary>
        /// Stamps each clock entry's TapsType onto the cached CHX of every channel behind its
        /// signal names. It runs after CompareLast has swapped new objects into the cache, so the
        /// stamp lands on the entries the buffer is built from.
        /// </summary>
        private void ChangeCache(List<FPGACLKInfo> fPGAClks, IChannelMapProvider channelMapProvider)
        {
            for (int i = 0; i < fPGAClks.Count; i++)
            {
                var channels = channelMapProvider.GetChannelInfos(fPGAClks[i].SignalName, false).Select(t => t.No).ToArray();
                // Converted with the same K7Convert as the timing channels, so the numbers match
                // the cache index rule (channel minus one).
                channels = ChannelMapConverter.K7Convert(channels, FlowRunnerContext.FlowContext.ChannelMapType).ToArray();
                for (int j = 0; j < channels.Length; j++)
                {
                    var channel = channels[j];
                    _chxInfoByChannel[channel - 1].TapsType = fPGAClks[i].TapsType;
                }
            }
        }

        /// <summary>
        /// Rebuilds both caches with one fresh entry per channel, numbered from 1 so that entry No
        /// sits at index No-1. Any earlier per-channel state, including KeepAlive flags, is
        /// dropped.
        /// </summary>
        public void InitializeFPGAChannel()
        {
            var k7TypeNumber = FlowRunnerContext.SlotNo;
            var config = FlowRunnerContext.FlowConfiguration;
            _chxInfoByChannel = new List<FPGACHXInfo>();
            _cpxInfoByChannel = new List<FPGACPXInfo>();
            // i is the loop bound, not the counter. With MAX_K7_COUNT 2, j runs from 1 to 128.
            for (int i = config.MAX_K7_COUNT * DEFAULT_MAX_K7_CHANNEL_COUNT, j = 1; j <= i; j++)
            {
                _chxInfoByChannel.Add(new FPGACHXInfo(new IOChannelInfo { No = j }));
                _cpxInfoByChannel.Add(new FPGACPXInfo(new IOChannelInfo { No = j }));
            }
        }
        /// <summary>
        /// Builds CHX, CPX and clock entries for every timing in acTimings whose name equals
        /// functionName, appends them to the caller's lists, and returns whether any name matched.
        /// If two timings share the name, both are processed and their entries are all added.
        /// </summary>
        private bool SelectAndSet(string functionName, List<FPGACHXInfo> fPGAChxes, List<FPGACPXInfo> fPGACpxes, List<FPGACLKInfo> fPGAClks, List<ACTimingInfo> acTimings)
        {
            bool exists = false;

            // Counts clock entries across all matching timings; its value becomes each clock's
            // TapsType.
            int clkCount = 0;
            foreach (ACTimingInfo acTiming in acTimings)
            {
                //获取ACTiming值
                if (acTiming.Name.Equals(functionName))
                {

                    if (logger.IsDebugEnabled)
                    {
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
                    }
                    // Open and Close must be equal as tested by Equals, so they must match
                    // exactly. Otherwise _10007 is thrown before this timing adds any entries,
                    // since close is later taken from the corrected open.
                    if (!acTiming.Open.Equals(acTiming.Close))
                    {
                        var ex = new FormatException("ACTiming Name:" + functionName + "," +
                                                     $"CompareMode={acTiming.EdgeMode} " +
                                                     $"openIn={acTiming.Open} " +
                                                     $"Close={acTiming.Close} Open和Close不相等,请修改相等！！！");
                        logger.Error(ex);
                        throw new IxvotorException(Level.Error, Module.FW, "_10007", ex, functionName);
                    }


                    exists = true;

                    #region 获取具体信息
                    var pinNames = acTiming.GetSignalNames();
                    // Channel infos are fetched by the timing's signal names through the shared
                    // channel map provider.
                    var channelInfos = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames, false);

                    //记录管脚的 Driver模式（NRZ、RZ、RTO、SBC）
                    acTiming.UpdateFlowACTimingStatus(FlowRunnerContext);

                    // K7Convert maps channel-map numbers to the card numbering used by the cache,
                    // and only IOChannelInfo items are kept. GetDDSRemainFrenqence on the next
                    // line throws if the period is outside the frequency table.
                    var actimingChannelInfos = ChannelMapConverter.K7Convert(channelInfos, FlowRunnerContext.FlowContext.ChannelMapType)
                                               .OfType<IOChannelInfo>().ToList();
                    //获取时钟域
                    int tapsType = GetDDSRemainFrenqence(acTiming.Period).Item1;
                    /**
                   * 
                   * 真正计算ACTiming值
                   * **/
                    for (int i = 0; i < actimingChannelInfos.Count; i++)
                    {

                        // periodSecond is 1,000,000 divided by Period, so Period 250 gives 4000.
                        // The offset manager returns a delay for that value, and JustOpenTable
                        // divides it by Period to express it in cycles.
                        var periodSecond = 1000.0 / acTiming.Period * 1000;
                        var delayFromFrequency =
                FlowRunnerContext.OffsetManager.GetACTimingOffsetByFrequency(periodSecond);

                        double open = (int)acTiming.Open;
                        double driverOn = acTiming.DriveOn;

                        //Driver on的校准                       
                        (open, driverOn) = JustOpenTable(acTiming, actimingChannelInfos, i, delayFromFrequency, open);


                        // Close comes from the corrected open, not from acTiming.Close; the
                        // equality check above makes the two start from the same value.
                        var close = open;

                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug(
                                $"Ac Just（Table）: ChannelNo:{actimingChannelInfos[i].No},OpenBefore: {acTiming.Open},CloseBefore: {acTiming.Close},justDelay:{delayFromFrequency + actimingChannelInfos[i].ACTimingOffsetInfo.Delay}, justVaule: {(delayFromFrequency + actimingChannelInfos[i].ACTimingOffsetInfo.Delay) / acTiming.Period},Open:{open}");
                        }


                        // The CHX entry takes the format, driver edges and fractional open from
                        // the timing. DriverOff comes from the DIGITALCARD_INPUT_DELAY setting,
                        // upper-cased and passed through NumConvert.
                        var first = new FPGACHXInfo(actimingChannelInfos[i]);
                        first.Fmt = acTiming.Format;
                        first.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverOn)).Item1;
                        first.DriverOff = NumConvert(FlowRunnerContext.FlowConfiguration.DIGITALCARD_INPUT_DELAY.ToUpper());
                        first.CompareMode = acTiming.EdgeMode;
                        // open % 1 keeps only the fraction: a corrected open of 2.25 gives Open
                        // from 0.25 here and Cross 2 on the CPX entry.
                        first.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle(open % 1)).Item1;
                        first.Coefficient = tapsType;
                        first.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle(acTiming.DriveData)).Item1;
                        first.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle(acTiming.DriveReturn)).Item1;

                        fPGAChxes.Add(first);

                        var second = new FPGACPXInfo(actimingChannelInfos[i]);
                        second.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverOn)).Item1;

                        second.CompareMode = acTiming.EdgeMode;
                        second.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle(open % 1)).Item1;
                        second.Close = NumberTypeHelper.GetNumberType(Convert.ToSingle(close % 1)).Item1;
                        second.Coefficient = tapsType;
                        // Cross holds the whole cycles of the corrected open, truncated toward
                        // zero, so 2.25 gives 2.
                        second.Cross = (int)(open);
                        fPGACpxes.Add(second);
                    }

                    //时钟需要生成命令
                    if (acTiming.Format != FmtMode.NR)
                    {
                        // Only non-NR formats produce a clock entry. clkCount is checked before it
                        // is increased, so the first two clock entries get TapsType 0 and 1 and a
                        // third throws _10008.
                        if (clkCount > 1) //1024波形出不来,时钟域也有限制最多1个超过1个抛出异常,原因不详
                        {
                            var exitceeded = new IxvotorException(Level.Error, Module.FW, "_10008", null, functionName);
                            logger.Error(exitceeded);
                            throw exitceeded;
                        }

                        // The clock entry keeps the signal names, not channel numbers; ChangeCache
                        // maps them back to channels after the merge.
                        var clkInfo = new FPGACLKInfo();
                        clkInfo.SignalName = acTiming.GetSignalNames();
                        clkInfo.TapsType = (TapsType)(clkCount);
                        clkInfo.Coefficient = tapsType;
                        clkInfo.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle(acTiming.DriveData)).Item1;
                        clkInfo.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle(acTiming.DriveReturn)).Item1;
                        fPGAClks.Add(clkInfo);
                        clkCount++;
                    }
                    #endregion
                }
            }
            // false makes GetFPGACmdsByFunctionName throw _10009; in that case nothing was added
            // to the lists.
            return exists;
        }

        /// <summary>
        /// Driver On表格化校准
        /// </summary>
        /// <param name="acTiming"></param>
        /// <param name="channelInfos"></param>
        /// <param name="channelIndex"></param>
        /// <param name="delayFromFrequency"></param>
        /// <param name="Open"></param>
        /// <returns></returns>
        private (double, double) JustOpenTable(ACTimingInfo acTiming, List<IOChannelInfo> channelInfos, int channelIndex, double delayFromFrequency, double Open)
        {

            double driverOn = acTiming.DriveOn;
            // The frequency offset and the per-channel delay are each divided by Period and cast
            // to float before adding, so the shift is in cycles. For example, Open 2.0, delays 0.5
            // and 0.25, and Period 10 give 2.075.
            var justOpen = GetJustOpen(acTiming.Open, (float)(delayFromFrequency / acTiming.Period) + (float)(channelInfos[channelIndex].ACTimingOffsetInfo.Delay / acTiming.Period));

            //为了和以前兼容，计算开始改成原始计算的结果
            var cross = (int)justOpen;
            // The whole part is kept and the fraction is snapped by NumberTypeHelper.GetStepValue.
            // This result is used unless a TDR range below replaces it.
            var remain = NumberTypeHelper.GetStepValue((float)justOpen % 1);
            Open = cross + remain;

            //如果设置了TDR表，应该在优先使用TDR表。后续的值，会覆盖上面的表格得到的结果
            if (this.FlowRunnerContext.TDROFFSET != null && this.FlowRunnerContext.TDROFFSET.Any())
            {
                var periodSecond = 1000.0 / acTiming.Period * 1000;
                // TDR data applies only to channels listed in the table that have a range with
                // TMin <= Period <= TMax. FirstOrDefault returns a default pair with a null Key
                // when none matches, and the check below skips that case.
                if (FlowRunnerContext.TDROFFSET.ContainsKey(channelInfos[channelIndex].No))
                {
                    var target = FlowRunnerContext.TDROFFSET[channelInfos[channelIndex].No].
                        FirstOrDefault(t => t.Key.TMin <= acTiming.Period && acTiming.Period <= t.Key.TMax);
                    if (target.Key != null)
                    {

                        // min and max are taken over every channel's entries with the same range
                        // key, so each shift is relative to the whole table. With TDR values 1.0,
                        // 1.5 and 2.0 and Period 10, the 1.5 channel gets an edge shift of 0.05
                        // and a driver-on shift of 0.05, and the 1.0 channel gets no edge shift.
                        var max = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Max(x => x.Value);
                        var min = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Min(x => x.Value);

                        var tdr = target.Value;


                        // Under a matching range, the frequency offset and channel delay are
                        // dropped. justOpen restarts from the raw Open, and the TDR edge shift is
                        // added only if ActiveTDREdge is set.
                        justOpen = Convert.ToDouble(acTiming.Open);
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDREdge)
                            justOpen = GetJustOpen(acTiming.Open, (tdr - min) / acTiming.Period);
                        // With ActiveTDRDriverOn, DriveOn moves by the distance to the largest TDR
                        // value, so the channel with the largest value gets no driver-on shift.
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDRDriverOn)
                            driverOn = GetJustOpen(acTiming.DriveOn, (max - tdr) / acTiming.Period);

                        //为了和以前兼容，计算开始改成原始计算的结果
                        cross = (int)justOpen;
                        remain = NumberTypeHelper.GetStepValue((float)justOpen % 1);
                        // Same whole part plus snapped fraction rule as above, now applied to the
                        // TDR result.
                        Open = cross + remain;
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},tdn={target.Value},min={min},max={max}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},Open={justOpen},frequency={periodSecond},Delay={(tdr - min) / acTiming.Period}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},DriveOnBefore={acTiming.DriveOn},DriveOnAfter={driverOn},Delay={(max - tdr) / acTiming.Period}");
                        }
                    }
                }
            }
            // DriveOn comes back unchanged unless a TDR range matched with ActiveTDRDriverOn set.
            return (Open, driverOn);
        }

        /// <summary>
        /// Counterpart of JustOpenTable for ACTimingSetting edges. The default shift is only the
        /// frequency offset over period, with no per-channel delay and no float casts; the TDR
        /// branch works the same way. The incoming Open value is replaced by edgeInfo.Open.
        /// </summary>
        private (double, double) JustOpenCode(double period, EdgeInfo edgeInfo, List<IOChannelInfo> channelInfos, int channelIndex, double Open, double delayFromFrequency)
        {
            var driverOn = edgeInfo.DriverOn;

            Open = edgeInfo.Open;
            //先计算本身，校准后，执行下面的表格计算，会覆盖这个值
            var justOpen = GetJustOpen(Open, delayFromFrequency / period);

            //为了和以前兼容，计算开始改成原始计算的结果
            var cross = (int)justOpen;
            var remain = NumberTypeHelper.GetStepValue((float)justOpen % 1);
            Open = cross + remain;

            //如果设置了TDR表，应该在优先使用TDR表。后续的值，会覆盖上面的表格得到的结果
            if (this.FlowRunnerContext.TDROFFSET != null && this.FlowRunnerContext.TDROFFSET.Any())
            {
                if (FlowRunnerContext.TDROFFSET.ContainsKey(channelInfos[channelIndex].No))
                {
                    double periodSecond = 1000.0 / period * 1000;
                    var target = FlowRunnerContext.TDROFFSET[channelInfos[channelIndex].No].
                        FirstOrDefault(t => t.Key.TMin <= period && period <= t.Key.TMax);
                    if (target.Key != null)
                    {
                        // When a TDR range applies, Open starts again from the raw edge.
                        Open = edgeInfo.Open;
                        // Extremes are taken across all channels' entries with the matching range
                        // key, as in JustOpenTable.
                        var max = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Max(x => x.Value);
                        var min = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Min(x => x.Value);

                        var tdr = target.Value;


                        // Because justOpen restarts from the raw edge, the frequency shift
                        // computed above is lost under a TDR range even when ActiveTDREdge is off.
                        justOpen = Open;
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDREdge)
                            justOpen = GetJustOpen(Open, (tdr - min) / period);
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDRDriverOn)
                            driverOn = GetJustOpen(edgeInfo.DriverOn, (max - tdr) / period);

                        //为了和以前兼容，计算开始改成原始计算的结果
                        cross = (int)justOpen;
                        remain = NumberTypeHelper.GetStepValue((float)justOpen % 1);
                        Open = cross + remain;
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},tdn={target.Value},min={min},max={max}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},frequency={periodSecond},Open={justOpen},Delay={(tdr - min) / period}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},DriveOnBefore={edgeInfo.DriverOn},DriveOnAfter={driverOn},Delay={(max - tdr) / period}");
                        }
                    }
                }
            }

            // The caller uses the returned open as both Open and Close, and splits it into Cross
            // and a fraction.
            return (Open, driverOn);
        }

        /// <summary>
        /// Returns the whole-cycle cross for an open edge, corrected like a channel entry, and adds
        /// one when the fraction's delay value from FPGAEnum reaches coefficient - 1. delay uses
        /// the same unit as periodIn. The default channel 0 only matches a TDR row if the table has
        /// key 0.
        /// </summary>
        public int GetCrossByPinName(double openIn, double periodIn, double delay = 0, int channel = 0)
        {
            var periodSecond = 1000.0 / periodIn * 1000;
            var delayFromFrequency = FlowRunnerContext.OffsetManager.GetACTimingOffsetByFrequency(periodSecond);

            double open = (int)openIn;
            // Shift in cycles, formed as in JustOpenTable, with the caller's delay in place of a
            // channel's configured delay.
            var justOpen = GetJustOpen(openIn, (float)(delayFromFrequency / periodIn) + (float)(delay / periodIn));

            var cross = (int)justOpen;
            var remain = NumberTypeHelper.GetStepValue((float)justOpen % 1);
            open = cross + remain;
            // Only the edge shift is applied in this branch; driver-on does not affect the cross.
            if (this.FlowRunnerContext.TDROFFSET != null && this.FlowRunnerContext.TDROFFSET.Any() && FlowRunnerContext.TDROFFSET.ContainsKey(channel))
            {
                var target = FlowRunnerContext.TDROFFSET[channel].
                    FirstOrDefault(t => t.Key.TMin <= periodIn && periodIn <= t.Key.TMax);
                if (target.Key != null)
                {
                    var max = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Max(x => x.Value);
                    var min = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(target.Key)).Min(x => x.Value);

                    var tdr = target.Value;

                    justOpen = openIn;
                    if (FlowRunnerContext.FlowConfiguration.ActiveTDREdge)
                        justOpen = GetJustOpen(openIn, (tdr - min) / periodIn);

                    cross = (int)justOpen;
                    remain = NumberTypeHelper.GetStepValue((float)justOpen % 1);
                    open = cross + remain;
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channel},frequency={periodSecond},Delay={target.Value / periodIn}");
                    }
                }
            }
            var wholeCycles = (int)open;

            // Main coefficient for the period from the frequency table. An out-of-range period
            // throws _10006 here.
            var coefficient = this.GetDDSRemainFrenqence(periodIn).Item1;//第一个

            var adjustedCross = wholeCycles;

            if (logger.IsDebugEnabled)
            {
                logger.Debug("GetCross(SetCross):open:{0},coefficient:{1},cross{2},just:{3}", open, coefficient, wholeCycles, delay);
            }

            var remains = open % 1 ;
            // Example: coefficient 4 makes the threshold 3. If GetIutputDelayValueResult returns 3
            // or more for the fraction, a cross of 2 becomes 3.
            if (new FPGAEnum().GetIutputDelayValueResult(remains, coefficient) >= coefficient - 1)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"GetCross(Adjust):(delaycycle>first.Coefficient - 1):delaycycle:{new FPGAEnum().GetIutputDelayValueResult(remains, coefficient)},coefficient:{coefficient}");
                }
                adjustedCross++;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug("GetCross(Final):{0}", adjustedCross);
            }
            return adjustedCross;
        }
        /// <summary>
        /// 当前脚上FPGA计数发送的各种参数
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        private (List<FPGACHXInfo> chx, List<FPGACPXInfo> cpx, List<FPGACLKInfo> clk) FPGAInfoInitial(IFlowRunnerContext context, List<ACTimingSetting> settings)
        {
            // Returns fresh lists instead of filling the caller's: one CHX and one CPX per channel
            // per setting in matching order, plus one clock entry per non-NR setting.
            var chx = new List<FPGACHXInfo>();
            var cpx = new List<FPGACPXInfo>();
            var clk = new List<FPGACLKInfo>();

            // Local to this call, so clock TapsType numbering restarts at 0 on every build.
            int clkCount = 0;
            foreach (var setting in settings)
            {
                string[] pinNames = setting.PinName;
                double period = setting.Period;
                EdgeInfo edgeInfo = setting.EdgeInfo;
                FmtMode fmtMode = setting.FmtMode;
                // Each setting is looked up by its own pin names, so settings may use different
                // periods and each gets its own coefficient.
                var channelInfos = context.ChannelMapProvider.GetChannelInfos(pinNames, false);

                //记录管脚的 Driver模式（NRZ、RZ、RTO、SBC）
                setting.UpdateFlowACTimingStatus(FlowRunnerContext);

                var actimingChannelInfos = ChannelMapConverter.K7Convert(channelInfos, context.FlowContext.ChannelMapType)
                                           .OfType<IOChannelInfo>().ToList();
                //获取时钟域
                int tapsType = GetDDSRemainFrenqence(period).Item1;

                for (int i = 0; i < actimingChannelInfos.Count; i++)
                {

                    double open = (int)edgeInfo.Open;
                    double driverOn = edgeInfo.DriverOn;
                    // Same conversion as in SelectAndSet: period 250 gives 4000 for the offset
                    // lookup.
                    var periodSecond = 1000.0 / period * 1000;
                    var delayFromFrequency =
            context.OffsetManager.GetACTimingOffsetByFrequency(periodSecond);

                    //Driver on的校准
                    (open, driverOn) = JustOpenCode(period, edgeInfo, actimingChannelInfos, i, open, delayFromFrequency);

                    // Close equals the corrected open; edgeInfo.Close is not used for the CPX
                    // entry.
                    var close = open;

                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(
                            $"Ac Just (Code): ChannelNo:{actimingChannelInfos[i].No},OpenBefore: {edgeInfo.Open},CloseBefore: {edgeInfo.Close},justDelay:{delayFromFrequency + actimingChannelInfos[i].ACTimingOffsetInfo.Delay}, justVaule: {(delayFromFrequency + actimingChannelInfos[i].ACTimingOffsetInfo.Delay) / period},Open:{open}");
                    }

                    #region 赋值到FPGA 发送结构体上面
                    var first = new FPGACHXInfo(actimingChannelInfos[i]);
                    first.Fmt = fmtMode;
                    first.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverOn)).Item1;
                    // DriverOff comes from configuration for every channel, independent of the
                    // setting.
                    first.DriverOff = NumConvert(context.FlowConfiguration.DIGITALCARD_INPUT_DELAY.ToUpper());
                    first.CompareMode = edgeInfo.CompareMode;
                    first.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle(open % 1)).Item1;
                    first.Coefficient = tapsType;
                    first.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle(edgeInfo.DriverData)).Item1;
                    first.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle(edgeInfo.DriverReturn)).Item1;

                    chx.Add(first);

                    var second = new FPGACPXInfo(actimingChannelInfos[i]);
                    second.CompareMode = edgeInfo.CompareMode;
                    second.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driverOn)).Item1;
                    second.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle(open % 1)).Item1;
                    second.Close = NumberTypeHelper.GetNumberType(Convert.ToSingle(close % 1)).Item1;
                    second.Coefficient = tapsType;

                    // Whole cycles of the corrected open, for example 3 for 3.5.
                    second.Cross = (int)(open);
                    cpx.Add(second);
                    #endregion
                }

                #region 时钟域的发送时候是单一的
                if (fmtMode != FmtMode.NR)
                {

                    // Checked before increasing, so two non-NR settings are accepted and a third
                    // throws _10008, which carries no name argument here.
                    if (clkCount > 1) //1024波形出不来,时钟域也有限制最多1个超过1个抛出异常,原因不详
                    {
                        var exitceeded = new IxvotorException(Level.Error, Module.FW, "_10008", null);
                        logger.Error(exitceeded);
                        throw exitceeded;
                    }

                    // Pin names are stored so ChangeCache can find the channels that receive this
                    // clock's TapsType.
                    var acclk = new FPGACLKInfo();
                    acclk.SignalName = pinNames;
                    acclk.TapsType = (TapsType)(clkCount);
                    acclk.Coefficient = tapsType;
                    acclk.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle(edgeInfo.DriverData)).Item1;
                    acclk.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle(edgeInfo.DriverReturn)).Item1;
                    clk.Add(acclk);
                    clkCount++;
                }
                #endregion
            }
            // The caller merges these lists into the caches through CompareLast and CompareInit.
            return (chx, cpx, clk);
        }

        /// <summary>
        /// 让Open:CLOSE:DRVON Just一位数值
        /// </summary>
        /// <param name="Open"></param>
        /// <param name="just"></param>
        /// <returns></returns>
        public double GetJustOpen(double Open, double just)
        {
            // Adds a shift in cycles but will not return a negative result. Open 0.2 with just
            // -0.5 gives -0.3, so 0.2 comes back unshifted; Open 1.2 with just 0.3 gives 1.5.
            var temp = Open + just;
            if (temp < 0)
                return Convert.ToDouble(Open);
            return temp;
        }
        #endregion

        #region 获得ACTiming发送全过程 封装指令

        /// <summary>
        /// Returns only the DDS configuration frames for the named timing's period; channel frames
        /// come from GetFPGACmdsByFunctionName. The timing object is also stored in the flow
        /// catalog under a key built from the slot number and MyFunctionType.ACTiming.
        /// </summary>
        public List<List<byte>> GetACTimingCmdByName(string functionName)
        {
            var acTiming = FlowRunnerContext.FlowCatalog.GetByName<ACTimingInfo>(functionName);

            //功能拓展，把波形暂存下来，方便波形读取
            FlowRunnerContext.FlowCatalog.SetObject($"Slot_{FlowRunnerContext.SlotNo}_{MyFunctionType.ACTiming}", acTiming);

            // Only the period of the stored timing drives the frames built here.
            double period = acTiming.Period;

            return GetDDSConfigCmd(period);
        }


        /// <summary>
        /// Channel frames come first, then DDS frames built from settings[0].Period alone. An empty
        /// list fails at settings[0] after GetFPGACmdsByPinNames has already updated the caches.
        /// </summary>
        public List<List<byte>> GetACTimingCmdBySetting(List<ACTimingSetting> settings)
        {
            var cmds = GetFPGACmdsByPinNames(settings);
            var ddsPageCmd = GetDDSConfigCmd(settings[0].Period);

            var allCmds = new List<List<byte>>();
            // The linked list of arrays is copied into lists so both kinds of frames share one
            // result type.
            allCmds.AddRange(cmds.Select(x => x.ToList()).ToList());
            allCmds.AddRange(ddsPageCmd);
            return allCmds;
        }

        /// <summary>
        /// Builds the DDS frames for a period from its main and sub coefficients. With
        /// EnableL2FreqCoef, a Cmp_Number sample-config frame comes first, built by the pattern
        /// command factory's hardware object rather than this one.
        /// </summary>
        public List<List<byte>> GetDDSConfigCmd(double period)
        {
            List<List<byte>> cmds = new List<List<byte>>();
            var config = FlowRunnerContext.FlowConfiguration;
            var coefficients = GetDDSRemainFrenqence(period);

            var firstCofficient = coefficients.Item1;
            var secondCofficient = coefficients.Item2;
            if (FlowRunnerContext.FlowConfiguration.EnableL2FreqCoef)
            {
                ushort tempcofficient = 1;
                // The sample value is 0 when the sub coefficient is 1 and 1 for any other sub
                // coefficient.
                if (secondCofficient == 1)
                {
                    tempcofficient = 0;
                }
                else
                {
                    tempcofficient = 1;
                }
                var numberCmd = FlowRunnerContext.Pattern.CommandFactory.Hardware.GetSampleConfig(K7Type.Cmp_Number, tempcofficient).ToList();
                cmds.Add(numberCmd);
            }
            else
            {
                // Without EnableL2FreqCoef, the sub coefficient is replaced by the main one, so
                // the DDS receives the same value twice.
                secondCofficient = firstCofficient;
            }

            //发送DDS配置命令
            var ddsCmds = this.Hardware.GetDDSConfigCmd(period, firstCofficient, secondCofficient, FlowRunnerContext.FlowConfiguration.StartK7Type, config.PatternVersion == PatternVersion.V2 || config.PatternVersion == PatternVersion.V3,
                FlowRunnerContext.FlowConfiguration.FrequencyDoubling, 66.66666666666667, FlowRunnerContext.FlowConfiguration.EnableL2FreqCoef);
            cmds.AddRange(ddsCmds);
            return cmds;
        }

        /// <summary>
        /// 通过Period参数产生微调参数
        /// </summary>
        /// <param name="period"></param>
        /// <returns></returns>
        public (ushort, ushort) GetDDSRemainFrenqence(double period)
        {
            ///原理请参照，数字域支撑--在ST上如何设计Timing的文档
            int freq = (int)(1000000 / period);//算出当前脚上的Timing设计频率

            // freq is 1,000,000 / period, truncated: period 250 gives 4000 and period 3 gives
            // 333333. The outer test treats the table as ascending, comparing freq with the first
            // row's minimum and the last row's maximum. An empty table throws from index [0].
            List<FrequenceXmlInfo> frequenceXmlInfos = FlowRunnerContext.FlowContext.FrequenceXmlInfos;
            if (freq >= frequenceXmlInfos[0].PortFrequenceMin && freq <= frequenceXmlInfos[frequenceXmlInfos.Count - 1].PortFrequenceMax)
            {
                foreach (var frequenceXmlInfo in frequenceXmlInfos)
                {

                    // The first row whose inclusive range holds freq supplies the main and sub
                    // coefficients. A freq inside the overall span but in a gap between rows falls
                    // through to the error.
                    if (freq >= frequenceXmlInfo.PortFrequenceMin && freq <= frequenceXmlInfo.PortFrequenceMax)
                    {
                        ushort fisrtCoefficient = (ushort)frequenceXmlInfo.Coefficient;
                        ushort secondCoefficient = (ushort)frequenceXmlInfo.SubCoefficient;
                        return (fisrtCoefficient, secondCoefficient);
                    }

                }
            }

            // The error reports the accepted period span by inverting the table's frequency
            // bounds, so the highest frequency gives the smallest period.
            var _min = 1000000 / frequenceXmlInfos[frequenceXmlInfos.Count - 1].PortFrequenceMax;
            var _max = 1000000 / frequenceXmlInfos[0].PortFrequenceMin;
            var ex = new IxvotorException(Level.Error, Module.FW, "_10006", null, _min, _max, period);
            throw ex;
        }
        /// <summary>
        /// 采用管脚的方式，指定设置一下管脚上的FPGA状态
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="keepAlive"></param>
        public void SetKeepAlive(string[] pinNames, bool keepAlive)
        {
            // Pins are converted with K7Convert so their numbers match the CHX cache.
            var channelInfos = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames, false);
            var actimingChannelInfos = ChannelMapConverter.K7Convert(channelInfos, FlowRunnerContext.FlowContext.ChannelMapType)
                .OfType<IOChannelInfo>().ToList();

            // Only cached CHX entries are flagged, and each is sent at once through the
            // communicator. The flag keeps CompareInit from closing that CHX entry when a later
            // timing leaves the channel out; the CPX entry still closes.
            _chxInfoByChannel.Where(x => actimingChannelInfos.Any(y => y.No == x.ChannelInfo.No)).ToList().ForEach(x =>
            {
                x.KeepAlive = keepAlive;
                var send = this.Hardware.ResultChx(x);
                FlowRunnerContext.Communicator.Send(send);
            });
        }

        /// <summary>
        /// 根据管脚名和设置生成发送FPGA指令
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public LinkedList<byte[]> GetFPGACmdsByPinNames(List<ACTimingSetting> settings)
        {
            List<FPGACHXInfo> fPGAChxes = new List<FPGACHXInfo>();
            List<FPGACPXInfo> fPGACpxes = new List<FPGACPXInfo>();
            List<FPGACLKInfo> fPGAClks = new List<FPGACLKInfo>();

            var k7TypeNumber = FlowRunnerContext.SlotNo;

            (fPGAChxes, fPGACpxes, fPGAClks) = FPGAInfoInitial(FlowRunnerContext, settings);

            // Order matters. CompareLast merges new entries into the cache, CompareInit closes
            // channels outside these settings, and ChangeCache stamps clock domains onto the
            // merged entries. The buffer is then built from the whole cache, so the hardware sees
            // every channel's entry, not only the new ones.
            CompareLast(fPGAChxes, fPGACpxes);

            CompareInit(fPGAChxes);


            ChangeCache(fPGAClks, FlowRunnerContext.ChannelMapProvider);
            // Only this build's clock entries are passed; clock entries are not cached between
            // builds.
            return Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, fPGAClks, FlowRunnerContext.FlowConfiguration.StartK7Type, 66.66666666666667);
        }

        public LinkedList<byte[]> GetFPGACmdsByFunctionName(string functionName, List<ACTimingInfo> acTimings = null)
        {
            // With no list given, every ACTimingInfo in the flow catalog is searched by name.
            if (acTimings == null)
                acTimings = FlowRunnerContext.FlowCatalog.GetAll<ACTimingInfo>();
            List<FPGACHXInfo> fPGAChxes = new List<FPGACHXInfo>();
            List<FPGACPXInfo> fPGACpxes = new List<FPGACPXInfo>();
            List<FPGACLKInfo> fPGAClks = new List<FPGACLKInfo>();
            var exists = SelectAndSet(functionName, fPGAChxes, fPGACpxes, fPGAClks, acTimings);
            // No timing with that name was found, so _10009 is thrown before the caches are
            // touched.
            if (!exists)
            {
                var functionNotExists = new IxvotorException(Level.Error, Module.FW, "_10009", null, functionName);
                logger.Error(functionNotExists);
                throw functionNotExists;
            }

            var k7TypeNumber = FlowRunnerContext.SlotNo;

            // Same merge order as GetFPGACmdsByPinNames, applied to the entries SelectAndSet
            // built.
            CompareLast(fPGAChxes, fPGACpxes);

            CompareInit(fPGAChxes);


            ChangeCache(fPGAClks, FlowRunnerContext.ChannelMapProvider);

            return Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, fPGAClks, FlowRunnerContext.FlowConfiguration.StartK7Type, 66.66666666666667);
        }


        /// <summary>
        /// Forces every cached channel to NR format at period 250, with all edges and cross at 0,
        /// and flags all of them for sending. It then packs the channel frames and DDS frames
        /// through CmdPacker and starts the trim flow; nothing is returned. Period 250 gives a
        /// table frequency of 4000, which must lie in the frequency table or this throws _10006.
        /// </summary>
        public void SetAc4M_NR()
        {
            var fPGAClks = new List<FPGACLKInfo>();
            int coefficient = GetDDSRemainFrenqence(250).Item1;
            foreach (FPGACHXInfo chx in _chxInfoByChannel)
            {
                chx.Period = 250;
                chx.Coefficient = coefficient;
                chx.Status = ChannelStatus.OpenDrive;
                chx.IsSend = true;

                chx.Fmt = FmtMode.NR;
                chx.Open = 0;
                chx.DriverOn = 0;
                chx.DriverData = 0;
                chx.DriverReturn = 0;
            }

            foreach (var cpx in _cpxInfoByChannel)
            {
                cpx.Period = 250;
                cpx.Coefficient = coefficient;
                cpx.Open = 0;
                cpx.DriverOn = 0;
                cpx.Cross = 0;
                cpx.Status = ChannelStatus.OpenDrive;
                cpx.IsSend = true;
                cpx.IsDriverSend = true;
            }

            // Built with no clock entries and with SingleEdgePeriod in place of the constant used
            // by the build methods.
            var cmds = Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, new List<FPGACLKInfo>(), FlowRunnerContext.FlowConfiguration.StartK7Type, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod);

            var config = FlowRunnerContext.FlowConfiguration;

            var coefficients = GetDDSRemainFrenqence(250);//for Number Align

            //发送DDS配置命令
            var ddsCmds = this.Hardware.GetDDSConfigCmd(250, coefficients.Item1, FlowRunnerContext.FlowConfiguration.StartK7Type, config.PatternVersion >= PatternVersion.V2,
                FlowRunnerContext.FlowConfiguration.FrequencyDoubling, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod, FlowRunnerContext.FlowConfiguration.IDELAYTOTAPE);

            // DDS frames are appended after the channel frames in the same linked list, so the
            // packer receives them in that order.
            foreach (var item in ddsCmds)
            {
                cmds.AddLast(item.ToArray());
            }
            #region 打包
            // The combined frames are wrapped for the group device and NR module; GetPackagedCmds
            // is called before StartTrimFlow.
            CmdPacker cmdPackager = new CmdPacker(FlowRunnerContext, (byte)DeviceType.Group, (byte)HardwareModuleType.NR_Module, cmds.Select(x => x.ToList()).ToList());
            cmdPackager.GetPackagedCmds();
            cmdPackager.StartTrimFlow();
            #endregion

        }
        #endregion

        /// <summary>
        /// Maps a fraction in 32 steps to a NumberType. "0" gives EQ, "1/32" gives RF_SF, and
        /// "k/32" for k from 2 to 31 gives RF_(k-1)SF, so "5/32" gives RF_4SF. "NA", "1" and any
        /// other text give NA. Matching is case-sensitive after Trim, and null input throws on
        /// Trim.
        /// </summary>
        public NumberType NumConvert(string numStr)
        {
            switch (numStr.Trim())
            {
                case "NA":
                    return NumberType.NA;
                case "0":
                    return NumberType.EQ;
                case "1/32":
                    return NumberType.RF_SF;

                case "2/32":
                    return NumberType.RF_1SF;

                case "3/32":
                    return NumberType.RF_2SF;

                case "4/32":
                    return NumberType.RF_3SF;
                case "5/32":
                    return NumberType.RF_4SF;
                case "6/32":
                    return NumberType.RF_5SF;
                case "7/32":
                    return NumberType.RF_6SF;
                case "8/32":
                    return NumberType.RF_7SF;
                case "9/32":
                    return NumberType.RF_8SF;
                case "10/32":
                    return NumberType.RF_9SF;
                case "11/32":
                    return NumberType.RF_10SF;
                case "12/32":
                    return NumberType.RF_11SF;
                case "13/32":
                    return NumberType.RF_12SF;
                case "14/32":
                    return NumberType.RF_13SF;
                case "15/32":
                    return NumberType.RF_14SF;
                case "16/32":
                    return NumberType.RF_15SF;
                case "17/32":
                    return NumberType.RF_16SF;
                case "18/32":
                    return NumberType.RF_17SF;
                case "19/32":
                    return NumberType.RF_18SF;
                case "20/32":
                    return NumberType.RF_19SF;
                case "21/32":
                    return NumberType.RF_20SF;
                case "22/32":
                    return NumberType.RF_21SF;
                case "23/32":
                    return NumberType.RF_22SF;
                case "24/32":
                    return NumberType.RF_23SF;
                case "25/32":
                    return NumberType.RF_24SF;
                case "26/32":
                    return NumberType.RF_25SF;
                case "27/32":
                    return NumberType.RF_26SF;
                case "28/32":
                    return NumberType.RF_27SF;
                case "29/32":
                    return NumberType.RF_28SF;
                case "30/32":
                    return NumberType.RF_29SF;
                case "31/32":
                    return NumberType.RF_30SF;
                case "1":
                    return NumberType.NA;

            }

            return NumberType.NA;
        }

        /// <summary>
        /// 时钟多重域
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="isEnable"></param>
        /// <returns></returns>
        public List<byte[]> ClockGeneration(string[] pinNames, bool isEnable)
        {
            // Builds the free-running clock page for the pins' channels, sends it immediately, and
            // records isEnable per channel in FreeRunningState. The returned list holds the frames
            // already sent.
            var channels = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames, false)
                .Select(x => x.No).ToArray();

            channels = ChannelMapConverter.K7Convert(channels, FlowRunnerContext.FlowContext.ChannelMapType).ToArray();

            // The page uses the K7-converted numbers, and the same numbers index FreeRunningState
            // below.
            List<byte[]> clockCommands = FreeRunningClkPage(channels, isEnable);

            FlowRunnerContext.Communicator.Send(clockCommands);

            for (var i = 0; i < channels.Length; i++)
            {
                int channel = channels[i];
                // State is recorded after Send returns, so a failing send leaves the previous
                // state in place.
                FlowRunnerContext.FreeRunningStateManager.FreeRunningState[channel] = isEnable;
            }

            if(logger.IsDebugEnabled)
            {
                logger.Debug(FlowRunnerContext.FreeRunningStateManager.ToString());
            }

            return clockCommands;
        }

        /// <summary>
        /// The reset-on frame comes first and the reset-off frame last, with fixed configuration
        /// frames and the state manager's per-channel frames in between.
        /// </summary>
        private List<byte[]> FreeRunningClkPage(int[] channels, bool isEnable)
        {
            var cmds = new List<byte[]>();
            var fcmds = FlowRunnerContext.FreeRunningStateManager.FreeRunning(channels, isEnable);

            cmds.Add(GetSocRstConfig(true));
            cmds.Add(new byte[] { 14, 230, 24, 0, 203, 1, 0, 8, 23, 29 });
            cmds.Add(new byte[] { 14, 230, 24, 0, 204, 1, 0, 9, 0, 0 });
            cmds.Add(new byte[] { 14, 230, 24, 0, 128, 1, 0, 0, 0, 4 });
            cmds.AddRange(fcmds);
            cmds.Add(GetSocRstConfig(false));

            return cmds;
        }

        /// <summary>
        /// 时钟多重域
        /// </summary>
        /// <param name="period"></param>
        /// <param name="pinNames"></param>
        /// <param name="isEnable"></param>
        /// <returns></returns>
        public List<byte[]> ClockGeneration(double period, string[] pinNames, bool isEnable)
        {
            // This overload validates the period and derives the duty-cycle frames from it.
            // Channel numbers are used as the channel map returns them, without K7Convert, both
            // for the page and for FreeRunningState.
            var channels = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames, false)
                .Select(x => x.No).ToArray();


            // The whole list, including both reset pairs, goes out in the single Send below.
            List<byte[]> clockCommands = FreeRunningClkPage(period, channels, isEnable);

            FlowRunnerContext.Communicator.Send(clockCommands);

            for (var i = 0; i < channels.Length; i++)
            {
                int channel = channels[i];
                FlowRunnerContext.FreeRunningStateManager.FreeRunningState[channel] = isEnable;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug(FlowRunnerContext.FreeRunningStateManager.ToString());
            }

            return clockCommands;
        }

        private List<byte[]> FreeRunningClkPage(double period, int[] channels, bool isEnable)
        {
            byte[] DRVCNOSET = { (byte)14, (byte)230, (byte)24, (byte)0, (byte)128, (byte)15, (byte)0, (byte)0, (byte)0, 4 };
            byte[] HSDFMT = { (byte)14, (byte)230, (byte)24, (byte)0, (byte)204, (byte)15, (byte)0, (byte)21, (byte)128, (byte)128 };

            var cmds = new List<byte[]>();
            var fcmds = FlowRunnerContext.FreeRunningStateManager.FreeRunning(channels, isEnable);


            // allcycle is 1000 / period rounded to three decimals and must lie between 12 and 32,
            // or _50020 is thrown. Period 50 gives 20; period 100 gives 10 and throws.
            var allcycle = Math.Round(1000 / period, 3);

            if (allcycle < 12 || allcycle > 32)
            {
                var ex = new IxvotorException(Level.Error, Module.Pmu, "_50020", null, period);

                logger.Error(ex);

                throw ex;
            }
            // Math.Round uses banker's rounding by default, so 25 / 2 = 12.5 rounds to 12. For
            // allcycle 20, integerPart is 10 and driver is round(10 * 100 / 20 / 2) = 25.
            double integerPart = Math.Round(allcycle / 2);
            double driver = Math.Round(integerPart * 100 / allcycle / 2);
            var riseAndFall = CalculateRiseAndFall((int)integerPart);
            var rise = riseAndFall.Item1;
            var fall = riseAndFall.Item2;
            // Rise sits from bit 6 up, with bit 12 set by the 64, and fall sits in the low six
            // bits. integerPart 10 gives rise 5 and fall 5, so the value is ((64|5)<<6)|5 = 4421.
            // The frame takes the high byte, then the low byte.
            byte[] dcyc = global::System.BitConverter.GetBytes((ushort)(((64 | rise) << 6) | fall));


            cmds.Add(GetSocRstConfig(true));
            cmds.Add(new byte[] { 14, 230, 24, 0, 203, 15, 0, 20, dcyc[1], dcyc[0] });//case 0x203
            cmds.Add(HSDFMT);
            cmds.Add(DRVCNOSET);

            cmds.Add(GetSocRstConfig(false));

            // The sleep runs while the list is being built; the frames themselves go out later in
            // one Send from ClockGeneration.
            DelayHelper.Sleep(1, "FreeRunningClkPage");

            cmds.Add(GetSocRstConfig(true));
            // The second block splits driver rather than integerPart: driver 25 gives rise 12 and
            // fall 13.
            cmds.Add(GetCfgParas(driver));
            cmds.Add(new byte[] { 14, 230, 24, 0, 204, 15, 0, 9, 0, 0 });
            cmds.Add(DRVCNOSET);
            cmds.AddRange(fcmds);
            cmds.Add(GetSocRstConfig(false));

            return cmds;
        }
        /// <summary>
        /// Same rise/fall encoding as the first duty frame, from drvCnt truncated to int; drvCnt 25
        /// gives ((64|12)&lt;&lt;6)|13 = 4877, stored high byte first.
        /// </summary>
        byte[] GetCfgParas(double drvCnt)
        {

            var riseAndFall = CalculateRiseAndFall((int)drvCnt);
            var rise = riseAndFall.Item1;
            var fall = riseAndFall.Item2;
            byte[] dcyc = global::System.BitConverter.GetBytes((ushort)(((64 | rise) << 6) | fall));
            return new byte[] { 14, 230, 24, 0, 203, 15, 0, 8, dcyc[1], dcyc[0] };
        }

        /// <summary>
        /// Splits a count into rise and fall halves. An even count gives equal halves (10 gives 5
        /// and 5), and an odd count puts the extra unit on fall (7 gives 3 and 4).
        /// </summary>
        private (int riseEdge, int fallEdge) CalculateRiseAndFall(int integerPart)
        {
            if (integerPart % 2 == 0)
            {
                int half = integerPart / 2;
                return (half, half);
            }
            else
            {
                int half = (integerPart - 1) / 2;
                // 奇数情况下，一定是 n 和 n+1 的分布
                return (half, half + 1);
            }
        }
        /// <summary>
        /// A fixed six-byte header followed by the SocRstConfig bytes, with ResInf 1 when isEnable
        /// is true and 0 otherwise. The free-running pages wrap their frames in a true/false pair
        /// of these.
        /// </summary>
        private byte[] GetSocRstConfig(bool isEnable)
        {
            var list = new List<byte>() { 14, 230, 24, 0, 170, 15 };

            var value = new SocRstConfig
            {
                ResInf = (ushort)(isEnable ? 1 : 0),
            };
            list.AddRange(value.GetBytes());
            return list.ToArray();
        }
        /// <summary>
        /// KeepAlive
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="isEnable"></param>
        /// <returns></returns>
        public List<byte[]> KeepAlive(string[] pinNames, bool isEnable)
        {
            // Channel numbers go to the state manager and to KeepAliveState as the channel map
            // returns them, without K7Convert. This path does not change the CHX cache flag set by
            // SetKeepAlive.
            var channels = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames, false)
                .Select(x => x.No).ToArray();

            List<byte[]> commands = FlowRunnerContext.FreeRunningStateManager.KeepAlive(channels, isEnable);

            FlowRunnerContext.Communicator.Send(commands);

            for (var i = 0; i < channels.Length; i++)
            {
                int channel = channels[i];
                // Recorded after the frames are sent, in the same way as FreeRunningState in
                // ClockGeneration.
                FlowRunnerContext.FreeRunningStateManager.KeepAliveState[channel] = isEnable;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug(FlowRunnerContext.FreeRunningStateManager.ToString());
            }

            return commands;
        }

        /// <summary>
        /// 计算进入FPGA芯片的DDS的频率
        /// </summary>
        public int GetDDsFreq(double period)
        {
            var config = FlowRunnerContext.FlowConfiguration;
            var split = 4;//我们要求的是4
            //根据周期决定的频率
            ushort firstCofficient = GetDDSRemainFrenqence(period).Item1;

            // Table frequency times the main coefficient, divided by split and truncated: period
            // 250 with coefficient 4 gives 4000 * 4 / 4 = 4000.
            return (int)((1000.0 / period * 1000ul * firstCofficient) / split);
        }

    }
}
