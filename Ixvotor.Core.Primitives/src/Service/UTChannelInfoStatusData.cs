using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Service;

/// <summary>
/// Represents the UT Channel information and its status.
/// </summary>
internal class UTChannelInfoStatusData : ChannelInfoStatusDataBase
{
    /// <summary>
    /// Represents the collection of UT Channel information.
    /// </summary>
    private readonly IEnumerable<UTChannelInfo> _channelInfos;

    /// <summary>
    /// Initializes a new instance of the <see cref="UTChannelInfoStatusData"/> class.
    /// </summary>
    public UTChannelInfoStatusData(IEnumerable<UTChannelInfo> channelInfos)
    {
        _channelInfos = channelInfos;
    }

    /// <summary>
    /// Provides a string representation of the information, state and mark information of the UTChannelInfo.
    /// </summary>
    public override string ToString()
    {
        // A null or empty collection yields an empty string rather than a header with no rows.
        if (_channelInfos == null || !_channelInfos.Any())
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        // Unlike the other tables, no separator is written between the title and the header.
        sb.AppendLine("UTChannelInfo Status:");

        // Table header
        sb.Append($"{"PinName",-10}")
          .Append($"{"Type",-10}")
          .Append($"{"SiteNo",-10}")
          .Append($"{"P/F",-10}")
          .Append($"{"ChNo",-10}")
          .Append($"{"RelayState",-13}")
          .Append($"{"SiteMarkState",-10}")
          .AppendLine();
        sb.AppendLine(SEPARATOR);

        foreach (var channelInfo in _channelInfos.OrderBy(t => t.SiteNo).ThenBy(t => t.No))
        {
            var name = channelInfo.Name;
            var type = channelInfo.Type;
            var siteNo = channelInfo.SiteNo;
            var siteState = FormatSiteState(channelInfo.SiteInfo.LastSiteState);
            var chNo = channelInfo.No;
            // The relay column comes from the channel's own relay mode, not from a separate relay
            // array.
            var relayState = channelInfo.UTRelayMode.ToString();
            var siteMarkState = FormatSiteMarkState(channelInfo.SiteInfo.IsMarked);
            sb.Append($"{name,-10}")
              .Append($"{type,-10}")
              .Append($"{siteNo,-10}")
              .Append($"{siteState,-10}")
              .Append($"{chNo,-10}")
              .Append($"{relayState,-13}")
              .Append($"{siteMarkState,-10}")
              .AppendLine();
        }

        sb.AppendLine(SEPARATOR);
        return sb.ToString();
    }
}
