/*
 * Tests how the catalog turns ChannelDataInfo rows into signals, typed channels, sites and slots.
 * A site spread over several slots becomes a CompositeSiteInfo made of PartialSiteInfo parts. The
 * tests also cover the validator's map rules, the lookup queries, site marking and what it leaves
 * out, and the values composite sites and gangs aggregate from their parts. Row comes from
 * ModelTestCatalog. Gang builds a power row whose gang list holds one row per channel. Each test
 * builds its own catalog, so no map or mark carries over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Xunit;
using static Ixvotor.Core.Tests.Model.ModelTestCatalog;

namespace Ixvotor.Core.Tests.Model
{
    public class ChannelMapTests
    {
        /// <summary>
        /// The row keeps the first channel as its own, and the gang list includes that first
        /// channel again.
        /// </summary>
        private static ChannelDataInfo Gang(string signal, int slot, int site, params int[] channels)
        {
            var row = Row(signal, slot, site, channels[0], AllSignalType.Power);
            row.GangChannelDataInfos = channels.Select(c => Row(signal, slot, site, c, AllSignalType.Power)).ToList();
            return row;
        }

        [Fact]
        public void UpdateChannelMapBuildsSignalsChannelsCompositeSitesAndSlots()
        {
            var catalog = new FlowCatalog();
            // Set before the map update. Slot 2 is later bound to TCP2, so its TcpInfo shows this
            // address.
            catalog.GetByName<TcpInfo>("TCP2").Ip = "127.0.0.1";
            // IO1 and io1 merge into one signal, since names are compared without case. The
            // channel class follows the signal type: power gang, UT and SRC_HS rows map to their
            // own classes, and the untyped rows become IOChannelInfo.
            catalog.UpdateChannelMap(new List<ChannelDataInfo>
            {
                Row("IO1", 1, 1, 1), Row("io1", 2, 2, 3), Row("IO2", 2, 1, 7),
                Gang("VDD", 1, 1, 1, 2), Row("UT1", 1, 1, 1, AllSignalType.UT), Row("SRC", 1, 1, 1, AllSignalType.SRC_HS),
            });

            Assert.Equal(new[] { "IO1", "IO2", "VDD", "UT1", "SRC" }, catalog.GetAll<SignalInfo>().Select(t => t.Name));
            // Printed an alias of Power before the mend.
            Assert.Equal("Signal: VDD, Type: Power", catalog.GetAll<SignalInfo>()[2].ToString());
            Assert.Equal(new[] { typeof(IOChannelInfo), typeof(IOChannelInfo), typeof(IOChannelInfo), typeof(SupplyGangChannelInfo), typeof(UTChannelInfo), typeof(AnalogChannelInfo) },
                catalog.GetAll<ChannelInfo>().Select(t => t.GetType()));
            // Site 1 has rows on slots 1 and 2, so it becomes composite. Its slot 2 part is a
            // PartialSiteInfo.
            var site1 = Assert.IsType<CompositeSiteInfo>(catalog.GetSiteInfoByNo(1));
            Assert.Equal(new[] { 1, 2 }, site1.SlotNos.OrderBy(t => t));
            Assert.IsType<PartialSiteInfo>(catalog.GetChannelInfo(2, 1, "IO2").SiteInfo);
            // Failed before the mend: slot 1 answered with site 1's channel 7 on slot 2.
            Assert.Null(catalog.GetChannelInfo(1, 1, "IO2"));
            Assert.Equal(new[] { 1, 2 }, catalog.GetAll<SlotInfo>().Select(t => t.No));
            Assert.Equal("127.0.0.1", catalog.GetSlotInfoByNo(2).TcpInfo.Ip);
            // Updating the map does not add TCP entries, so there are still 16.
            Assert.Equal(16, catalog.GetAll<TcpInfo>().Count);
        }

        // Failed before the mend: the slot was ignored and site 2 (slot 1 only) came back for slot 2.
        [Fact]
        public void GetSiteInfoByNoWithSlotGivesTheSitePartOnThatSlot()
        {
            var catalog = new FlowCatalog();
            // Site 1 spans slots 1 and 2, while site 2 is only on slot 1. The calls below take the
            // slot first and the site second.
            catalog.UpdateChannelMap(new List<ChannelDataInfo> { Row("A", 1, 1, 1), Row("A", 2, 1, 1), Row("A", 1, 2, 2) });

            // Site 2 has nothing on slot 2. On slot 1 it is the whole site, and site 1 on slot 2
            // is just its slot 2 part.
            Assert.Null(catalog.GetSiteInfoByNo(2, 2));
            Assert.Same(catalog.GetSiteInfoByNo(2), catalog.GetSiteInfoByNo(1, 2));
            Assert.Equal(new[] { 2 }, catalog.GetSiteInfoByNo(2, 1).SlotNos);
        }

        // The allSites row failed before the mend: its message gave the channel number as the signal.
        [Theory]
        [InlineData("valid", null)]
        [InlineData("name", "The signal name 'A' is duplicated")]
        [InlineData("channel", "'B' and 'A' channelNo = 2 are duplicated")]
        [InlineData("perSite", "channels must not be duplicated, duplicated ChannelNo = 1")]
        [InlineData("allSites", "must be identical, Signal = A SlotNo =1")]
        [InlineData("notShared", "must have at least one channel that is duplicated")]
        [InlineData("threeShare", "cannot exceed 2")]
        [InlineData("overlap", "cannot be shared again")]
        [InlineData("gangSize", "the number of channels in each site must be the same")]
        [InlineData("gangGap", "DPS Gang channels are not continuous")]
        [InlineData("gangMax", "max channel number cannot exceed 32")]
        [InlineData("gangReuse", "Duplicated DPS Gang channels are not allowed: [2]")]
        public void ValidatorAppliesTheMapRules(string map, string error)
        {
            const ChannelShareMode multi = ChannelShareMode.Multi_Sites;
            // "valid" has A on a separate channel per site, B sharing channel 3 across two sites
            // in Multi_Sites mode, and gangs 1–2 and 3–4. Each other map breaks one rule. For
            // example, gangSize has 2 channels on site 1 against 3 on site 2, gangMax reaches
            // channel 33, and gangReuse puts W on channel 2 inside the 1–2 gang.
            var rows = map switch
            {
                "valid" => new[] { Row("A", 1, 1, 1), Row("A", 1, 2, 2), Row("B", 1, 1, 3, mode: multi), Row("B", 1, 2, 3, mode: multi), Gang("V", 1, 1, 1, 2), Gang("V", 1, 2, 3, 4) },
                "name" => new[] { Row("A", 1, 1, 1), Row("A", 1, 2, 2), Row("A", 1, 1, 3), Row("A", 1, 2, 4) },
                "channel" => new[] { Row("A", 1, 1, 1), Row("A", 1, 2, 2), Row("B", 1, 1, 2), Row("B", 1, 2, 3) },
                "perSite" => new[] { Row("A", 1, 1, 1), Row("A", 1, 2, 1) },
                "allSites" => new[] { Row("A", 1, 1, 1, mode: ChannelShareMode.All_Sites), Row("A", 1, 2, 2, mode: ChannelShareMode.All_Sites) },
                "notShared" => new[] { Row("A", 1, 1, 1, mode: multi), Row("A", 1, 2, 2, mode: multi) },
                "threeShare" => new[] { Row("A", 1, 1, 1, mode: multi), Row("A", 1, 2, 1, mode: multi), Row("A", 1, 3, 1, mode: multi) },
                "overlap" => new[] { Row("A", 1, 1, 1, mode: multi), Row("A", 1, 2, 1, mode: multi), Row("A", 1, 3, 2, mode: multi),
                                     Row("B", 1, 1, 5, mode: multi), Row("B", 1, 2, 6, mode: multi), Row("B", 1, 3, 6, mode: multi) },
                "gangSize" => new[] { Gang("V", 1, 1, 1, 2), Gang("V", 1, 2, 3, 4, 5) },
                "gangGap" => new[] { Gang("V", 1, 1, 1, 3), Gang("V", 1, 2, 5, 7) },
                "gangMax" => new[] { Gang("V", 1, 1, 32, 33), Gang("V", 1, 2, 30, 31) },
                _ => new[] { Gang("V", 1, 1, 1, 2), Gang("V", 1, 2, 3, 4), Row("W", 1, 1, 2, AllSignalType.Power), Row("W", 1, 2, 5, AllSignalType.Power) },
            };
            var catalog = new FlowCatalog();
            // BuildChannelInfos builds channels from the rows without storing a map, so the
            // validator can be run on them alone.
            var channels = catalog.BuildChannelInfos(rows.ToList());

            if (error == null)
            {
                Assert.True(catalog.Validator.Valid(channels, out _));
                return;
            }
            // Each breaking case throws IxvotorException from Valid and does not return false. The
            // message is matched by substring.
            var exception = Assert.Throws<IxvotorException>(() => catalog.Validator.Valid(channels, out _));
            Assert.Contains(error, exception.Message);
        }

        [Fact]
        public void QueriesFindChannelsSitesSlotsAndGroups()
        {
            var catalog = TwoSites();
            catalog.UpdateChannelMap(new List<ChannelDataInfo>
            {
                Row("IO1", 1, 1, 1), Row("IO1", 1, 2, 65), Row("VDD", 1, 1, 1, AllSignalType.Power), Row("VDD", 1, 2, 2, AllSignalType.Power),
                Row("CLK", 1, 1, 5, mode: ChannelShareMode.All_Sites), Row("CLK", 1, 2, 5, mode: ChannelShareMode.All_Sites),
            });
            // Group G holds every signal but IO1, that is VDD and CLK.
            catalog.Add(new SignalGroupInfo("G", SignalGroupType.Normal).ResetSignals(catalog.GetAll<SignalInfo>().Where(t => t.Name != "IO1")));
            catalog.BuildQuery();

            // Arguments are slot, site and signal. The name match ignores case, and site 2's IO1
            // is on channel 65.
            Assert.Equal(65, catalog.GetChannelInfo(1, 2, "io1").No);
            // Channel numbers are matched across signal types: 2 finds VDD and 65 finds IO1.
            Assert.Equal(new[] { "VDD", "IO1" }, catalog.GetChannelInfos(1, new[] { 2, 65 }).Select(t => t.Name));
            Assert.Equal(new[] { "VDD" }, catalog.GetChannelInfos(1, new[] { 2, 65 }, AllSignalType.Power).Select(t => t.Name));
            Assert.Equal(new[] { 65 }, catalog.GetChannelInfos(1, new[] { "IO1" }, K7Type.U2).Select(t => t.No));
            // CLK is mapped to channel 5 on both sites in All_Sites mode, so channel 5 yields
            // sites 1 and 2, and its group holds two channels.
            Assert.Equal(new[] { 1, 2 }, catalog.GetSiteInfosByChannel(1, 5, AllSignalType.IO).Select(t => t.No));
            Assert.Equal(2, catalog.GetGroupedChannelInfos(1, AllSignalType.IO).Single(t => t.Key == 5).Count());
            // The maximum channel number is taken per signal type: 65 for IO and 2 for Power.
            Assert.Equal((2, 65, 2), (catalog.GetMaxSite(), catalog.GetMaxChannelNo(1, AllSignalType.IO), catalog.GetMaxChannelNo(1, AllSignalType.Power)));
            // An unknown slot gives an empty channel list, but GetSlotInfoByNo throws for it.
            Assert.Empty(catalog.GetChannelInfos(3));
            Assert.Throws<IxvotorException>(() => catalog.GetSlotInfoByNo(3));

            // G and IO1 resolve, and only NOPE is reported as missing.
            Assert.True(catalog.TryGetNotExitPin(new[] { "G", "IO1", "NOPE" }, out var missing));
            Assert.Equal(new[] { "NOPE" }, missing);
            // G expands to its members and " NULL " adds nothing. The pins come out as IO1, VDD,
            // CLK, the order of the map rather than of the arguments.
            Assert.Equal(new[] { "IO1", "VDD", "CLK" }, catalog.CreateDummySignalGroup(new[] { "G", " NULL ", "IO1" }).AllPins.Select(t => t.Name));
            Assert.Equal(new[] { "IO1", "CLK" }, catalog.CreateDummySignalGroup(new[] { "All" }, AllSignalType.IO).AllPins.Select(t => t.Name));
            // Asking for VDD with an IO filter throws rather than returning an empty group.
            Assert.Throws<KeyNotFoundException>(() => catalog.CreateDummySignalGroup(new[] { "VDD" }, AllSignalType.IO));
        }

        [Fact]
        public void MarkedSitesDropOutOfQueriesAndKeepTheirResults()
        {
            var catalog = TwoSites();
            // Site 9 is not in the map and is accepted without error. Site 1 gets x = 3, y = 4.
            catalog.MappingSite(new Dictionary<int, (short x, short y)> { [1] = (3, 4), [9] = (0, 0) });
            // Site 2, marked false, drops out of queries. It is still reachable by passing
            // isSiteMarked: true.
            catalog.MarkSite(new Dictionary<int, bool> { [1] = true, [2] = false });

            Assert.Null(catalog.GetChannelInfo(1, 2, "IO1"));
            Assert.Equal(2, catalog.GetChannelInfo(1, 2, "IO1", isSiteMarked: true).No);
            Assert.Equal(new[] { 1 }, catalog.GetAvailableSiteInfos().Select(t => t.No));
            Assert.Equal(new[] { 1 }, catalog.GetAvailableSlotAndSites().AvailableSiteNos);
            Assert.Equal((short)3, catalog.GetSiteXYMap()[1].x);

            var site1 = catalog.GetSiteInfoByNo(1);
            var pass = catalog.GetDefaultPassSoftBin();
            site1.SiteTestInfo.Set(pass, SiteBinStatus.Pass, 100);
            Assert.True(site1.SiteTestInfo.IsMatch(pass));
            // The latest results are copied before SetAllSiteWithNotTestBinMap resets site 1 to
            // NotSet with the default soft fail bin. So the copy keeps test 100, and holds only
            // site 1's entry.
            catalog.RefreshLatestSiteTestResult();
            catalog.SetAllSiteWithNotTestBinMap();
            Assert.Equal((SiteBinStatus.NotSet, "DEFAULT_SOFT_FAIL_BIN"), (site1.SiteTestInfo.Status, site1.SiteTestInfo.SoftBinName));
            Assert.Equal(100u, catalog.GetLatestSiteTestResult().Single().TestNo);

            // ResetMarkSite brings site 2 back, so slot 1 lists both sites again.
            catalog.ResetMarkSite();
            Assert.Equal(2, catalog.GetSiteInfosBySlotNo(1).Count);
        }

        [Fact]
        public void CompositeSiteStateAndGangResultsAggregateTheirParts()
        {
            var catalog = new FlowCatalog();
            // Site 1 spans slots 1 and 2, so its parts are reached through Composite by slot
            // number.
            catalog.UpdateChannelMap(new List<ChannelDataInfo> { Row("A", 1, 1, 1), Row("A", 2, 1, 1), Gang("V", 1, 1, 3, 4) });
            var site = catalog.GetSiteInfoByNo(1);

            site.Composite[2].CurrentSiteState = true;
            Assert.True(site.CurrentSiteState);
            // The composite's state turns false as soon as one part is false, even with the other
            // part true.
            site.Composite[1].CurrentSiteState = false;
            Assert.False(site.CurrentSiteState);

            var gang = (SupplyGangChannelInfo)catalog.GetChannelInfo(1, 1, "V");
            gang.SupplyGangChannelInfos[0].SetResult(0.25);
            gang.SupplyGangChannelInfos[1].SetResult(0.5);
            // SetGangValue sets Result to the sum of the member results: 0.25 + 0.5 = 0.75.
            gang.SetGangValue();
            Assert.Equal(0.75, gang.Result);
        }
    }
}
