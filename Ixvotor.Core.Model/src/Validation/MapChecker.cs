/*
 * Validates a channel map given as a flat list of ChannelInfo entries and reports the first
 * problem found as a message in the caller's error list. Valid first cuts the list into lines, one
 * per signal, each ending at the entry with the highest site number. It then runs per-line checks
 * on signal-name uniqueness, channel reuse between lines, and the Per_Site, All_Sites, Multi_Sites
 * and DPS gang rules, stopping at the first failure. The checks share instance fields that
 * Initialize resets at the start of each Valid call, so earlier lines are remembered while later
 * ones are checked. After the lines, power channels are checked across the whole map: gang members
 * against standalone supplies, then gang members regrouped by position into their own lines and
 * put through the same share-mode checks, and finally the collected Multi_Sites site sets are
 * checked for overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Model.Validation
{
    /// <summary>
    /// Valid resets the per-run fields through Initialize, so one instance can be reused for
    /// sequential runs, but concurrent Valid calls on one instance would work on the same
    /// collections.
    /// </summary>
    class MapChecker
    {
        /// <summary>
        /// Highest channel number a DPS gang member may use; CheckDPSGangChannelIsContinue rejects
        /// any member whose No is above it, so 32 passes and 33 fails.
        /// </summary>
        private const int MIX_DPS_GANG_CHANNEL = 32;
        /// <summary>
        /// Check if the same channel shown in each line has a duplicate type
        /// </summary>
        private Dictionary<string, HashSet<(int SlotNo, AllSignalType Type, int ChannelNumber)>> _SeenCombinationsPerLineDic;
        /// <summary>
        /// Check for per site duplicates
        /// </summary>
        private Dictionary<int, Dictionary<int, HashSet<int>>> _SeenChannelSiteNumbersPerSlotDic;
        /// <summary>
        /// Check if all sites are consistent
        /// </summary>
        private Dictionary<int, HashSet<int>> _SeenChannelNumbersPerSlotDic;
        /// <summary>
        /// Check for overlapping shared sites
        /// </summary>
        private Dictionary<string, HashSet<int>> _ShareSitesDic;
        /// <summary>
        /// Holds the first-entry Name of each line already accepted, so CheckPinNameIsRepetitive
        /// can reject a name that an earlier line used.
        /// </summary>
        private HashSet<string> _SignalNameHashSet = new HashSet<string>();
        /// <summary>
        /// Replaces every per-run collection with an empty one. Valid calls it after grouping and
        /// before any check, because most of these fields are null until then and would otherwise
        /// still hold lines from a previous Valid call.
        /// </summary>
        private void Initialize()
        {
            _SignalNameHashSet = new HashSet<string>();
            _SeenCombinationsPerLineDic = new Dictionary<string, HashSet<(int SlotNo, AllSignalType Type, int ChannelNumber)>>();
            _SeenChannelSiteNumbersPerSlotDic = new Dictionary<int, Dictionary<int, HashSet<int>>>();
            _SeenChannelNumbersPerSlotDic = new Dictionary<int, HashSet<int>>();
            _ShareSitesDic = new Dictionary<string, HashSet<int>>();
        }
        /// <summary>
        /// Splits the flat list into lines in input order, closing a line at each entry whose
        /// SiteNo equals the largest SiteNo in the whole list. For sites 0,1,2,0,1,2 it yields
        /// [0,1,2] and [0,1,2]. Entries after the last max-site entry are not returned, and every
        /// returned line holds at least one entry, which callers rely on when they call First().
        /// </summary>
        public static List<List<ChannelInfo>> GetAllLineChannelInfo(List<ChannelInfo> channelInfos)
        {
            // An empty input returns early, because Max throws on an empty sequence.
            if (channelInfos.Count == 0)
            {
                return new List<List<ChannelInfo>>();
            }
            var maxSiteNum = channelInfos.Max(t => t.SiteNo);
            var groupedList = new List<List<ChannelInfo>>();
            var tmpGroupedList = new List<ChannelInfo>();
            foreach (var channelInfo in channelInfos)
            {
                if (maxSiteNum == channelInfo.SiteNo)
                {
                    tmpGroupedList.Add(channelInfo);
                    groupedList.Add(tmpGroupedList);
                    tmpGroupedList = new List<ChannelInfo>();
                    continue;
                }
                tmpGroupedList.Add(channelInfo);
            }
            return groupedList;
        }
        /// <summary>
        /// Same line splitting as GetAllLineChannelInfo, applied to ChannelDataInfo entries by
        /// their SiteNumber.
        /// </summary>
        public static List<List<ChannelDataInfo>> GetAllLineChannelDataInfo(List<ChannelDataInfo> channelDataInfos)
        {
            if (channelDataInfos.Count == 0)
            {
                return new List<List<ChannelDataInfo>>();
            }
            var maxSiteNum = channelDataInfos.Max(t => t.SiteNumber);
            var groupedList = new List<List<ChannelDataInfo>>();
            var tmpGroupedList = new List<ChannelDataInfo>();
            foreach (var channelData in channelDataInfos)
            {
                if (maxSiteNum == channelData.SiteNumber)
                {
                    tmpGroupedList.Add(channelData);
                    groupedList.Add(tmpGroupedList);
                    tmpGroupedList = new List<ChannelDataInfo>();
                    continue;
                }
                tmpGroupedList.Add(channelData);
            }
            return groupedList;
        }
        /// <summary>
        /// Returns true only when every check passes and errors is still empty at the end. Each
        /// failing check appends one message and ends the run. Messages already in errors when the
        /// call starts, or added by ExpandDpsGangChannelInfos without stopping, also make the
        /// result false.
        /// </summary>
        public bool Valid(List<ChannelInfo> channelInfos, List<string> errors)
        {
            var groupedList = GetAllLineChannelInfo(channelInfos);
            // Must run before the loop because the checks read and fill the shared fields.
            Initialize();
            foreach (var channelInfo in groupedList)
            {
                if (!CheckPinNameIsRepetitive(channelInfo, errors))
                {
                    return false;
                }
                if (!CheckDiffLineSamePinTypeRepeatedChannel(channelInfo, errors, _SeenCombinationsPerLineDic))
                {
                    return false;
                }
                if (!CheckPerSiteModeRepeatedChannel(channelInfo, errors))
                {
                    return false;
                }
                // Site sets are recorded here, before the remaining line checks, but they are only
                // evaluated in CheckMultiShareSites after all lines and gang index lines are done.
                UpdateShareSiteDic(channelInfo);
                if (!CheckAllSitesModeChannelMap(channelInfo, errors, _SeenChannelNumbersPerSlotDic))
                {
                    return false;
                }
                if (!CheckDPSGangMode(channelInfo, errors))
                {
                    return false;
                }
                if (!CheckMutiSitesMode(channelInfo, errors))
                {
                    return false;
                }
            }
            // These cross-line power checks run only after every line has passed, and they use all
            // power entries of the original list, not the grouped lines.
            var allPowerChannelInfos = channelInfos.Where(t => t.Type == AllSignalType.Power);
            if (!CheckDPSGangChannelIsRepeate(allPowerChannelInfos, errors))
            {
                return false;
            }
            if (!CheckDpsGangChannelShareMode(allPowerChannelInfos, errors))
            {
                return false;
            }
            // Runs last because CheckDpsGangChannelShareMode also adds gang member site sets to
            // _ShareSitesDic.
            if (!CheckMultiShareSites(_ShareSitesDic, errors))
            {
                return false;
            }
            return errors.Count == 0;
        }
        private bool CheckPinNameIsRepetitive(List<ChannelInfo> channelDataInfos, List<string> errors)
        {
            // The first entry's Name stands for the whole line; Names of the other entries are not
            // compared.
            var channelData = channelDataInfos.First();
            if (_SignalNameHashSet.Contains(channelData.Name))
            {
                errors.Add("The signal name '" + channelData.Name + "' is duplicated.");
                return false;
            }
            _SignalNameHashSet.Add(channelData.Name);
            return true;
        }

        /// <summary>
        /// Compares this line's (SlotNo, Type, No) tuples with those of every earlier line in
        /// seenCombinationsPerLineDic, and any shared tuple is an error naming both signals.
        /// Because Type is part of the tuple, the same slot and channel used with different signal
        /// types is not a clash. The line is stored under its signal name only when it passes, and
        /// the preceding name check keeps that key unique, so Add does not throw.
        /// </summary>
        private bool CheckDiffLineSamePinTypeRepeatedChannel(List<ChannelInfo> channelInfos,
            List<string> errors, Dictionary<string, HashSet<(int SlotNo, AllSignalType Type, int ChannelNumber)>> seenCombinationsPerLineDic)
        {
            //Only determine whether the top-level channel is duplicated, regardless of the duplication between the inner layers.
            string signalName = channelInfos.First().Name;
            var lineChannelHashSet = channelInfos
                   .Select(channelData => (channelData.SlotNo, channelData.Type, channelData.No))
                   .Distinct().ToHashSet();

            foreach (var linesChannelData in seenCombinationsPerLineDic)
            {
                var lineChannelMsgs = linesChannelData.Value;
                if (lineChannelMsgs.Intersect(lineChannelHashSet).Any())
                {
                    // Picks the first entry of this line whose tuple the earlier line also holds,
                    // so its channel number can be reported.
                    var channelData = channelInfos.First(cd => lineChannelMsgs.Contains((cd.SlotNo, cd.Type, cd.No)));
                    errors.Add(string.Format("'{0}' and '{1}' channelNo = {2} are duplicated.", signalName, linesChannelData.Key, channelData.No));
                    return false;
                }
            }
            seenCombinationsPerLineDic.Add(signalName, lineChannelHashSet);
            return true;
        }

        /// <summary>
        /// Applies only when every entry of the line is Per_Site: within each slot, no two entries
        /// may use the same channel number. For example, sites 0 and 1 both on slot 3, channel 5
        /// fail, while channels 5 and 6 pass. Lines with mixed modes pass unchecked.
        /// </summary>
        private bool CheckPerSiteModeRepeatedChannel(List<ChannelInfo> channelInfos, List<string> errors)
        {
            if (channelInfos.All(t => t.ShareMode == ChannelShareMode.Per_Site))
            {
                var lineSlotNoGroup = channelInfos.GroupBy(cd => cd.SlotNo);
                foreach (var groupedChannels in lineSlotNoGroup)
                {
                    var seenChannelNumbers = new HashSet<int>();
                    foreach (var item in groupedChannels)
                    {
                        if (seenChannelNumbers.Contains(item.No))
                        {
                            errors.Add(string.Format("In ChannelShareMode = {0}, for the current pin name and current slot, channels must not be duplicated, duplicated ChannelNo = {1},", ChannelShareMode.Per_Site, item.No)
                                + string.Format(" Signal = {0}, ChannelShareMode = {1} SlotNo = {2}", item.Name, item.ShareMode, item.SlotNo));
                            return false;
                        }
                        seenChannelNumbers.Add(item.No);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Each recorded channel may be shared by at most two sites, and any two recorded site sets
        /// must be either identical or disjoint. For example, {0,1} with {0,1} passes and {0,1}
        /// with {2,3} passes, but {0,1} with {1,2} fails, as does {0,1,2} on its own. Every pair is
        /// compared in both directions.
        /// </summary>
        private bool CheckMultiShareSites(Dictionary<string, HashSet<int>> shareSiteDic, List<string> errors)
        {
            foreach (var kvp in shareSiteDic)
            {
                if (kvp.Value.Count > 2)
                {
                    var key = kvp.Key;
                    var errMsg = "In the identical channel, the number of shared sites cannot exceed 2, " + key;
                    errors.Add(errMsg);
                    return false;
                }
                foreach (var kvp2 in shareSiteDic)
                {
                    if (kvp.Key != kvp2.Key)
                    {
                        // The intersection runs on a copy so that the dictionary's own set stays
                        // intact for later comparisons.
                        HashSet<int> set1 = new HashSet<int>(kvp.Value);
                        var isEqual = kvp2.Value.SetEquals(kvp.Value);
                        set1.IntersectWith(kvp2.Value);
                        if (set1.Any() && !isEqual)
                        {
                            var err = "Site '" + string.Join(",", kvp.Value) + "' has already been shared, Site '" + string.Join(",", kvp2.Value) + "' cannot be shared again";
                            errors.Add(err);
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Applies only when every entry of the line is All_Sites: within a slot, all sites must
        /// use one channel number. Sites 0 and 1 on slot 2 with channels 7 and 7 pass; with 7 and 8
        /// the slot's set reaches two members on the second entry and the check fails. The
        /// dictionary is cleared on entry, so it only ever holds the current line.
        /// </summary>
        private bool CheckAllSitesModeChannelMap(List<ChannelInfo> channelInfos,
            List<string> errors, Dictionary<int, HashSet<int>> seenChannelNumbersPerSlotDic)
        {
            //Check if all sites are consistent
            seenChannelNumbersPerSlotDic.Clear();
            if (channelInfos.All(t => t.ShareMode == ChannelShareMode.All_Sites))
            {
                foreach (var channelInfo in channelInfos)
                {
                    if (!seenChannelNumbersPerSlotDic.ContainsKey(channelInfo.SlotNo))
                    {
                        seenChannelNumbersPerSlotDic[channelInfo.SlotNo] = new HashSet<int>();
                    }
                    seenChannelNumbersPerSlotDic[channelInfo.SlotNo].Add(channelInfo.No);
                    if (seenChannelNumbersPerSlotDic[channelInfo.SlotNo].Count > 1)
                    {
                        var err = string.Format("In 'ChannelShareMode = {0}' mode, all channels in the current slot must be identical, Signal = {1} SlotNo ={2}", ChannelShareMode.All_Sites, 
                                channelInfo.Name, channelInfo.SlotNo);
                        errors.Add(err);
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Only gang power entries count. When the line has any SupplyGangChannelInfo, every power
        /// entry must be one, and all must have as many member channels as the first; sites with 2
        /// and 3 members fail. Lines with no gang entries pass, and member continuity is checked
        /// next.
        /// </summary>
        private bool CheckDPSGangMode(List<ChannelInfo> channelInfos, List<string> errors)
        {
            var powerChannelInfos = channelInfos.Where(t => t.Type == AllSignalType.Power);
            var dpsGangChannelInfos = powerChannelInfos.OfType<SupplyGangChannelInfo>();
            if (!dpsGangChannelInfos.Any()) { return true; }

            var firstGangGroup = dpsGangChannelInfos.First();
            int gangCount = firstGangGroup.SupplyGangChannelInfos.Count();
            if (!dpsGangChannelInfos.All(t => t.SupplyGangChannelInfos.Count() == gangCount) || powerChannelInfos.Count() != dpsGangChannelInfos.Count())
            {
                var err = string.Format("In DPS gang mode, for the same pin name, the number of channels in each site must be the same, Signal = {0}, SlotNo = {1}", firstGangGroup.Name, firstGangGroup.SlotNo);
                errors.Add(err);
                return false;
            }
            if (!CheckDPSGangChannelIsContinue(dpsGangChannelInfos, errors))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Applies only when every entry is Multi_Sites: at least one slot must contain a channel
        /// number used by more than one entry, meaning some sites share it. Sites 0 and 1 on slot
        /// 1, both on channel 4, pass; channels 4 and 5 fail.
        /// </summary>
        private bool CheckMutiSitesMode(List<ChannelInfo> channelInfos, List<string> errors)
        {
            if (!channelInfos.All(c => c.ShareMode == ChannelShareMode.Multi_Sites))
            {
                return true;
            }
            var groupedChannels = channelInfos.GroupBy(t => t.SlotNo);
            if (!groupedChannels.Any(slotGroup =>
            {
                var channelNumbers = slotGroup.Select(c => c.No);
                return channelNumbers.Distinct().Count() != channelNumbers.Count();
            }))
            {
                var channelInfo = channelInfos.FirstOrDefault();
                var err = string.Format("In ChannelShareMode = {0} mode, different sites must have at least one channel that is duplicated, signal = {1}", ChannelShareMode.Multi_Sites, channelInfo?.Name);
                errors.Add(err);
                return false;
            }
            return true;
        }
        /// <summary>
        /// For each gang entry, sorts its members by No and requires each to be exactly one above
        /// the previous, with none above MIX_DPS_GANG_CHANNEL. Members 3,4,5 pass, 3,4,6 fail at 6,
        /// and 31,32,33 fail at 33 on the limit. Because of the sort, the input order of members
        /// does not matter.
        /// </summary>
        private bool CheckDPSGangChannelIsContinue(IEnumerable<SupplyGangChannelInfo> channelInfos, List<string> errors)
        {
            foreach (var channel in channelInfos)
            {
                // Reset for each gang entry, so the first member of every gang is only checked
                // against the limit.
                int? lastChannelNumber = null;
                var supplyChannelInfos = channel.SupplyGangChannelInfos.OrderBy(t => t.No).ToList();
                foreach (var supplyChannel in supplyChannelInfos)
                {
                    if (lastChannelNumber != null && supplyChannel.No != lastChannelNumber.Value + 1)
                    {
                        var channels = string.Join(", ", supplyChannelInfos.Select(c => c.No));
                        errors.Add(string.Format("DPS Gang channels are not continuous, channels = [{0}], Signal = {1}, SiteNo = {2}, SlotNo = {3}", channels, supplyChannel.Name, supplyChannel.SiteNo, supplyChannel.SlotNo));
                        return false;
                    }
                    if (supplyChannel.No > MIX_DPS_GANG_CHANNEL)
                    {
                        errors.Add(string.Format("DPS Gang max channel number cannot exceed {0}, Signal = {1}, SiteNo = {2}, SlotNo = {3}", MIX_DPS_GANG_CHANNEL,
                                            supplyChannel.Name, supplyChannel.SiteNo, supplyChannel.SlotNo));
                        return false;
                    }
                    lastChannelNumber = supplyChannel.No;
                }
            }
            return true;
        }
        /// <summary>
        /// Per slot of the power entries, collects the member numbers of gangs with more than one
        /// member and the numbers of standalone supplies, meaning those that are not gangs and have
        /// no GangParent. Any number in both sets fails. For example, a gang of 1 and 2 plus a
        /// standalone channel 2 on the same slot reports [2]. Single-member gangs are left out of
        /// the gang side.
        /// </summary>
        private bool CheckDPSGangChannelIsRepeate(IEnumerable<ChannelInfo> allPowerChannelInfos, List<string> errors)
        {
            var slotNoGroups = allPowerChannelInfos.GroupBy(t => t.SlotNo);
            foreach (var slotNoGroup in slotNoGroups)
            {
                var gangChanelNumbers = slotNoGroup.OfType<SupplyChannelInfo>().Where(t => t is SupplyGangChannelInfo gangChannel && gangChannel.SupplyGangChannelInfos.Count > 1)
                    .SelectMany(t => ((SupplyGangChannelInfo)t).SupplyGangChannelInfos);
                var notGangChanelNumbers = slotNoGroup.OfType<SupplyChannelInfo>().Where(t => t.GangParent == null && !(t is SupplyGangChannelInfo));
                HashSet<int> gangNos = new(gangChanelNumbers.Select(c => c.No));
                HashSet<int> notGangNos = new(notGangChanelNumbers.Select(c => c.No));
                var duplicatedItems = gangNos.Intersect(notGangNos).ToList();
                if (duplicatedItems.Any())
                {
                    var duplicatedNos = string.Join(", ", duplicatedItems);
                    errors.Add(string.Format("Duplicated DPS Gang channels are not allowed: [{0}], SlotNo = {1}", duplicatedNos, slotNoGroup.Key));
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Turns gang members into index lines. Members are grouped by Name and then by SiteNo,
        /// each site's members are numbered 0,1,2... by ascending No, and entries with the same
        /// number across sites form one list. Signal VDD with site 0 on channels 5,6 and site 1 on
        /// 9,10 gives [5,9] and [6,10]. A site whose members span slots gets an error and is
        /// skipped without stopping, which still makes Valid return false through the error count.
        /// </summary>
        private List<List<(int IndexKey, ChannelInfo ChannelInfo)>> ExpandDpsGangChannelInfos(IEnumerable<ChannelInfo> allPowerChannelInfos, List<string> errors)
        {
            var siteGroups = allPowerChannelInfos
                     .Where(t => t is SupplyGangChannelInfo)
                     .OfType<SupplyGangChannelInfo>()
                     .SelectMany(t => t.SupplyGangChannelInfos)
                     .GroupBy(t => t.Name);
            List<List<(int IndexKey, ChannelInfo ChannelInfo)>> result = new();
            foreach (var siteGroup in siteGroups)
            {
                var siteNoGroups = siteGroup.GroupBy(t => t.SiteNo);
                var indexChannels = new List<(int IndexKey, ChannelInfo ChannelInfo)>();
                foreach (var siteNoGroup in siteNoGroups)
                {
                    int slotNo = siteNoGroup.First().SlotNo;
                    if (siteNoGroup.Any(t => t.SlotNo != slotNo))
                    {
                        errors.Add(string.Format("DPS gang does not support span-slot, Signal = {0}, SiteNo = {1}", siteGroup.Key, siteNoGroup.Key));
                        continue;
                    }
                    var siteIndex = SetDpsGangIndex(siteNoGroup.OfType<ChannelInfo>());
                    indexChannels.AddRange(siteIndex);
                }
                result.AddRange(indexChannels.GroupBy(t => t.IndexKey).Select(t => t.ToList()));
            }
            return result;
        }
        /// <summary>
        /// Generate unique indexchannelinfos for each line of DPS gang
        /// </summary>
        private List<(int IndexKey, ChannelInfo ChannelInfo)> SetDpsGangIndex(IEnumerable<ChannelInfo> channelInfos)
        {
            // OrderBy is stable, so members with equal No keep their input order before indexes
            // are assigned.
            int index = 0;
            List<(int IndexKey, ChannelInfo ChannelInfo)> indexChannelInfos = new();
            var tempChannelInfos = channelInfos.OrderBy(t => t.No).ToList();
            tempChannelInfos.ForEach(t =>
            {
                indexChannelInfos.Add((index, t));
                index++;
            });
            return indexChannelInfos;
        }

        /// <summary>
        /// Works like CheckDiffLineSamePinTypeRepeatedChannel on one index line, but stores it
        /// under the signal name plus the index, such as VDD_1, and leaves an existing key
        /// unchanged instead of adding it again. The dictionary passed in is local to
        /// CheckDpsGangChannelShareMode, so index lines are compared only with each other, not with
        /// ordinary lines.
        /// </summary>
        private bool CheckDiffDpsGangIndexSamePinTypeRepeatedChannel(List<(int IndexKey, ChannelInfo ChannelInfo)> indexChannelInfos,
            List<string> errors, Dictionary<string, HashSet<(int SlotNo, AllSignalType Type, int ChannelNumber)>> seenCombinationsPerLineDic)
        {
            var groupFirstChannel = indexChannelInfos.First();
            var firstChannel = groupFirstChannel.ChannelInfo;
            var firstChannelIndex = groupFirstChannel.IndexKey;
            string signalName = firstChannel.Name;
            var channelInfos=indexChannelInfos.Select(t => t.ChannelInfo);
            var lineChannelHashSet = channelInfos
                   .Select(channelData => (channelData.SlotNo, channelData.Type, channelData.No))
                   .Distinct().ToHashSet();
            string signalNameExpand;
            foreach (var linesChannelData in seenCombinationsPerLineDic)
            {
                var lineChannelMsgs = linesChannelData.Value;
                if (lineChannelMsgs.Intersect(lineChannelHashSet).Any())
                {
                    var channelData = channelInfos.First(cd => lineChannelMsgs.Contains((cd.SlotNo, cd.Type, cd.No)));
                    errors.Add(string.Format("DPS gang channel are duplicated, Signal = {0} channelNo = {1}", signalName, channelData.No));
                    return false;
                }
            }
            // The first entry's index applies to the whole list, because ExpandDpsGangChannelInfos
            // groups entries by that index.
            signalNameExpand = $"{signalName}_{firstChannelIndex}";
            if (!seenCombinationsPerLineDic.ContainsKey(signalNameExpand))
            {
                seenCombinationsPerLineDic.Add(signalNameExpand, lineChannelHashSet);
            }
            return true;
        }
        /// <summary>
        /// Runs the duplicate, Per_Site and All_Sites checks over each gang index line from
        /// ExpandDpsGangChannelInfos, stopping at the first failure. It also passes each index line
        /// to UpdateShareSiteDic, adding to the instance field that CheckMultiShareSites reads
        /// later. With no index lines, as when there are no gang entries, it returns true.
        /// </summary>
        private bool CheckDpsGangChannelShareMode(IEnumerable<ChannelInfo> allPowerChannelInfos, List<string> errors)
        {
            List<List<(int IndexKey, ChannelInfo ChannelInfo)>> expandDpsGangChannelInfos = ExpandDpsGangChannelInfos(allPowerChannelInfos, errors);
            Dictionary<string, HashSet<(int SlotNo, AllSignalType Type, int ChannelNumber)>> seenCombinationsPerLineDic = new();
            Dictionary<int, HashSet<int>> seenChannelNumbersPerSlotDic = new();
            foreach (var chaennelInfos in expandDpsGangChannelInfos)
            {
                var channInCells = chaennelInfos.Select(t=>t.ChannelInfo).ToList();
                if (!CheckDiffDpsGangIndexSamePinTypeRepeatedChannel(chaennelInfos, errors, seenCombinationsPerLineDic))
                {
                    return false;
                }
                if (!CheckPerSiteModeRepeatedChannel(channInCells, errors))
                {
                    return false;
                }
                UpdateShareSiteDic(channInCells);
                if (!CheckAllSitesModeChannelMap(channInCells, errors, seenChannelNumbersPerSlotDic))
                {
                    return false;
                }

            }
            return true;
        }
        /// <summary>
        /// For Multi_Sites entries, groups by slot and then channel number, and records the set of
        /// sites using each channel under a key made of signal name, channel number and site list.
        /// A channel used on sites 0 and 1 gives the key 'Signal = VDD ChannelNo = 4 Site = 0,1'
        /// with set {0,1}. Channels on a single site are not recorded, and an identical key from a
        /// later call is skipped, so a repeated set is stored only once.
        /// </summary>
        private void UpdateShareSiteDic(List<ChannelInfo> channelInfos)
        {
            //Collect sites of shared channels across different stations

            foreach (var lineMultiSite in channelInfos.Where(t => t.ShareMode == ChannelShareMode.Multi_Sites).GroupBy(x => x.SlotNo))
            {
                foreach (var shareSignal in lineMultiSite.GroupBy(t => t.No))
                {
                    var sites = shareSignal.Select(x => x.SiteNo).ToHashSet();
                    var key = string.Format("Signal = {0} ChannelNo = {1} Site = {2}", shareSignal.First().Name, shareSignal.Key, string.Join(",", sites));
                    if (!_ShareSitesDic.ContainsKey(key))
                    {
                        if (sites.Count > 1)
                        {
                            _ShareSitesDic.Add(key, sites);
                        }
                    }
                }
            }
        }
    }
}
