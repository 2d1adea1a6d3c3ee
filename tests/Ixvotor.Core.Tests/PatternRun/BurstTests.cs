using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Primitives.IxvotorSystem;
using Xunit;
using static Ixvotor.Core.Tests.PatternRun.RunBench;

namespace Ixvotor.Core.Tests.PatternRun
{
    /// <summary>
    /// J8: IPattern.Burst and its parts over the stand-in's DUT. The error lines need the start's
    /// background pre-handle, which every flow's end may cancel: these tests run with the
    /// pre-handle tests, alone.
    /// </summary>
    [Collection("PrehandleTests")]
    public class BurstTests
    {
        /// <summary>
        /// VOH 0.8 V passes both sites; VOH 1 V fails site 2's weak IO1 on line 5; VDD below 1 V
        /// or a 10 ns period stops the DUT, whose floating outputs fail every H (lines 4 and 5).
        /// </summary>
        [Theory]
        [InlineData(0.8, 1.2, 100, new int[0], "")]
        [InlineData(1.0, 1.2, 100, new[] { 2 }, "2:IO1:5")]
        [InlineData(0.8, 0.8, 100, new[] { 1, 2 }, "1:IO1:5 1:IO2:4 2:IO1:5 2:IO2:4")]
        [InlineData(0.8, 1.2, 10, new[] { 1, 2 }, "1:IO1:5 1:IO2:4 2:IO1:5 2:IO2:4")]
        public void Burst_PassesAndFailsSitesByLevelsSupplyAndTiming_WithTheFailingLines(double voh, double vdd, double period, int[] failSites, string lines)
        {
            using var bench = Create();
            WeakSite2(bench);
            SetLevels(bench.Ctx, voh, vdd, period);
            WaitCycleIndex(bench);
            bench.Board.Commands.Clear();

            var result = bench.Ctx.Pattern.Burst(PAT, Pins, 3);

            Assert.Equal(failSites.Length == 0, result.PatternResult);
            Assert.Equal(failSites, result.FailSites);
            Assert.Equal(new[] { 1, 2 }.Except(failSites), result.PassSites);
            Assert.Equal(lines, string.Join(" ", result.ReadErrorMsgs.Select(t => $"{t.ChannelInfo.SiteNo}:{t.ChannelInfo.Name}:{t.Errorline}").Distinct().OrderBy(t => t)));
            Assert.Equal(new[] { "PAT_CLEAR_ERROR", "BAG" }, bench.Board.Commands.Select(t => t.Name).Distinct().Take(2));
            Assert.Equal(new[] { 1, 2 }.Select(t => !failSites.Contains(t)), bench.Ctx.ChannelMapProvider.GetAllSiteInfos().OrderBy(t => t.No).Select(t => t.CurrentSiteState == true));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Start only: the stand-in runs the pattern, nothing waits for it or reads its results.
        /// </summary>
        [Theory]
        [InlineData("Burst")]
        [InlineData("StartPattern")]
        [InlineData("TrimPatternCode")]
        public void StartOnlyEntries_RunThePatternWithoutWaitingOrReading(string entry)
        {
            using var bench = Create();
            SetLevels(bench.Ctx);
            bench.Board.Commands.Clear();

            switch (entry)
            {
                case "Burst": bench.Ctx.Pattern.Burst(PAT, false); break;
                case "StartPattern": bench.Ctx.Pattern.StartPattern(PAT); break;
                default: Assert.Single(TrimPatternCode.StartPattern(PAT, bench.Ctx)); break;
            }

            Assert.Equal((PAT, 5), (bench.Board.LastPattern.Name, bench.Board.LastRunCycles));
            Assert.DoesNotContain(bench.Board.Commands, t => t.Name == "REG_READ" || t.Name == "CHECK_BUSY" || t.Name.StartsWith("READ_"));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void BurstForPins_ReturnsPassPerSite()
        {
            using var bench = Create();
            WeakSite2(bench);
            SetLevels(bench.Ctx, 1.0);

            var pass = bench.Ctx.Pattern.Burst(PAT, Pins.ToList());

            Assert.Equal(new Dictionary<int, bool> { [1] = true, [2] = false }, pass);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Between two labels the child pattern the compiler split off runs (#2: "HL" twice, where
        /// site 2 fails); a label the pattern lacks throws before anything runs.
        /// </summary>
        [Theory]
        [InlineData("start", null)]
        [InlineData("nowhere", "未找到子pattern 开始label:nowhere")]
        public void BurstBetweenLabels_RunsTheChildPattern(string startLabel, string error)
        {
            using var bench = Create(prepare: (c, root) => AddChild(c, root, PAT, "start", "stop", 2, new[] { "HL*2" }));
            WeakSite2(bench);
            SetLevels(bench.Ctx, 1.0);
            bench.Board.Commands.Clear();

            Func<Ixvotor.Core.Model.Pattern.Result> burst = () => bench.Ctx.Pattern.Burst(PAT, Pins, startLabel, "stop");

            if (error != null)
            {
                Assert.Equal(error, Assert.Throws<Exception>(burst).Message);
                Assert.Empty(bench.Board.Commands);
                return;
            }
            var result = burst();
            Assert.Equal(("PAT_Child_start_stop", 2), (result.PatternName, bench.Board.LastRunCycles));
            Assert.Equal(new[] { 2 }, result.FailSites);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// The steps of a burst by hand: start, wait, read one pin's result under a binning (site 2
        /// fails); the error memory cleared by ClearError (counts only) and
        /// ClearAllError (the logs too) then reads pass.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StartCheckAndGetPatternResult_ThenClearedMemoryReadsPass(bool all)
        {
            using var bench = Create(fill: c => c.Update(new List<BinningInfo> { Functional(c, "FUNC", 500, "IO1") }));
            WeakSite2(bench);
            SetLevels(bench.Ctx, 1.0);

            bench.Ctx.Pattern.StartPattern(PAT);
#pragma warning disable CS0612
            PatternStatus.CheckPatternStatus(bench.Ctx);
            var result = bench.Ctx.Pattern.GetPatternResult(PAT, "IO1", 500, 1);
            Assert.Equal(new[] { 2 }, result.FailSites);
            Assert.Equal(500u, result.BinningInfo.TestNo);
            Assert.False(bench.Ctx.ChannelMapProvider.GetSiteInfo(2).CurrentSiteState);

            if (all)
            {
                ClearAllError.ClearErrorMemory(bench.Ctx);
            }
            else
            {
                ClearError.ClearErrorMemory(bench.Ctx);
            }
#pragma warning restore CS0612

            Assert.Equal(0u, bench.Board.ErrorCount[0]);
            Assert.Equal(all, bench.Board.ErrorLog[0].Count == 0);
            Assert.True(bench.Ctx.Pattern.GetPatternResult(PAT, "IO1", 500, 1, false).PatternResult);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// From K7_V3 (V130) the wait is one check-busy of ceil(ceil(cycles x period) x gain) ms,
        /// 100001 cycles of 100 ns here: with a gain of 0.5 the run outlasts it and _10110 is thrown.
        /// </summary>
        [Theory]
        [InlineData(1.0, 11, null)]
        [InlineData(0.5, 6, "_10110")]
        public void CheckBusyTimeoutFollowsCyclesAndPeriod_ABusyTesterPastItThrows(double gain, int ms, string error)
        {
            using var bench = Create("V130", c => c.Configuration.CheckBusyTimeGain = gain,
                (c, root) => Pattern.CompiledPattern.Add(c, root, "LONG", 2, Pins, new[] { "10", "01*100000" }));
            SetLevels(bench.Ctx);

            var burst = Record.Exception(() => bench.Ctx.Pattern.Burst("LONG", Pins));

            var check = bench.Board.Commands.Single(t => t.Name == "CHECK_BUSY").Bytes;
            Assert.Equal(ms, check[2] << 24 | check[3] << 16 | check[4] << 8 | check[5]);
            Assert.Equal(error, (burst as IxvotorException)?.Message.Split(':')[0]);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// With StopOnFail a site failed once stays in the fail sites of later bursts that pass it,
        /// and its supplies are marked (relay ISMARK); without it the site passes again.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StopOnFail_KeepsAFailedSiteFailedAndMarksItsSupplies(bool stopOnFail)
        {
            using var bench = Create(fill: c => c.Configuration.StopOnFail = stopOnFail);
            WeakSite2(bench);
            SetLevels(bench.Ctx, 1.0);
            bench.Ctx.Pattern.Burst(PAT, Pins);

            bench.Ctx.Pattern.DCLevel.Set(Pins, 1.2, 0, 0.8, 0.4);
            var result = bench.Ctx.Pattern.Burst(PAT, Pins);

            Assert.Equal(stopOnFail ? new[] { 2 } : new int[0], result.FailSites);
            Assert.Equal(stopOnFail, new[] { 2, 4 }.All(t => bench.Board.Dps[t].Relay == DpsRelayState.ISMARK));
            Assert.Empty(bench.StandIn.Errors);
        }

        private static BinningInfo Functional(Ixvotor.Core.Model.FlowCatalog catalog, string name, uint testNo, params string[] pins)
        {
            var binning = TestBench.Numeric(catalog, name, testNo, "", 0, 0, pins);
            binning.Type = BinningType.Functional;
            return binning;
        }
    }
}
