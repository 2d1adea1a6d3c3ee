/*
 * Extension helper that picks the first channel whose site is not marked.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixvotor.Core.Model
{
    public static class ExtensionChannelMapMethods
    {
        public static ChannelMap.ChannelInfo GetFirstUnmarkedChannelInfo(this IEnumerable<ChannelMap.ChannelInfo> channelInfos)
        {
            // Null when the input is empty or every channel's site is marked.
            return channelInfos.FirstOrDefault(t => !t.SiteInfo.IsMarked);
        }
    }
}
