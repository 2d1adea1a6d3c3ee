/*
 * Turns AC timing definitions into FPGA command buffers. The definitions come either as named
 * ACTimingInfo entries from the flow catalog or as ACTimingSetting lists. The same class also
 * builds free-running clock and keep-alive commands. Both timing paths first build one CHX and one
 * CPX record per mapped channel. The open and drive-on edges are adjusted by a frequency offset, a
 * per-channel delay, a TDR table and a compare-strobe table. The records are then merged into a
 * per-channel cache through CompareLast, CompareInit and ChangeCache, in that order, and the
 * hardware encodes the whole cache. InitializeFPGAChannel must fill that cache before any timing
 * is applied, and SetKeepAlive and SetAc4M_NR change it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using NLog;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Model;
using Ixvotor.Core.Hardware.Model.RegConfigV3;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.FPGA;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.Xml;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.Extension;
using Ixvotor.Core.Primitives.Service.Pattern;
using Ixvotor.Core.Primitives.Utils;


namespace Ixvotor.Core.Primitives.Service.AcTiming
{
    /// <summary>
    /// Each instance keeps its own channel cache, so the buffers it returns reflect only the
    /// timings applied through the same instance since the cache was last rebuilt.
    /// </summary>
    public class ACTimingCommandFactoryV3 : IACTimingCommandFactory
    {
        private readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cache of the last CHX record per channel, where position i holds channel number i + 1.
        /// Every index computed as No - 1 depends on that layout.
        /// </summary>
        private List<FPGACHXInfo> _chxInfoByChannel = new List<FPGACHXInfo>();
        /// <summary>
        /// Parallel cache of CPX records with the same layout as the CHX cache. CompareInit pairs
        /// the two lists by position, so both must keep the same channel order.
        /// </summary>
        private List<FPGACPXInfo> _cpxInfoByChannel = new List<FPGACPXInfo>();

        /// <summary>
        /// The source of the configuration, channel map, offset and TDR tables, catalog and
        /// communicator used by every method below.
        /// </summary>
        private IFlowRunnerContext FlowRunnerContext
        {
            get;
            set;
        }
        public IActimingHardware Hardware { get; }

        /// <summary>
        /// The caches are left empty here. InitializeFPGAChannel has to run before a timing is
        /// applied, or CompareLast throws for the first channel it looks up.
        /// </summary>
        public ACTimingCommandFactoryV3(IActimingHardware hardware,IFlowRunnerContext acTimingContext)
        {
            this.Hardware = hardware;
            FlowRunnerContext = acTimingContext;

        }
        
        /// <summary>
        /// Channels per K7 group. InitializeFPGAChannel uses it to size the caches, and GetK7Index
        /// uses it to split channel numbers into groups.
        /// </summary>
        private const int DEFAULT_MAX_K7_CHANNEL_COUNT = 64;


        /// <summary>
        /// Empties both caches without creating channel entries. Until InitializeFPGAChannel runs
        /// again, every CompareLast call throws.
        /// </summary>
        public void Initialize()
        {
            _chxInfoByChannel = new List<FPGACHXInfo>();
            _cpxInfoByChannel = new List<FPGACPXInfo>();
        }
        /// <summary>
        /// 与前一次比较
        /// 防止前一次有mark的引脚,这里ac赋值冲掉
        /// </summary>
        /// <param name="fPGAChxes"></param>
        /// <param name="fPGACpxes"></param>
        private void CompareLast(List<FPGACHXInfo> fPGAChxes, List<FPGACPXInfo> fPGACpxes)
        {


            // Merges the new records into the cache, one channel at a time. A record replaces the
            // cached one only when the comparison reports a difference or the period is at or
            // below the single-edge period.
            var chxCount = fPGAChxes.Count;
            for (int i = 0; i < chxCount; i++)
            {
                // For example, channel 65 maps to cache position 64.
                var index = fPGAChxes[i].ChannelInfo.No - 1;
                //完全组织，如果出错则抛错误
                if (!_chxInfoByChannel.Any(x => x.ChannelInfo.No == fPGAChxes[i].ChannelInfo.No))
                {
                    // The cache must already hold an entry with this number, so channels outside
                    // MAX_K7_COUNT * 64 stop the whole update here.
                    throw new IxvotorException(Level.FATAL, Module.PRIMITIVE, Resource._10160, null, fPGAChxes[i].ChannelInfo.No);
                }
                bool isChxCompare = _chxInfoByChannel[index].CompareToChx(fPGAChxes[i]);
                // Uses the same position i in the CPX list as in the CHX list. This relies on the
                // builders adding one CHX and one CPX per channel, in step.
                bool isCpxCompare = _cpxInfoByChannel[index].CompareToCpx(fPGACpxes[i]);
                // A period at or below SingleEdgePeriod, within 0.00001, always counts as changed.
                // Such channels are therefore rewritten and resent on every call, even when the
                // comparison matched.
                if (fPGAChxes[i].Period < FlowRunnerContext.FlowConfiguration.SingleEdgePeriod || Math.Abs(fPGAChxes[i].Period - FlowRunnerContext.FlowConfiguration.SingleEdgePeriod) < 0.00001)
                {
                    isChxCompare = false;
                    isCpxCompare = false;
                }
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"channel: {fPGAChxes[i].ChannelInfo.No}, Compare with previous,CHX={isChxCompare}，CPX={isCpxCompare}");
                }


                // When the comparison matched, the cached entry is left as it was, together with
                // its IsSend flag.
                if (!isChxCompare)
                {
                    // The cached object is replaced by the new record itself. ChangeCache, which
                    // runs afterwards, writes TapsType onto these new objects, so it must not run
                    // before this method.
                    _chxInfoByChannel[index] = fPGAChxes[i];
                    _chxInfoByChannel[index].Status = ChannelStatus.ACTiming;
                    _chxInfoByChannel[index].IsSend = true;//强制发送命令
                }
                if (!isCpxCompare)
                {
                    _cpxInfoByChannel[index] = fPGACpxes[i];
                    _cpxInfoByChannel[index].Status = ChannelStatus.ACTiming;
                    _cpxInfoByChannel[index].IsDriverSend = true;
                    _cpxInfoByChannel[index].IsSend = true;
                }

            }
        }
        /// <summary>
        /// 继电器与ACTiming相同的Channel，且前一次也是工作状态的前提下，
        /// 强制下发一次继电器状态
        /// </summary>
        /// <param name="fPGAChxes"></param>
        private void CompareInit(List<FPGACHXInfo> fPGAChxes)
        {
            //这里先把超出ACTiming的引脚&状态设置为继电器。
            int[] channels = fPGAChxes.Select(t => t.ChannelInfo.No).ToArray();
            // Cache entries for channels that the current timing does not use. Both lists come
            // from the same predicate over caches in the same order, so notUseChx[i] and
            // notUseCpx[i] refer to the same channel.
            var notUseChx = _chxInfoByChannel.FindAll(t => !channels.Contains(t.ChannelInfo.No)).ToList();
            var notUseCpx = _cpxInfoByChannel.FindAll(t => !channels.Contains(t.ChannelInfo.No)).ToList();

            for (int i = 0; i < notUseChx.Count; i++)
            {
                IOChannelInfo channel = notUseChx[i].ChannelInfo;
                var index = channel.No - 1;

                if(logger.IsDebugEnabled)
                {
                    logger.Debug($"Not use Channel: {channel.No} Status:{ notUseChx[i].Status}");
                }


                // One flag serves both halves. If the CHX half clears it, the CPX half for the
                // same channel is sent as not sending too.
                bool isSend = true;
                // Only entries left in a non-Normal state, such as ACTiming after an earlier
                // timing, are reset. Entries already Normal are not touched.
                if ( notUseChx[i].Status != ChannelStatus.Normal)//Status重置
                {
                    // Channels marked through SetKeepAlive keep their CHX entry and status, so
                    // their earlier settings survive a timing that leaves them out.
                    if (!_chxInfoByChannel[index].KeepAlive)
                    {
                        // A fresh default entry replaces the old one. The period tested below is
                        // therefore the default from the FPGACHXInfo constructor, not the earlier
                        // timing's period.
                        _chxInfoByChannel[index] = new FPGACHXInfo(channel);//这里：这个channel可能已经设置为waveform或者keepalive
                        _chxInfoByChannel[index].Status = ChannelStatus.Normal;
                        //发布wav或者关闭Waveform时重新下发
                        double p = _chxInfoByChannel[index].Period;
                        if (p < FlowRunnerContext.FlowConfiguration.SingleEdgePeriod || Math.Abs(p - FlowRunnerContext.FlowConfiguration.SingleEdgePeriod) < 0.00001)
                        {
                            isSend = false;
                        }
                        _chxInfoByChannel[index].IsSend = isSend;//强制下发
                    }
                }
                // The CPX half is reset whether or not the CHX half was kept for KeepAlive.
                if (notUseCpx[i].Status != ChannelStatus.Normal)//Status重置
                {
                    // Reads the CHX entry at this position. That entry is either the fresh default
                    // created above or the entry kept for KeepAlive.
                    double p = _chxInfoByChannel[index].Period;
                    if (p < FlowRunnerContext.FlowConfiguration.SingleEdgePeriod || Math.Abs(p - FlowRunnerContext.FlowConfiguration.SingleEdgePeriod) < 0.00001)
                    {
                        isSend = false;
                    }
                    _cpxInfoByChannel[index] = new FPGACPXInfo(channel);//创建一个工作状态的引脚
                    _cpxInfoByChannel[index].Status = ChannelStatus.Normal;//状态恢复
                    _cpxInfoByChannel[index].IsSend = isSend;
                    _cpxInfoByChannel[index].IsDriverSend = isSend;

                }
            }

        }
        /// <summary>
        /// 完成主源和从源的缓存转换
        /// </summary>
        /// <param name="fPGAClks"></param>
        private void ChangeCache(List<FPGACLKInfo> fPGAClks, IChannelMapProvider channelMapProvider)
        {
            //找到channel 排序后，持有需要转换的通道
            for (int i = 0; i < fPGAClks.Count; i++)
            {
                // Each clock record names its signals. They are mapped to channel numbers and
                // converted to K7 numbering in the same way as the channel records.
                int[] channelsNo = channelMapProvider.GetChannelInfos(fPGAClks[i].SignalName, false).Select(t => t.No).ToArray();
                
                channelsNo = ChannelMapConverter.K7Convert(channelsNo, FlowRunnerContext.FlowContext.ChannelMapType).ToArray();
                for (int j = 0; j < channelsNo.Length; j++)
                {
                    int no = channelsNo[j];
                    // The channel numbers are 1-based, so the cache must already cover each
                    // converted number.
                    _chxInfoByChannel[no - 1].TapsType = fPGAClks[i].TapsType;
                }
            }
        }

        /// <summary>
        /// Builds MAX_K7_COUNT * 64 default entries, numbered from 1, in each cache. For example, a
        /// MAX_K7_COUNT of 4 gives 256 entries, numbered 1 to 256 at positions 0 to 255.
        /// </summary>
        public void InitializeFPGAChannel()
        {
            IFlowConfiguration configuration = FlowRunnerContext.FlowConfiguration;
            _chxInfoByChannel = new List<FPGACHXInfo>();
            _cpxInfoByChannel = new List<FPGACPXInfo>();
            for (int i = 0; i < (configuration.MAX_K7_COUNT * DEFAULT_MAX_K7_CHANNEL_COUNT); i++)
            {
                _chxInfoByChannel.Add(new FPGACHXInfo(new IOChannelInfo() { No = i + 1 }));
                _cpxInfoByChannel.Add(new FPGACPXInfo(new IOChannelInfo() { No = i + 1 }));
            }
        }

        /// <summary>
        /// 底层ACtiming 一次性转换，使用为ACTiming设计的类
        /// 添加 数据库 时序表示信息的解析功能
        /// </summary>
        /// <param name="functionName"></param>
        private bool SelectAndSet(string functionName, List<FPGACHXInfo> fPGAChxes, List<FPGACPXInfo> fPGACpxes, List<FPGACLKInfo> fPGAClks, List<ACTimingInfo> acTimings)
        {
            // Set to true when at least one entry carries the requested name. The caller throws if
            // none does.
            var refResult = false;
            // Counts the formatted entries that share this name. The count is taken across all
            // matching entries, not per entry.
            int edgeIndex = 0;
            foreach (ACTimingInfo acTiming in acTimings)
            {
                // Several catalog entries can share one name, each with its own signals. All of
                // them add to the same output lists.
                if (acTiming.Name.Equals(functionName))
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("ACTimingName=" + functionName + ","
                   + $"periodIn={acTiming.Period}," + $"Format={acTiming.Format}，"
                   + $"DriverOn={acTiming.DriveOn}" + $"DriverOff={acTiming.DriveOff}"
                   + $"DriverData={acTiming.DriveData}" + $"DriverReturn={acTiming.DriveReturn}"
                   + $"CompareMode={acTiming.EdgeMode}" + $"openIn={acTiming.Open}" + $"Close={acTiming.Close}");

                    }

                    // Compare windows with Open different from Close are rejected. Below, close is
                    // then always set equal to the adjusted open.
                    if (!(acTiming.Open.Equals(acTiming.Close)))
                    {
                        Exception formatException = new FormatException("ACTiming Name:" + functionName + ","
                            + $"CompareMode={acTiming.EdgeMode} " + $"openIn={acTiming.Open} "
                            + $"Close={acTiming.Close} Open和Close不相等,请修改相等！！！");
                        logger.Error(formatException);
                        throw new IxvotorException(Level.FATAL, Module.PRIMITIVE, nameof(Resource._10007), formatException, functionName);
                    }
                    refResult = true;
                    string[] signalNames = acTiming.GetSignalNames();
                    var channelInfos = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(signalNames,false);

                    // Runs once per matching entry, before the channel conversion.
                    acTiming.UpdateFlowACTimingStatus(FlowRunnerContext);
                    // Converts the mapped channels to K7 numbering. The resulting numbers are the
                    // ones the cache is indexed by.
                    var sinAc = ChannelMapConverter.K7Convert(channelInfos, FlowRunnerContext.FlowContext.ChannelMapType).OfType<IOChannelInfo>().ToList();
                    // The coefficient depends only on the period, so it is looked up once per
                    // entry.
                    int cf = GetDDSRemainFrenqence(acTiming.Period).Item1;

                    for (int channelIndex = 0; channelIndex < sinAc.Count; channelIndex++)
                    {
                        // These starting values do not reach the output. JustOpenTable recomputes
                        // both of them from acTiming.
                        double open = (float)acTiming.Open;
                        double driveOnSource = (float)acTiming.DriveOn;


                        // The frequency is 1,000,000 divided by the period. For example, a period
                        // of 250 gives 4000.
                        double frequency = 1000.0 / acTiming.Period * 1000.0;
                        double delayFromFrequency = FlowRunnerContext.OffsetManager.GetACTimingOffsetByFrequency(frequency);

                        (open, driveOnSource) = JustOpenTable(acTiming, sinAc, channelIndex, delayFromFrequency, open);

                        // A match in the compare-strobe table replaces the open value produced by
                        // the offset and TDR steps above.
                        open = JustCompareStrobebyTable(acTiming, sinAc, channelIndex, open);
                      
                        // The adjusted open serves as the close as well, so the CPX Close gets the
                        // same fractional part as Open.
                        double close = open;


                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"Ac Just (able): ChannelNo:{ sinAc[channelIndex].No},OpenBefore: {acTiming.Open},CloseBefore: {acTiming.Close},justDelay:{delayFromFrequency + sinAc[channelIndex].ACTimingOffsetInfo.Delay},"
                              + $" justVaule: {(delayFromFrequency + sinAc[channelIndex].ACTimingOffsetInfo.Delay)/acTiming.Period},Open:{open}");
                        }
                        FPGACHXInfo fPGAChx = new FPGACHXInfo(sinAc[channelIndex]);

                        fPGAChx.Fmt = acTiming.Format;
                        // DriverOn takes drive-on after any TDR shift, while DriveOnValue below
                        // keeps the unconverted number.
                        fPGAChx.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driveOnSource)).Item1;
                        // DriverOff comes from configuration rather than from the timing. Unknown
                        // text maps to NA in NumConvert.
                        fPGAChx.DriverOff = NumConvert(FlowRunnerContext.FlowConfiguration.DIGITALCARD_INPUT_DELAY.ToUpper());
                        fPGAChx.CompareMode = acTiming.EdgeMode;
                        // Only the fractional part of open goes into the record's Open. The whole
                        // periods go into the CPX Cross field.
                        fPGAChx.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle((open % 1))).Item1;
                        // The coefficient is stored on both records, and the hardware encoder
                        // reads it from there.
                        fPGAChx.Coefficient = (double)cf;
                        fPGAChx.DriverDataValue = (double)(float)acTiming.DriveData;
                        fPGAChx.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle((float)acTiming.DriveData)).Item1;
                        fPGAChx.DriveReturnValue = (double)(float)acTiming.DriveReturn;
                        fPGAChx.DriveOnValue = driveOnSource;
                        fPGAChx.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle((float)acTiming.DriveReturn)).Item1;
                        fPGAChx.Period = (double)(acTiming.Period);
                        fPGAChxes.Add(fPGAChx);


                        FPGACPXInfo fPGACpx = new FPGACPXInfo(sinAc[channelIndex]);


                        fPGACpx.CompareMode = acTiming.EdgeMode;
                        fPGACpx.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle(open % 1)).Item1;

                        fPGACpx.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driveOnSource)).Item1;
                        // For example, an adjusted open of 1.25 gives a Cross of 1 and an Open
                        // made from 0.25.
                        fPGACpx.Cross = (int)open;
                        fPGACpx.Period = (double)acTiming.Period;
                        fPGACpx.Close = NumberTypeHelper.GetNumberType(Convert.ToSingle(close % 1)).Item1;
                        fPGACpx.Coefficient = (double)cf;
                        fPGACpxes.Add(fPGACpx);

                    }

                    // Every formatted entry, meaning one whose format is not OFF, also yields a
                    // clock record for its signals.
                    if (acTiming.Format != FmtMode.OFF)
                    {
                        // The count is tested before it is raised, so the first two formatted
                        // entries pass and the third one throws.
                        if (edgeIndex > 1)
                        {
                            var exceptionFmtACTimingRepeat = new IxvotorException(Level.FATAL, Module.PRIMITIVE, nameof(Resource._10008), null, functionName);
                            logger.Error(exceptionFmtACTimingRepeat);
                            throw exceptionFmtACTimingRepeat;
                        }

                       var Clk = new FPGACLKInfo();
                        Clk.SignalName = acTiming.GetSignalNames();
                        // The clock type comes from the count, so the first formatted entry gets
                        // type 0 and the second gets type 1. ChangeCache copies this onto the
                        // channels.
                        Clk.TapsType = (TapsType)edgeIndex;
                        Clk.Coefficient = (double)cf;
                       Clk.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle((float)acTiming.DriveData)).Item1;
                        Clk.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle((float)acTiming.DriveReturn)).Item1;
                        fPGAClks.Add(Clk);
                        edgeIndex++;
                    }
                }
            }
            // Returns false only when no entry matched the name. In that case the output lists
            // stay empty.
            return refResult;

        }

        /// <summary>
        /// 比较测量Strobe 表优先
        /// </summary>
        private double JustCompareStrobebyTable(ACTimingInfo acTiming, List<IOChannelInfo> channelInfos, int channelIndex, double Open)
        {
            // The phase comes from the raw DriveOn of the timing, not from the TDR-shifted value.
            ushort driveOnPhase = GetDriveOnPhase((float)acTiming.DriveOn);
            // The lookup key is built from the ToString text of the period, the phase and the raw
            // open. A table entry only matches if its key text is written the same way.
            var index = new ComPareStrobeOffset
            {
                Period = acTiming.Period.ToString(),
                Channel = channelInfos[channelIndex].No,
                Phase = driveOnPhase.ToString(),
                ComPareStrobe = acTiming.Open.ToString(),
            };
            // The table is optional. When it is null or the key is missing, the open passes
            // through unchanged.
            if (FlowRunnerContext.ComPareStrobeOffsetOFFSET != null && FlowRunnerContext.ComPareStrobeOffsetOFFSET.ContainsKey(index))
            {
                // The table value replaces the open outright and is not added to it. It is parsed
                // with double.Parse after trimming, using the current culture.
                Open = double.Parse(FlowRunnerContext.ComPareStrobeOffsetOFFSET[index].Trim());
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"ComPareStrobe Just (Table): ChannelNo:{ channelInfos[channelIndex].No},Phase:{driveOnPhase},ComPareStrobe:{acTiming.Open},Open:{Open}");
                }
            }


            return Open;
        }
        /// <summary>
        /// 比较测量Strobe 固件优先
        /// </summary>
        private double JustCompareStrobebyCode(ACTimingSetting acTiming, List<IOChannelInfo> channelInfos, int channelIndex, double Open)
        {

            // Takes the same steps as JustCompareStrobebyTable, but reads the drive-on and open
            // from the setting's EdgeInfo.
            ushort driveOnPhase = GetDriveOnPhase(acTiming.EdgeInfo.DriverOn);
            var index = new ComPareStrobeOffset
            {
                Period = acTiming.Period.ToString(),
                Channel = channelInfos[channelIndex].No,
                Phase = driveOnPhase.ToString(),
                ComPareStrobe = acTiming.EdgeInfo.Open.ToString(),
            };
            // As in the table variant, a missing table or key leaves the open unchanged.
            if (FlowRunnerContext.ComPareStrobeOffsetOFFSET != null && FlowRunnerContext.ComPareStrobeOffsetOFFSET.ContainsKey(index))
            {
                Open = double.Parse(FlowRunnerContext.ComPareStrobeOffsetOFFSET[index].Trim());
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"ComPareStrobe Just(Code): ChannelNo:{ channelInfos[channelIndex].No},Phase:{driveOnPhase},ComPareStrobe:{acTiming.EdgeInfo.Open},Open:{Open}");
                }
            }


            return Open;
        }

        /// <summary>
        /// Multiplies the number type of drive-on, as a fraction, by 8 and rounds the product to a
        /// phase index.
        /// </summary>
        private static ushort GetDriveOnPhase(double driveOnSource)
        {
            ushort driveOnPhase = (ushort)Math.Round(NumberTypeHelper.EnumToDouble(NumberTypeHelper.GetNumberType(Convert.ToSingle(driveOnSource)).Item1) * 8);
            // A full period would give phase 8, so it is capped at 7. For example, a fraction of
            // 0.5 gives phase 4, and 1.0 gives 8, which becomes 7.
            if (driveOnPhase == 8)
            {
                return 7;
            }
            else
            {
                return driveOnPhase;
            }
        }
        /// <summary>
        /// Returns the adjusted open and drive-on for one channel of a catalog timing. The Open
        /// argument is overwritten before it is read.
        /// </summary>
        private (double, double) JustOpenTable(ACTimingInfo acTiming, List<IOChannelInfo> channelInfos, int channelIndex, double delayFromFrequency, double Open)
        {

            // Drive-on stays at the timing's value unless the TDR step changes it.
            double driveOnSource = (float)acTiming.DriveOn;


            // Adds the frequency offset and this channel's delay, each as a fraction of the
            // period. For example, an Open of 0.5 with offsets of 10 and 15 and a period of 250
            // gives 0.5 + 0.04 + 0.06 = 0.6.
            double OPEN = GetJustOpen((float)acTiming.Open, (float)(delayFromFrequency / acTiming.Period) + (float)(channelInfos[channelIndex].ACTimingOffsetInfo.Delay / acTiming.Period));
            int openInteger = (int)OPEN;
            // Keeps the whole periods as they are and sends only the fractional part through
            // GetStepValue.
            double openDecimal = NumberTypeHelper.GetStepValue((float)OPEN % 1f);
            Open = openInteger + openDecimal;




            // The TDR step runs only when the table is present, holds this channel, and has a
            // range covering the period.
            if (FlowRunnerContext.TDROFFSET != null && FlowRunnerContext.TDROFFSET.Any())
            {
                double frequency = 1000.0 / acTiming.Period * 1000.0;
                if (FlowRunnerContext.TDROFFSET.ContainsKey(channelInfos[channelIndex].No))
                {
                    // Takes the first range whose TMin to TMax covers the period, bounds included.
                    // A null Key means no range matched.
                    var range = FlowRunnerContext.TDROFFSET[channelInfos[channelIndex].No].FirstOrDefault(t => t.Key.TMin <= acTiming.Period && acTiming.Period <= t.Key.TMax);
                    if (range.Key != null)
                    {
                        // The maximum and minimum are taken over every channel's value for the
                        // same range, not only this channel's.
                        var max = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(range.Key)).Max(x => x.Value);
                        var min = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(range.Key)).Min(x => x.Value);
                        var value = range.Value;
                        // Once TDR applies, the open restarts from the raw timing value. The
                        // frequency and channel delays added above are dropped.
                        OPEN = Convert.ToDouble((float)acTiming.Open);
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDREdge)
                        {
                            // Shifts the edge by this channel's distance above the minimum. For
                            // example, with values 30, 50 and 70, a period of 250 and a channel
                            // value of 50, the shift is 20 / 250 = 0.08.
                            OPEN = GetJustOpen((float)acTiming.Open, (value - min) / acTiming.Period);
                        }
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDRDriverOn)
                        {
                            // Shifts drive-on by the distance below the maximum. In the same
                            // example, that is (70 - 50) / 250 = 0.08, so the channel with the
                            // largest value gets no drive-on shift.
                            driveOnSource = GetJustOpen((float)acTiming.DriveOn, (max - value) / acTiming.Period);
                        }
                        openInteger = (int)OPEN;
                        openDecimal = NumberTypeHelper.GetStepValue((float)OPEN % 1f);
                        Open = openInteger + openDecimal;
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},tdn={range.Value},min={min},max={max}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},Open={OPEN},frequency={frequency},Delay={(value - min) / acTiming.Period}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},DriveOnBefore={acTiming.DriveOn},DriveOnAfter={driveOnSource},Delay={(max - value) / acTiming.Period}");

                        }
                    }

                }
            }



            // Without TDR, the drive-on returned here is the timing's value unchanged.
            return (Open, driveOnSource);




        }

        /// <summary>
        /// The counterpart of JustOpenTable for ACTimingSetting input. It adds only the frequency
        /// offset and no per-channel delay, and it does not cast to float.
        /// </summary>
        private (double, double) JustOpenCode(double period, EdgeInfo edgeInfo, List<IOChannelInfo> channelInfos, int channelIndex, double Open,
             double delayFromFrequency)
        {
            double driveOnSource = edgeInfo.DriverOn;
            Open = edgeInfo.Open;
            // For example, an edge open of 1.2 with a delay of 25 and a period of 250 gives 1.3,
            // which becomes 1 plus the step value of 0.3.
            double OPEN = GetJustOpen(Open, (delayFromFrequency / period));
            int openInteger = (int)OPEN;
            double openDecimal = NumberTypeHelper.GetStepValue((float)OPEN % 1f);
            Open = openInteger + openDecimal;
            if (FlowRunnerContext.TDROFFSET != null && FlowRunnerContext.TDROFFSET.Any())
            {
                if (FlowRunnerContext.TDROFFSET.ContainsKey(channelInfos[channelIndex].No))
                {
                    double frequency = 1000.0 / period * 1000.0;
                    var range = FlowRunnerContext.TDROFFSET[channelInfos[channelIndex].No].FirstOrDefault(t => t.Key.TMin <= period && period <= t.Key.TMax);
                    if (range.Key != null)
                    {
                        // When a TDR range applies, the open starts again from the raw edge value.
                        Open = edgeInfo.Open;

                        // The maximum and minimum span all channels of the matched range, and the
                        // shifts below follow the same rules as in JustOpenTable.
                        var max = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(range.Key)).Max(x => x.Value);
                        var min = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(range.Key)).Min(x => x.Value);
                        var value = range.Value;
                        OPEN = Open;
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDREdge)
                        {

                            OPEN = GetJustOpen(Open, (value - min) / period);
                        }
                        if (FlowRunnerContext.FlowConfiguration.ActiveTDRDriverOn)
                        {
                            driveOnSource = GetJustOpen(edgeInfo.DriverOn, (max - value) / period);
                        }
                        openInteger = (int)OPEN;
                        openDecimal = NumberTypeHelper.GetStepValue((float)OPEN % 1f);
                        Open = openInteger + openDecimal;
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},tdn={range.Value},min={min},max={max}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},frequency={frequency},Open={OPEN},Delay={(value - min) / period}");
                            logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channelInfos[channelIndex].No},DriveOnBefore={edgeInfo.DriverOn},DriveOnAfter={driveOnSource},Delay={(max - value) / period}");

                        }
                    }

                }




            }
            return (Open, driveOnSource);

        }






        /// <summary>
        /// Gives the whole-period crossing for an open edge, using the same offset and TDR steps as
        /// the timing paths plus one more correction. The channel argument is used only to look up
        /// the TDR table.
        /// </summary>
        public int GetCrossByPinName(double openIn, double periodIn, double delay = 0, int channel = 0)
        {


            double frequency = 1000.0 / periodIn * 1000.0;
            double delayFromFrequency = FlowRunnerContext.OffsetManager.GetACTimingOffsetByFrequency(frequency);
            // This starting value is replaced below and never reaches the result.
            double open = (int)openIn;

            // The delay argument plays the role of the per-channel delay in JustOpenTable.
            double OPEN = GetJustOpen(openIn, (float)(delayFromFrequency / periodIn) + (float)(delay / periodIn));
            int openInteger = (int)OPEN;
            double openDecimal = NumberTypeHelper.GetStepValue((float)OPEN % 1f);
            open = openInteger + openDecimal;



            // With the default channel 0, the TDR step applies only if the table holds key 0.
            if (FlowRunnerContext.TDROFFSET != null && FlowRunnerContext.TDROFFSET.Any() && FlowRunnerContext.TDROFFSET.ContainsKey(channel))
            {

                var range = FlowRunnerContext.TDROFFSET[channel].FirstOrDefault(t => t.Key.TMin <= periodIn && periodIn <= t.Key.TMax);
                if (range.Key != null)
                {

                    var max = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(range.Key)).Max(x => x.Value);
                    var min = FlowRunnerContext.TDROFFSET.SelectMany(x => x.Value).Where(x => x.Key.Equals(range.Key)).Min(x => x.Value);
                    var value = range.Value;
                    // Only the edge shift is applied here. Drive-on is not part of the result.
                    OPEN = openIn;
                    if (FlowRunnerContext.FlowConfiguration.ActiveTDREdge)
                    {
                        OPEN = GetJustOpen(openIn, (value - min) / periodIn);
                    }
                    openInteger = (int)OPEN;
                    openDecimal = NumberTypeHelper.GetStepValue((float)OPEN % 1f);
                    open = openInteger + openDecimal;
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"TDR OffSET: slot={FlowRunnerContext.SlotNo},channel={channel},frequency={frequency},Delay={range.Value / periodIn}");

                    }
                }
            }


            // Before the correction, the cross is the whole-period part of the adjusted open.
            int cross = (int)open;
            // The coefficient comes from the same frequency table as the DDS configuration, for
            // the same period.
            int coefficient = GetDDSRemainFrenqence(periodIn).Item1;
            int newCross = cross;

            logger.Debug("GetCross(SetCross):open:{0},coefficient:{1},cross{2},just:{3}",open,coefficient, cross,delay);

            //如果小数偏移的cross + 整数偏移的cross >= DDS频率的一半的话，这时候还在同一个周期，这时候这个cross值就不对了，j就要加1
            double stepValue = open % 1;

            // For example, with a coefficient of 8, a fractional delay result of 7 or more raises
            // a cross of 2 to 3.
            if ( new FPGAEnum().GetIutputDelayValueResult(stepValue, coefficient) >= coefficient - 1)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"GetCross(Adjust):(delaycycle>first.Coefficient - 1):delaycycle:{new FPGAEnum().GetIutputDelayValueResult(stepValue, coefficient) },coefficient:{ coefficient}");
                }
                newCross += 1;
            }
           
            logger.Debug("GetCross(Final):{0}", newCross);


            return newCross;
        }

     

        /// <summary>
        /// Adds an adjustment to an open or drive-on value.
        /// </summary>
        public double GetJustOpen(double Open, double just)
        {
            double justOpen = Open + just;
            // A negative total throws away the whole adjustment and keeps the input value, rather
            // than clamping to zero. For example, 0.1 with an adjustment of -0.3 returns 0.1.
            if (justOpen < 0.0)
            {
                return Convert.ToDouble(Open);
            }
            else
            {
                return justOpen;
            }
        }

        /// <summary>
        /// Phase计算
        /// </summary>
        /// <param name="context"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        private (List<FPGACHXInfo> fPGAChxes, List<FPGACPXInfo> fPGACpxes, List<FPGACLKInfo>)
            FPGAInfoInitial(IFlowRunnerContext context, List<ACTimingSetting> settings)
        {
            // Builds new record lists for the settings without touching the cache.
            // GetFPGACmdsByPinNames merges them afterwards.
            List<FPGACHXInfo> fPGAChxes = new List<FPGACHXInfo>();
            List<FPGACPXInfo> fPGACpxes = new List<FPGACPXInfo>();
            List<FPGACLKInfo> fPGAClks = new List<FPGACLKInfo>();
            // Counts formatted settings across the whole list, so at most two settings in one call
            // may have a format other than OFF.
            int edgeIndex = 0;
            foreach (var setting in settings)
            {
                var signalNames = setting.PinName;
                double period = setting.Period;
                EdgeInfo edgeInfo = setting.EdgeInfo;
                FmtMode fmtMode = setting.FmtMode;
                // PinName is mapped to channels in the same way as a catalog entry's signal names.
                var channelInfos = context.ChannelMapProvider.GetChannelInfos(signalNames,false);

                setting.UpdateFlowACTimingStatus(FlowRunnerContext);

                var sinAc = ChannelMapConverter.K7Convert(channelInfos, context.FlowContext.ChannelMapType).OfType<IOChannelInfo>().ToList();
                // Looked up once per setting. The lookup throws if the period is outside the
                // frequency table.
                int cf = GetDDSRemainFrenqence(period).Item1;
                for (int channelIndex = 0; channelIndex < sinAc.Count; channelIndex++)
                {



                    // A placeholder that JustOpenCode overwrites with the adjusted edge open.
                    double open = (int)edgeInfo.Open;
                    double driveOnSource = edgeInfo.DriverOn;


                    double frequency = 1000.0 / period * 1000.0;
                    // The offset is looked up per channel, but it depends only on the frequency.
                    double delayFromFrequency = context.OffsetManager.GetACTimingOffsetByFrequency(frequency);

                    (open, driveOnSource) = JustOpenCode(period, edgeInfo, sinAc, channelIndex, open, delayFromFrequency);

                    // A compare-strobe table match still overrides the computed open here, just as
                    // in the catalog path.
                    open = JustCompareStrobebyCode(setting, sinAc, channelIndex, open);
                    double close = open;


                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"Ac Just(Code): ChannelNo:{ sinAc[channelIndex].No},OpenBefore: {edgeInfo.Open},CloseBefore: {edgeInfo.Close},justDelay:{delayFromFrequency + sinAc[channelIndex].ACTimingOffsetInfo.Delay},"
                          + $" justVaule: {(delayFromFrequency + sinAc[channelIndex].ACTimingOffsetInfo.Delay) / period},Open:{open}");

                     }
                    FPGACHXInfo fPGAChx = new FPGACHXInfo(sinAc[channelIndex]);
                    fPGAChx.Fmt = fmtMode;
                    fPGAChx.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driveOnSource)).Item1;



                    // Unlike the other fields, DriverOff comes from configuration text. That text
                    // is upper-cased so that a lower-case "na" also maps.
                    fPGAChx.DriverOff = NumConvert(context.FlowConfiguration.DIGITALCARD_INPUT_DELAY.ToUpper());
                    fPGAChx.CompareMode = edgeInfo.CompareMode;
                    fPGAChx.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle(open % 1)).Item1;
                    fPGAChx.Coefficient = (double)cf;
                    // The setting values are stored without the float cast used in the catalog
                    // path.
                    fPGAChx.DriverDataValue = (double)edgeInfo.DriverData;
                    fPGAChx.DriveOnValue = driveOnSource;
                    fPGAChx.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle(edgeInfo.DriverData)).Item1;
                    fPGAChx.DriveReturnValue = (double)edgeInfo.DriverReturn;
                    fPGAChx.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle(edgeInfo.DriverReturn)).Item1;
                    fPGAChx.Period = (double)(period);
                    fPGAChxes.Add(fPGAChx);


                    FPGACPXInfo fPGACpx = new FPGACPXInfo(sinAc[channelIndex]);
                    fPGACpx.CompareMode = edgeInfo.CompareMode;
                    fPGACpx.Period = (double)period;
                    fPGACpx.DriverOn = NumberTypeHelper.GetNumberType(Convert.ToSingle(driveOnSource)).Item1;
                    fPGACpx.Open = NumberTypeHelper.GetNumberType(Convert.ToSingle(open % 1)).Item1;
                    fPGACpx.Close = NumberTypeHelper.GetNumberType(Convert.ToSingle(close % 1)).Item1;
                    fPGACpx.Coefficient = (double)cf;
                    // The whole-period part of open, for example 2 for an open of 2.75.
                    fPGACpx.Cross = (int)open;
                    fPGACpxes.Add(fPGACpx);
                }

                // No check here requires Open to equal Close, unlike the catalog path. Close
                // simply mirrors the adjusted open.
                if (fmtMode != FmtMode.OFF)
                {
                    // A third formatted setting throws. Unlike the catalog path, this exception
                    // carries no name argument.
                    if (edgeIndex > 1)
                    {
                        var exception = new IxvotorException(Level.FATAL, Module.PRIMITIVE, nameof(Resource._10008), null);
                        logger.Error(exception);
                        throw exception;
                    }
                    FPGACLKInfo Clk = new FPGACLKInfo();
                    Clk.SignalName = signalNames;
                    Clk.TapsType = (TapsType)edgeIndex;
                    Clk.Coefficient = (double)cf;
                    Clk.DriverData = NumberTypeHelper.GetNumberType(Convert.ToSingle(edgeInfo.DriverData)).Item1;
                    Clk.DriverReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle(edgeInfo.DriverReturn)).Item1;
                    fPGAClks.Add(Clk);
                    edgeIndex++;
                }

            }

            // The three lists line up with the order of the settings, with one CHX and one CPX per
            // converted channel.
            return (fPGAChxes, fPGACpxes, fPGAClks);
        }

        /// <summary>
        /// Returns only DDS configuration commands for the named timing's period. The channel
        /// commands come from GetFPGACmdsByFunctionName. The name must resolve in the catalog.
        /// </summary>
        public List<List<byte>> GetACTimingCmdByName(string functionName)
        {

            ACTimingInfo result = FlowRunnerContext.FlowCatalog.GetByName<ACTimingInfo>(functionName);
            // Stores the timing in the catalog under a key made from the slot number and ACTIMING,
            // so it can be found again by slot.
            FlowRunnerContext.FlowCatalog.SetObject($"Slot_{FlowRunnerContext.SlotNo}_" + MyFunctionType.ACTIMING.ToString(), result);
            double period = (double)(result.Period);
            return GetDDSConfigCmd(period);
        }
        /// <summary>
        /// 同时设置多个Channel
        /// </summary>
        /// <param name="settings"></param>
        public List<List<byte>> GetACTimingCmdBySetting(List<ACTimingSetting> settings)
        {

            // Runs the full cache merge first. Calling it therefore changes the cached channel
            // state even though the DDS commands are placed first in the result.
            var buffer = GetFPGACmdsByPinNames(settings);
            // The DDS setup uses the first setting's period only, so the list must be non-empty
            // and is expected to share one period.
            var configs = GetDDSConfigCmd(settings[0].Period);
            List<List<byte>> result = new List<List<byte>>();
            result.AddRange(configs);
            // The linked-list buffers are copied into byte lists and appended after the DDS
            // commands.
            result.AddRange(buffer.Select(x => x.ToList()).ToList());
            return result;

        }
        /// <summary>
        /// Looks up the coefficient for the period and passes it, together with the configuration,
        /// to the hardware layer for encoding.
        /// </summary>
        public List<List<byte>> GetDDSConfigCmd(double period)
        {
            IFlowConfiguration configuration = FlowRunnerContext.FlowConfiguration;
            ushort cf = GetDDSRemainFrenqence(period).Item1;
            // The pattern-version flag is true for version 2 and above.
            return Hardware.GetDDSConfigCmd(period, cf, FlowRunnerContext.FlowConfiguration.StartK7Type, (int)configuration.PatternVersion >= 2, FlowRunnerContext.FlowConfiguration.FrequencyDoubling, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod, FlowRunnerContext.FlowConfiguration.IDELAYTOTAPE);
        }

        /// <summary>
        /// Maps a period to the primary and secondary coefficients of the frequency-table row whose
        /// port frequency range covers 1,000,000 / period.
        /// </summary>
        public (ushort, ushort) GetDDSRemainFrenqence(double period)
        {
            // Integer truncation applies. For example, a period of 300 gives 3333.
            int frequency = (int)(1000000 / period);
            var filterResult = FlowRunnerContext.FlowContext.FrequenceXmlInfos;
            // The first row's minimum and the last row's maximum bound the whole table, so the
            // rows are expected in ascending order and there must be at least one.
            if (frequency >= filterResult[0].PortFrequenceMin && frequency <= filterResult[filterResult.Count - 1].PortFrequenceMax)
            {
                foreach (var item in filterResult)
                {
                    if (frequency >= item.PortFrequenceMin && frequency <= item.PortFrequenceMax)
                    {
                        ushort first = (ushort)item.Coefficient;
                        ushort second = (ushort)item.SubCoefficient;
                        return (first, second);
                    }
                }
            }
            // The error reports the allowed range as periods. The minimum period comes from the
            // highest frequency and the maximum period from the lowest.
            int min = 1000000 / filterResult[filterResult.Count - 1].PortFrequenceMax;
            int max = 1000000 / filterResult[0].PortFrequenceMin;
            throw new IxvotorException(Level.FATAL, Module.PRIMITIVE, nameof(Resource._10006), null, min, max, period);
        }

        /// <summary>
        /// 使引脚处于保持状态（与状态有关，与0,1,H,L无关）:跳过状态0命令,仅仅针对ivi使用
        /// </summary>
        /// <param name="pinNames"></param>
        public void SetKeepAlive(string[] pinNames, bool keepAlive)
        {

            // Sets the KeepAlive flag on the cached CHX entries of these pins and sends one result
            // command per entry at once. CompareInit later leaves these entries in place.
            List<ChannelInfo> channelNos = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames, false);
            List<IOChannelInfo> channelInfos = ChannelMapConverter.K7Convert(channelNos, FlowRunnerContext.FlowContext.ChannelMapType).OfType<IOChannelInfo>().ToList();
            // Only channels already in the cache are affected. Pins that map to nothing change
            // nothing and send nothing.
            var refValue = _chxInfoByChannel.Where(x => channelInfos.Any(y => y.No == x.ChannelInfo.No)).ToList();
            refValue.ForEach(x =>
            {
                x.KeepAlive = keepAlive;
                // The command is encoded from the whole cached entry after the flag change, so it
                // carries that channel's current cached timing too.
                byte[] cmd = Hardware.ResultChx(x);
                FlowRunnerContext.Communicator.Send(cmd);
            });

        }

        /// <summary>
        /// 使引脚处于自由驱动模式
        /// 其内部会检测引脚是否为自由驱动状态，如果为false，同时设置为Normal状态
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="isEnable"></param>
        public List<byte[]> KeepAlive(string[] pinNames, bool isEnable)
        {

            // These channel numbers are used as the channel map returns them, without the K7
            // conversion used in ClockGeneration.
            int[] channels = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames, false).Select(x => x.No).ToArray();
            // When no pins map, the exception is only built and logged at debug level. The method
            // returns null instead of throwing.
            if (channels.Length == 0)
            {
                IxvotorException exception = new IxvotorException(Level.FATAL, Module.ACTIMING, nameof(Resource._10040), null,FlowRunnerContext.ChannelMapProvider.SlotInfo.No,"KeepAlive", string.Join(",", pinNames));
                logger.Debug(exception);
                return null;
            }

            // The commands are sent before the recorded state is updated. If the send throws,
            // KeepAliveState stays as it was.
            List<byte[]> result = FlowRunnerContext.FreeRunningStateManager.KeepAlive(channels, isEnable);
            FlowRunnerContext.Communicator.Send(result);

            // Records the new state for each channel, indexed by channel number.
            for (int i = 0; i < channels.Length; i++)
            {
                int channel = channels[i];
                FlowRunnerContext.FreeRunningStateManager.KeepAliveState[channel] = isEnable;
            }
            if (logger.IsDebugEnabled)
            {
                logger.Debug($"{FlowRunnerContext.FreeRunningStateManager}");
            }

            return result;
        }
        /// <summary>
        /// 时钟发生器
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="isEnable"></param>
        /// <returns></returns>
        public List<byte[]> ClockGeneration(string[] pinNames, bool isEnable)
        {
            // Performs no checks on its inputs. The clock commands come from FreeRunningClkPage
            // with fixed settings.
            int[] channels = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames, false).Select(x => x.No).ToArray();
            channels = ChannelMapConverter.K7Convert(channels, FlowRunnerContext.FlowContext.ChannelMapType).ToArray();
            // The commands are sent and also returned to the caller.
            List<byte[]> result = FreeRunningClkPage(channels, isEnable);
            FlowRunnerContext.Communicator.Send(result);

            for (int i = 0; i < channels.Length; i++)
            {
                int channel = channels[i];
                FlowRunnerContext.FreeRunningStateManager.FreeRunningState[channel] = isEnable;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug($"{FlowRunnerContext.FreeRunningStateManager}");
            }
            return result;
        }
        /// <summary>
        /// 时钟发生器封装
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="isEnable"></param>
        /// <returns></returns>
        private List<byte[]> FreeRunningClkPage(int[] channels, bool isEnable)
        {
            // Puts the free-running commands between fixed configuration writes, all sent with the
            // index value 15.
            List<byte[]> result = new List<byte[]>();
            var freeRunningResult = FlowRunnerContext.FreeRunningStateManager.FreeRunning(channels, isEnable);
            // Opens with the reset set and closes with it cleared, so every command in between
            // falls inside one reset window.
            result.Add(GetSocRstConfig(true, 15));
            result.Add(new byte[] { 14, 0xE6, 0x18, 0x00, 0xCB, 0x01, 0x00, 0x08, 0x17, 0x1D });
            result.Add(new byte[] { 14, 0xE6, 0x18, 0x00, 0xCC, 0x01, 0x00, 0x09, 0x00, 0x00 });
            result.Add(new byte[] { 14, 0xE6, 0x18, 0x00, 0x80, 0x01, 0x00, 0x00, 0x00, 0x04 });
            // The per-channel free-running commands come after the fixed writes and before the
            // reset is cleared.
            result.AddRange(freeRunningResult);
            result.Add(GetSocRstConfig(false, 15));
            return result;
        }


        /// <summary>
        /// 时钟发生器
        /// </summary>
        ///<param name="period"></param>
        /// <param name="pinNames"></param>
        /// <param name="isEnable"></param>
        /// <returns></returns>

        public List<byte[]> ClockGeneration(double period, string[] pinNames, bool isEnable)
        {
            // Rejects periods below 7.5 or above 420. In that range, FreeRunningClkPage always
            // finds at least one divider setting.
            if (period < 7.5 || period > 420)
            {
                //ps，200M-20K
                IxvotorException exception = new IxvotorException(Level.FATAL, Module.ACTIMING, nameof(Resource._50023), null, period, 7.5, 420.0);
                logger.Error(exception);
                throw exception;
            }
            // A null or empty pin list throws, while pins that map to no channels only return
            // null, as below.
            if (pinNames == null || pinNames.Length == 0)
            {
                IxvotorException exception = new IxvotorException(Level.FATAL, Module.ACTIMING, nameof(Resource._50024), null);
                logger.Error(exception);
                throw exception;
            }

            //period 范围 7.5-420   140M
            int[] channels = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames, false).Select(x => x.No).ToArray();
            // This check runs on the mapped numbers before the K7 conversion.
            if (channels.Length == 0)
            {
                IxvotorException exception = new IxvotorException(Level.FATAL, Module.ACTIMING, nameof(Resource._10040), null, FlowRunnerContext.ChannelMapProvider.SlotInfo.No, "ClockGeneration", string.Join(",", pinNames));
                logger.Debug(exception);
                return null;
            }
            // Converted numbers must lie within MAX_K7_COUNT * 64, or GetK7Index finds no group
            // for them.
            channels = ChannelMapConverter.K7Convert(channels, FlowRunnerContext.FlowContext.ChannelMapType).ToArray();
            List<byte[]> result = FreeRunningClkPage(period, channels, isEnable);
            FlowRunnerContext.Communicator.Send(result);

            for (int i = 0; i < channels.Length; i++)
            {
                int channel = channels[i];
                FlowRunnerContext.FreeRunningStateManager.FreeRunningState[channel] = isEnable;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug($"{FlowRunnerContext.FreeRunningStateManager}");
            }
            return result;
        }
        /// <summary>
        /// 时钟发生器封装
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="isEnable"></param>
        /// <returns></returns>
        private List<byte[]> FreeRunningClkPage(double period, int[] channels, bool isEnable)
        {



            List<byte[]> result = new List<byte[]>();

            // The frequency is 1000 / period, rounded to three decimals. For example, a period of
            // 10 gives 100.
            double freq = Math.Round(1000 / period, 3);

            List<FreeRunningMode> freeRunningModes = new List<FreeRunningMode>();
            // Tries multipliers i from 6 to 16, that is M from 600 to 1600. For each it takes the
            // half-divider M / freq / 2.
            for (int i = 6; i <= 16; i++)
            {
                int M = i * 100;
                var d1 = (double)M / freq;
                var d2 = d1 / 2;
                // Keeps only half-dividers from 2 to 126. For example, a period of 420 (freq
                // 2.381) keeps M = 600 with 126, and a period of 7.5 (freq 133.333) keeps M = 1600
                // with 6.
                if (d2 >= 2 && d2 <= 126)
                {
                    double d3 = Math.Round(d2);
                    // Rounds the half-divider and records the frequency it really produces. For
                    // example, with freq 100 and M = 600, the half-divider is 3 and the output is
                    // 600 / 2 / 3 = 100.
                    freeRunningModes.Add(new FreeRunningMode(i, d3, Math.Round((double)M / 2 / d3, 3)));
                }

            }
            // Picks the candidate closest to the requested frequency. OrderBy keeps the original
            // order on ties, so the smallest multiplier wins.
            var freeRunningMode = freeRunningModes.OrderBy(n => (double)Math.Abs(n.Freq - freq)).First();
            // Guards against a zero multiplier or divider before these values are encoded.
            if (freeRunningMode.MValue == 0 || freeRunningMode.divCount == 0)
            {
                IxvotorException exception = new IxvotorException(Level.FATAL, Module.ACTIMING, nameof(Resource._50023), null, period, 7.5, 420.0);
                logger.Error(exception);
                throw exception;
            }
            // Splits the multiplier into two halves. For example, 7 gives 3 and 4.
            var (rise, fall) = CalculateRiseAndFall(freeRunningMode.MValue);




            // Packs the halves as ((64 | rise) << 6) | fall. For example, 3 and 4 give 0x10C4, and
            // on a little-endian host rf[1] is 0x10 and rf[0] is 0xC4.
            var rf = BitConverter.GetBytes((ushort)(((64 | rise) << 6) | fall));
            // Groups the channels by K7 index so that each group gets its own command block.
            var infos = GetK7Index(channels);
            foreach (var item in infos)
            {
                // Groups with no channels are skipped, so their K7 gets no commands.
                if (item.Value.Count == 0)
                {
                    continue;
                }
                // The target is a bit mask, one bit per group. For example, group 0 gives 1 and
                // group 3 gives 8, so only groups 0 to 7 fit in a byte.
                byte drvEnSocIdx = (byte)Math.Pow(2, item.Key);
                // The same fixed write is reused after each configuration step in this block.
                byte[] a = { 14, 0xE6, 0x18, 0x00, 0x80, drvEnSocIdx, 0x00, 0x00, 0x00, 0x04 };
                // The free-running commands are built for this group's channels only.
                var freeRunningResult = FlowRunnerContext.FreeRunningStateManager.FreeRunning(item.Value.ToArray(), isEnable);
                // Each block below writes its configuration between setting and clearing the
                // reset.
                result.Add(GetSocRstConfig(true, drvEnSocIdx));
                result.Add(new byte[] { 14, 0xE6, 0x18, 0x00, 0xCB, drvEnSocIdx, 0x00, 0x14, rf[1], rf[0] });
                result.Add(new byte[] { 14, 0xE6, 0x18, 0x00, 0xCC, drvEnSocIdx, 0x00, 0x15, 0x80, 0x80 });
                result.Add(a);

                result.Add(GetSocRstConfig(false, drvEnSocIdx));

                // The first of four divider blocks, at addresses 0x08, 0x0A, 0x0C and 0x0E. Only
                // this one carries the free-running channel commands.
                result.Add(GetSocRstConfig(true, drvEnSocIdx));
                result.Add(GetCfgParas(freeRunningMode.divCount, 0x08, drvEnSocIdx));
                result.Add(new byte[] { 14, 0xE6, 0x18, 0x00, 0xCC, drvEnSocIdx, 0x00, 0x09, 0x00, 0x00 });
                result.Add(a);
                result.AddRange(freeRunningResult);

                result.Add(GetSocRstConfig(false, drvEnSocIdx));

                result.Add(GetSocRstConfig(true, drvEnSocIdx));
                // This block takes half the divider. GetCfgParas truncates, so a divider of 3
                // becomes 1.5, then 1, which splits into 0 and 1.
                result.Add(GetCfgParas(freeRunningMode.divCount / 2, 0x0A, drvEnSocIdx));
                result.Add(new byte[] { 14, 0xE6, 0x18, 0x00, 0xCC, drvEnSocIdx, 0x00, 0x0B, 0x00, 0x00 });
                result.Add(a);


                result.Add(GetSocRstConfig(false, drvEnSocIdx));


                result.Add(GetSocRstConfig(true, drvEnSocIdx));
                result.Add(GetCfgParas(freeRunningMode.divCount, 0x0C, drvEnSocIdx));
                result.Add(new byte[] { 14, 0xE6, 0x18, 0x00, 0xCC, drvEnSocIdx, 0x00, 0x0D, 0x00, 0x00 });
                result.Add(a);

                result.Add(GetSocRstConfig(false, drvEnSocIdx));

                result.Add(GetSocRstConfig(true, drvEnSocIdx));
                result.Add(GetCfgParas(freeRunningMode.divCount, 0x0E, drvEnSocIdx));
                result.Add(new byte[] { 14, 0xE6, 0x18, 0x00, 0xCC, drvEnSocIdx, 0x00, 0x0F, 0x00, 0x00 });
                result.Add(a);
                result.Add(GetSocRstConfig(false, drvEnSocIdx));

            }

            return result;
        }
        /// <summary>
        /// 获取k7为单位的映射表
        /// </summary>
        /// <param name="channels"></param>
        /// <returns></returns>
        private Dictionary<int, List<int>> GetK7Index(int[] channels)
        {
            // Keys 0 to MAX_K7_COUNT - 1 are all present, even when they get no channels.
            Dictionary<int, List<int>> result = new Dictionary<int, List<int>>();

            for (int i = 0; i < FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT; i++)
            {
                result.Add(i, new List<int>());
            }
            for (int i = 0; i < channels.Length; i++)
            {
                int channel = channels[i];
                // Channel numbers are 1-based, so 64 goes to group 0 and 65 to group 1. A number
                // outside the created keys throws KeyNotFoundException.
                int index = channel % DEFAULT_MAX_K7_CHANNEL_COUNT == 0 ? (channel / DEFAULT_MAX_K7_CHANNEL_COUNT) - 1 : channel / DEFAULT_MAX_K7_CHANNEL_COUNT;
                result[index].Add(channel);
            }
            return result;
        }
        /// <summary>
        /// Encodes a divider count as a rise and fall pair and writes it at the given address,
        /// using the same packing as FreeRunningClkPage.
        /// </summary>
        private byte[] GetCfgParas(double drvCnt, byte addr, byte k7Index = 15)
        {
            var tmp = CalculateRiseAndFall((int)drvCnt);
            var rise = tmp.rise;
            var fall = tmp.fall;

            //调整计算方式
            var buffer = BitConverter.GetBytes((ushort)(((64 | rise) << 6) | fall));
            // The high byte goes first on a little-endian host, matching the order of the rf bytes
            // above.
            return new byte[] { 14, 0xE6, 0x18, 0x00, 0xCB, k7Index, 0x00, addr, buffer[1], buffer[0] };
        }

        /// <summary>
        /// Splits a count into two parts that add up to it. An odd count puts the extra unit in the
        /// second part, so 5 gives 2 and 3, and 6 gives 3 and 3.
        /// </summary>
        private (int rise, int fall) CalculateRiseAndFall(int integerPart)
        {
            if (integerPart % 2 == 0)
            {
                // 如果是偶数，将整数部分均分
                int half = integerPart / 2;
                return (half, half);
            }
            else
            {
                // 如果是奇数，一个加1，一个保持原值
                int adjusted = (integerPart - 1) / 2;
                return (adjusted, adjusted + 1);
            }
        }

       
        /// <summary>
        /// 翻转引脚到常态
        /// </summary>
        /// <param name="k7Index"></param>
        /// <param name="isEnable"></param>
        /// <returns></returns>
        private byte[] GetSocRstConfig(bool isEnable,byte k7Index = 15)
        {
            // The header bytes are followed by the target index and then the bytes of a
            // SocRstConfig.
            List<byte> commonPart = new List<byte>
            {
                0x0E,
                0xE6,
                0x18,
                0x00,
                0xAA,
                k7Index,
            };
            SocRstConfig socRstConfig = new SocRstConfig();
            // The only field set is ResInf: 1 when isEnable is true and 0 otherwise.
            socRstConfig.ResInf = (ushort)(isEnable ? 0x01 : 0x00);
            commonPart.AddRange(socRstConfig.GetBytes());
            return commonPart.ToArray();
        }

        /// <summary>
        /// The full update path for settings. It builds records, merges them into the cache, resets
        /// unused channels, tags clock channels, and then encodes the whole cache, not just the
        /// changed channels.
        /// </summary>
        public LinkedList<byte[]> GetFPGACmdsByPinNames(List<ACTimingSetting> settings)
        {

            List<FPGACHXInfo> fPGAChxes = new List<FPGACHXInfo>();
            List<FPGACPXInfo> fPGACpxes = new List<FPGACPXInfo>();
            List<FPGACLKInfo> fPGAClks = new List<FPGACLKInfo>();

            (fPGAChxes, fPGACpxes, fPGAClks) = FPGAInfoInitial(FlowRunnerContext, settings);
            // Must run before CompareInit so that channels in this timing already hold their new
            // entries before the unused ones are picked out.
            CompareLast(fPGAChxes, fPGACpxes);
            CompareInit(fPGAChxes);
            ChangeCache(fPGAClks, FlowRunnerContext.ChannelMapProvider);//这里切换缓存存入主从
            // The hardware layer receives both whole caches, and the IsSend flags decide what it
            // emits.
            return Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, fPGAClks, FlowRunnerContext.FlowConfiguration.StartK7Type, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod);


        }

        /// <summary>
        /// Forces every cached channel to a period of 250 with zeroed edges and the format turned
        /// off, then sends the result through CmdPacker and starts the trim flow.
        /// </summary>
        public void SetAc4M_NR()
        {
            List<FPGACLKInfo> fPGAClks = new List<FPGACLKInfo>();


            // A period of 250 means a frequency of 4000, so that row must exist in the frequency
            // table or this call throws.
            int cf = GetDDSRemainFrenqence(250).Item1;

            // Every CHX entry is marked ACTiming and set to send. Fields not listed here, such as
            // DriverOff, KeepAlive and TapsType, keep their cached values.
            foreach (var item in _chxInfoByChannel)
            {
                item.Period = 250.0;
                item.Coefficient = (double)cf;
                item.Status = ChannelStatus.ACTiming;
                item.IsSend = true;
                item.Fmt = FmtMode.OFF;
                item.Open = NumberType.Zero;
                item.DriverOn = NumberType.Zero;
                item.DriverData = NumberType.Zero;
                item.DriverReturn = NumberType.Zero;
            }
            // The CPX entries also get Cross 0 and are set for both driver and normal send.
            foreach (var item in _cpxInfoByChannel)
            {
                item.Period = 250.0;
                item.Coefficient = (double)cf;
                item.Open = NumberType.Zero;
                item.DriverOn = NumberType.Zero;
                item.Cross = 0;
                item.Status = ChannelStatus.ACTiming;
                item.IsSend = true;
                item.IsDriverSend = true;
            }

            // An empty clock list is passed, so no clock records are included.
            var buffer = Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, fPGAClks, FlowRunnerContext.FlowConfiguration.StartK7Type, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod);


            var configuration = FlowRunnerContext.FlowConfiguration;

            ushort cf1 = GetDDSRemainFrenqence(250.0).Item1;
            var configs = Hardware.GetDDSConfigCmd(250, cf1, FlowRunnerContext.FlowConfiguration.StartK7Type, (int)configuration.PatternVersion >= 2, FlowRunnerContext.FlowConfiguration.FrequencyDoubling, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod, FlowRunnerContext.FlowConfiguration.IDELAYTOTAPE);
            // The DDS configuration is appended after the channel commands, the reverse of the
            // order used by GetACTimingCmdBySetting.
            foreach (var item in configs)
            {
                buffer.AddLast(item.ToArray());
            }

            // The whole buffer is wrapped with the 0xff and 0xee values before being packed.
            CmdPacker cmdPacker = new CmdPacker(FlowRunnerContext, 0xff, 0xee, buffer.Select(x => x.ToList()).ToList());
            cmdPacker.GetPackagedCmds();
            cmdPacker.StartTrimFlow();
            return;
        }
        /// <summary>
        /// The full update path for a named timing. When no list is passed, it searches every
        /// ACTimingInfo in the catalog.
        /// </summary>
        public LinkedList<byte[]> GetFPGACmdsByFunctionName(string functionName, List<ACTimingInfo> acTimings = null)
        {

            if (acTimings == null)
            {
                acTimings = FlowRunnerContext.FlowCatalog.GetAll<ACTimingInfo>();
            }
            List<FPGACHXInfo> fPGAChxes = new List<FPGACHXInfo>();
            List<FPGACPXInfo> fPGACpxes = new List<FPGACPXInfo>();
            List<FPGACLKInfo> fPGAClks = new List<FPGACLKInfo>();
            // An unknown name throws before the cache is touched. Errors raised inside
            // SelectAndSet also leave the cache unchanged.
            if (!SelectAndSet(functionName, fPGAChxes, fPGACpxes, fPGAClks, acTimings))
            {
                var exception = new IxvotorException(Level.FATAL, Module.PRIMITIVE, nameof(Resource._10009), null, functionName);
                logger.Error(exception);
                throw exception;
            }

            CompareLast(fPGAChxes, fPGACpxes); //上次的结果
            CompareInit(fPGAChxes);//初始化结果
            ChangeCache(fPGAClks, FlowRunnerContext.ChannelMapProvider);//这里切换缓存存入主从

            // As in the settings path, the whole cache is encoded, including channels reset by
            // CompareInit.
            return Hardware.GetFPGABuffer(_chxInfoByChannel, _cpxInfoByChannel, fPGAClks, FlowRunnerContext.FlowConfiguration.StartK7Type, FlowRunnerContext.FlowConfiguration.SingleEdgePeriod);
        }
        ///   0:0 1,/32 2:2/32 3:3/32 4:4/32 5:5/32 6:6/32 7：7/32 8:8/32 9:9/32 10:10/32 11:11/32 12:12/32 13:13/32 14:14/32 15:15/32 16:16/32 17:17/32 18:18/32 19:19/32 20:20/32 21:21/32 22:22/32 23:23/32 24:24/32 25:25/32 26:26/32 27:27/32 28:28/32 29:29/32 30:30/32 31:31/32 32:1
        public NumberType NumConvert(string numStr)
        {
            // Matches the trimmed text exactly. The input must not be null, and "1" maps to NA
            // just like unrecognised text.
            switch (numStr.Trim())
            {
                case "NA":
                    return NumberType.NA;
                case "0":
                    return NumberType.Zero;
                case "1/32":
                    return NumberType.OneOver32;
                case "2/32":
                    return NumberType.TwoOver32;
                case "3/32":
                    return NumberType.ThreeOver32;
                case "4/32":
                    return NumberType.FourOver32;
                case "5/32":
                    return NumberType.FiveOver32;
                case "6/32":
                    return NumberType.SixOver32;
                case "7/32":
                    return NumberType.SevenOver32;
                case "8/32":
                    return NumberType.EightOver32;
                case "9/32":
                    return NumberType.NineOver32;
                case "10/32":
                    return NumberType.TenOver32;
                case "11/32":
                    return NumberType.ElevenOver32;
                case "12/32":
                    return NumberType.TwelveOver32;
                case "13/32":
                    return NumberType.ThirteenOver32;
                case "14/32":
                    return NumberType.FourteenOver32;
                case "15/32":
                    return NumberType.FivetenOver32;
                case "16/32":
                    return NumberType.SixteenOver32;
                case "17/32":
                    return NumberType.SeventeenOver32;
                case "18/32":
                    return NumberType.EighteenOver32;
                case "19/32":
                    return NumberType.NineteenOver32;
                case "20/32":
                    return NumberType.TwentyOver32;

                case "21/32":
                    return NumberType.TwentyoneOver32;

                case "22/32":
                    return NumberType.TwentytwoOver32;

                case "23/32":
                    return NumberType.TwentythreeOver32;

                case "24/32":
                    return NumberType.TwentyfourOver32;

                case "25/32":
                    return NumberType.TwentyfiveOver32;

                case "26/32":
                    return NumberType.TwentysixOver32;

                case "27/32":
                    return NumberType.TwentysevenOver32;

                case "28/32":
                    return NumberType.TwentyeightOver32;

                case "29/32":
                    return NumberType.TwentynineOver32;

                case "30/32":
                    return NumberType.ThirtyOver32;

                case "31/32":
                    return NumberType.ThirtyoneOver32;

                case "1":
                    return NumberType.NA;
                default:
                    return NumberType.NA;
            }
        }
        /// <summary>
        /// 得到DDS频率
        /// </summary>
        /// <param name="period"></param>
        /// <returns></returns>
        public int GetDDsFreq(double period)
        {
            // The coefficient is divided by this fixed value of 4.
            var subSourceFreq = 4;
            ushort cf = GetDDSRemainFrenqence(period).Item1;
            // The frequency is 1,000,000 / period times the coefficient, divided by 4. For
            // example, a period of 250 gives 4000 * cf / 4 = 1000 * cf.
            return (int)((1000.0 / period) * 1000 * cf / subSourceFreq);
        }
    }


}
