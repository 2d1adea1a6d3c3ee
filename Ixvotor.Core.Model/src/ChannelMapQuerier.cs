/*
 * Builds lookups over the catalog's channel map: signal groups (catalog groups united with the
 * built-in ones), signals, sites, and one ChannelMapBySlotQuery per slot. The slot queries resolve
 * a slot's per-slot querier and return its lists. An unknown slot or key gives a new empty list,
 * except in QuerySlotInfo, which logs and throws. CreateDummySignalGroup turns a list of pin names
 * into a group of groups and signals, limited to allowed signal types. The name and site
 * dictionaries stay null until Build runs, so Build must come before those lookups.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using ChannelMapBySlotQuerier = Ixvotor.Core.Model.ChannelMapBySlotQuery;

namespace Ixvotor.Core.Model
{
    internal class ChannelMapQuerier
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        readonly FlowCatalog _catalog;
        readonly StringComparer _comparer;


        /// <summary>
        /// Maps each slot number to the querier holding that slot's sites and channels.
        /// </summary>
        IReadOnlyDictionary<int, ChannelMapBySlotQuerier> _BySlotNoQuerierDictionary;

        IReadOnlyDictionary<string, Model.ChannelMap.SignalGroupInfo> _SignalGroupInfoByNameDictionary;

        IReadOnlyDictionary<string, Model.ChannelMap.SignalInfo> _SignalInfoByNameDictionary;

        IReadOnlyDictionary<int, Model.ChannelMap.SiteInfo> _SiteInfoByNoDictionary;

        /// <summary>
        /// Holds every AllSignalType value. It is the default "no limit" set, and its size tells
        /// when a limit covers every type.
        /// </summary>
        HashSet<AllSignalType> _AllSignalTypes;

        public ChannelMapQuerier(FlowCatalog catalog, StringComparer comparer)
        {
            this._catalog = catalog;
            this._comparer = comparer;
            _BySlotNoQuerierDictionary = new Dictionary<int, ChannelMapBySlotQuerier>();
            this._AllSignalTypes = EnumEx.GetAll<AllSignalType>().ToHashSet();
        }

        public void Build()
        {
            var slotInfos = this._catalog.GetEnumerable<SlotInfo>();

            var siteInfos = this._catalog.GetEnumerable<SiteInfo>();

            var signalInfos = this._catalog.GetEnumerable<SignalInfo>();

            // Union keeps the first of any pair that PinGroupByName treats as equal, so a catalog
            // group wins over an equal built-in group.
            var signalGroups = _catalog.GetEnumerable<SignalGroupInfo>().Union(_catalog.BuildInSignalGroups, ICopiableComparer.PinGroupByName);


            // ToDictionary throws on duplicate keys, so two signals, groups, slots or sites with
            // the same name or number fail Build.
            this._SignalGroupInfoByNameDictionary = signalGroups.ToDictionary(t => t.Name, t => t, this._comparer);

            this._SignalInfoByNameDictionary = signalInfos.ToDictionary(t => t.Name, t => t, this._comparer);

            this._BySlotNoQuerierDictionary = slotInfos.ToDictionary(t => t.No, t => new ChannelMapBySlotQuerier(_catalog, t, _comparer));

            this._SiteInfoByNoDictionary = siteInfos.ToDictionary(t => t.No, t => t);
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        public void Clear()
        {
            // After Clear, slot, signal and group lookups find nothing until Build runs again.
            this._BySlotNoQuerierDictionary = new Dictionary<int, ChannelMapBySlotQuerier>();
            this._SignalGroupInfoByNameDictionary = new Dictionary<string, SignalGroupInfo>();
            this._SignalInfoByNameDictionary = new Dictionary<String, SignalInfo>();
        }

        Boolean TryGetQuerier(Int32 slotNo, out ChannelMapBySlotQuerier querier)
        {
            return _BySlotNoQuerierDictionary.TryGetValue(slotNo, out querier);
        }

        /// <summary>
        /// Resolves a group name under a type limit. Normal groups always pass; All_IO and
        /// All_Supply pass only when their type is allowed. An All group is returned unchanged when
        /// every type is allowed, and otherwise is swapped for the catalog's all-IO or all-supply
        /// group. Any other group type is rejected.
        /// </summary>
        Boolean TryGetSignalGroup(String name, HashSet<AllSignalType> limitSet, out SignalGroupInfo group)
        {
            if (!_SignalGroupInfoByNameDictionary.TryGetValue(name, out group))
            {
                return false;
            }
            if (group.Type == SignalGroupType.Normal)
            {
                return true;
            }
            if (group.Type == SignalGroupType.All)
            {
                // limitSet holds distinct values, so an equal count means every enum value is
                // allowed.
                if (limitSet.Count == this._AllSignalTypes.Count)
                {
                    return true;
                }

                // IO is checked first, so a limit {IO, Supply} that leaves out some other type
                // yields only the all-IO group.
                if (limitSet.Contains(AllSignalType.IO))
                {
                    group = _catalog.AllIOSignalsGroup;
                    return true;
                }
                else if (limitSet.Contains(AllSignalType.Supply))
                {
                    group = _catalog.AllSupplySignalsGroup;
                    return true;
                }
                return false;
            }
            if(group.Type == SignalGroupType.All_IO)
            {
                return limitSet.Contains(AllSignalType.IO);
            }
            if (group.Type == SignalGroupType.All_Supply)
            {
                return limitSet.Contains(AllSignalType.Supply);
            }
            return false;
        }

        /// <summary>
        /// A signal passes only if its own Type is in the limit set.
        /// </summary>
        Boolean TryGetSignal(String name, HashSet<AllSignalType> limitSet, out SignalInfo signal)
        {
            return _SignalInfoByNameDictionary.TryGetValue(name, out signal)
                 && limitSet.Contains(signal.Type);

        }

        public DummySignalGroupInfo CreateDummySignalGroup(IEnumerable<String> pinNames, params AllSignalType[] limitTypes)
        {
            // A null or empty limitTypes means no restriction, and the shared full set is used.
            var hasLimit = limitTypes?.Any() ?? false;

            var limitSet = hasLimit ? limitTypes.Distinct().ToHashSet() : _AllSignalTypes;

            var retval = new DummySignalGroupInfo();

            // Names are trimmed and blank ones dropped; the query runs lazily inside the loop.
            var realPinNames = pinNames.Select(t => t.Trim()).Where(t => !FlowCatalog.IsNullOrWhiteSpace(t));

            foreach (var pinName in realPinNames)
            {
                // Group names are tried before signal names, so a name used by both resolves to
                // the group.
                if (TryGetSignalGroup(pinName, limitSet, out var group))
                {
                    retval.Children.Add(group);
                    continue;
                }

                if (TryGetSignal(pinName, limitSet, out var signal))
                {
                    retval.Signals.Add(signal);
                    continue;
                }

                // "NULL", compared with the configured comparer, is skipped. Any other unmatched
                // name throws, including one that exists but is excluded by the type limit.
                if (_comparer.Equals(pinName, "NULL"))
                {
                    continue;
                }
                throw new KeyNotFoundException(string.Format(Resource._70104, pinName));
            }

            return retval;
        }




        #region Public methods

        public SlotInfo QuerySlotInfo(Int32 slotNo)
        {
            if (TryGetQuerier(slotNo, out var querier))
            {
                return querier.SlotInfo;
            }
            else
            {
                // An unknown slot is logged and then thrown, unlike the list queries below, which
                // return an empty list.
                var ex = new IxvotorException(Level.Error, Module.Flow, "_70130", null, slotNo);
                ChannelMapQuerier.logger.Error(ex);
                //抛出异常
                throw ex;
            }
        }

        public List<SiteInfo> QuerySiteInfosBySlotNo(Int32 slotNo)
        {
            if (TryGetQuerier(slotNo, out var querier))
            {
                return querier.SiteInfos;
            }
            // An unknown slot gives a new empty list; a known slot gives the list the per-slot
            // querier exposes.
            return new List<SiteInfo>();
        }

        public List<ChannelInfo> QueryBySlotNo(Int32 slotNo)
        {
            if (TryGetQuerier(slotNo, out var querier))
            {
                return querier.ChannelInfos;
            }
            return new List<ChannelInfo>();
        }

        public List<ChannelInfo> QueryBySiteNo(Int32 slotNo, Int32 siteNo)
        {
            if (TryGetQuerier(slotNo, out var querier)
                && querier.TryQueryBySiteNo(siteNo, out var infos))
            {
                return infos;
            }
            return new List<ChannelInfo>();
        }

        public List<ChannelInfo> QueryBySignalName(Int32 slotNo, String signalName)
        {
            if (TryGetQuerier(slotNo, out var querier)
                && querier.TryQueryBySignal(signalName, out var infos))
            {
                return infos;
            }
            return new List<ChannelInfo>();
        }

        public List<ChannelInfo> QueryBySignalType(Int32 slotNo, AllSignalType type)
        {
            if (TryGetQuerier(slotNo, out var querier)
                && querier.TryQuerySignalType(type, out var infos))
            {
                return infos;
            }
            return new List<ChannelInfo>();
        }

        public List<IGrouping<Int32, ChannelInfo>> QueryGroupedChannelInfos(Int32 slotNo, AllSignalType type)
        {
            // Each group in the result holds channels that share one integer key chosen by the
            // per-slot querier.
            if (TryGetQuerier(slotNo, out var querier)
                && querier.TryQueryBySignalType(type, out var infos))
            {
                return infos;
            }
            return new List<IGrouping<Int32, ChannelInfo>>();
        }

        public List<ChannelInfo> QueryBySignalNames(Int32 slotNo, IEnumerable<String> signalNames, Boolean includeMarkSite = false)
        {
            if (!TryGetQuerier(slotNo, out var querier))
            {
                return new List<ChannelInfo>();
            }

            // Results are keyed and ordered by channel number, whatever order the signal names
            // come in.
            var channelInfos = new SortedList<Int32, ChannelInfo>();

            foreach (var signalName in signalNames)
            {
                if (querier.TryQueryBySignal(signalName, out var infos))
                {
                    // When includeMarkSite is true, channels of both marked and unmarked sites are
                    // returned. When it is false, only channels of unmarked sites are returned.
                    if (includeMarkSite)
                    {
                        infos.ForEach(x => channelInfos.Add(x.No, x));
                    }
                    else
                    {
                        foreach (var t in infos.Where(t => t.SiteInfo.IsMarked == includeMarkSite))
                        {
                            channelInfos.Add(t.No, t);
                        }
                    }
                }
            }
            return channelInfos.Values.ToList();
        }

        public List<ChannelInfo> QueryByChannelNo(Int32 slotNo, IEnumerable<Int32> channelNos, Boolean isSiteMarked = false)
        {
            if (!TryGetQuerier(slotNo, out var querier))
            {
                return new List<ChannelInfo>();
            }

            var channelInfos = new List<ChannelInfo>();

            foreach (var channelNo in channelNos)
            {
                if (querier.TryQueryByChannelNo(channelNo, out var infos))
                {
                    // The filter is an equality, so true returns only channels of marked sites and
                    // false only those of unmarked sites.
                    channelInfos.AddRange(infos.Where(t => t.SiteInfo.IsMarked == isSiteMarked));
                }
            }
            return channelInfos;
        }


        /// <summary>
        /// 查询指定Signal对象
        /// </summary>
        /// <param name="name">Signal名称</param>
        /// <returns></returns>
        public SignalInfo GetSignalInfoByName(String name)
        {
            // Returns null for an unknown name.
            if (_SignalInfoByNameDictionary.TryGetValue(name, out var signalInfo))
            {
                return signalInfo;
            }
            return null;
        }

        /// <summary>
        /// 查询指定PinGroup对象
        /// </summary>
        /// <param name="name">SignalGroup名称</param>
        /// <returns></returns>
        public SignalGroupInfo GetSignalGroupByName(String name)
        {
            // A built-in group is found here under its name unless an equal catalog group replaced
            // it in Build.
            if (_SignalGroupInfoByNameDictionary.TryGetValue(name, out var signalGroupInfo))
            {
                return signalGroupInfo;
            }
            return null;
        }

        /// <summary>
        /// 查找站点信息
        /// </summary>
        /// <param name="siteNo">站点号</param>
        public SiteInfo QueryBySiteNo(int siteNo)
        {
            // Unlike the slot queries above, this looks up a site across the whole catalog and
            // returns the site itself, or null if the number is unknown.
            if (this._SiteInfoByNoDictionary.TryGetValue(siteNo, out var siteInfo))
            {
                return siteInfo;
            }
            return null;
        }
        #endregion
    }
}
