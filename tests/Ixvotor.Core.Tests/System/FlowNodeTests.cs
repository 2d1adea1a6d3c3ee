/*
 * Exercises FlowNode, which runs a list of ItemNode callbacks and routes sites between them by the
 * site numbers each callback adds to its pass and fail lists. The tests record which sites are
 * enabled inside each callback, which sites end up failed, and whether site enablement comes back
 * afterwards. A second test checks that an empty list, duplicate node numbers or a last node of
 * the wrong type throw FlowNodeException without leaving sites masked.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Primitives.IxvotorSystem;
using Xunit;

namespace Ixvotor.Core.Tests.SystemJobs
{
    public class FlowNodeTests
    {
        /// <summary>
        /// Fork 1 sends site 1 to node 2 and site 2 to node 3; node 2 (unforked) sends its site on to
        /// node 3; the isolated node 3 fails site 2. Each node runs with only the sites parked at it.
        /// </summary>
        [Fact]
        public void SitesAreRoutedMaskedAndRestored()
        {
            using var bench = new TestBench();
            var sites = Benches.StartSites(bench);
            var seen = new List<int[]>();
            var nodes = new List<ItemNode>
            {
                new ItemNode(1, 2, 3, "Fork", (ctx, pass, fail) =>
                {
                    // Enabled reads LastSiteState, so each entry of seen records the sites the
                    // flow left enabled for that node; this first node sees both started sites.
                    seen.Add(Benches.Enabled(bench));
                    ctx.Relay.SwitchToPPMU(new[] { "IO1" });
                    pass.Add(1);
                    fail.Add(2);
                }),
                new ItemNode(2, true, 3, 3, (ctx, pass, fail) =>
                {
                    seen.Add(Benches.Enabled(bench));
                    pass.Add(1);
                }),
                new ItemNode(3, true, (ctx, pass, fail) =>
                {
                    seen.Add(Benches.Enabled(bench));
                    pass.Add(1);
                    fail.Add(2);
                }),
            };
            // StartSites has already set every site's current and last state to true, as at the
            // start of a flow.
            var flowNode = new FlowNode(bench.Ctx, nodes, sites);

            string trace = flowNode.Start();

            Assert.Equal(new[] { new[] { 1, 2 }, new[] { 1 }, new[] { 1, 2 } }, seen);
            Assert.Equal(new[] { 2 }, flowNode.GetFailSites());
            // After Start, both sites are enabled again, although node 2 ran with site 2 masked
            // and site 2 failed.
            Assert.Equal(new[] { 1, 2 }, Benches.Enabled(bench));
            Assert.Contains("execute nodeName=Fork", trace);
            Assert.Contains("Mark Site=2", trace);
            Assert.Contains("Site=2  SiteNodedNo=3  SiteStatus=False  NowExecuteNodeNo=3", flowNode.GetSiteNodeSiteNoMsg());
            // The relay record starts again after each node; the board keeps what was sent.
            Assert.All(bench.Ctx.RelayStateRecorder.RelayStates, t => Assert.Equal(RelayState.Closed, t));
            Assert.Equal(RelayState.PPMU, bench.Board.Pins[1].Relay);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Theory]
        [InlineData(new int[0], NodeType.IsolatedPoint)]
        [InlineData(new[] { 1, 1 }, NodeType.IsolatedPoint)]
        [InlineData(new[] { 1, 2 }, NodeType.ForkPoint)]
        public void BadNodeListsAreRefused(int[] numbers, NodeType lastType)
        {
            using var bench = new TestBench();
            var sites = Benches.StartSites(bench);
            var nodes = numbers.Select(t => new ItemNode(t, true, null)).ToList();
            // The last node takes the type of the case; with no nodes the null-conditional skips
            // the assignment and the list stays empty.
            nodes.LastOrDefault()?.NodeType = lastType;

            Assert.Throws<FlowNodeException>(() => new FlowNode(bench.Ctx, nodes, sites).Start());
            // Even when Start throws, both sites must come back enabled.
            Assert.Equal(new[] { 1, 2 }, Benches.Enabled(bench));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
