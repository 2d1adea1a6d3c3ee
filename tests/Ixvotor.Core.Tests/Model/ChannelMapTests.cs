using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Xunit;

namespace Ixvotor.Core.Tests.Model
{
    public class ChannelMapTests
    {
        [Fact]
        public void UpdateConfigAndChannelMapThenQueryChannels()
        {
            FlowCatalog catalog = new FlowCatalog();
            catalog.UpdateConfig(new Dictionary<string, string> { ["HardwareVersion"] = "V160" });
            var rows = new List<ChannelDataInfo>();
            foreach (int site in new[] { 1, 2 })
            {
                rows.Add(new ChannelDataInfo { SignalName = "IO1", SlotNumber = 1, SiteNumber = site, ChannelNumber = site, SignalType = AllSignalType.IO });
                rows.Add(new ChannelDataInfo { SignalName = "VDD", SlotNumber = 1, SiteNumber = site, ChannelNumber = site, SignalType = AllSignalType.Power });
            }
            catalog.UpdateChannelMap(rows);

            Assert.Equal(PpmuVersion.PPMU256, catalog.Configuration.PpmuVersion);
            Assert.Equal(2, catalog.GetChannelInfo(1, 2, "IO1").No);
            Assert.Equal(new[] { 1, 2 }, catalog.GetChannelInfos(1, AllSignalType.Power).Select(c => c.No).OrderBy(n => n));
            Assert.Equal(2, catalog.GetSiteInfosBySlotNo(1).Count);
        }
    }
}
