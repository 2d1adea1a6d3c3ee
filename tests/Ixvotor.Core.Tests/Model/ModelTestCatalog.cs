using System.Collections.Generic;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Tests.Model
{
    /// <summary>
    /// Builds catalogs the way a host fills them: channel rows in, then the queries built.
    /// </summary>
    internal static class ModelTestCatalog
    {
        public static ChannelDataInfo Row(string signal, int slot, int site, int channel,
            AllSignalType type = AllSignalType.IO, ChannelShareMode mode = ChannelShareMode.Per_Site)
        {
            return new ChannelDataInfo { SignalName = signal, SlotNumber = slot, SiteNumber = site, ChannelNumber = channel, SignalType = type, ShareMode = mode };
        }

        /// <summary>
        /// Slot 1 (selected, at 127.0.0.1) with sites 1 and 2; IO1 and VDD on channel = site number.
        /// </summary>
        public static FlowCatalog TwoSites()
        {
            var catalog = new FlowCatalog();
            var tcp = catalog.GetByName<TcpInfo>("TCP1");
            (tcp.Ip, tcp.IsSelect) = ("127.0.0.1", true);
            catalog.UpdateChannelMap(new List<ChannelDataInfo>
            {
                Row("IO1", 1, 1, 1), Row("IO1", 1, 2, 2),
                Row("VDD", 1, 1, 1, AllSignalType.Power), Row("VDD", 1, 2, 2, AllSignalType.Power),
            });
            return catalog;
        }
    }
}
