/*
 * Builds, for one slot, lookup tables over that slot's channels and the sites that touch it. The
 * constructor does all the work once. Each TryQuery method then reads one table and returns false
 * with a null list when the key is absent. Returned lists are the stored instances, so a caller
 * that edits one changes what later queries see.
 */
using System.Collections.Generic;
using System.Linq;
using DT = Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Model
{
    internal class ChannelMapBySlotQuery
    {
        DT.SlotInfo _SlotInfo;

        List<DT.SiteInfo> _SiteInfos;

        List<DT.ChannelInfo> _ChannelInfos;

        int _SignalCount;

        IReadOnlyDictionary<string, List<DT.ChannelInfo>> _ChannelInfosBySignalNameDictionary;

        IReadOnlyDictionary<DT.AllSignalType, List<DT.ChannelInfo>> _ChannelInfosBySignalTypeDictionary;

        IReadOnlyDictionary<DT.AllSignalType, List<IGrouping<int, DT.ChannelInfo>>> _GroupedChannelInfosBySignalTypeDictionary;

        IReadOnlyDictionary<int, List<DT.ChannelInfo>> _ChannelInfoByChannelNoDictionary;

        IReadOnlyDictionary<int, List<DT.ChannelInfo>> _ChannelInfoBySiteNoDictionary;

        public DT.SlotInfo SlotInfo => _SlotInfo;

        public List<DT.SiteInfo> SiteInfos => _SiteInfos;

        public List<DT.ChannelInfo> ChannelInfos => _ChannelInfos;

        public int SignalCount => _SignalCount;

        public ChannelMapBySlotQuery(IFlowCatalog catalog, DT.SlotInfo slotInfo, System.StringComparer comparer)
        {
            _SlotInfo = slotInfo;
            // Keeps only sites that have an entry for this slot, so the site table below can index
            // Composite by the slot number without a missing key.
            _SiteInfos = catalog.GetEnumerable<DT.SiteInfo>().Where(t => t.Composite.ContainsKey(slotInfo.No)).ToList();
            _ChannelInfos = slotInfo.Channels.OrderBy(t => t.No).ToList();
            // Counts every signal in the catalog, not only those used on this slot.
            _SignalCount = catalog.GetAll<DT.SignalInfo>().Count;

            // The same comparer drives grouping and lookup, so a case-insensitive comparer merges
            // names that differ only in case and matches them either way in TryQueryBySignal.
            _ChannelInfosBySignalNameDictionary = _ChannelInfos.GroupBy(t => t.Name, comparer).ToDictionary(t => t.Key, t => t.OrderBy(x => x.No).ToList(), comparer);

            _ChannelInfosBySignalTypeDictionary = _ChannelInfos.GroupBy(t => t.Type).ToDictionary(t => t.Key, t => t.OrderBy(x => x.No).ToList());

            // Within each type, channels are grouped again by number. Channels numbered 3, 3 and 5
            // give a group keyed 3 holding two entries and a group keyed 5, in ascending order
            // because the source list is sorted.
            _GroupedChannelInfosBySignalTypeDictionary = _ChannelInfos.GroupBy(t => t.Type).ToDictionary(t => t.Key, t => t.GroupBy(x => x.No).ToList());

            // Several entries can share one channel number, so each key maps to a list.
            _ChannelInfoByChannelNoDictionary = _ChannelInfos.GroupBy(t => t.No).ToDictionary(t => t.Key, t => t.OrderBy(x => x.No).ToList());

            // ToDictionary throws if two sites share a number. A site spanning several slots gives
            // only its channels on this slot.
            _ChannelInfoBySiteNoDictionary = _SiteInfos.ToDictionary(t => t.No, t => t.Composite[slotInfo.No].Channels.OrderBy(x => x.No).ToList());
        }

        public bool TryQueryBySignal(string signal, out List<DT.ChannelInfo> channelInfos)
        {
            return _ChannelInfosBySignalNameDictionary.TryGetValue(signal, out channelInfos);
        }

        public bool TryQuerySignalType(DT.AllSignalType type, out List<DT.ChannelInfo> channelInfos)
        {
            return _ChannelInfosBySignalTypeDictionary.TryGetValue(type, out channelInfos);
        }

        public bool TryQueryBySignalType(DT.AllSignalType type, out List<IGrouping<int, DT.ChannelInfo>> groupedChannelInfos)
        {
            return _GroupedChannelInfosBySignalTypeDictionary.TryGetValue(type, out groupedChannelInfos);
        }

        public bool TryQueryByChannelNo(int channelNo, out List<DT.ChannelInfo> channelInfos)
        {
            return _ChannelInfoByChannelNoDictionary.TryGetValue(channelNo, out channelInfos);
        }

        /// <summary>
        /// Only sites that have channels on this slot can be found.
        /// </summary>
        public bool TryQueryBySiteNo(int siteNo, out List<DT.ChannelInfo> channelInfos)
        {
            return _ChannelInfoBySiteNoDictionary.TryGetValue(siteNo, out channelInfos);
        }
    }
}
