/*
 * Checks that every way of judging a measurement against test 100's limits gives the same outcome:
 * site 1 passes with the default pass bins and site 2 fails into SB_FAIL and HB_FAIL. JudgeEntries
 * names one action per route. Each action gets the bench context and the binning looked up by test
 * number. The theory runs each action on a fresh bench and then reads site state, fail sites and
 * bin fields from the channel map's site infos. Two further tests cover how UpdateSiteState treats
 * StopOnFail and how binning by soft bin name picks the hard bin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives;
using Xunit;

namespace Ixvotor.Core.Tests.Logging
{
    public class JudgingTests
    {
        /// <summary>
        /// A bench with the numeric binning IDD: test 100, 0 to 2 mA on VDD, failing into SB_FAIL.
        /// </summary>
        internal static TestBench Bench()
        {
            // The bench's catalog holds only this numeric rule, so GetBinningByTestNo(100) in the
            // theory always finds it.
            return new TestBench(fill: c => c.Update(new List<BinningInfo> { TestBench.Numeric(c, "IDD", 100, "mA", 0f, 2f, "VDD") }));
        }

        /// <summary>
        /// Site 1 measures 1 mA (inside 0..2 mA), site 2 measures 3 mA.
        /// </summary>
        public static IEnumerable<object[]> JudgeEntries()
        {
            // The values are in amperes: 1e-3 is 1 mA, inside 0..2 mA, and 3e-3 is 3 mA, above the
            // 2 mA high limit. Index 0 belongs to site 1 and index 1 to site 2.
            var values = new[] { 1e-3, 3e-3 };
            // Keyed by name so that the entry name can be passed as the assertion message, showing
            // which route failed. The "sites and pins" route has to store the channel results with
            // UpdateChannelResult before it judges by site and pin name. Both bin handler routes
            // first mark site 2 failed and site 1 passed, because Binning reads the site state
            // rather than a value.
            var entries = new Dictionary<string, Action<FlowRunnerContext, BinningInfo>>
            {
                ["channels by test no"] = (ctx, b) => ctx.Judger.JudgeMeasure(values, Vdd(ctx), b.TestNo),
                ["channels by binning"] = (ctx, b) => ctx.Judger.JudgeMeasure(values, Vdd(ctx), b),
                ["sites and pins"] = (ctx, b) => { ctx.Judger.UpdateChannelResult(values, Vdd(ctx)); ctx.Judger.JudgeMeasure(ctx.ChannelMapProvider.GetAllSiteInfos(), new[] { "VDD" }, b); },
                ["one site"] = (ctx, b) => { ctx.Judger.JudgeMeasure(1, values[0], b); ctx.Judger.JudgeMeasure(2, values[1], b); },
                ["pattern result"] = (ctx, b) => ctx.Judger.JudgePat(new Result { PassSites = new[] { 1 }, FailSites = new[] { 2 } }, b.TestNo),
                ["function result"] = (ctx, b) => { ctx.Judger.JudgeFunc(new List<int> { 1 }, true, b); ctx.Judger.JudgeFunc(new List<int> { 2 }, false, b); },
                ["bin handler by test no"] = (ctx, b) => { ctx.Judger.UpdateSiteState(new[] { 2 }, new[] { 1 }); ctx.BinHandler.Binning(new[] { 1, 2 }, b.TestNo); },
                ["bin handler by binning"] = (ctx, b) => { ctx.Judger.UpdateSiteState(new[] { 2 }, new[] { 1 }); ctx.BinHandler.Binning(b); },
            };
            // MemberData needs one object array per case: here the entry name and its action.
            return entries.Select(t => new object[] { t.Key, t.Value });
        }

        private static List<ChannelInfo> Vdd(FlowRunnerContext ctx)
        {
            return ctx.ChannelMapProvider.GetChannelInfos("VDD");
        }

        [Theory]
        [MemberData(nameof(JudgeEntries))]
        public void EachJudgeEntryFailsTheOutOfLimitSiteIntoTheBinningsFailBin(string entry, Action<FlowRunnerContext, BinningInfo> judge)
        {
            // A new bench for each entry, so no site state or bin carries over from an earlier
            // route.
            using var bench = Bench();

            judge(bench.Ctx, bench.Ctx.BinHandler.GetBinningByTestNo(100));

            // Sorting by No makes sites[0] site 1 whatever order the provider returns.
            var sites = bench.Ctx.ChannelMapProvider.GetAllSiteInfos().OrderBy(s => s.No).ToList();
            Assert.True(sites[0].CurrentSiteState, entry);
            Assert.False(sites[1].CurrentSiteState, entry);
            // Only site 2 is listed as failed. IsAllSiteFail stays false because site 1 passed.
            Assert.Equal(new[] { 2 }, bench.Ctx.Judger.GetFailSite());
            Assert.False(bench.Ctx.Judger.IsAllSiteFail());
            // The passing site also records test number 100, not just the failing one.
            Assert.Equal((SiteBinStatus.Pass, "DEFAULT_SOFT_PASS_BIN", "DEFAULT_HARD_PASS_BIN", 100u), Bin(sites[0]));
            Assert.Equal((SiteBinStatus.Fail, "SB_FAIL", "HB_FAIL", 100u), Bin(sites[1]));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Packs the four bin fields into one tuple, so a single Assert.Equal compares them all.
        /// </summary>
        private static (SiteBinStatus, string, string, uint) Bin(SiteInfo site)
        {
            var t = site.SiteTestInfo;
            return (t.Status, t.SoftBinName, t.HardBinName, t.TestNo);
        }

        /// <summary>
        /// A site in both lists fails; with StopOnFail a failed site does not pass again.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void UpdateSiteStatePassesAFailedSiteAgainOnlyWithoutStopOnFail(bool stopOnFail, bool passesAgain)
        {
            using var bench = Bench();
            // Set on the catalog's configuration before any judge call, because UpdateSiteState
            // reads it when it runs.
            bench.Catalog.Configuration.StopOnFail = stopOnFail;

            // The first list holds failing sites and the second passing ones. With both sites in
            // both lists, failure wins and IsAllSiteFail becomes true.
            bench.Ctx.Judger.UpdateSiteState(new[] { 1, 2 }, new[] { 1, 2 });
            bool allFailed = bench.Ctx.Judger.IsAllSiteFail();
            // A null fail list with both sites passing: without StopOnFail the fail list empties,
            // and with it sites 1 and 2 stay failed.
            bench.Ctx.Judger.UpdateSiteState(null, new[] { 1, 2 });

            Assert.True(allFailed);
            Assert.Equal(passesAgain ? new int[0] : new[] { 1, 2 }, bench.Ctx.Judger.GetFailSite());
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void BinningBySoftBinTakesTheCatalogsHardBinAndKeepsTheFirstFailBin()
        {
            using var bench = Bench();

            // Only a soft bin name is given. The handler takes the status and the hard bin from
            // the catalog's entry of that name.
            bench.Ctx.BinHandler.Binning(new[] { 2 }, new SoftBinMapInfo { Name = "SB_FAIL" });
            // Site 2 keeps SB_FAIL with hard bin 2 even though it is named again here with the
            // pass bin. Site 1 gets the pass bin with hard bin 1.
            bench.Ctx.BinHandler.Binning(new[] { 1, 2 }, new SoftBinMapInfo { Name = "DEFAULT_SOFT_PASS_BIN" });

            var sites = bench.Ctx.ChannelMapProvider.GetAllSiteInfos().OrderBy(s => s.No).ToList();
            Assert.Equal((SiteBinStatus.Pass, "DEFAULT_SOFT_PASS_BIN", (ushort)1), (sites[0].SiteTestInfo.Status, sites[0].SiteTestInfo.SoftBinName, sites[0].SiteTestInfo.HardBin));
            Assert.Equal((SiteBinStatus.Fail, "SB_FAIL", (ushort)2), (sites[1].SiteTestInfo.Status, sites[1].SiteTestInfo.SoftBinName, sites[1].SiteTestInfo.HardBin));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
