using Ixvotor.Core.Common;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives.Management;

namespace Ixvotor.Core.Primitives.Service;

/// <summary>
/// Represents the supply channel information and its status.
/// </summary>
internal class SupplyChannelInfoStatusData : ChannelInfoStatusDataBase
{
    /// <summary>
    /// Represents the collection of supply channel information.
    /// </summary>
    private IEnumerable<SupplyChannelInfo> _channelInfos;

    /// <summary>
    /// Represents the collection of dps relay information.
    /// </summary>
    private DpsRelayStatus[] _dpsRelayStateArray;

    /// <summary>
    /// Initializes a new instance of the <see cref="SupplyChannelInfoStatusData"/> class.
    /// </summary>
    public SupplyChannelInfoStatusData(IEnumerable<SupplyChannelInfo> channelInfos, DpsRelayStatus[] dpsRelayStateArray)
    {
        _channelInfos = channelInfos;
        _dpsRelayStateArray = dpsRelayStateArray;
    }

    /// <summary>
    /// Provides a string representation of the information, state and mark information of the SupplyChannelInfo.
    /// </summary>
    public override string ToString()
    {
        // A null or empty collection yields an empty string rather than a header with no rows.
        if (_channelInfos == null || !_channelInfos.Any())
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        sb.AppendLine("SupplyChannelInfo Status:");
        sb.AppendLine(SEPARATOR);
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
            var force = FormatDouble(channelInfo.DPSStatusInfo.Force);
            // Clamp limits are printed with their unit appended directly, for example 1.5 and "V"
            // give "1.5V".
            var clampL = FormatDoubleWithUnit(channelInfo.DPSStatusInfo.ClampL, channelInfo.DPSStatusInfo.ClampLUnit);
            var clampH = FormatDoubleWithUnit(channelInfo.DPSStatusInfo.ClampH, channelInfo.DPSStatusInfo.ClampHUnit);
            var siteState = FormatSiteState(channelInfo.SiteInfo.LastSiteState);
            var siteMarkState = FormatSiteMarkState(channelInfo.SiteInfo.IsMarked);
            sb.Append($"{channelInfo.Name,-10}")
                .Append($"{channelInfo.Type.Format(),-10}")
                .Append($"{channelInfo.SiteNo,-10}")
                .Append($"{siteState,-10}")
                .Append($"{channelInfo.No,-10}")
                .Append($"{channelInfo.DPSStatusInfo.DpsMode.Format(),-10}")
                .Append($"{channelInfo.DPSStatusInfo.DpsRange,-13}")
                .Append($"{channelInfo.DPSStatusInfo.VRange,-10}")
                .Append($"{force,-10}")
                .Append($"{clampL,-10}")
                .Append($"{clampH,-10}")
                .Append($"{_dpsRelayStateArray[channelInfo.No - 1].DpsRelayState,-13}")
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
        // NaN and infinities print as "N/A" instead of the runtime's symbols.
        return value.ToString("");
    }

    /// <summary>
    /// Formats a double value for display.
    /// </summary>
    /// <param name="value">The value to format.</param>
    /// <param name="unit">The unit of the value.</param>
    /// <returns>A string representation of the value.</returns>
    private string FormatDoubleWithUnit(double value, string unit)
    {
        // Check for NaN
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            // NaN and infinities print "N/A" without the unit.
            return "N/A";
        }
        return $"{value}{unit}";
    }
}
