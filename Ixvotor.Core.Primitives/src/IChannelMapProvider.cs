/*
 * Contract for resolving the channel map: it turns pin expressions into pin names and answers
 * queries across sites, channels, pin names, signal types and load boards. Most lookups take a
 * marked-site flag that defaults to false.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.LoadBoard;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives
{
    /// <summary>
    /// ChannelMap Provider
    /// </summary>
    public interface IChannelMapProvider
    {
        SlotInfo SlotInfo { get; }

        /// <summary>
        /// IxvotorCode uses this to turn a pin expression into the names behind a dummy signal
        /// group.
        /// </summary>
        List<string> ParsePinExpression(string exp);

        List<SiteInfo> GetAllSiteInfos(bool isMarked = false);

        /// <summary>
        /// Maps each site number key to a pair of short x and y coordinates.
        /// </summary>
        Dictionary<int, (short xCoord, short yCoord)> GetSiteXYMap();
        SiteInfo GetSiteInfo(int site);

        List<SiteInfo> GetSiteInfos(int channel, AllSignalType type, bool includeMarkSite = false);

        List<ChannelInfo> GetAllChannelInfos();

        List<IGrouping<int, ChannelInfo>> GetGroupedChannelInfos(AllSignalType type);

        ChannelInfo GetChannelInfo(int siteNo, string pinName, bool isSiteMarked = false);

        ChannelInfo GetChannelInfo(int channel, bool isSiteMarked = false);

        List<ChannelInfo> GetChannelInfos(IEnumerable<int> channels, bool isSiteMarked = false);

        List<ChannelInfo> GetChannelInfos(IEnumerable<int> channels, AllSignalType type, bool isSiteMarked = false);

        List<ChannelInfo> GetChannelInfos(AllSignalType type, bool isSiteMarked = false);

        List<ChannelInfo> GetChannelInfos(string pinName, bool isSiteMarked = false);

        List<ChannelInfo> GetChannelInfos(IEnumerable<string> pinNames, bool includeMarkSite = false);

        /// <summary>
        /// Narrows the pin-name lookup by K7Type as well.
        /// </summary>
        List<ChannelInfo> GetChannelInfos(IEnumerable<string> pinNames, K7Type k7Type, bool isSiteMarked = false);

        List<LoadBoardInfo> GetLoadBoardInfos();

        void AttachParentIfMissing(ChannelInfo channelInfo);
    }
}
