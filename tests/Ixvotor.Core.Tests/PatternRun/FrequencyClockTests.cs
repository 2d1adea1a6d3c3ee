using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives;
using Ixvotor.Core.Primitives.Service;
using Xunit;
using static Ixvotor.Core.Tests.PatternRun.RunBench;

namespace Ixvotor.Core.Tests.PatternRun
{
    /// <summary>
    /// J11 frequency counters after a run, J11b free-running clocks and keep-alive.
    /// </summary>
    public class FrequencyClockTests
    {
        /// <summary>
        /// PAT gives IO1 two rising edges ('1', then H after L); site 2's IO1 stuck low keeps only
        /// the driven one. Edges / (sampling x period) in Hz against 1.5 .. 2.5 Hz: site 2 fails.
        /// </summary>
        [Theory]
        [InlineData("IPattern")]
        [InlineData("IFrequency")]
        public void MeasureFrequency_CountsTheEdgesOfTheLastRun_JudgedAgainstTheLimits(string entry)
        {
            using var bench = Create(fill: c => c.Update(new List<BinningInfo> { TestBench.Numeric(c, "FREQ", 600, "Hz", 1.5f, 2.5f, "IO1") }));
            bench.Board.Dut.StuckAt[2] = false;
            SetLevels(bench.Ctx);
            bench.Ctx.Pattern.Burst(PAT, Pins);

            var sites = entry == "IPattern"
                ? bench.Ctx.Pattern.MeasureFrequency(new[] { "IO1" }, 2, 0.5, true, 600, FrequencyRange.Hz)
                : new FrequencyService(bench.Ctx.Pattern.CommandFactory).Measure(new[] { "IO1" }, 2, 0.5, true, 600);

            Assert.Equal(new[] { (2d, "Hz", true), (1d, "Hz", false) }, sites.OrderBy(t => t.No).Select(t => (t["IO1"].Result, t["IO1"].Unit, t.CurrentSiteState == true)));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Channels are numbered across slots: slot 2 measures its channels 257 and 258 (IO1 of
        /// sites 3 and 4).
        /// </summary>
        [Fact]
        public void MeasureFrequencyByChannel_OnSlot2_TakesItsGlobalChannels()
        {
            using var bench = new TestBench(slots: 2);
            using var slot2 = new FlowRunnerContext(bench.Flow, 2);

            var sites = slot2.Pattern.CommandFactory.ReadCommand.MeasureFrequency(new[] { 257, 258 }, 2, 0.5, false, 600, FrequencyRange.Hz);

            Assert.Equal(new[] { (3, "Hz"), (4, "Hz") }, sites.OrderBy(t => t.No).Select(t => (t.No, t["IO1"].Unit)));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Each start sets the enable bits of IO1 and IO2 (channels 1-4, word 0 of K7 1) in its
        /// register (free-running 0xCD, keep-alive 0xCE); the matching stop clears them.
        /// </summary>
        [Theory]
        [InlineData("ClockGeneration", 0xCD)]
        [InlineData("FreeRunningClock", 0xCD)]
        [InlineData("KeepAlive", 0xCE)]
        [InlineData("ClockGenerationWithoutPeriod", 0xCE)]
        public void ClockStarts_SetThePinsEnableBits_AndStopsClearThem(string entry, int register)
        {
            using var bench = Create();
            var clock = new FreeRunningClockService(bench.Ctx);
            var (start, stop) = Entry(bench.Ctx, clock, entry, 50);
            string key = $"{register:X2}/01/00";

            start();
            Assert.Equal(0x000F, bench.Board.Registers[key]);
            Assert.True(register == 0xCD ? bench.Ctx.FreeRunningStateManager.FreeRunningState[4] : bench.Ctx.FreeRunningStateManager.KeepAliveState[4]);

            stop();
            Assert.Equal(0, bench.Board.Registers[key]);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// A clock needs 12 to 32 cycles of 1 ns in its period (100 ns has 10), and a frequency above 0.
        /// </summary>
        [Theory]
        [InlineData("ClockGeneration", 100, "_50020")]
        [InlineData("FreeRunningClock", 0, "_50034")]
        public void ClockStartRefusesWhatTheClockCannotRun(string entry, double value, string key)
        {
            using var bench = Create();
            var (start, _) = Entry(bench.Ctx, new FreeRunningClockService(bench.Ctx), entry, value);

            Assert.StartsWith(key, Assert.Throws<IxvotorException>(start).Message);
            Assert.DoesNotContain(bench.Board.Registers.Keys, t => t.StartsWith("CD/"));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Start and stop of an entry on IO1 and IO2; <paramref name="value"/> is the period (ns)
        /// or, for the free-running clock, the period the frequency gives.
        /// </summary>
        private static (Action, Action) Entry(FlowRunnerContext ctx, FreeRunningClockService clock, string entry, double value)
        {
            var pattern = ctx.Pattern;
            double frequency = value == 0 ? 0 : 1e9 / value;
            return entry switch
            {
                "ClockGeneration" => (() => pattern.StartClockGeneration(value, Pins), () => pattern.AbortClockGeneration(value, Pins)),
                "FreeRunningClock" => (() => clock.Start(frequency, Pins), () => clock.Stop(frequency, Pins)),
                "KeepAlive" => (() => pattern.StartKeepAlive(Pins), () => pattern.AbortKeepAlive(Pins)),
                _ => (() => pattern.StartClockGeneration(Pins), () => pattern.AbortClockGeneration(Pins)),
            };
        }
    }
}
