using System;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Tests.Model;
using Xunit;

namespace Ixvotor.Core.Tests.SystemJobs
{
    public class SiteManagerTests
    {
        /// <summary>
        /// Site 1 runs alone: site 2 (IO channels 2, 4, 5 and DPS channels 2 and 4) is masked and its
        /// relays marked as the relay version does it, while site 1's supply on DPS channel 5 stays as
        /// its other supplies; site 1 fails inside. After: site 2 is back, and with StopOnFail
        /// (default) site 1 stays failed and its channels are marked.
        /// </summary>
        [Theory]
        [InlineData("RelayVersion=Origin", RelayState.ISMARK, DpsRelayState.ISMARK)]
        [InlineData("RelayVersion=TTR", RelayState.OPEN, DpsRelayState.OPEN)]
        [InlineData("HardwareVersion=V170", RelayState.FPGA, DpsRelayState.ISMARK)]
        public void OnlyTheGivenSitesRunAndStatesAreRestored(string version, RelayState pinMark, DpsRelayState dpsMark)
        {
            using var bench = new TestBench(fill: c =>
            {
                Benches.Configure(c, version);
                Benches.AddRows(c, ModelTestCatalog.Row("IO3", 1, 2, 5), ModelTestCatalog.Row("VEE", 1, 1, 5, AllSignalType.Power));
            });
            var board = bench.Board;
            var sites = Benches.StartSites(bench);
            (int[] Enabled, bool Marked, RelayState Pin, DpsRelayState Dps, RelayState Pin1, DpsRelayState Dps1, DpsRelayState Dps5) seen = default;

            bench.Ctx.System.SiteManager.Start(new[] { 1, 2 }.Take(1), ctx =>
            {
                seen = (Benches.Enabled(bench), sites[1].IsMarked, board.Pins[2].Relay, board.Dps[2].Relay, board.Pins[1].Relay, board.Dps[1].Relay, board.Dps[5].Relay);
                ctx.Judger.UpdateSiteState(new[] { 1 }, null);
            });

            Assert.Equal(new[] { 1 }, seen.Enabled);
            Assert.Equal((true, pinMark, dpsMark, RelayState.FPGA, seen.Dps1), (seen.Marked, seen.Pin, seen.Dps, seen.Pin1, seen.Dps5));
            Assert.Equal((false, false), (sites[0].LastSiteState, sites[0].CurrentSiteState));
            Assert.Equal((true, true, false), (sites[1].LastSiteState, sites[1].CurrentSiteState, sites[1].IsMarked));
            Assert.Equal((pinMark, dpsMark), (board.Pins[3].Relay, board.Dps[3].Relay));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void AMarkedSiteStaysOutWhenGivenAsSiteInfo()
        {
            using var bench = new TestBench();
            var sites = Benches.StartSites(bench);
            // A site marked by the flow: out of the test, its states false.
            sites[0].IsMarked = true;
            sites[0].LastSiteState = sites[0].CurrentSiteState = false;
            int[] enabled = null;

            bench.Ctx.System.SiteManager.Start(sites, ctx => enabled = sites.Where(t => t.LastSiteState == true).Select(t => t.No).ToArray());

            Assert.Equal(new[] { 2 }, enabled);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void AnErrorInsideIsWrapped()
        {
            using var bench = new TestBench();
            var sites = Benches.StartSites(bench);

            var ex = Assert.Throws<IxvotorException>(() => bench.Ctx.System.SiteManager.Start(new[] { 1 }, ctx => throw new InvalidOperationException("boom")));

            Assert.Equal("_70141: boom", ex.Message);
            Assert.False(sites[1].IsMarked);
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
