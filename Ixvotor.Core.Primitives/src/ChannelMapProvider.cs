using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.LoadBoard;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives
{
    /// <summary>
    /// Channel map of one slot: the catalog's slot-keyed channel and site queries with the slot
    /// number filled in.
    /// </summary>
    public class ChannelMapProvider : IChannelMapProvider
    {
        private readonly FlowCatalog _Catalog;

        private readonly int _SlotNo;

        /// <summary>
        /// Load-board relays of this slot, built once so that their enable flags persist between
        /// commands.
        /// </summary>
        private readonly List<LoadBoardInfo> _LoadBoardInfos;

        public ChannelMapProvider(FlowCatalog catalog, int slotNo)
        {
            _Catalog = catalog;
            _SlotNo = slotNo;
            var range = catalog.Configuration.UTChannelRange;
            _LoadBoardInfos = Enumerable.Range(range.Min, range.Max - range.Min + 1).Select(t => new LoadBoardInfo(t)).ToList();
        }

        public SlotInfo SlotInfo => _Catalog.GetSlotInfoByNo(_SlotNo);

        /// <summary>
        /// "a+b-c": the pins of a and b (signals or groups) without those of c, in order, each once.
        /// </summary>
        public List<string> ParsePinExpression(string exp)
        {
            var expression = PinExpressionParser.Exec(exp);
            var minus = new HashSet<string>(Expand(expression.MinusItems), StringComparer.OrdinalIgnoreCase);
            return Expand(expression.PlusItems).Where(t => !minus.Contains(t)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private IEnumerable<string> Expand(IEnumerable<string> names)
        {
            return names.Any() ? _Catalog.CreateDummySignalGroup(names).AllPins.Select(t => t.Name) : Enumerable.Empty<string>();
        }

        public List<SiteInfo> GetAllSiteInfos(bool isMarked = false)
        {
            return _Catalog.GetSiteInfosBySlotNo(_SlotNo, isMarked);
        }

        public Dictionary<int, (short xCoord, short yCoord)> GetSiteXYMap()
        {
            return _Catalog.GetSiteXYMap();
        }

        public SiteInfo GetSiteInfo(int site)
        {
            return _Catalog.GetSiteInfoByNo(_SlotNo, site);
        }

        /// <summary>
        /// Sites holding the channel; AllSignalType.ALL matches a channel of any type.
        /// </summary>
        public List<SiteInfo> GetSiteInfos(int channel, AllSignalType type, bool includeMarkSite = false)
        {
            return _Catalog.GetSiteInfosBySlotNo(_SlotNo, false)
                .Concat(includeMarkSite ? _Catalog.GetSiteInfosBySlotNo(_SlotNo, true) : Enumerable.Empty<SiteInfo>())
                .Where(t => t.Channels.Any(c => c.SlotNo == _SlotNo && c.No == channel && (type == AllSignalType.ALL || c.Type == type)))
                .OrderBy(t => t.No)
                .ToList();
        }

        public List<ChannelInfo> GetAllChannelInfos()
        {
            return _Catalog.GetChannelInfos(_SlotNo);
        }

        public List<IGrouping<int, ChannelInfo>> GetGroupedChannelInfos(AllSignalType type)
        {
            return _Catalog.GetGroupedChannelInfos(_SlotNo, type);
        }

        public ChannelInfo GetChannelInfo(int siteNo, string pinName, bool isSiteMarked = false)
        {
            return _Catalog.GetChannelInfo(_SlotNo, siteNo, pinName, isSiteMarked);
        }

        public ChannelInfo GetChannelInfo(int channel, bool isSiteMarked = false)
        {
            return _Catalog.GetChannelInfos(_SlotNo, new[] { channel }, isSiteMarked).FirstOrDefault();
        }

        public List<ChannelInfo> GetChannelInfos(IEnumerable<int> channels, bool isSiteMarked = false)
        {
            return _Catalog.GetChannelInfos(_SlotNo, channels, isSiteMarked);
        }

        public List<ChannelInfo> GetChannelInfos(IEnumerable<int> channels, AllSignalType type, bool isSiteMarked = false)
        {
            return _Catalog.GetChannelInfos(_SlotNo, channels, type, isSiteMarked);
        }

        /// <summary>
        /// AllSignalType.ALL gives the channels of every type, in channel order.
        /// </summary>
        public List<ChannelInfo> GetChannelInfos(AllSignalType type, bool isSiteMarked = false)
        {
            return type == AllSignalType.ALL
                ? _Catalog.GetChannelInfos(_SlotNo).Where(t => t.SiteInfo.IsMarked == isSiteMarked).OrderBy(t => t.No).ToList()
                : _Catalog.GetChannelInfos(_SlotNo, type, isSiteMarked);
        }

        public List<ChannelInfo> GetChannelInfos(string pinName, bool isSiteMarked = false)
        {
            return _Catalog.GetChannelInfos(_SlotNo, new[] { pinName }, isSiteMarked);
        }

        /// <summary>
        /// No names (null, as the system reset passes) give no channels.
        /// </summary>
        public List<ChannelInfo> GetChannelInfos(IEnumerable<string> pinNames, bool includeMarkSite = false)
        {
            if (pinNames == null)
            {
                return new List<ChannelInfo>();
            }
            return _Catalog.GetChannelInfos(_SlotNo, pinNames, includeMarkSite);
        }

        public List<ChannelInfo> GetChannelInfos(IEnumerable<string> pinNames, K7Type k7Type, bool isSiteMarked = false)
        {
            return _Catalog.GetChannelInfos(_SlotNo, pinNames, k7Type, isSiteMarked);
        }

        public List<LoadBoardInfo> GetLoadBoardInfos()
        {
            return _LoadBoardInfos;
        }

        /// <summary>
        /// Sets the site and slot of a channel made outside the catalog (a clone, a dummy) from
        /// its SiteNo and this slot, where they are not set yet.
        /// </summary>
        public void AttachParentIfMissing(ChannelInfo channelInfo)
        {
            if (channelInfo.SiteInfo == null)
            {
                channelInfo.SetParent(GetSiteInfo(channelInfo.SiteNo));
            }
            if (channelInfo.SlotInfo == null)
            {
                channelInfo.SetParent(SlotInfo);
            }
        }
    }
}
