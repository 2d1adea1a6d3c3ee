/*
 * Declares the channel map queries: checking pin names, building a dummy signal group from pins,
 * and finding slots, sites and channels by slot, site, signal, pin name or signal type. Every
 * channel query, along with the site lookups by number, by channel or by slot, is marked Obsolete
 * without a message, so callers still compile but get a warning. The slot queries,
 * GetAvailableSiteInfos, the pin check, CreateDummySignalGroup and GetMaxSite are not obsolete.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Model
{
    public interface IFlowChannelMapProvider
    {
        /// <summary>
        /// Returns a bool and also fills an out list named for the input pins that do not exist, so
        /// a caller gets both from one call.
        /// </summary>
        bool TryGetNotExitPin(IEnumerable<string> inputPins, out List<string> notExistPins);

        /// <summary>
        /// limitTypes is a params array, so callers may omit it and it then arrives as an empty
        /// array.
        /// </summary>
        DummySignalGroupInfo CreateDummySignalGroup(IEnumerable<string> pinNames, params AllSignalType[] limitTypes);

        SlotInfo GetSlotInfoByNo(int slotNo);

        List<SlotInfo> GetAvailableSlotInfos();

        List<SiteInfo> GetAvailableSiteInfos();

        /// <param name="slotNo">-1代表不指定SlotNo,只根据信号和SiteNo去查询。信号参数至少要提供一个。siteNo===-1代表不指定siteNo,只根据信号等条件去查询。</param>
        /// <param name="siteNo">-1代表不指定SiteNo,只根据信号和SlotNo去查询。</param>
        /// <param name="signal"></param>
        /// <returns></returns>
        [System.Obsolete]
        ChannelInfo GetChannelInfo(int slotNo,int siteNo, string signal,bool isSiteMarked = false);

        [System.Obsolete]
        List<ChannelInfo> GetChannelInfos(int slotNo);

        /// <summary>
        /// Returns the ChannelInfo entries of one slot and signal type, grouped by an int key.
        /// </summary>
        [System.Obsolete]
        List<IGrouping<int, ChannelInfo>> GetGroupedChannelInfos(int slotNo, AllSignalType type);

        [System.Obsolete]
        List<ChannelInfo> GetChannelInfos(int slotNo, IEnumerable<int> channels, bool isSiteMarked = false);

        [System.Obsolete]
        List<ChannelInfo> GetChannelInfos(int slotNo, IEnumerable<int> channels, AllSignalType type, bool isSiteMarked = false);

        [System.Obsolete]
        List<ChannelInfo> GetChannelInfos(int slotNo, AllSignalType type, bool isSiteMarked = false);

        [System.Obsolete]
        List<ChannelInfo> GetChannelInfos(int slotNo, IEnumerable<string> pinNames, bool includeMarkSite = false);

        [System.Obsolete]
        List<ChannelInfo> GetChannelInfos(int slotNo, IEnumerable<string> pinNames, K7Type k7Type,bool isSiteMarked = false);

        [System.Obsolete]
        SiteInfo GetSiteInfoByNo(int siteNo);

        [System.Obsolete]
        SiteInfo GetSiteInfoByNo(int slotNo, int siteNo);

        [System.Obsolete]
        IEnumerable<SiteInfo> GetSiteInfosByChannel(int slotNo, int channel, AllSignalType type, bool includeMarkSite = false);

        [System.Obsolete]
        List<SiteInfo> GetSiteInfosBySlotNo(int slotNo, bool isMarked = false);

        int GetMaxSite();
    }
}
