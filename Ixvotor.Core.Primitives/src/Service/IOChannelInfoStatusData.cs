using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives.Management;

namespace Ixvotor.Core.Primitives.Service;

/// <summary>
/// Represents the IO Channel information and its status.
/// </summary>
internal class IOChannelInfoStatusData : ChannelInfoStatusDataBase
{
    /// <summary>
    /// Represents the collection of IO Channel information.
    /// </summary>
    private IEnumerable<IOChannelInfo> _channelInfos;

    /// <summary>
    /// Represents the collection of Instrument Relay information.
    /// </summary>
    private RelayStatus[] _instrumentRelayArray;


    /// <summary>
    /// Initializes a new instance of the <see cref="IOChannelInfoStatusData"/> class.
    /// </summary>
    public IOChannelInfoStatusData(IEnumerable<IOChannelInfo> channelInfos, RelayStatus[] instrumentRelayArray)
    {
        _channelInfos = channelInfos;
        _instrumentRelayArray = instrumentRelayArray;
    }

    /// <summary>
    /// Provides a string representation of the information, state and mark information of the IOChannelInfo.
    /// </summary>
    public override string ToString()
    {
        // A null or empty collection yields an empty string rather than a header with no rows.
        if (_channelInfos == null || !_channelInfos.Any())
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        sb.AppendLine("IOChannelInfo Status:");
        sb.AppendLine(SEPARATOR);

        // Table header
        sb.Append($"{"PinName",-10}")
          .Append($"{"Type",-10}")
          .Append($"{"SiteNo",-10}")
          .Append($"{"P/F",-10}")
          .Append($"{"ChNo",-10}")
          .Append($"{"Mode",-10}")
          .Append($"{"Curr_Range",-13}")
          .Append($"{"VRange",-10}")
          .Append($"{"Force",-10}")
          .Append($"{"ClampL",-10}")
          .Append($"{"ClampH",-10}")
          .Append($"{"RelayState",-13}")
          .Append($"{"SiteMarkState",-10}")
          .AppendLine();
        sb.AppendLine(SEPARATOR);

        // Rows are grouped by site, then by channel number within each site.
        foreach (var channelInfo in _channelInfos.OrderBy(t => t.SiteNo).ThenBy(t => t.No))
        {
            // Force and the clamp values are read through PPMUStatusInfo with null-conditionals, so
            // a channel lacking it prints "N/A" for these columns.
            var force = FormatDouble(channelInfo.PPMUStatusInfo?.Force ?? double.NaN);
            var clampL = FormatClamp(channelInfo.PPMUStatusInfo?.LowClampValue);
            var clampH = FormatClamp(channelInfo.PPMUStatusInfo?.HighClampValue);
            var siteState = FormatSiteState(channelInfo.SiteInfo.LastSiteState);
            var siteMarkState = FormatSiteMarkState(channelInfo.SiteInfo.IsMarked);

            // The relay array is indexed by channel number minus one, so channel numbers are taken
            // as 1-based and must not exceed the array length; channel 1 reads element 0.
            sb.Append($"{channelInfo.Name,-10}")
                .Append($"{channelInfo.Type,-10}")
                .Append($"{channelInfo.SiteNo,-10}")
                .Append($"{siteState,-10}")
                .Append($"{channelInfo.No,-10} ")
                .Append($"{channelInfo.PPMUStatusInfo?.PpmuMode.ToString(),-10}")
                .Append($"{channelInfo.PPMUStatusInfo?.PpmuRange.ToString(),-13}")
                .Append($"{channelInfo.PPMUStatusInfo?.VRange.ToString(),-10}")
                .Append($"{force,-10}")
                .Append($"{clampL,-10}")
                .Append($"{clampH,-10}")
                .Append($"{_instrumentRelayArray[channelInfo.No - 1].RelayState,-13}")
                .Append($"{siteMarkState,-10}")
                .AppendLine();
        }

        sb.AppendLine(SEPARATOR);
        return sb.ToString();
    }

    /// <summary>
    /// Formats a double value for display.
    /// </summary>
    /// <param name="value">The value to format.</param>
    /// <returns>A string representation of the value.</returns>
    private string FormatDouble(double value)
    {
        // Check for NaN
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            return "N/A";
        }
        return value.ToString();
    }

    /// <summary>
    /// Formats a clamp value for display.
    /// </summary>
    /// <param name="clamp">The clamp value to format.</param>
    /// <returns>A string representation of the clamp value or "N/A" if the clamp value is null or empty.</returns>
    private string FormatClamp(string? clamp)
    {
        // Clamp values arrive as preformatted strings; null or empty prints "N/A".
        if (string.IsNullOrEmpty(clamp))
        {
            return "N/A";
        }
        return clamp;
    }
}
