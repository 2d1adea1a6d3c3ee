using System.Linq;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Service.Pattern.Read;
using Ixvotor.Core.Tests.Pattern;
using Xunit;
using static Ixvotor.Core.Tests.PatternRun.RunBench;

namespace Ixvotor.Core.Tests.PatternRun
{
    /// <summary>
    /// J9: capture memory after a run, on the default V120Sync (capture window from address 66, the
    /// stand-in's default) and on K7_V3 (V130, window from address 1, set on the stand-in). Lines 1
    /// and 2 of PAT ("LH", "HL" twice) are capture vectors, cycles 1 to 3 as CAP1; site 2's IO1 high
    /// (0.9 V) stays below VOH 1 V. And the pattern RAM read.
    /// </summary>
    public class CaptureTests
    {
        private const string CHILD = "PAT_Child_start_stop";

        [Theory]
        [InlineData("V120Sync", false)]
        [InlineData("V130", false)]
        [InlineData("V130", true)]
        public void DigCap_GivesEachPinsCapturedBitsPerSite_AndClearsTheCaptureMemory(string hardwareVersion, bool betweenLabels)
        {
            using var bench = Create(hardwareVersion, prepare: (c, root) =>
            {
                Capture(c, root, PAT, Vectors, OpCode.CAP1, 1, 2);
                AddChild(c, root, PAT, "start", "stop", 2, new[] { "LH", "HL*2" });
                Capture(c, root, CHILD, new[] { "LH", "HL*2" }, OpCode.CAP1, 0, 1);
            });
            UseWindowOf(bench, hardwareVersion);
            WeakSite2(bench);
            SetLevels(bench.Ctx, 1.0);

            DigCapResult capture;
            if (betweenLabels)
            {
                bench.Ctx.Pattern.Burst(PAT, Pins, "start", "stop");
                capture = bench.Ctx.Pattern.DigCap(PAT, "start", "stop");
            }
            else
            {
                bench.Ctx.Pattern.Burst(PAT, Pins);
                capture = bench.Ctx.Pattern.DigCap(PAT);
            }

            Assert.Equal("011", new string(capture.GetBinaryValue("IO1", 1, OpCode.CAP1)));
            Assert.Equal("000", new string(capture.GetBinaryValue("IO1", 2, OpCode.CAP1)));
            Assert.Equal(4u, capture.GetUIntValue("IO2", 2, OpCode.CAP1));
            Assert.Empty(bench.Board.CaptureLog[0]);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Theory]
        [InlineData("V120Sync")]
        [InlineData("V130")]
        public void CaptureFailedCycle_GivesThePinsCapturedCyclesPerSite(string hardwareVersion)
        {
            using var bench = Create(hardwareVersion, prepare: (c, root) => Capture(c, root, PAT, Vectors, OpCode.CAP1, 1, 2));
            UseWindowOf(bench, hardwareVersion);
            WeakSite2(bench);
            SetLevels(bench.Ctx, 1.0);
            bench.Ctx.Pattern.Burst(PAT, Pins);

#pragma warning disable CS0612
            var captured = bench.Ctx.Pattern.CaptureFailedCycle(PAT, new[] { "IO1" }, OpCode.CAP1);
#pragma warning restore CS0612

            Assert.Equal(new[] { 1, 2 }, captured.Select(t => t.Site));
            Assert.Equal(new[] { "1:0 2:1 3:1", "1:0 2:0 3:0" }, captured.Select(t => string.Join(" ", t.DicCycleValue.Select(c => $"{c.Key}:{c.Value}"))));
            Assert.Empty(bench.Board.CaptureLog[0]);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// V130's tester puts the capture window at address 1, the stand-in's other window.
        /// </summary>
        private static void UseWindowOf(TestBench bench, string hardwareVersion)
        {
            if (hardwareVersion == "V130")
            {
                bench.StandIn.Options.CaptureStartAddress = 1;
            }
        }

        /// <summary>
        /// The RAM rows of a dynamic pattern (its 3 lines from its start address) per K7 that a trim
        /// has cached, as the tester holds them; the other K7s give null.
        /// </summary>
        [Fact]
        public void ReadRAMMemory_GivesTheRamRowsOfEachTrimmedK7()
        {
            using var bench = new TestBench(prepare: (c, root) => CompiledPattern.Add(c, root, "R", 1, Pins, new[] { "10", "HL", "01" }, true));
            bench.Ctx.Pattern.UpdatePatternCache("R", "IO1", 2, 4, 'L');
            bench.Ctx.Pattern.RefreshPatternMemory();

            var rows = bench.Ctx.Pattern.ReadRAMMemory(bench.Ctx, "R");

            Assert.Equal(bench.Board.PatRam[0].Where(t => t.Key < 3).SelectMany(t => t.Value), rows["R_K7U1_1"]);
            Assert.Equal(new[] { "R_K7U2_1", "R_K7U3_1", "R_K7U4_1" }, rows.Where(t => t.Value == null).Select(t => t.Key));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
