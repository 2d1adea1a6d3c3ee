/*
 * Exercises the PPMU paths of a TestBench: trigger measurement driven by a pattern run on the
 * simulated board, the analog signal generator with its digitiser and analysis, and the internal
 * service's force to one site and pin. Trigger tests force, arm with Setting, run a parsed
 * pattern, then collect one group of results per trigger, and the list of ranges must match the
 * trigger count. The analog test starts the generator, pulls the capture in chunks until it ends,
 * analyses it and then stops the generator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Primitives.Service.Internal;
using Ixvotor.Stubs.TesterStandIn;
using Xunit;

namespace Ixvotor.Core.Tests.DpsPpmu
{
    /// <summary>
    /// J5, J6, J24: PPMU trigger measure, signal generator and digitiser, IInternal force.
    /// </summary>
    public class PpmuTriggerAnalogTests
    {
        [Theory]
        [InlineData(2, null)]
        [InlineData(3, "_20007")]
        public void TriggerMeasureGivesOneGroupPerTriggerOfThePattern(int rangeCount, string error)
        {
            using var bench = new TestBench();
            var errors = new List<string>();

            bench.Ctx.PPMU.Force(new[] { "IO1" }, 1.0, PpmuMode.FVMI, PpmuIRange._20uA, VRange.Normal);
            // Arms IO1's channels for triggering before the pattern runs; the board records them
            // as TriggerChannels.
            bench.Ctx.PPMU.Trigger.Setting(new[] { "IO1" }, 4, 10);
            // The device side: a pattern whose two T vectors each take a trigger measurement.
            bench.Board.Run(PatternProgram.Parse("PATTERN 1 trig\nPINS 1 2\nT XX\nV XX\nT XX\nEND", errors).Single());
            // One mode and range per trigger: two match the pattern's two T vectors, and three are
            // refused with _20007.
            var ranges = Enumerable.Repeat(new TriggerModeRange(PpmuMode.FVMI, PpmuIRange._20uA, VRange.Normal), rangeCount).ToList();

            if (error != null)
            {
                Assert.StartsWith(error, Assert.Throws<IxvotorException>(() => bench.Ctx.PPMU.Trigger.Measure(new[] { "IO1" }, ranges)).Message);
                return;
            }
            var groups = bench.Ctx.PPMU.Trigger.Measure(new[] { "IO1" }, ranges);

            Assert.Equal(new[] { 1, 2 }, bench.Board.TriggerChannels);
            Assert.Equal(2, groups.Count);
            // 1 V into the 100 kOhm pin: 10 uA on both sites in both groups.
            Assert.All(groups.SelectMany(t => t), t => Assert.Equal(1e-5, t.Result, 1e-8));
            Assert.Empty(errors);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void FimvOffsetTriggerMeasureWithoutAnIRTableKeepsTheResults()
        {
            using var bench = new TestBench();

            // Forcing 10 uA in FIMV gives a voltage reading per trigger instead of a current.
            bench.Ctx.PPMU.Force(new[] { "IO1" }, 1e-5, PpmuMode.FIMV, PpmuIRange._20uA, VRange.Normal);
            bench.Ctx.PPMU.Trigger.Setting(new[] { "IO1" }, 4, 10);
            bench.Board.Run(PatternProgram.Parse("PATTERN 1 trig\nPINS 1 2\nT XX\nV XX\nT XX\nEND", new List<string>()).Single());
            var ranges = Enumerable.Repeat(new TriggerModeRange(PpmuMode.FIMV, PpmuIRange._20uA, VRange.Normal, 1e-5), 2).ToList();

            var groups = bench.Ctx.PPMU.Trigger.Measure_FIMV_Offset(new[] { "IO1" }, new[] { "IO2" }, ranges, true);

            // 10 uA into the 100 kOhm pin: 1 V; no IR table, so no correction.
            Assert.All(groups.SelectMany(t => t), t => Assert.Equal(1.0, t.Result, 1e-3));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void SignalGeneratorIsDigitisedAndAnalysed()
        {
            using var bench = new TestBench();
            var analog = bench.Ctx.PPMU.Analog;

            // A 1000 Hz sine with amplitude 2.0 peak to peak around 0.5 V over two periods; the
            // return is the computed waveform.
            var expected = analog.StartSignalGenerator(1, SignalType.Sine, 1000, 2.0, 0.5, 0.5, 2);
            // Read now, while the generator is still on, to prove it started.
            bool generating = bench.Board.Ppmu[1].GeneratorOn;
            // Digitises 1000 points 8 us apart on channel 1.
            var pulling = analog.ExecuteFigureSignalCollection(1, 1000, 8);
            var points = new List<Point>();
            // Pull hands back up to 100 points at a time and returns null once the capture is
            // done.
            for (var part = pulling.Pull(100); part != null; part = pulling.Pull(100))
            {
                points.AddRange(part);
            }
            var result = analog.GetAnalogAnalyzeResult(points);
            // The capture releases the analog state just after its last group.
            Assert.True(SpinWait.SpinUntil(() => { analog.StopSignalGenerator(1); return !bench.Board.Ppmu[1].GeneratorOn; }, 5000));

            // Computed at 4 us: 250 points a period; peaks at offset +- amplitude / 2.
            Assert.Equal(500, expected.Count);
            Assert.Equal(1.5, expected.Max(t => t.Y), 3);
            Assert.True(generating);
            // Digitised every 8 us in millivolts, point i at i x 8 us.
            Assert.Equal(1000, points.Count);
            Assert.Equal(0.008, points.Last().X, 9);
            // Each sample matches a 1 V peak sine around 0.5 V, so the digitiser's timestamps line
            // up with the generator's phase.
            Assert.All(points, t => Assert.Equal(0.5 + System.Math.Sin(2 * System.Math.PI * 1000 * t.X), t.Y, 3));
            // Analysis recovers the 1000 Hz frequency and reports the amplitude peak to peak, 2.0
            // V.
            Assert.Equal(1000, result.Frequency, 0);
            Assert.Equal(2.0, result.Amplitude, 1);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void SignalGeneratorBelowTheForceRangeIsRefused()
        {
            using var bench = new TestBench();

            // Force range [-8, 13]: the upper peak -1 is inside, the lower peak -9 is not.
            var expected = bench.Ctx.PPMU.Analog.StartSignalGenerator(1, SignalType.Sine, 1000, 8.0, -5.0, 0.5, 2);

            // Out of range: nothing is computed and the generator never turns on.
            Assert.Empty(expected);
            Assert.False(bench.Board.Ppmu[1].GeneratorOn);
        }

        [Fact]
        public void InternalForceReachesOnlyThePinOfTheSite()
        {
            using var bench = new TestBench();
            // The internal service takes an explicit site and a single pin instead of a pin list.
            var internalService = InternalServiceFactory.Create(bench.Ctx);

            internalService.Force(2, "VCC", 2.5, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            internalService.Force(1, "IO2", 1.5, PpmuMode.FVMV, PpmuIRange._2mA, VRange.Normal);
            int sent = bench.Board.Commands.Count;
            // An unknown pin sends no command and throws nothing, as the command count check below
            // shows.
            internalService.Force(1, "NOPE", 1.0, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);

            // Site 2's VCC is DPS channel 4 and site 1's IO2 is PPMU channel 3; their neighbours
            // stay at zero.
            Assert.Equal((2.5, 0d), (bench.Board.Dps[4].Force, bench.Board.Dps[3].Force));
            Assert.Equal((1.5, 0d), (bench.Board.Ppmu[3].Force, bench.Board.Ppmu[4].Force));
            Assert.Equal(sent, bench.Board.Commands.Count);
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
