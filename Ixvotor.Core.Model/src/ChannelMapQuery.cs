/*
 * Indexes the catalog's slots, sites, signals and signal groups into lookup tables and answers
 * channel queries against them. Build has to run before any query: it reads the catalog, keys
 * groups and signals by name with the supplied comparer, and creates one per-slot query object for
 * each slot number. Slot-based queries hand off to that per-slot object and return an empty list
 * for an unknown slot number, except QuerySlotInfo, which logs and throws. CreateDummySignalGroup
 * resolves pin names first as groups, then as signals, each filtered by a set of allowed signal
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using NLog;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Model
{
    class ChannelMapQuery
    {
        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        readonly FlowCatalog _catalog;
        readonly StringComparer _comparer;

        /// <summary>
        /// Per-slot query objects keyed by slot number; empty until Build fills it.
        /// </summary>
        IReadOnlyDictionary< int , ChannelMapBySlotQuery > _BySlotNoQueryDictionary;
        IReadOnlyDictionary<string, SignalGroupInfo > _SignalGroupInfoByNameDictionary;
        IReadOnlyDictionary<string, SignalInfo> _SignalInfoByNameDictionary;
        /// <summary>
        /// Assigned only in Build; Clear leaves it as it is.
        /// </summary>
        IReadOnlyDictionary<int, SiteInfo> _SiteInfoByNoDictionary;

        /// <summary>
        /// Every AllSignalType value; serves as the default limit set and as the size that marks a
        /// limit set as unrestricted.
        /// </summary>
        HashSet<AllSignalType> _AllSignalTypes;

        public ChannelMapQuery(FlowCatalog catalog, StringComparer comparer) 
        {
            _catalog = catalog;
            _comparer = comparer;
            _BySlotNoQueryDictionary = new Dictionary<int, ChannelMapBySlotQuery>();
            _AllSignalTypes = EnumEx.GetAll<AllSignalType>().ToHashSet();
        }

        public void Build()
        {
            var slotInfos = _catalog.GetEnumerable<SlotInfo>();
            var siteInfos = _catalog.GetEnumerable<SiteInfo>();
            var signals = _catalog.GetEnumerable<SignalInfo>();
            // Union puts the catalog's groups first and drops any built-in group whose name
            // matches one already seen under the name comparer, so catalog groups win on duplicate
            // names.
            var signalGroups = _catalog.GetEnumerable<SignalGroupInfo>().Union(_catalog.BuildInSignalGroups, ICopiableComparer.PinGroupByName);
            
            // ToDictionary throws ArgumentException on duplicate keys, so names (under _comparer)
            // and slot and site numbers must be unique in the catalog.
            _SignalGroupInfoByNameDictionary = signalGroups.ToDictionary(t => t.Name, t => t, _comparer);
            _SignalInfoByNameDictionary = signals.ToDictionary(t => t.Name, t => t, _comparer);
            _BySlotNoQueryDictionary = slotInfos.ToDictionary(t => t.No, 
                t => new ChannelMapBySlotQuery(_catalog, t, _comparer));
            _SiteInfoByNoDictionary = siteInfos.ToDictionary(t => t.No, t => t);
        }

        public void Clear() 
        {
            // Resets the slot, group and signal tables to empty ones; the site table keeps its
            // contents.
            _BySlotNoQueryDictionary = new Dictionary<int, ChannelMapBySlotQuery>();
            _SignalGroupInfoByNameDictionary = new Dictionary<string, SignalGroupInfo>();
            _SignalInfoByNameDictionary = new Dictionary<string, SignalInfo>();
        }

        bool TryGetQuery(int slotNo, out ChannelMapBySlotQuery query) 
        {
            return _BySlotNoQueryDictionary.TryGetValue(slotNo, out query!);
        }

        /// <summary>
        /// A group of type Undefined is accepted whatever the limit. A group of type All is kept
        /// only when the limit set has every type; otherwise it is swapped for the catalog's IO
        /// group if All_IO is allowed, else for the supply group if All_Supply is allowed, else
        /// rejected. All_IO and All_Supply groups pass only when their own type is in the limit
        /// set. Every other group type is rejected.
        /// </summary>
        bool TryGetSignalGroup(string name, HashSet<AllSignalType> limitSet, out SignalGroupInfo group) 
        {
            if (false == _SignalGroupInfoByNameDictionary.TryGetValue(name, out group!))
                return false;

            if (group.Type == SignalGroupType.Undefined)
                return true;

            if (group.Type == SignalGroupType.All)
            {
                // A limit set the same size as the full enum set is treated as unrestricted, so
                // the All group is returned unchanged.
                if (limitSet.Count == _AllSignalTypes.Count)
                    return true;
                if (limitSet.Contains(AllSignalType.All_IO))
                    group = _catalog.AllIOSignalsGroup;
                else if (limitSet.Contains(AllSignalType.All_Supply))
                    group = _catalog.AllSupplySignalsGroup;
                else return false;
            }
            else if (group.Type == SignalGroupType.All_IO)
                return limitSet.Contains(AllSignalType.All_IO);
            else if (group.Type == SignalGroupType.All_Supply)
                return limitSet.Contains(AllSignalType.All_Supply);
            else
                return false;

            return true;
        }

        bool TryGetSignal(string name, HashSet<AllSignalType> limitSet, out SignalInfo signal)
        {
            // The name must exist and the signal's own type must be in the limit set.
            return _SignalInfoByNameDictionary.TryGetValue(name, out signal!) && limitSet.Contains(signal.Type);
        }

        public DummySignalGroupInfo CreateDummySignalGroup(IEnumerable<string> pinNames, params AllSignalType[] limitTypes)
        {
            // A null or empty limitTypes array allows every signal type.
            var limitSet = limitTypes is not { Length: > 0 } ? _AllSignalTypes : limitTypes.Distinct().ToHashSet();
            var dummyGroup = new DummySignalGroupInfo();
            // Names are trimmed and blank ones are skipped.
            var names = pinNames.Select(t => t.Trim()).Where(t => false == FlowCatalog.IsNullOrWhiteSpace(t));

            foreach (var name in names)
            {
                // Group lookup runs before signal lookup, so a name that matches both resolves to
                // the group. A name that matches nothing, or is rejected by the limit set, throws
                // unless it equals "NULL" under the comparer, which is skipped.
                if (TryGetSignalGroup(name, limitSet, out var group1))
                    dummyGroup.Children.Add(group1);
                else if (TryGetSignal(name, limitSet, out var signal1))
                    dummyGroup.Signals.Add(signal1);
                else if (false == _comparer.Equals(name, "NULL"))
                    throw new KeyNotFoundException(string.Format(Resource._70104, name));
            }

            return dummyGroup;
        }

        public SlotInfo QuerySlotInfo(int slotNo) 
        {
            if (TryGetQuery(slotNo, out var query))
                return query.SlotInfo;

            // An unknown slot number is fatal here; the exception is logged and then thrown.
            var exception = new IxvotorException(Level.Fatal, Module.ChannelMap, nameof(Resource._70130), null, slotNo);
            logger.Error(exception); 
            throw exception;
        }

        public List<SiteInfo> QuerySiteInfosBySlotNo(int slotNo) 
        {
            if (TryGetQuery(slotNo, out var query))
                return query.SiteInfos;
            return new List<SiteInfo>();
        }

        public List<ChannelInfo> QueryBySlotNo(int slotNo) 
        {
            if (TryGetQuery(slotNo, out var query))
                return query.ChannelInfos;
            return new List<ChannelInfo>();
        }

        public List<ChannelInfo> QueryBySiteNo(int slotNo, int siteNo)
        {
            if (TryGetQuery(slotNo, out var query))
                if (query.TryQueryBySiteNo(siteNo, out var list))
                    return list!;
            return new List<ChannelInfo>();
        }

        public List<ChannelInfo> QueryBySignalName(int slotNo, string signalName)
        {
            if (TryGetQuery(slotNo, out var query))
                if (query.TryQueryBySignal(signalName, out var list))
                    return list!;
            return new List<ChannelInfo>();
        }
        public List<ChannelInfo> QueryBySignalType(int slotNo, AllSignalType type)
        {
            if (TryGetQuery(slotNo, out var query))
                if (query.TryQuerySignalType(type, out var list))
                    return list!;
            return new List<ChannelInfo>();
            
        }

        public List<IGrouping<int, ChannelInfo>> QueryGroupedChannelInfos(int slotNo, AllSignalType type)
        {
            if (TryGetQuery(slotNo, out var query))
                if (query.TryQueryBySignalType(type, out var groupedList))
                    return groupedList!;
            return new List<IGrouping<int, ChannelInfo>>();
        }

        public List<ChannelInfo> QueryBySignalNames(int slotNo, IEnumerable<string> signalNames, bool includeMarkSite = false)
        {
            if (false == TryGetQuery(slotNo, out var query))
                return new List<ChannelInfo>();

            var signalHashSet = signalNames.ToHashSet(_comparer);

            var channelInfos = query.ChannelInfos
                .Where(t => signalHashSet.Contains(t.Name) && (includeMarkSite || t.SiteInfo.IsMarked == includeMarkSite))
                .ToList();

            return channelInfos;
        }
        /// <summary>
        /// Collects the channels of each named signal into a set ordered by
        /// ChannelInfoSortComparison.Default, so entries that the comparison finds equal appear
        /// once and the result comes back sorted. The marked-site filter works as in
        /// QueryBySignalNames.
        /// </summary>
        private List<ChannelInfo> GetChannelInfosSortedSet(ChannelMapBySlotQuery query,  IEnumerable<string> signalNames, bool includeMarkSite = false)
        {
            var channelInfoSorted = new SortedSet<ChannelInfo>(ChannelInfoSortComparison.Default);

            foreach (var signalName in signalNames)
                if (query.TryQueryBySignal(signalName, out var channelInfos))
                    foreach (var item in includeMarkSite ? channelInfos! : channelInfos!.Where(t => t.SiteInfo.IsMarked == includeMarkSite))
                        channelInfoSorted.Add(item);

            return channelInfoSorted.ToList();
        }

        /// <summary>
        /// Unlike QueryBySignalNames, the flag is an exact match: true returns only channels on
        /// marked sites and false only those on unmarked sites. A repeated channel number adds its
        /// channels again.
        /// </summary>
        public List<ChannelInfo> QueryByChannelNo(int slotNo, IEnumerable<int> channelNos, bool isSiteMarked = false)
        {
            if (false == TryGetQuery(slotNo, out var query)) 
                return new List<ChannelInfo>();
            var channelInfos = new List<ChannelInfo>();
            foreach (var channleNo in channelNos)
                if (query.TryQueryByChannelNo(channleNo, out var list))
                    channelInfos.AddRange(list!.Where(t => t.SiteInfo.IsMarked == isSiteMarked));

            return channelInfos;
        }

        public SignalInfo GetSignalInfoByName(string name) 
        {
            // Returns null for an unknown name instead of throwing.
            if (_SignalInfoByNameDictionary.TryGetValue(name, out var signalInfo))
                return signalInfo;
            return null!;
        }

        public SignalGroupInfo GetSignalGroupByName(string name) 
        {
            // Returns null for an unknown group name; the built-in groups merged in Build can be
            // found here too.
            if (_SignalGroupInfoByNameDictionary.TryGetValue(name, out var group))
                return group;
            return null!;
        }

        public SiteInfo QueryBySiteNo(int siteNo) 
        {
            // Looks up the site table filled by Build, with no slot involved; returns null for an
            // unknown site number.
            if (_SiteInfoByNoDictionary.TryGetValue(siteNo, out var info))
                return info;
            return null!;
        }
    }
}
