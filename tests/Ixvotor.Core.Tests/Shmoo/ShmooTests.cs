using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Shmoo;
using Ixvotor.Core.Primitives.DebugTool;
using Ixvotor.Core.Primitives.Service.Shmoo;
using Ixvotor.Core.Tests.Levels;
using Ixvotor.Core.Tests.Pattern;
using Ixvotor.Core.Tests.PatternRun;
using Newtonsoft.Json.Linq;
using Xunit;
using DatalogFiles = Ixvotor.Core.Primitives.Datalog;

namespace Ixvotor.Core.Tests.Shmoo
{
    /// <summary>
    /// Sweeps on site 1 (VDD on DPS channel 1, the stand-in DUT's supply) of pattern P1: IO1 drives,
    /// IO2 compares what the DUT drives back, so a point passes where the DUT works (VDD &gt;= 1.0 V,
    /// period &gt;= 20 ns). The supply DPS_VDD is forced at the spec VDDSPEC, the timing T1 runs at
    /// the spec TPER, so the sweeps' coefficients are volts and nanoseconds. The error lines read per
    /// pin need the start's background pre-handle, which every flow's end may cancel: these tests
    /// run with the pre-handle tests, alone.
    /// </summary>
    [Collection("PrehandleTests")]
    public class ShmooTests
    {
        private static TestBench Create(DCLevelVersion? dcLevelVersion = null)
        {
            var bench = LevelsBench.Create(fill: c =>
            {
                PatternLoadTests.TwoK7(c);
                c.Configuration.DCLevelVersion = dcLevelVersion ?? c.Configuration.DCLevelVersion;
                c.Update(new List<VariableInfo> { new VariableInfo("VDDSPEC", 1.2), new VariableInfo("TPER", 40), new VariableInfo("VOHCOEF", 1) });
                c.Update(new List<DpsInfo>
                {
                    new DpsInfo { Name = "DPS_VDD", Mode = DpsMode.FVMI, IRange = DpsIRange._60mA, VRange = VRange.Normal, Unit = "V", Force = new Expressionable<double>("$VDDSPEC"), SignalGroup = c.CreateDummySignalGroup(new[] { "VDD" }) },
                    new DpsInfo { Name = "DPS_VCC", Mode = DpsMode.FVMI, IRange = DpsIRange._60mA, VRange = VRange.Normal, Unit = "V", Force = new Expressionable<double>(2), SignalGroup = c.CreateDummySignalGroup(new[] { "VCC" }) }
                });
                var timing = LevelsBench.Timing(c, "T1", 40, 0f, 0.5f);
                timing.Period = new Expressionable<double>("$TPER");
                c.Update(new List<ACTimingInfo> { timing });
                c.Update(new List<DCLevelInfo> { LevelsBench.Level(c, "L1", 1.8, 0, 0.5, 0.2) });
                // What the sequencer sets for a loaded STIL test program.
                c.SetObject(FlowCatalogObject.STIL_FILE_PATH, "P1.stil");
            }, files: root => File.Copy(Path.Combine(AppContext.BaseDirectory, "DebugToolConfig.xml"), Path.Combine(root, "DebugToolConfig.xml")),
                prepare: (c, root) => CompiledPattern.Add(c, root, "P1", 1, LevelsBench.Pins, new[] { "1H", "0L", "1H*3" }));
            bench.Ctx.DPS.Force(new[] { "VDD" }, 1.2, DpsMode.FVMI, DpsIRange._60mA, VRange.Normal);
            bench.Ctx.Pattern.DCLevel.Set("L1");
            bench.Ctx.Pattern.ACTiming.Execute("T1");
            return bench;
        }

        private static ShmooParameters SupplyAgainstPeriod()
        {
            return new ShmooParameters
            {
                Site = 1, PatternNames = { ["P1"] = (0, 10) }, ACTimingNames = { ["T1"] = (0, 10) }, DPSNames = new[] { "DPS_VDD" }, DCLevelName = "L1",
                XType = XType.DPS, XSpecName = "VDDSPEC", XSpecFrom = 0.6, XSpecTo = 1.4, XSpecStep = 4,
                YType = YType.Period, YSpecName = "TPER", YSpecFrom = 10, YSpecTo = 40, YSpecStep = 3, Y_DUT_PinNames = LevelsBench.Pins,
                CellDelay = 0,
            };
        }

        /// <summary>
        /// The grid passes where the DUT works, marks the operating point (1.2 V, 40 ns) with "*",
        /// goes to the raw-text log; the supply is restored to its flow status afterwards and the
        /// points go to the JSON store.
        /// </summary>
        [Fact]
        public void SupplyAgainstPeriodPassesWhereTheDeviceWorks()
        {
            using var bench = Create();
            var shmoo = SupplyAgainstPeriod();

            bench.Ctx.Shmoo.Result(shmoo);

            Assert.Equal(20, shmoo.ShmooToolSliceResult.Count);
            Assert.All(shmoo.ShmooToolSliceResult, t => Assert.Equal(t.XAxis >= 1.0 && t.YAxis >= 20, t.ErrorCount == 0));
            string log = File.ReadAllText(Path.Combine(bench.Ctx.Datalog.GetOutputFolder(), DatalogFiles.RAW_TEXT_FILE));
            Assert.Contains(string.Join(Environment.NewLine, new[]
            {
                "TPER",
                "  40.000       .       .       P       *       P",
                "  30.000       .       .       P       P       P",
                "  20.000       .       .       P       P       P",
                "  10.000       .       .       .       .       .",
                "           0.600   0.800   1.000   1.200   1.400\tVDDSPEC",
            }), log);
            Assert.Equal(1.2, bench.Board.Dps[1].Force, 6);
            Assert.Equal(40, bench.Board.DdsPeriodNs);
            ShmooHandle.SaveShmooInfos(bench.Flow, "grid");
            string saved = Directory.GetFiles(Path.Combine(bench.Root, "Shmoo"), "grid.json", SearchOption.AllDirectories).Single();
            Assert.DoesNotContain("\\", saved);
            Assert.Matches("/x-DPS-[^/]*-y-Period-", saved);
            // The store is shared by every sweep until it is saved: this sweep's points are the last.
            var points = JObject.Parse(File.ReadAllText(saved))["Value"].TakeLast(20).ToList();
            Assert.Equal(9, points.Count(t => (uint)t["Result"] == 0));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Supply against VOH of L1 (coefficients on its 0.5 V) through the TTR factory (V120's
        /// DCLevelVersion): a point passes where the DUT works and its output high (VDD) reaches VOH.
        /// The sweep leaves the last VOH; the caller's PostSetup sets L1 again, which the sweep left as it was.
        /// </summary>
        [Fact]
        public void SupplyAgainstVohPassesWhereTheOutputReachesVoh()
        {
            using var bench = Create(DCLevelVersion.V_1_1_1_2);
            var shmoo = SupplyAgainstPeriod();
            (shmoo.YType, shmoo.YSpecName, shmoo.YSpecFrom, shmoo.YSpecTo, shmoo.YSpecStep) = (YType.VOH, "VOHCOEF", 1.1, 3.1, 2);
            shmoo.PostSetup = () => bench.Ctx.Pattern.DCLevel.Set("L1");

            bench.Ctx.Shmoo.Result(shmoo);

            Assert.Equal(15, shmoo.ShmooToolSliceResult.Count);
            Assert.All(shmoo.ShmooToolSliceResult, t => Assert.Equal(t.XAxis >= 1.0 && t.XAxis >= 0.5 * t.YAxis, t.ErrorCount == 0));
            Assert.Equal(0.5, bench.Board.Pins[3].Voh);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// A token cancelled after the third point stops the sweep before the fourth pattern run.
        /// </summary>
        [Fact]
        public void CancellationStopsTheSweep()
        {
            using var bench = Create();
            var shmoo = SupplyAgainstPeriod();
            using var cancel = new CancellationTokenSource();
            int points = 0;
            shmoo.PostPoint = () =>
            {
                if (++points == 3)
                {
                    cancel.Cancel();
                }
            };
            bench.Board.Commands.Clear();

            Assert.Throws<OperationCanceledException>(() => bench.Ctx.Shmoo.Result(shmoo, false, cancel.Token));

            Assert.Equal(3, points);
            Assert.Equal(3, bench.Board.Commands.Count(t => t.Name == "CONFIG_START_PATTERN"));
            // The supply the sweep changed is restored although the sweep was cancelled.
            Assert.Equal(1.2, bench.Board.Dps[1].Force, 6);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// With pins selected, a failing point is read again per pin; the filter then counts only
        /// the errors of the given pins on the given site.
        /// </summary>
        [Fact]
        public void FilterErrorCountKeepsTheErrorsOfTheGivenPins()
        {
            using var bench = Create();
            var shmoo = SupplyAgainstPeriod();
            shmoo.XSpecFrom = 0.8;
            shmoo.XSpecTo = 1.2;
            shmoo.XSpecStep = 1;
            shmoo.YSpecFrom = 30;
            shmoo.YSpecStep = 1;
            shmoo.SelectPins = LevelsBench.Pins;
            RunBench.WaitCycleIndex(bench, "P1");
            bench.Ctx.Shmoo.Result(shmoo, true);
            var results = shmoo.ShmooToolSliceResult;
            Assert.Equal(new uint[] { 4, 4, 0, 0 }, results.Select(t => t.ErrorCount));

            Assert.All(bench.Ctx.Shmoo.FilterErrorCount(1, new[] { "IO1" }, results), t => Assert.Equal(0u, t.ErrorCount));
            Assert.Equal(new uint[] { 4, 4, 0, 0 }, bench.Ctx.Shmoo.FilterErrorCount(1, new[] { "IO2" }, results).Select(t => t.ErrorCount));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// The compare strobe of IO2 moves by the offsets around Roff at each point (period 40 ns:
        /// 32 steps, the window at 20 ns is step 16); the DUT's outputs are valid the whole cycle,
        /// so every point passes; the timing is reset afterwards.
        /// </summary>
        [Fact]
        public void PinMarginMovesTheCompareStrobeOfThePins()
        {
            using var bench = Create();
            var opens = new List<int>();
            var margin = new PinMarginParameters
            {
                PatternName = "P1", ACTimingName = "T1", Site = 1, PinNames = new[] { "IO2" }, SpecFrom = -10, SpecTo = 10, SpecStep = 4,
                CellDelay = 0, PostPoint = () => opens.Add(bench.Board.Pins[3].CompareOpen),
            };

            bench.Ctx.Shmoo.PinMargin(margin);

            Assert.Equal(new[] { 8, 12, 16, 20, 24 }, opens);
            Assert.Equal(16, bench.Board.Pins[3].CompareOpen);
            string log = File.ReadAllText(Path.Combine(bench.Ctx.Datalog.GetOutputFolder(), DatalogFiles.RAW_TEXT_FILE));
            Assert.Contains("       P       P       *       P       P" + Environment.NewLine + " -10.000  -5.000   0.000   5.000  10.000", log);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// The coarse steps pass from 1.2 V; the continuous rescan between 0.9 V and 1.2 V finds
        /// the device's threshold (1.01 V, the first rescan point at or above 1.0 V).
        /// </summary>
        [Fact]
        public void VMinVMaxRescansTheEdgeOfThePassWindow()
        {
            using var bench = Create();
            var vmin = new VMinVMaxParameters
            {
                PatternName = "P1", ACTimingName = "T1", Site = 1, DPSNames = new[] { "DPS_VDD" }, SpecName = "VDDSPEC",
                SpecFrom = 0.6, SpecTo = 1.5, SpecStep = 3, FloatCoef = 0.01, StepAgain = 8, CellDelay = 0,
            };

            bench.Ctx.Shmoo.VMinVMax(vmin);

            Assert.Equal((1.01, 1.5), (vmin.VMin, vmin.VMax));
            Assert.Equal(13, vmin.DicResult[1].Count);
            Assert.All(vmin.DicResult[1], t => Assert.Equal(t.Key >= 1.0, t.Value == 0));
            string log = File.ReadAllText(Path.Combine(bench.Ctx.Datalog.GetOutputFolder(), DatalogFiles.RAW_TEXT_FILE));
            Assert.Contains("Vmin: 1.01" + Environment.NewLine + "Vmax: 1.5", log);
            Assert.Equal(1.2, bench.Board.Dps[1].Force, 6);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// With two supplies, each is set from its own force and the swept point: VCC does not
        /// change the point that VDD gets, so the window is the one found with VDD alone.
        /// </summary>
        [Fact]
        public void VMinVMaxScalesEverySupplyFromTheCoefficient()
        {
            using var bench = Create();
            var vmin = new VMinVMaxParameters
            {
                PatternName = "P1", ACTimingName = "T1", Site = 1, DPSNames = new[] { "DPS_VCC", "DPS_VDD" }, SpecName = "VDDSPEC",
                SpecFrom = 0.6, SpecTo = 1.5, SpecStep = 3, FloatCoef = 0.01, StepAgain = 8, CellDelay = 0,
            };

            bench.Ctx.Shmoo.VMinVMax(vmin);

            Assert.Equal((1.01, 1.5), (vmin.VMin, vmin.VMax));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// The debug tool checks its inputs against the limits of DebugToolConfig.xml (mV) and
        /// sweeps in mV and ns only while it runs.
        /// </summary>
        [Fact]
        public void DebugToolSweepsInMillivoltsWhileItRuns()
        {
            using var bench = Create();
            var tool = bench.Flow.ShmooDebugTool;
            var data = new ShmooData(bench.Ctx, "P1", "T1", "L1", XType.DPS, YType.Period, null, LevelsBench.Pins, "VDDSPEC", "TPER", null, new[] { "DPS_VDD" });
            tool.EnterDebugTool(DebugToolLauncher.ShmooInterrupt);

            Assert.Equal(new[] { true, false }, tool.CheckShmooParaValues(ShmooMode.DPS, new List<double> { 1000, 14000 }, "DPS_VDD"));
            var points = new ShmooOperation(data).GetResult(800, 1200, 2, 10, 30, 2, 1);
            tool.ExitDebugTool();

            Assert.Equal(9, points.Count);
            Assert.All(points, t => Assert.Equal(t.X >= 1000 && t.Y >= 20, t.Result == 0));
            string log = File.ReadAllText(Path.Combine(bench.Ctx.Datalog.GetOutputFolder(), DatalogFiles.RAW_TEXT_FILE));
            Assert.Contains("XType:DPS \t XBegin:800", log);
            Assert.Contains("YType:Period \t YBegin:10", log);
            Assert.Empty(new ShmooOperation(data).GetResult(800, 1200, 2, 10, 30, 2, 1));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
