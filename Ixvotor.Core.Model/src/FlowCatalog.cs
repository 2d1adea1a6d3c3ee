/*
 * Holds a test flow's model objects in memory and answers queries over them. Every storable type
 * gets its own list, keyed by class name. All reads and writes go through the generic CURD
 * methods, and the bin, channel-map and job helpers are built on top of those. Channel records
 * pass through UpdateChannelMap, which derives SignalInfo, ChannelInfo, SiteInfo, SlotInfo and
 * TcpInfo lists, links each channel to its site and slot, and then rebuilds the channel-map index.
 * The binning and channel-map query objects keep their own indexes over the stored lists, so
 * BuildQuery must run after bulk changes before lookups through them are current. A separate
 * concurrent name/object bag holds the current job name, the cached variable map and the latest
 * site results; ClearAll and Initialize empty it along with the lists.
 */
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Globalization;
using Module = Ixvotor.Core.Globalization.Module;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.Validation;
using Ixvotor.Core.Model.VT;
using Ixvotor.Core.Model.Variable;

namespace Ixvotor.Core.Model
{
    /// <summary>
    /// Flow中心对象
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public sealed class FlowCatalog : IFlowBinningProvider,
        IFlowChannelMapProvider,
        IFlowConfigurationProvider,
        IFlowCatalog,
        IObjectProvider
    {
        #region Member

        /// <summary>
        /// Index over the stored binning data; it is rebuilt by BuildBinningQuery or BuildQuery and
        /// emptied by ClearAll.
        /// </summary>
        private readonly BinningQuery _BinningQuery;
        /// <summary>
        /// Index over channels, sites, slots and signals; UpdateChannelMap and BuildQuery rebuild
        /// it, and ClearAll empties it.
        /// </summary>
        private readonly ChannelMapQuery _ChannelMapQuery;
        /// <summary>
        /// Configuration created once in the constructor and reset in place, so references handed
        /// out by Configuration stay valid across ClearAll and UpdateConfig.
        /// </summary>
        private readonly FlowConfiguration _Config;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Case-insensitive ordinal comparison shared by every name lookup in this class, so "vdd"
        /// and "VDD" resolve to the same item. GetVariableMap is the exception: it uses Ordinal.
        /// </summary>
        public static StringComparer NameComparer = StringComparer.OrdinalIgnoreCase;

        /// <summary>
        /// Simple class names of every ICopiable class in the ICopiable assembly that carries
        /// StorableAttribute; filled once by the static constructor.
        /// </summary>
        private static IReadOnlyList<string> _AvailableStorableTypeNames;

        /// <summary>
        /// Named object bag for values that are not model lists, such as the current job, the
        /// variable map cache and the latest site results. Entries are replaced, never merged.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _ObjectByNameDictionary;
        /// <summary>
        /// One list per storable type name. The key set is fixed at construction; only the list
        /// contents change, so GetList&lt;T&gt; never has to create an entry.
        /// </summary>
        private readonly ReadOnlyDictionary<string, List<ICopiable>> _ListDataByClassNameDictionary;

        private ModelValidator _Validator;
        private VariableDetector _VariableDetector;

        /// <summary>
        /// Key under which SetCurrentJob stores the active job name in the object bag.
        /// </summary>
        private const string CURRENT_JOB_NAME = "_CURRENT_JOB_NAME_";

        /// <summary>
        /// Built-in VT entries that GetVTInfoByName checks before the stored VTInfo list, so stored
        /// VTs with these names are never returned by that method.
        /// </summary>
        private static readonly Dictionary<string, VTInfo> _BuildInVTInfoMap;

        #endregion Member

        #region Binning

        public BinningOffsetQuery BinningOffsetQuery { get; }

        public IFlowBinningQuery BinningQuery => _BinningQuery;

        public IFlowBinningQuery BinningQuerier => _BinningQuery;

        /// <summary>
        /// 重构Binning查询
        /// </summary>
        /// <returns></returns>
        public IFlowBinningQuery BuildBinningQuery()
        {
            // Rebuilds the index over the current binning data and returns the same instance that
            // BinningQuery exposes.
            _BinningQuery.Build();
            return _BinningQuery;
        }

        [Obsolete("Please use TestNo version!")]
        public double GetBinningOffsetByName(string testSuite)
        {
            // A test suite with no binning entry yields offset 0, which cannot be told apart from
            // a real zero offset.
            BinningInfo binningInfo = BinningQuery.Query(testSuite);
            return binningInfo != null ? binningInfo.Offset : 0;
        }

        public double GetBinningOffsetByName(uint testNo)
        {
            // Same as the name overload, but the lookup is by test number; a missing entry gives
            // 0.
            BinningInfo binningInfo = BinningQuery.Query(testNo);
            return binningInfo != null ? binningInfo.Offset : 0;
        }

        [Obsolete("Please use TestNo version!")]
        public BinningInfo GetBinningInfo(string testSuite)
        {
            // Returns null when no binning entry matches; the caller must check.
            return BinningQuery.Query(testSuite);
        }

        public BinningInfo GetBinningInfo(uint testNo)
        {
            // Returns null when the test number has no binning entry.
            return BinningQuery.Query(testNo);
        }

        #endregion Binning

        #region BinMap

        /// <summary>
        /// 根据名称获取
        /// </summary>
        /// <param name="softBinName"></param>
        /// <returns></returns>
        public SoftBinMapInfo GetSoftBinMapInfoByName(string softBinName)
        {
            // The name match ignores case; the result is null when no soft bin has that name.
            return GetByName<SoftBinMapInfo>(softBinName);
        }

        /// <summary>
        /// 根据编号获取
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public SoftBinMapInfo GetSoftBinMapInfoByNumber(int number)
        {
            // Linear scan of the stored soft bins; returns the first one with that number, or
            // null.
            return GetEnumerable<SoftBinMapInfo>().FirstOrDefault(t => t.Number == number);
        }

        public SoftBinMapInfo GetDefaultFailSoftBin()
        {
            // Takes the first stored default entry of type FAIL; Initialize seeds exactly one.
            DefaultBinMapInfo defaultBinMapInfo = GetEnumerable<DefaultBinMapInfo>()
                .FirstOrDefault(t => t.Type == BinType.FAIL);
            // The result is a new SoftBinMapInfo built from the default entry, so changing it does
            // not touch the stored soft bin.
            return ToSoftBinMap(defaultBinMapInfo);
        }

        public SoftBinMapInfo GetDefaultPassSoftBin()
        {
            // Takes the first stored default entry of type PASS, seeded by InitDefaultBinMaps.
            DefaultBinMapInfo defaultBinMapInfo = GetEnumerable<DefaultBinMapInfo>()
                .FirstOrDefault(t => t.Type == BinType.PASS);
            // Like the fail variant, this returns a fresh copy rather than the stored soft bin.
            return ToSoftBinMap(defaultBinMapInfo);
        }

        private SoftBinMapInfo ToSoftBinMap(DefaultBinMapInfo defaultBinMap)
        {
            // Copies only Name, Number and HardBin. The HardBin reference is shared with the
            // default entry, not copied.
            return new SoftBinMapInfo()
            {
                Name = defaultBinMap.Name,
                Number = defaultBinMap.Number,
                HardBin = defaultBinMap.HardBin,
            };
        }

        private void InitDefaultBinMaps()
        {
            // Seeds the hard bins: pass is bin 1 (green) and fail is bin 0 (red).
            HardBinInfo hardBinInfo = new HardBinInfo("DEFAULT_HARD_PASS_BIN", 1, BinType.PASS, BinMapColor.Green);
            HardBinInfo hardBinInfo2 = new HardBinInfo("DEFAULT_HARD_FAIL_BIN", 0, BinType.FAIL, BinMapColor.Red);
            // Each soft bin points at the hard bin of the same verdict, and reuses its number.
            SoftBinMapInfo passSoftBin = new SoftBinMapInfo("DEFAULT_SOFT_PASS_BIN", 1, hardBinInfo);
            SoftBinMapInfo failSoftBin = new SoftBinMapInfo("DEFAULT_SOFT_FAIL_BIN", 0, hardBinInfo2);
            List<HardBinInfo> hardBinInfos = new List<HardBinInfo>() { hardBinInfo, hardBinInfo2 };
            List<SoftBinMapInfo> softBinInfos = new List<SoftBinMapInfo>() { passSoftBin, failSoftBin };
            // Creates one default entry per soft bin, so the defaults carry the soft bins' names.
            // RebuildBinMaps later relies on that when it looks the soft bins up again.
            List<DefaultBinMapInfo> defaultBinMapInfos = softBinInfos.Select(t => DefaultBinMapInfo.Create(t)).ToList();
            // Update replaces the whole list for each type, so any bins stored earlier are
            // discarded. Hard bins are stored first, then soft bins, then defaults.
            Update(hardBinInfos);
            Update(softBinInfos);
            Update(defaultBinMapInfos);
        }

        /// <summary>
        /// 重置Bin信息
        /// </summary>
        private void RebuildBinMaps()
        {
            // Walks every stored default entry and re-syncs it with the soft bin of the same name.
            // This keeps the defaults consistent after soft bins are edited or reloaded.
            foreach (var defaultBinMapInfo in GetEnumerable<DefaultBinMapInfo>())
            {
                // The match is by name, ignoring case; number and Guid are not used here.
                SoftBinMapInfo softBin = GetSoftBinMapInfoByName(defaultBinMapInfo.Name);
                if (softBin == null)
                {
                    // A default whose soft bin was renamed or removed stops BuildQuery with error
                    // 70185 instead of keeping stale data.
                    throw new IxvotorException(Level.ERROR, Module.FlowModel, ErrorCode._70185, defaultBinMapInfo.Name);
                }
                defaultBinMapInfo.UpdateFrom(softBin);
            }
        }

        /// <summary>
        /// 获取最大的Soft number和BInnum
        /// </summary>
        /// <returns></returns>
        public (int maxSoftNum, int maxHardNum) GetMaxBinNumber()
        {
            // Both maxima come from the soft bin list; hard bins not referenced by any soft bin
            // are not considered.
            IEnumerable<SoftBinMapInfo> softBinMapInfos = GetEnumerable<SoftBinMapInfo>();
            if (softBinMapInfos.Count() == 0)
            {
                // With no soft bins both values are 0, the same numbers the default fail bins use.
                return (0, 0);
            }
            // Soft and hard maxima are taken independently. For example, soft bins 1 and 5 on hard
            // bins 1 and 0 give (5, 1).
            ushort maxSoftNum = softBinMapInfos.Select(t => t.Number).Max();
            ushort maxHardNum = softBinMapInfos.Select(t => t.HardBin.Number).Max();

            return (maxSoftNum, maxHardNum);
        }

        public void SetAllSiteWithNotTestBinMap()
        {
            // Available means unmarked and on a slot whose stored TcpInfo is selected. A site that
            // is already marked is therefore never available and stays marked below.
            HashSet<int> availableSites = GetAvailableSiteInfos().Select(t => t.No).ToHashSet();
            IEnumerable<SiteInfo> siteInfos = GetEnumerable<SiteInfo>();
            // Every site's result is reset to the default fail bin, whether or not the site is
            // available.
            SoftBinMapInfo failBin = GetDefaultFailSoftBin();
            foreach (var site in siteInfos)
            {
                // Example: site 3 is unmarked but sits only on an unselected slot. It is not in
                // the set, so it becomes marked here.
                bool isAvailable = availableSites.Contains(site.No);
                site.IsMarked = !isAvailable;

                site.SiteTestInfo.Reset(failBin);
            }
        }

        #endregion BinMap

        #region Channel, Pin, Site, Slot-Tpm

        /// <summary>
        /// Built-in groups created once in the constructor and refilled from the stored signals by
        /// UpdateBuildInSignalGroups. Initialize and ClearAll do not reset them.
        /// </summary>
        public SignalGroupInfo AllSignalsGroup { get; }
        public SignalGroupInfo AllIOSignalsGroup { get; }
        public SignalGroupInfo AllSupplySignalsGroup { get; }

        /// <summary>
        /// 系统内置的`包括所有Pin`的Pin组
        /// </summary>
        public List<SignalGroupInfo> BuildInSignalGroups => new List<SignalGroupInfo>()
        {
            AllSignalsGroup,
            AllIOSignalsGroup,
            AllSupplySignalsGroup
        };

        /// <summary>
        /// 更新硬件映射关系 + 重建查询索引
        /// </summary>
        /// <param name="channelInfos"></param>
        public void UpdateChannelMap(List<ChannelInfo> channelInfos)
        {
            // Sites and slots are derived before the lists are replaced. BuildSlotAndTcpInfos must
            // read the stored TcpInfo and SlotInfo lists first, so that existing slot objects and
            // TCP settings carry over.
            List<SiteInfo> siteInfos = BuildSiteInfos(channelInfos);
            var (slotInfos, tcpInfos) = BuildSlotAndTcpInfos(channelInfos);

            // Each Update replaces the entire list of its type. Channels, sites, slots and TCPs
            // from a previous map are dropped.
            Update(channelInfos);
            Update(siteInfos);
            Update(slotInfos);
            Update(tcpInfos);
            // The built-in groups are refreshed from the SignalInfo list as it is stored now. The
            // overload below must store new signals before it calls this method.
            UpdateBuildInSignalGroups();

            // Rebuilt last, so the index sees the final channel, site and slot lists.
            _ChannelMapQuery.Build();
        }

        /// <summary>
        /// 通过DBC构造硬件映射关系 + 重建查询索引
        /// </summary>
        /// <param name="channels"></param>
        public void UpdateChannelMap(List<ChannelDataInfo> channels, bool updateSignalInfo = true)
        {
            // When updateSignalInfo is false, the stored signals are kept. Channels may then
            // reference names that have no SignalInfo.
            if (updateSignalInfo)
            {
                List<SignalInfo> signals = BuildSignalInfos(channels);
                Update(signals);
            }
            List<ChannelInfo> channelInfos = BuildChannelInfos(channels);
            // Throws before anything is stored, so a map with out-of-range channels leaves the
            // previous channel data intact. Signals may already have been replaced by then.
            EvaluateChannelInfos(channelInfos);
            UpdateChannelMap(channelInfos);
        }

        /// <summary>
        /// 更新BuildInSignalGroup
        /// </summary>
        private void UpdateBuildInSignalGroups()
        {
            // The sequence is lazy. It is enumerated three times, once per group, each time
            // reading the current signal list.
            var allSignals = GetEnumerable<SignalInfo>();
            AllSignalsGroup.ResetSignals(allSignals);
            // Signals whose type is neither IO nor Power are placed only in the "All" group.
            AllIOSignalsGroup.ResetSignals(allSignals.Where(t => t.Type == AllSignalType.IO));
            AllSupplySignalsGroup.ResetSignals(allSignals.Where(t => t.Type == AllSignalType.Power));
        }

        /// <summary>
        /// 检查某信号的通道是否在对应板卡的范围内
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="type"></param>
        /// <param name="channelNo"></param>
        /// <param name="action"></param>
        public void EvaluateChannelNo(string pin, AllSignalType type, int channelNo, Action<string> action)
        {
            // Only IO and Power signals are checked; any other type passes silently. Problems are
            // handed to the callback instead of thrown, so callers can collect every error.
            if (type == AllSignalType.IO)
            {
                // IO channels are checked against the PPMU range from the configuration.
                if (!PpmuChannelRange.IsInRange(channelNo))
                {
                    action($"PPMU Pin={pin}, Channel={channelNo}, out of range: {PpmuChannelRange}");
                }
            }
            else if (type == AllSignalType.Power)
            {
                // Power channels are checked against the DPS range from the configuration.
                if (!DpsChannelRange.IsInRange(channelNo))
                {
                    action($"DPS Pin={pin}, Channel={channelNo}, out of range: {DpsChannelRange}");
                }
            }
        }

        /// <summary>
        /// 写可以Share的通道列表的日志
        /// </summary>
        /// <param name="channelInfos"></param>
        public void EvaluateShareChannel(List<ChannelInfo> channelInfos, Action<string> callback)
        {
            // Keeps only Multi_Sites channels that share hardware according to
            // ChannelInfoComparer.Sharable with at least one other channel. It then regroups them
            // by (slot, channel number, type, name), so each printed row is one physical channel
            // with all the sites using it.
            var duplicatedChannel = channelInfos.Where(t => t.ShareMode == ChannelShareMode.Multi_Sites)
                                             .GroupBy(t => t, ChannelInfoComparer.Sharable)
                                             .Where(t => t.Count() > 1)
                                             .SelectMany(t => t)
                                             .GroupBy(t => (t.SlotNo, t.No, t.Type, t.Name));
            // Count() runs the whole grouping pipeline once here and again in the foreach, because
            // the query is not materialized.
            if (duplicatedChannel.Count() <= 0)
            {
                return;
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Channel duplicated!");
            // Fixed-width columns, left-aligned to 5, 8, 7 and 24 characters. For example, slot 2,
            // channel 17, pin "A0" on sites 0 and 1 prints as "2    17      A0     0,1".
            builder.AppendLine(string.Format("{0,-5}{1,-8}{2,-7}{3,-24}",
                                            "Slot",
                                            "Channel",
                                            "Pin",
                                            "Site"));

            foreach (var pin in duplicatedChannel)
            {
                ChannelInfo channel = pin.FirstOrDefault();
                List<int> siteArry = new List<int>();
                foreach (ChannelInfo info in pin)
                {
                    // Side effect: every channel in a shared group is flagged as shared, not just
                    // the first one printed.
                    info.IsShared = true;
                    siteArry.Add(info.SiteNo);
                }
                builder.AppendLine(string.Format("{0,-5}{1,-8}{2,-7}{3,-24}",
                                                channel.SlotNo,
                                                channel.No,
                                                channel.Name,
                                                string.Join(",", siteArry)));
            }
            string log = builder.ToString();
            // Shared channels are only flagged and logged at Debug level; they add nothing to the
            // caller's error list.
            logger.Debug(log);
        }

        /// <summary>
        /// 检查通道信息：通道号检查 + 检查和记录ShareSite
        /// </summary>
        /// <param name="channelInfos"></param>
        private void EvaluateChannelInfos(List<ChannelInfo> channelInfos)
        {
            // All range errors are collected before throwing, so one exception lists every bad
            // channel.
            List<string> errors = new List<string>();
            foreach (var ch in channelInfos)
            {
                EvaluateChannelNo(ch.Name, ch.Type, ch.No, error =>
                {
                    errors.Add(error);
                });
            }
            EvaluateShareChannel(channelInfos, error =>
            {
                errors.Add(error);
            });

            if (errors.Any())
            {
                // A plain Exception whose message holds one range error per line.
                throw new Exception(string.Join(Environment.NewLine, errors));
            }
        }

        /// <summary>
        /// 通过所有通道信息得到Signal列表
        /// 多Site共用的Pin，合并为一个
        /// </summary>
        /// <param name="channels"></param>
        /// <returns></returns>
        private List<SignalInfo> BuildSignalInfos(List<ChannelDataInfo> channels)
        {
            // Channels of the same pin on different sites collapse into one signal; the name match
            // ignores case. The first record for a name supplies its Guid, type, package pin and
            // share mode. For example, "VDD" on sites 0 and 1 becomes one SignalInfo.
            return channels.GroupBy(t => t.SignalName, NameComparer)
                           .Select(g => g.FirstOrDefault())
                           .Select(t => new SignalInfo()
                           {
                               Guid = t.SignalGuid,
                               Name = t.SignalName,
                               Type = t.SignalType,
                               PackagePin = t.PackagePin,
                               ShareMode = t.ShareMode
                           })
                           .ToList();
        }

        /// <summary>
        /// 由通道数据信息构建通道映射关系
        /// </summary>
        /// <param name="channels"></param>
        /// <returns></returns>
        public List<ChannelInfo> BuildChannelInfos(List<ChannelDataInfo> channels)
        {
            // Creates one ChannelInfo per input record, in input order, with no merging or
            // deduplication.
            List<ChannelInfo> channelInfos = new List<ChannelInfo>();
            foreach (var ch in channels)
            {
                ChannelInfo channelInfo = ChannelInfo.Create(ch.SignalType, ch);
                channelInfos.Add(channelInfo);
            }
            return channelInfos;
        }

        /// <summary>
        /// 生成Site + Channel + Pin 的映射
        /// </summary>
        /// <param name="channelInfos"></param>
        private List<SiteInfo> BuildSiteInfos(List<ChannelInfo> channelInfos)
        {
            List<SiteInfo> siteInfos = new List<SiteInfo>();
            // Site numbers are processed in order of first appearance in the channel list, not
            // sorted.
            IEnumerable<int> siteNoEnumerable = channelInfos.Select(t => t.SiteNo).Distinct();

            foreach (int siteNo in siteNoEnumerable)
            {
                // Filters the full list once per site, so the cost grows with sites times
                // channels.
                List<ChannelInfo> channelsBySite = channelInfos.Where(t => t.SiteNo == siteNo).ToList();

                SiteInfo siteInfo = BuildSiteInfo(siteNo, channelsBySite);
                // The pin map is built on the returned object. For a cross-slot site that is the
                // composite, whose partial sites have already built their own maps.
                siteInfo.BuildPinMap();

                siteInfos.Add(siteInfo);
            }

            return siteInfos;
        }

        private SiteInfo BuildSiteInfo(int site, List<ChannelInfo> channelsBySite)
        {
            // Never empty: site numbers come from the channels themselves, so each site has at
            // least one channel. That guarantees slotToChannelGrouping[0] below.
            IGrouping<int, ChannelInfo>[] slotToChannelGrouping = channelsBySite.GroupBy(t => t.SlotNo).ToArray();
            // A site with channels on two or more slots becomes a composite. Its Channels hold
            // every channel, and its Composite maps each slot number to a partial site. For
            // example, site 3 on slots 1 and 2 is named "Site3, Cross: 1, 2".
            if (slotToChannelGrouping.Length > 1)
            {
                //Composite
                CompositeSiteInfo compositeSiteInfo = new CompositeSiteInfo()
                {
                    No = site,
                    Name = $"Site{site}, Cross: {string.Join(", ", slotToChannelGrouping.Select(t => t.Key))}",
                    Channels = channelsBySite,
                };
                compositeSiteInfo.Composite = new Dictionary<int, SiteInfo>();
                foreach (var slotToChannel in slotToChannelGrouping)
                {
                    int slotNo = slotToChannel.Key;
                    // Each partial site holds only the channels on its slot, and keeps a link to
                    // its composite.
                    PartialSiteInfo partialSiteInfo = new PartialSiteInfo(compositeSiteInfo)
                    {
                        No = compositeSiteInfo.No,
                        Name = $"Site{compositeSiteInfo.No}, Partial: {slotNo}",
                        Channels = slotToChannel.ToList()
                    };
                    // A partial site's Composite contains only itself. Lookups by slot on it
                    // return the partial site directly.
                    partialSiteInfo.Composite = new Dictionary<int, SiteInfo>()
                    {
                        { slotNo, partialSiteInfo }
                    };

                    for (int i = 0; i < partialSiteInfo.Channels.Count; i++)
                    {
                        // Channels of a cross-slot site get the partial site as their parent, not
                        // the composite. channel.SiteInfo therefore points at the per-slot part.
                        partialSiteInfo.Channels[i].SetParent(partialSiteInfo);
                    }

                    partialSiteInfo.BuildPinMap();

                    compositeSiteInfo.Composite[slotNo] = partialSiteInfo;
                }
                return compositeSiteInfo;
            }
            //NormalSite
            SiteInfo si = new SiteInfo()
            {
                No = site,
                Name = $"Site{site}",
                Channels = channelsBySite,
            };
            for (int i = 0; i < si.Channels.Count; i++)
            {
                // For a single-slot site, its channels point straight at the site.
                si.Channels[i].SetParent(si);
            }
            // Even a normal site gets a one-entry Composite keyed by its slot.
            // GetSiteInfoByNo(slot, site) and the availability filters can then treat every site
            // the same way.
            si.Composite = new Dictionary<int, SiteInfo>()
            {
                { slotToChannelGrouping[0].Key, si }
            };
            return si;
        }

        /// <summary>
        /// 根据通道的Slot号, 为每一个Slot board生成对应的TcpInfo记录
        /// </summary>
        /// <param name="channelInfos"></param>
        /// <returns></returns>
        private (List<SlotInfo> Slots, List<TcpInfo> Tcps) BuildSlotAndTcpInfos(List<ChannelInfo> channelInfos)
        {
            // Slots are rebuilt only for slot numbers that appear in the channel list. Slots
            // without channels are dropped from the result.
            List<SlotInfo> slotInfos = new List<SlotInfo>();
            var slotNoEnumerable = channelInfos.Select(t => t.SlotNo).Distinct();
            // Starts from a snapshot of the stored TcpInfos. Every existing TCP entry is returned,
            // even for slots that no longer have channels.
            List<TcpInfo> tcpInfos = GetAll<TcpInfo>();
            List<SlotInfo> oldSlotInfos = GetAll<SlotInfo>();
            foreach (var slotNo in slotNoEnumerable)
            {
                var channelsBySlot = channelInfos.Where(t => t.SlotNo == slotNo).ToList();
                var tcp = tcpInfos.FirstOrDefault(t => t.No == slotNo);

                // A slot with no stored TCP entry gets the default entry, which is appended to the
                // returned list. For example, stored TCPs 1 and 2 with channels on slots 2 and 5
                // give TCPs 1, 2 and 5.
                if (tcp == null)
                {
                    tcp = TcpInfo.GetDefaultTcpInfo(slotNo);
                    tcpInfos.Add(tcp);
                }

                // An existing SlotInfo object is reused, so references held elsewhere stay valid;
                // only its channels and TCP copy are refreshed.
                SlotInfo tpm = oldSlotInfos.FirstOrDefault(t => t.No == slotNo);
                if (tpm == null)
                {
                    tpm = new SlotInfo()
                    {
                        No = slotNo,
                        Name = $"Slot{slotNo}",
                    };
                }
                // The slot holds its own copy of the TCP data, taken now. GetAvailableSlotInfos
                // reads this copy, not the stored TcpInfo list.
                tpm.TcpInfo.UpdateFrom(tcp);

                tpm.Channels = channelsBySlot;
                slotInfos.Add(tpm);

                // Sets each channel's slot parent. Site parents were already set by
                // BuildSiteInfos.
                channelsBySlot.ForEach(t => t.SetParent(tpm));
            }

            // Both lists are sorted by number, so storage order does not depend on channel order.
            var sortedTcpInfos = tcpInfos.OrderBy(t => t.No).ToList();
            return (slotInfos.OrderBy(t => t.No).ToList(), sortedTcpInfos);
        }

        /// <summary>
        /// 补充Channel, Pin
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="limitTypes"></param>
        public DummySignalGroupInfo CreateDummySignalGroup(IEnumerable<string> pinNames, params AllSignalType[] limitTypes)
        {
            // Delegates to the channel-map index, so the result reflects the last Build of that
            // index.
            return _ChannelMapQuery.CreateDummySignalGroup(pinNames, limitTypes);
        }

        #region Get/Query Channel Target

        /// <summary>
        /// 通过单独确定的信号名称获得通道信息
        /// </summary>
        /// <param name="slotNo"></param>
        /// <param name="siteNo"></param>
        /// <param name="signal"></param>
        /// <param name="isSiteMarked"></param>
        /// <returns></returns>
        public ChannelInfo GetChannelInfo(int slotNo, int siteNo, string signal, bool isSiteMarked = false)
        {
            // Only channels of this site on this slot are searched. The name match ignores case,
            // and only sites whose marked flag equals isSiteMarked are considered; null when
            // nothing matches.
            return _ChannelMapQuery
                .QueryBySiteNo(slotNo, siteNo)
                .FirstOrDefault(t => t.SiteInfo.IsMarked == isSiteMarked && NameComparer.Equals(t.Name, signal));
        }

        /// <summary>
        /// 通过指定的槽位号和通道号获得通道信息
        /// </summary>
        /// <param name="slotNo"></param>
        /// <param name="channels">通道号数组</param>
        /// <param name="isSiteMarked">site是否已标识</param>
        /// <returns></returns>
        public List<ChannelInfo> GetChannelInfos(int slotNo, IEnumerable<int> channels, bool isSiteMarked = false)
        {
            // Uses the index. Channel numbers with no mapping are simply missing from the result.
            return _ChannelMapQuery.QueryByChannelNo(slotNo, channels, isSiteMarked);
        }

        /// <summary>
        /// 通过指定的槽位号和通道号和类型获得通道信息
        /// </summary>
        /// <param name="slotNo"></param>
        /// <param name="channels">通道号数组</param>
        /// <param name="type"></param>
        /// <param name="isSiteMarked"></param>
        /// <returns></returns>
        public List<ChannelInfo> GetChannelInfos(int slotNo, IEnumerable<int> channels, AllSignalType type, bool isSiteMarked = false)
        {
            // Filters the result of the overload above by signal type, after the marked-site
            // filter.
            return GetChannelInfos(slotNo, channels, isSiteMarked)
                   .FindAll(t => t.Type == type);
        }

        /// <summary>
        /// 获取满足类型和板卡范围的信号的通道信息
        /// </summary>
        /// <param name="slotNo"></param>
        /// <param name="pinNames"></param>
        /// <param name="k7Type"></param>
        /// <param name="isSiteMarked"></param>
        /// <returns></returns>
        /// <exception cref="IxvotorException"></exception>
        public List<ChannelInfo> GetChannelInfos(int slotNo, IEnumerable<string> pinNames, K7Type k7Type, bool isSiteMarked = false)
        {
            // A K7 type with no configured range is rejected with error 10035, before any pin
            // lookup.
            if (!K7ChannelRange.RangeByTypeDictionary.ContainsKey(k7Type))
            {
                throw new IxvotorException(Level.ERROR, Module.Pattern, ErrorCode._10035, k7Type, slotNo);
            }

            // The name overload throws for unknown pins before the range filter runs.
            var pins = GetChannelInfos(slotNo, pinNames, isSiteMarked);
            // Keeps only channels whose number falls in the range for this K7 type. Channels
            // outside it are dropped without any error.
            return pins
                .Where(t => K7ChannelRange.RangeByTypeDictionary[k7Type].IsInRange(t.No))
                .ToList();
        }

        /// <summary>
        /// 通过指定的槽位号
        /// </summary>
        /// <param name="slotNo"></param>
        /// <returns></returns>
        public List<ChannelInfo> GetChannelInfos(int slotNo)
        {
            // Comes from the index built by the last Build.
            return _ChannelMapQuery.QueryBySlotNo(slotNo);
        }

        /// <summary>
        /// 按照通道号对信号进行分组(ps:主要是DC用的，每个DC的信号是要绑在一起)
        /// </summary>
        /// <returns></returns>
        public List<IGrouping<int, ChannelInfo>> GetGroupedChannelInfos(int slotNo, AllSignalType type)
        {
            // Grouping is done by the index; this method only passes the request through.
            return _ChannelMapQuery.QueryGroupedChannelInfos(slotNo, type);
        }

        /// <summary>
        /// 通过指定的槽位号和通道类型获得通道信息
        /// </summary>
        /// <param name="slotNo"></param>
        /// <param name="type"></param>
        /// <param name="isSiteMarked"></param>
        /// <returns></returns>
        public List<ChannelInfo> GetChannelInfos(int slotNo, AllSignalType type, bool isSiteMarked = false)
        {
            // Only channels whose site's marked flag equals isSiteMarked are kept.
            return _ChannelMapQuery.QueryBySignalType(slotNo, type)
                                   .FindAll(t => t.SiteInfo.IsMarked == isSiteMarked);
        }

        /// <summary>
        /// 通过类型和信号名称获取通道信息
        /// </summary>
        /// <param name="slotNo"></param>
        /// <param name="pinNames"></param>
        /// <param name="includeMarkSite">是否包含被MarkSite的</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        /// <exception cref="IxvotorException"></exception>
        public List<ChannelInfo> GetChannelInfos(int slotNo, IEnumerable<string> pinNames, bool includeMarkSite = false)
        {
            // Every name must exist as either a signal or a signal group. All missing names are
            // reported together in error 70131.
            if (TryGetNotExitPin(pinNames, out List<string> notExistPins))
            {
                IxvotorException ex = new IxvotorException(Level.ERROR, Module.FlowModel, ErrorCode._70131, string.Join(",", notExistPins));
                logger.Error(ex);
                throw ex;
            }
            // Expanding through a dummy group turns group names into their member signals. A mix
            // such as "All_IO,VDD" therefore resolves to individual signal names.
            var signalNames = _ChannelMapQuery.CreateDummySignalGroup(pinNames).AllPins.Select(t => t.Name);
            return _ChannelMapQuery.QueryBySignalNames(slotNo, signalNames, includeMarkSite);
        }

        /// <summary>
        /// 获取指定板卡的Site信息
        /// </summary>
        /// <param name="slotNo"></param>
        /// <param name="isMarked"></param>
        /// <returns></returns>
        public List<SiteInfo> GetSiteInfosBySlotNo(int slotNo, bool isMarked = false)
        {
            // Only sites whose marked flag equals isMarked are returned; marked and unmarked sites
            // are never mixed.
            return _ChannelMapQuery.QuerySiteInfosBySlotNo(slotNo).FindAll(t => t.IsMarked == isMarked);
        }

        /// <summary>
        /// 获取槽位信息
        /// </summary>
        /// <param name="slotNo"></param>
        /// <returns></returns>
        public SlotInfo GetSlotInfoByNo(int slotNo)
        {
            return _ChannelMapQuery.QuerySlotInfo(slotNo);
        }

        /// <summary>
        /// 获取SiteInfo信息
        /// </summary>
        /// <param name="slotNo"></param>
        /// <param name="siteNo"></param>
        /// <returns></returns>
        public SiteInfo GetSiteInfoByNo(int slotNo, int siteNo)
        {
            // The site's part on that slot (the site itself unless it spans slots); null when the
            // site has no channel on the slot.
            return _ChannelMapQuery.QueryBySiteNo(siteNo)?.Composite.GetValueOrDefault(slotNo);
        }

        public SiteInfo GetSiteInfoByNo(int siteNo)
        {
            // Returns the whole site. For a cross-slot site that is the composite, not a per-slot
            // part.
            return _ChannelMapQuery.QueryBySiteNo(siteNo);
        }

        /// <summary>
        /// 获取包含指定Channel信息的Site枚举
        /// </summary>
        /// <param name="slotNo"></param>
        /// <param name="channel"></param>
        /// <param name="type"></param>
        /// <param name="includeMarkSite"></param>
        /// <returns></returns>
        public IEnumerable<SiteInfo> GetSiteInfosByChannel(int slotNo, int channel, AllSignalType type, bool includeMarkSite = false)
        {
            // With includeMarkSite true, marked sites are kept as well. With false, only unmarked
            // sites are returned.
            List<SiteInfo> siteInfos = _ChannelMapQuery.QuerySiteInfosBySlotNo(slotNo);
            if (includeMarkSite)
            {
                // A site matches when it has a part on this slot and a channel of the given number
                // and type.
                return siteInfos
                    .Where(t => t.Composite.ContainsKey(slotNo) && t.Channels.Any(x => x.No == channel && x.Type == type));
            }
            return siteInfos.Where(t => t.Composite.ContainsKey(slotNo) && t.IsMarked == includeMarkSite && t.Channels.Any(x => x.No == channel && x.Type == type));
        }

        #endregion Get/Query Channel Target

        /// <summary>
        /// 标识站点
        /// </summary>
        /// <param name="siteInfo"></param>
        /// <param name="siteActiveStateByNoDictionary"></param>
        private static void MarkSite(SiteInfo siteInfo, IDictionary<int, bool> siteActiveStateByNoDictionary)
        {
            // A site not in the dictionary is unmarked. A site in it takes the dictionary value as
            // its marked flag.
            bool isMarked = false;
            if (siteActiveStateByNoDictionary.TryGetValue(siteInfo.No, out bool isActive))
            {
                isMarked = isActive;
            }
            siteInfo.Mark(isMarked);
        }

        /// <summary>
        /// 标识站点-这个只影响到IsMarked, 不影响Site的激活状态
        /// </summary>
        /// <param name="siteActiveStateByNoDictionary">0-Site的激活情况</param>
        public void MarkSite(Dictionary<int, bool> siteActiveStateByNoDictionary)
        {
            //通道类信息
            foreach (ChannelInfo channel in GetEnumerable<ChannelInfo>())
            {
                // A cross-slot channel's parent is a partial site, so this loop marks the per-slot
                // parts. The site loop below marks the stored sites themselves. Each channel's
                // result is reset to 0 as well.
                MarkSite(channel.SiteInfo, siteActiveStateByNoDictionary);
                channel.ResetResult(0);
            }

            //站点类信息
            foreach (SiteInfo site in GetEnumerable<SiteInfo>())
            {
                MarkSite(site, siteActiveStateByNoDictionary);
            }
        }

        public void ResetMarkSite()
        {
            //通道类信息
            foreach (ChannelInfo channel in GetEnumerable<ChannelInfo>())
            {
                // Marks every channel's parent site and every stored site, and resets all channel
                // results, whatever their previous state.
                channel.SiteInfo.Mark(true);
                channel.ResetResult(0);
            }
            foreach (SiteInfo site in GetEnumerable<SiteInfo>())
            {
                site.Mark(true);
            }
        }

        /// <summary>
        /// Site坐标映射关系
        /// </summary>
        /// <param name="siteXYMap"></param>
        public void MappingSite(Dictionary<int, (short x, short y)> siteXYMap)
        {
            // Keyed by each test info's Site value. Two sites reporting the same Site value would
            // make ToDictionary throw.
            var mapDict = GetEnumerable<SiteInfo>().Select(t => t.SiteTestInfo).ToDictionary(t => t.Site, t => t);
            foreach (var kvp in siteXYMap)
            {
                // Entries for unknown sites are ignored. Sites missing from the input keep their
                // previous coordinates.
                if (mapDict.TryGetValue(kvp.Key, out SiteTestInfo testInfo))
                {
                    testInfo.Coordinate = kvp.Value;
                }
            }
        }

        /// <summary>
        /// 获取当前SITE XY对应关系
        /// </summary>
        public Dictionary<int, (short x, short y)> GetSiteXYMap()
        {
            // Uses the stored TcpInfo selection. Marked sites are included, unlike
            // GetAvailableSiteInfos.
            var availableSlotNoSet = GetEnumerable<TcpInfo>().Where(t => t.IsSelect).Select(t => t.No).ToHashSet();
            // A cross-slot site is included when any of its slots is selected.
            return GetEnumerable<SiteInfo>().Where(t => t.Composite.Any(x => availableSlotNoSet.Contains(x.Key))).ToDictionary(t => t.No, t => t.SiteTestInfo.Coordinate);
        }

        /// <summary>
        /// 获取最大的测试站点号
        /// </summary>
        /// <returns></returns>
        public int GetMaxSite()
        {
            IEnumerable<SiteInfo> siteInfos = GetEnumerable<SiteInfo>();
            // Returns 0 when no sites are stored, which is the same value as when the highest site
            // number is 0.
            if (siteInfos.Count() <= 0)
            {
                return 0;
            }
            return siteInfos.Select(t => t.No).Max();
        }

        /// <summary>
        /// 获取最大的Channel号
        /// </summary>
        /// <returns></returns>
        public int GetMaxChannelNo(int slotNo, AllSignalType type)
        {
            // Returns 0 (the default) when the slot has no channels of that type.
            IEnumerable<ChannelInfo> channels = _ChannelMapQuery.QueryBySignalType(slotNo, type).Where(t => t.Type == type);
            if (!channels.Any())
            {
                return default;
            }
            return channels.Select(t => t.No).Max();
        }

        /// <summary>
        /// 是否检验到输入的Pin组中有不存在当前映射关系中的Pin
        /// 输入的Pin有可能是Signal, 也可能是SignalGroup
        /// </summary>
        /// <param name="inputPins"></param>
        /// <returns>true: 没找到存在的Pin</returns>
        public bool TryGetNotExitPin(IEnumerable<string> inputPins, out List<string> notExistPins)
        {
            // Each input name is checked against both signals and signal groups. Names are listed
            // in input order, and a name given twice appears twice.
            notExistPins = new List<string>();
            foreach (string pin in inputPins)
            {
                if (_ChannelMapQuery.GetSignalInfoByName(pin) == null
                    && _ChannelMapQuery.GetSignalGroupByName(pin) == null)
                {
                    notExistPins.Add(pin);
                }
            }
            // True means at least one name was not found.
            return notExistPins.Count > 0;
        }

        /// <summary>
        /// 检查Channel No, 是否在允许的范围内
        /// </summary>
        /// <param name="allSignalType"></param>
        /// <param name="rangeInt"></param>
        /// <exception cref="IxvotorException"></exception>
        public void CheckChannelRange(AllSignalType allSignalType, RangeInt rangeInt)
        {
            // The query is lazy; Count() and the error message below each evaluate it again.
            var channels = GetEnumerable<ChannelInfo>()
                .Where(t => t.Type == allSignalType && !rangeInt.IsInRange(t.No));
            if (channels.Count() == 0)
            {
                return;
            }
            // Only IO and Power get an exception; out-of-range channels of any other type are
            // ignored.
            switch (allSignalType)
            {
                case AllSignalType.IO:
                    // IO channels raise error 20028 under the PPMU module, listing the offending
                    // channel numbers and the allowed range.
                    IxvotorException exIO = new IxvotorException(Level.ERROR, Module.Ppmu, ErrorCode._20028, string.Join(",", channels.Select(t => t.No)), rangeInt);
                    logger.Error(exIO);
                    throw exIO;

                case AllSignalType.Power:
                    // Power channels raise error 30020 under the DPS module.
                    IxvotorException exPS = new IxvotorException(Level.ERROR, Module.Dps, ErrorCode._30020, string.Join(",", channels.Select(t => t.No)), rangeInt);
                    logger.Error(exPS);
                    throw exPS;
            }
        }

        #endregion Channel, Pin, Site, Slot-Tpm

        #region Configuration

        public FlowConfiguration Configuration => _Config;

        /// <summary>
        /// Read through to the configuration on every access, so the value follows config updates.
        /// </summary>
        public RangeInt DpsChannelRange => _Config.DpsChannelRange;

        public RangeInt PpmuChannelRange => _Config.PpmuChannelRange;

        private void ResetConfig()
        {
            // The validator is rebuilt right after the reset so it never works from configuration
            // values that were just cleared.
            _Config.Reset();
            _Validator.Build();
        }

        public void UpdateConfig(Dictionary<string, string> configs)
        {
            // A null map is a no-op: the current settings stay and are not reset.
            if (configs == null)
            {
                return;
            }
            // All settings return to their defaults before the new pairs are applied. Keys absent
            // from the map therefore lose earlier values.
            ResetConfig();
            foreach (var kvp in configs)
            {
                _Config.Update(kvp.Key, kvp.Value);
            }
            // Rebuilt again so the validator sees the final merged values, not the bare defaults
            // from ResetConfig.
            _Validator.Build();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetExtensionConfig(string key, out string value)
        {
            // value is null when the key is not in the extension map.
            if (_Config.ExtensionConfigMap.TryGetValue(key, out FlowConfigurationStorage configStorage))
            {
                value = configStorage.Value;
                return true;
            }
            value = null;
            return false;
        }

        #endregion Configuration

        /// <summary>
        /// 支持的可存储Type，用于存储的时候序列化
        /// </summary>
        static FlowCatalog()
        {
            // "NULL" is an alias for the Clear entry. Keys match regardless of case.
            _BuildInVTInfoMap = new Dictionary<string, VTInfo>(NameComparer)
                {
                    {"NULL", VTInfo.Clear },
                    {VTInfo.NA.Name, VTInfo.NA },
                    {VTInfo.Clear.Name, VTInfo.Clear },
                };

            // Scans every class in the ICopiable assembly once per process. Simple class names
            // must be unique regardless of case, or ToDictionary in InitializeListDataDictionary
            // throws.
            _AvailableStorableTypeNames = typeof(ICopiable)
               .Assembly
               .GetTypes()
               .Where(t => t.IsClass && typeof(ICopiable).IsAssignableFrom(t))
               .Where(t => t.GetCustomAttribute<StorableAttribute>() != null)
               .Select(t => t.Name)
               .ToList()
               .AsReadOnly();
        }

        public IModelValidator Validator => _Validator;

        public IVariableDetector VariableDetector => _VariableDetector;

        public FlowCatalog(int flowMode = 0)
        {
            // The stores must exist before Initialize runs, since it clears and refills them.
            _ObjectByNameDictionary = new ConcurrentDictionary<string, object>();
            _ListDataByClassNameDictionary = InitializeListDataDictionary();

            // Config is created before the validator, which reads it, and before Initialize, whose
            // ClearAll resets it.
            _Config = new FlowConfiguration(flowMode);
            // Both query objects receive this catalog and the shared comparer, and read from its
            // lists when built.
            _BinningQuery = new BinningQuery(this, NameComparer);
            _ChannelMapQuery = new ChannelMapQuery(this, NameComparer);
            // Must be assigned before Initialize: ClearAll calls ResetConfig, which rebuilds the
            // validator.
            _Validator = new ModelValidator(_Config);
            _VariableDetector = new VariableDetector(this);

            // The three built-in groups start empty and are filled the first time UpdateChannelMap
            // runs.
            AllSignalsGroup = new SignalGroupInfo("All", SignalGroupType.BuildIn_OnlyGroup);
            AllIOSignalsGroup = new SignalGroupInfo("All_IO", SignalGroupType.BuildIn_IO);
            AllSupplySignalsGroup = new SignalGroupInfo("All_Supply", SignalGroupType.BuildIn_Supply);

            BinningOffsetQuery = new BinningOffsetQuery(this);
            // Leaves the catalog with default TCPs, schedulers and bin maps; no channel map exists
            // until UpdateChannelMap runs.
            Initialize();
        }

        private ReadOnlyDictionary<string, List<ICopiable>> InitializeListDataDictionary()
        {
            // One empty list per storable type name, with keys matched regardless of case.
            return new ReadOnlyDictionary<string, List<ICopiable>>(_AvailableStorableTypeNames.ToDictionary(t => t, t => new List<ICopiable>(), NameComparer));
        }

        /// <summary>
        /// 重置所有Item
        /// </summary>
        public void Initialize()
        {
            // ClearAll also resets the configuration and empties the object bag, dropping the
            // current job.
            ClearAll();
            //通道映射: 重置Site-Tpm存储的映射关系
            Update(TcpInfo.GetDefaultTcpInfos());
            //Scheduler
            Update(SchedulerInfo.GetDefaultSchedulers());
            //Bin Map
            InitDefaultBinMaps();
        }

        #region CURD

        private List<ICopiable> GetList<T>()
        {
            // The lookup uses the simple class name. A T that is not a storable type throws
            // KeyNotFoundException from the dictionary indexer.
            return _ListDataByClassNameDictionary[typeof(T).Name];
        }

        /// <summary>
        /// 添加一项，如果已经有对应的项目，则抛出异常(相同名称)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="DuplicateNameException"></exception>
        public void Add<T>(T data) where T : ICopiable<T>
        {
            // Both the item and its store entry are checked before anything is added.
            if (data is null)
            {
                throw new ArgumentNullException();
            }
            List<ICopiable> list = GetList<T>();
            // Duplicates are detected by Guid only. Two items with the same Name but different
            // Guids are both accepted.
            if (list.Any(t => data.Guid == t.Guid))
            {
                throw new DuplicateNameException();
            }

            list.Add(data);
        }

        /// <summary>
        /// 添加新的item或者更新已有的
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddOrUpdate<T>(T item) where T : ICopiable<T>
        {
            if (item is null)
            {
                throw new ArgumentNullException();
            }
            List<ICopiable> list = GetList<T>();
            // The match is by Guid. The stored instance is updated in place so that references to
            // it stay valid.
            var existItem = list.FirstOrDefault(t => t.Guid == item.Guid);
            // An existing item that is not of type T is not updated, and the new item is appended
            // next to it.
            if (existItem is T tItem)
            {
                tItem.UpdateFrom(item);
                return;
            }
            list.Add(item);
        }

        /// <summary>
        /// 完全更新所有Item，重置对应的集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Update<T>(IEnumerable<T> items) where T : ICopiable<T>
        {
            // A null sequence throws before the stored list is touched.
            if (items is null)
            {
                throw new ArgumentNullException();
            }
            List<ICopiable> list = GetList<T>();
            // The list is cleared before items is enumerated. items must not be a lazy view of
            // this same list, such as GetEnumerable<T>(), or it would yield nothing.
            list.Clear();

            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// 获取类型为T的所有Item
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> GetAll<T>() where T : ICopiable<T>
        {
            // Returns a new list, so callers may modify it or the store while iterating it.
            return GetList<T>().OfType<T>().ToList();
        }

        /// <summary>
        /// 获取类型为T的所有Item，返回枚举器
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IEnumerable<T> GetEnumerable<T>() where T : ICopiable<T>
        {
            // A live, lazy view. Changing the same store while enumerating it makes List
            // enumeration throw InvalidOperationException.
            return GetList<T>().OfType<T>();
        }

        /// <summary>
        /// 获取类型为T的Item
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public T GetByName<T>(string name) where T : ICopiable<T>
        {
            if (name is null)
            {
                throw new ArgumentNullException();
            }
            // Returns the first match, ignoring case, or null (default) when none matches.
            return (T)GetList<T>().FirstOrDefault(t => NameComparer.Equals(t.Name, name));
        }

        /// <summary>
        /// 通过Guid获得元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="guid"></param>
        /// <returns></returns>
        public T GetByGuid<T>(Guid guid) where T : ICopiable<T>
        {
            // Returns null when no stored item has that Guid.
            return (T)GetList<T>().FirstOrDefault(t => t.Guid == guid);
        }

        /// <summary>
        /// 是否存在类型为T的Item，根据Name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Exists<T>(string name) where T : ICopiable<T>
        {
            // Goes through GetByName, so a null name throws ArgumentNullException here too.
            return GetByName<T>(name) is not null;
        }

        /// <summary>
        /// 通过Guid删除类型为T的Item
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public int DeleteByGuid<T>(T item) where T : ICopiable<T>
        {
            if (item is null)
            {
                throw new ArgumentNullException();
            }
            int removedCount = 0;

            List<ICopiable> list = GetList<T>();
            // Returns the number of entries removed, 0 when none matched.
            return removedCount + list.RemoveAll(t => t.Guid == item.Guid);
        }

        /// <summary>
        /// 通过名称删除类型为 T 的 Item
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public int DeleteByName<T>(T item) where T : ICopiable<T>
        {
            if (item is null)
            {
                throw new ArgumentNullException();
            }
            int removedCount = 0;

            List<ICopiable> list = GetList<T>();
            // Removes every entry whose name equals the item's name, ignoring case, not only the
            // item passed in.
            return removedCount + list.RemoveAll(t => NameComparer.Equals(t.Name, item.Name));
        }

        /// <summary>
        /// 清除所有类型为T的Item
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public void Clear<T>() where T : ICopiable<T>
        {
            // Empties the list but keeps its key, so the type stays storable.
            List<ICopiable> list = GetList<T>();
            list.Clear();
        }

        #endregion CURD

        #region Build Query

        /// <summary>
        /// 重构查询（索引）
        /// </summary>
        public void BuildQuery()
        {
            // Order matters: the default bins are re-synced from the soft bins first, and that
            // throws error 70185 if one is missing. Only then are the binning and channel-map
            // indexes rebuilt.
            RebuildBinMaps();
            _BinningQuery.Build();
            _ChannelMapQuery.Build();
        }

        #endregion Build Query

        #region Clear & Job manager

        /// <summary>
        /// 清除所有配置
        /// </summary>
        public void ClearAll()
        {
            // Lists are emptied in place. The dictionary keys and list instances survive, so
            // GetList<T> keeps working.
            foreach (var list in _ListDataByClassNameDictionary.Values)
            {
                list.Clear();
            }
            // Drops every named object, including the current job, the cached variable map and the
            // latest site results.
            _ObjectByNameDictionary.Clear();

            _ChannelMapQuery.Clear();

            _BinningQuery.Clear();
            // Also rebuilds the validator, through ResetConfig.
            ResetConfig();
        }

        internal void SetCurrentJob(string jobName)
        {
            // Only the name is stored; no check is made that a flow with that name exists.
            SetObject(CURRENT_JOB_NAME, jobName);
        }

        public string GetCurrentJob()
        {
            // Returns null when no job has been set since the last ClearAll.
            return GetObject<string>(CURRENT_JOB_NAME);
        }

        public List<string> GetJobs()
        {
            // Names are returned in storage order.
            return GetEnumerable<FlowInfo>().Select(x => x.Name).ToList();
        }

        public void AddJob(string jobName)
        {
            // The existence check ignores case, so "Main" and "main" count as the same job. A
            // clash raises error 00217.
            var job = GetByName<FlowInfo>(jobName);
            if (job is not null)
            {
                throw new IxvotorException(Level.ERROR, Module.Common, ErrorCode._00217, jobName);
            }

            job = new FlowInfo()
            {
                Name = jobName
            };
            // The new FlowInfo has only its name set here.
            AddOrUpdate(job);
        }

        public void RenameJob(string oldJobName, string newJobName)
        {
            // An unknown old name raises error 00219.
            var job = GetByName<FlowInfo>(oldJobName);
            if (job is null)
            {
                throw new IxvotorException(Level.ERROR, Module.Common, ErrorCode._00219, oldJobName);
            }

            string jobInUse = GetCurrentJob();
            // When the renamed job is the current one, the stored current-job name is updated too,
            // so GetEffectiveFlow keeps finding it.
            if (NameComparer.Equals(jobInUse, oldJobName))
            {
                SetCurrentJob(newJobName);
            }

            job.Name = newJobName;
        }

        public void DeleteJob(string jobName)
        {
            string jobInUse = GetCurrentJob();
            // The current job cannot be deleted (error 00218). Switching to another job first is
            // required.
            if (NameComparer.Equals(jobName, jobInUse))
            {
                throw new IxvotorException(Level.ERROR, Module.Common, ErrorCode._00218, jobName);
            }
            var job = GetByName<FlowInfo>(jobName);
            // An unknown job name is ignored silently.
            if (job is not null)
            {
                DeleteByGuid(job);
            }
        }

        /// <summary>
        /// 获取实际使用的Job，
        /// </summary>
        /// <returns></returns>
        /// <exception cref="IxvotorException"></exception>
        public FlowInfo GetEffectiveFlow()
        {
            var job = GetCurrentJob();
            FlowInfo flowInfo = null;
            // With no current job set, the first stored flow is used.
            if (string.IsNullOrWhiteSpace(job))
            {
                flowInfo = GetEnumerable<FlowInfo>().FirstOrDefault();
            }
            else
            {
                // A current job that is set but no longer exists does not fall back to the first
                // flow; it leads to the exception below.
                flowInfo = GetByName<FlowInfo>(job);
            }
            if (flowInfo is not null)
            {
                return flowInfo;
            }
            // Error 70107 is raised when no flow can be resolved.
            throw new IxvotorException(Level.ERROR, Module.FlowModel, ErrorCode._70107);
        }

        public FlowItemNodeInfo GetFlowItem(string flowName, string itemName, int itemIndex)
        {
            FlowInfo flowInfo = GetByName<FlowInfo>(flowName);
            // Only the flow's direct children are searched, not the whole tree. Leaf and root
            // nodes are skipped, the name match ignores case, and the index must match as well.
            FlowTreeNodeBase item = flowInfo?.Children
                .FirstOrDefault(t => !t.IsLeaf && !t.IsRoot && NameComparer.Equals(t.Name, itemName) && t.Index == itemIndex);
            // Null when the flow or item is missing, or when the match is not a FlowItemNodeInfo.
            return item as FlowItemNodeInfo;
        }

        /// <summary>
        /// 根据Flow名称+Item名称获取Item
        /// </summary>
        /// <param name="flowName"></param>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public FlowItemNodeInfo GetFlowItem(string flowName, string itemName)
        {
            FlowInfo flowInfo = GetByName<FlowInfo>(flowName);
            // Same search as above but without the index check, so the first child with that name
            // is returned.
            FlowTreeNodeBase item = flowInfo?.Children
                .FirstOrDefault(t => !t.IsLeaf && !t.IsRoot && NameComparer.Equals(t.Name, itemName));
            return item as FlowItemNodeInfo;
        }

        #endregion Clear & Job manager

        #region Other utils

        /// <summary>
        /// 获取变量的数值，如果是copy链接，则返回对应的值
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        /// <exception cref="IxvotorException"></exception>
        public decimal GetVariableValue(string name)
        {
            // Reads the cached map when one exists. Values changed after the cache was built are
            // not seen until GetVariableMap runs without readCache. Name matching here is
            // case-sensitive.
            if (!GetVariableMap(readCache: true).TryGetValue(name, out decimal value))
            {
                // A missing variable is logged and then thrown as error 70138.
                IxvotorException ex = new IxvotorException(Level.ERROR, Module.FlowModel, ErrorCode._70138, name);
                logger.Error(ex);
                throw ex;
            }
            return value;
        }

        /// <summary>
        /// 根据名称获得对应的TC信息
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IxvotorCodeTestCaseInfo GetIxvotorCodeTestCaseInfoByName(string name)
        {
            // Searches test cases across every stored code entry; the first name match wins,
            // ignoring case.
            return GetEnumerable<IxvotorCodeInfo>()
                .SelectMany(t => t.TestCases)
                .FirstOrDefault(t => NameComparer.Equals(t.Name, name));
        }

        /// <summary>
        /// 获取所有TC信息
        /// </summary>
        /// <returns></returns>
        public List<IxvotorCodeTestCaseInfo> GetAllIxvotorCodeTestCaseInfos()
        {
            return GetEnumerable<IxvotorCodeInfo>()
                .SelectMany(t => t.TestCases)
                .ToList();
        }

        /// <summary>
        /// 通过名称获取VT信息
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public VTInfo GetVTInfoByName(string name)
        {
            // A null name throws ArgumentNullException from Dictionary.TryGetValue.
            if (_BuildInVTInfoMap.TryGetValue(name, out VTInfo vtInfo))
            {
                return vtInfo;
            }

            vtInfo = GetByName<VTInfo>(name);
            if (vtInfo == null)
            {
                // An unknown VT is logged as a warning and NA is returned instead of null.
                logger.Warn("Cannot find VT: " + name);
                vtInfo = VTInfo.NA;
            }
            return vtInfo;
        }

        /// <summary>
        /// 获取被勾选的TcpInfo列表
        /// </summary>
        /// <returns></returns>
        public List<TcpInfo> GetSelectedTcpInfos()
        {
            // Only selected entries, sorted by slot number.
            return GetEnumerable<TcpInfo>().Where(t => t.IsSelect).OrderBy(t => t.No).ToList();
        }

        /// <summary>
        /// 获取可用的SlotInfo列表，即SlotNo相关的TcpInfo被选中的SlotInfo列表
        /// </summary>
        /// <returns></returns>
        public List<SlotInfo> GetAvailableSlotInfos()
        {
            // Reads each slot's own TcpInfo copy, taken during UpdateChannelMap.
            // GetAvailableSiteInfos uses the stored TcpInfo list instead.
            return GetEnumerable<SlotInfo>().Where(t => t.TcpInfo.IsSelect).OrderBy(t => t.No).ToList();
        }

        /// <summary>
        /// 获取可用的SiteInfo列表，即Site没有被Marked，并且属于某个可用的SlotInfo，`目前仅当存在一个可用的SlotInfo时生效`
        /// </summary>
        /// <returns></returns>
        public List<SiteInfo> GetAvailableSiteInfos()
        {
            var availableSlotNoSet = GetEnumerable<TcpInfo>().Where(t => t.IsSelect).Select(t => t.No).ToHashSet();
            // A site counts when it is unmarked and at least one of its slots is selected. For
            // example, site 4 on slots 1 and 2 with only slot 2 selected is included.
            return GetEnumerable<SiteInfo>().Where(t => !t.IsMarked && t.Composite.Any(x => availableSlotNoSet.Contains(x.Key))).OrderBy(t => t.No).ToList();
        }

        /// <summary>
        /// 获取可用的Slot号和Site号列表，即满足条件可用的 Slot号和Site号列表 (更快速)
        /// </summary>
        /// <returns></returns>
        public (List<int> AvailableSlotNos, List<int> AvailableSiteNos) GetAvailableSlotAndSites()
        {
            // The slot list comes from the slots' TcpInfo copies, not from the stored TcpInfo
            // list.
            List<int> availableSlotNos = GetAvailableSlotInfos().Select(t => t.No).ToList();
            // Marked sites are excluded, and the result is sorted site numbers without duplicates.
            List<int> availableSiteNos = GetEnumerable<SiteInfo>().Where(t => !t.IsMarked && t.Composite.Any(x => availableSlotNos.Contains(x.Key))).Select(t => t.No).Distinct().OrderBy(t => t).ToList();

            return (availableSlotNos, availableSiteNos);
        }

        /// <summary>
        /// 获取最新的SITE测试结果
        /// </summary>
        /// <returns></returns>
        public List<SiteTestInfo> GetLatestSiteTestResult()
        {
            // Whatever RefreshLatestSiteTestResult stored last; an empty list when nothing has
            // been stored.
            List<SiteTestInfo> result = GetObject<List<SiteTestInfo>>("LATEST_SITE_TEST_RESULT");
            if (result == null)
            {
                result = new List<SiteTestInfo>();
            }
            return result;
        }

        /// <summary>
        /// 刷新最新的Site测试结果 - 0 - clear result for each DIB reload
        /// </summary>
        public void RefreshLatestSiteTestResult()
        {
            // Clones each available site's test info so the snapshot does not change as tests keep
            // running. Marked sites and sites on unselected slots are left out.
            var availableSites = GetAvailableSiteInfos().Select(t => t.SiteTestInfo.Clone()).ToList();
            SetObject("LATEST_SITE_TEST_RESULT", availableSites);
        }

        /// <summary>
        /// 通过FlowFunction类型获取对应的Flow Function信息
        /// </summary>
        /// <param name="functionType"></param>
        /// <returns></returns>
        public List<FlowFunctionNodeInfo> GetFlowFunctionNodeInfoByType(MyFunctionType functionType)
        {
            List<FlowFunctionNodeInfo> functionInfos = new List<FlowFunctionNodeInfo>();
            // Walks the effective flow, so it throws error 70107 when no flow can be resolved.
            GetEffectiveFlow().Traverse((flowTreeNode) =>
            {
                // Only leaves are collected; non-leaf nodes are skipped.
                if (!flowTreeNode.IsLeaf)
                {
                    return;
                }
                if (flowTreeNode is not FlowFunctionNodeInfo functionInfo)
                {
                    return;
                }

                // Disabled functions are skipped.
                if (!functionInfo.IsEnabled)
                {
                    return;
                }

                string type = functionInfo.Type;
                // The node's type string is converted to MyFunctionType before it is compared with
                // the requested type.
                if (functionType != type.ToEnum<MyFunctionType>())
                {
                    return;
                }

                functionInfos.Add(functionInfo);
            });
            return functionInfos;
        }

        /// <summary>
        /// 获取Flow Function使用的Pattern列表 (目前支持`Pattern` + `Editing`)
        /// </summary>
        /// <param name="functionInfo"></param>
        /// <param name="getTestCaseByName"></param>
        /// <returns></returns>
        private string[] GetFlowFunctionUsedPatterns(FlowFunctionNodeInfo functionInfo, Func<string, IxvotorCodeTestCaseInfo> getTestCaseByName)
        {
            // A "Pattern" function names its pattern directly in Func.
            if (NameComparer.Equals(functionInfo.Type, "Pattern"))
            {
                return new string[] { functionInfo.Func };
            }
            if (NameComparer.Equals(functionInfo.Type, "DefaultType")
                && NameComparer.Equals(functionInfo.Func, "Editing"))
            {
                // For "Editing", the first raw parameter is taken as a test case name. When there
                // are no parameters, null is passed to the lookup.
                IxvotorCodeTestCaseInfo tc = getTestCaseByName(functionInfo.RawParameters.FirstOrDefault());
                if (tc?.Patterns is not null)
                {
                    return tc.Patterns;
                }
            }
            // Any other function type contributes no patterns.
            return new string[] { };
        }

        /// <summary>
        /// 获取Flow中实际用到的Pattern集合
        /// </summary>
        /// <returns></returns>
        public HashSet<string> GetFlowUsedPatternSet()
        {
            // The test case list is taken once before traversal, so the lookup inside the loop
            // does not enumerate the store again.
            List<IxvotorCodeTestCaseInfo> allTestCaseInfos = GetAllIxvotorCodeTestCaseInfos();

            // The set ignores case, so "PatA" and "pata" count as one pattern.
            HashSet<string> patternNameSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            GetEffectiveFlow().TraverseAllLeaf((functionInfo) =>
            {
                if (!functionInfo.IsEnabled)
                {
                    return;
                }
                // Test case names are matched ignoring case; a missing test case contributes no
                // patterns.
                string[] patterns = GetFlowFunctionUsedPatterns(functionInfo, name => allTestCaseInfos.FirstOrDefault(t => NameComparer.Equals(name, t.Name)));

                foreach (string pattern in patterns)
                {
                    patternNameSet.Add(pattern);
                }
            });
            return patternNameSet;
        }

        public void SetObject(string name, object value)
        {
            // Overwrites any existing value for the name.
            _ObjectByNameDictionary.AddOrUpdate(name, value, (k, v) => value);
        }

        public object GetObject(string name)
        {
            // Returns null both when the name is missing and when null was stored.
            if (_ObjectByNameDictionary.TryGetValue(name, out object value))
            {
                return value;
            }
            return null;
        }

        public T GetObject<T>(string name) where T : class
        {
            // Returns null when the stored value is not a T.
            return GetObject(name) as T;
        }

        public void RemoveObject(string name)
        {
            _ObjectByNameDictionary.TryRemove(name, out _);
        }

        public void RemoveObject(Func<string, bool> predicate)
        {
            // The matching keys are copied with ToList before any removal, so the dictionary is
            // not modified during the scan.
            foreach (string name in _ObjectByNameDictionary.Keys.Where(t => predicate(t)).ToList())
            {
                RemoveObject(name);
            }
        }

        /// <summary>
        /// 获取到变量信息
        /// </summary>
        /// <param name="readCache"></param>
        /// <returns></returns>
        public Dictionary<string, decimal> GetVariableMap(bool readCache = false)
        {
            object o = GetObject("VariableMap");
            // The cache is used only when readCache is true and a map exists. Otherwise the map is
            // rebuilt from the stored variables and replaces the cached one.
            if ((o is not null) && readCache)
            {
                return (Dictionary<string, decimal>)o;
            }
            // Keys are case-sensitive, so "Vdd" and "VDD" are separate variables. Two variables
            // with exactly the same name make ToDictionary throw.
            Dictionary<string, decimal> variableMap = GetEnumerable<VariableInfo>()
                .ToDictionary(t => t.Name, t => t.Value, StringComparer.Ordinal);
            SetObject("VariableMap", variableMap);
            return variableMap;
        }

        /// <summary>
        /// 判断Text是否为空或者复制为空
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsNullOrWhiteSpace(string text)
        {
            // The text "NULL", in any case, also counts as empty. For example, "null" returns
            // true.
            return string.IsNullOrWhiteSpace(text) || NameComparer.Equals(text, "NULL");
        }

        #endregion Other utils
    }
}
