/*
 * Each test builds its own TestBench, drives PPMU calls through its context, and disposes it at
 * the end of the test. The forced values travel to the board model, which works out each pin's
 * current or voltage from its resistance and returns per-site results. A pin is forced before it
 * is measured, because the reading comes from the mode and value that force left on the board.
 * Assertions then compare those results, the board's recorded commands or per-channel PPMU state,
 * and finally check that the bench recorded no errors.
 */
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Tests.Levels;
using Xunit;

namespace Ixvotor.Core.Tests.DpsPpmu
{
    /// <summary>
    /// J4: PPMU force and every measure purpose on PPMUOriginService (default version) and
    /// PPMU256Service (V160); NonePPMUService (V170) refuses.
    /// </summary>
    public class PpmuTests
    {
        /// <summary>
        /// One 16-bit ADC step across 25 V, about 0.381 mV, used as the tolerance for every voltage
        /// reading.
        /// </summary>
        private const double VOLT_STEP = 25d / 65535;

        /// <summary>
        /// One ADC step of the 20 uA range (sense resistor 50 kOhm).
        /// </summary>
        private const double AMP_STEP_20UA = 5d / 65535 / 100000;

        /// <summary>
        /// IO1 sits on channel 1 for site 1 and channel 2 for site 2, so giving channel 2 its own
        /// resistance makes the two sites read different currents from one force.
        /// </summary>
        [Fact]
        public void ForcedPinReadsItsVoltageAndItsLoadCurrent()
        {
            using var bench = new TestBench();
            // At 50 kOhm, 1 V draws 20 uA, which is still inside the 20 uA range.
            bench.Board.Pins[2].PinOhms = 50000;

            bench.Ctx.Relay.SwitchToPPMU(new[] { "IO1" });
            bench.Ctx.PPMU.Force(new[] { "IO1" }, 1.0, PpmuMode.FVMI, PpmuIRange._20uA, VRange.Normal);
            // Judged against the 5 to 15 uA limits of test 20, so 10 uA passes and 20 uA fails.
            var sites = bench.Ctx.PPMU.Measure(new[] { "IO1" }, true, TestBench.Numeric(bench.Catalog, "IIO1", 20, "uA", 5, 15, "IO1"));
            bench.Ctx.PPMU.Force(new[] { "IO2" }, 2.5, PpmuMode.FVMV, PpmuIRange._20uA, VRange.Normal);
            // Unjudged read of IO2 under test number 21; only the value is checked.
            var volts = bench.Ctx.PPMU.Measure(new[] { "IO2" }, false, 21u);

            // 1 V into 100 kOhm and 50 kOhm: 10 uA passes, 20 uA fails.
            Assert.Equal(1e-5, sites.Single(t => t.No == 1)["IO1"].Result, AMP_STEP_20UA);
            // Tolerance is one ADC step of the 20 uA range, about 0.763 nA.
            Assert.Equal(2e-5, sites.Single(t => t.No == 2)["IO1"].Result, AMP_STEP_20UA);
            Assert.Equal(new bool?[] { true, false }, sites.OrderBy(t => t.No).Select(t => t.CurrentSiteState));
            Assert.All(volts, s => Assert.Equal(2.5, s["IO2"].Result, VOLT_STEP));
            // Channel 4 is IO2 of site 2, so the board kept the last force's mode and value there.
            Assert.Equal((PpmuMode.FVMV, 2.5), (bench.Board.Ppmu[4].Mode, bench.Board.Ppmu[4].Force));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// The two trailing counts send the averaging read; a 1.5 V result means the board's summed
        /// samples were divided back to one reading.
        /// </summary>
        [Fact]
        public void AveragedMeasureDividesTheSums()
        {
            using var bench = new TestBench();

            bench.Ctx.PPMU.Force(new[] { "IO1" }, 1.5, PpmuMode.FVMV, PpmuIRange._2mA, VRange.Normal);
            var sites = bench.Ctx.PPMU.Measure(new[] { "IO1" }, false, null, 8, 5);

            Assert.Equal("PPMU_READ_AVERAGE", bench.Board.Commands.Last().Name);
            Assert.All(sites, s => Assert.Equal(1.5, s["IO1"].Result, VOLT_STEP));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// FIMV pushes a current and reads the voltage, so a clamp limits what a resistive pin can
        /// reach.
        /// </summary>
        [Fact]
        public void ForceWithClampsAndBatchSetTheClamps()
        {
            using var bench = new TestBench();

            bench.Ctx.Relay.SwitchToPPMU(new[] { "IO1" });
            // Clamp strings "3V" and "-1V" arrive on channel 1 as 3.0 and -1.0.
            bench.Ctx.PPMU.Force(new[] { "IO1" }, 5e-5, PpmuMode.FIMV, PpmuIRange._200uA, VRange.Normal, "3V", "-1V");
            var clamped = bench.Ctx.PPMU.Measure(new[] { "IO1" }, false, null);
            // The batch sends nothing until Execute; channel 3 is IO2 of site 1, so it receives
            // the 0.7 V force.
            bench.Ctx.PPMU.CreateBatch().SetPin("IO2").SetMode(PpmuMode.FVMV).SetIRange(PpmuIRange._2mA).SetVRange(VRange.Normal).SetForce(0.7).Execute();

            // 50 uA into 100 kOhm would give 5 V: the 3 V clamp holds it.
            Assert.Equal((3.0, -1.0), (bench.Board.Ppmu[1].VClampHigh, bench.Board.Ppmu[1].VClampLow));
            Assert.All(clamped, s => Assert.Equal(3.0, s["IO1"].Result, VOLT_STEP));
            Assert.Equal(0.7, bench.Board.Ppmu[3].Force);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Without a measure mode the overload reads current, 1 V over 100 kOhm giving 1e-5 A. OS
        /// and pin-to-pin read the forced 1.0 V instead.
        /// </summary>
        [Theory]
        [InlineData(null, 1e-5)]
        [InlineData(PpmuSettingMeasureMode.IO_Leakage_20uA, 1e-5)]
        [InlineData(PpmuSettingMeasureMode.OS, 1.0)]
        [InlineData(PpmuSettingMeasureMode.MIMV_PinToPin, 1.0)]
        public void SettingMeasureForcesWaitsAndReadsByItsMode(PpmuSettingMeasureMode? measureMode, double expected)
        {
            using var bench = new TestBench();

            var sites = measureMode == null
                ? bench.Ctx.PPMU.Measure(new[] { "IO1" }, false, PpmuMode.FVMI, PpmuIRange._20uA, VRange.Normal, 1.0, 100, null)
                : bench.Ctx.PPMU.Measure(new[] { "IO1" }, false, PpmuMode.FVMI, 1.0, PpmuIRange._20uA, VRange.Normal, measureMode.Value, 100, "NA", "NA", null);

            // Only the pin-to-pin mode takes its own command; every other case, the mode-less
            // overload included, ends on the setting measure.
            Assert.Equal(measureMode == PpmuSettingMeasureMode.MIMV_PinToPin ? "PPMU_PIN_TO_PIN_MEASURE" : "PPMU_SETTING_MEASURE", bench.Board.Commands.Last().Name);
            // Tolerance is relative, 0.1 % of the expected value, so it fits both amps and volts.
            Assert.All(sites, s => Assert.Equal(expected, s["IO1"].Result, expected * 1e-3));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// 50 uA into 100 kOhm would reach 5 V, so IO2 reads the 2 V clamp.
        /// </summary>
        [Fact]
        public void SettingMeasureWithClampsReadsTheClampedPin()
        {
            using var bench = new TestBench();

            var sites = bench.Ctx.PPMU.Measure(new[] { "IO2" }, false, PpmuMode.FIMV, 5e-5, PpmuIRange._200uA, VRange.Normal, PpmuSettingMeasureMode.OS, 100, "-1V", "2V", null);

            // The full command list checks the order: both clamps first, then the setting mark,
            // then the measure.
            Assert.Equal(new[] { "PPMU_CLAMP", "PPMU_CLAMP", "PPMU_SETTING_MARK", "PPMU_SETTING_MEASURE" }, bench.Board.Commands.Select(t => t.Name));
            Assert.All(sites, s => Assert.Equal(2.0, s["IO2"].Result, VOLT_STEP));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("V160")]
        public void TestModeMeasureSendsTheOtherPinVoltage(string hardwareVersion)
        {
            // Origin sets the AC timing to 250 ns first: its band comes from Frequence.xml.
            using var bench = LevelsBench.Create(hardwareVersion);

            // The serial test mode carries a second voltage, 0.5, for the pins not under test.
            var sites = bench.Ctx.PPMU.Measure(new[] { "IO1", "IO2" }, false, PpmuMode.FVMI, 1.0, PpmuIRange._20uA, VRange.Normal, "NA", "NA", TestMode.Serial, 50, 0.5, null);

            // The board stores the setting payload as ASCII text: the forced 1 V and the other-pin
            // 0.5 V, joined by a comma.
            Assert.Equal("1,0.5", System.Text.Encoding.ASCII.GetString(bench.Board.Settings["PPMU_SETTING_MEASURE/testMode,otherVolts"]));
            Assert.All(sites, s => Assert.Equal(1e-5, s["IO2"].Result, AMP_STEP_20UA));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// On V160 the reading comes from the analog read rather than the origin read command.
        /// </summary>
        [Fact]
        public void Ppmu256MeasuresThroughTheAnalogRead()
        {
            using var bench = new TestBench("V160");
            // Limits 0 to 1 V; a 2 V or 1.5 V reading fails when judged.
            var binning = TestBench.Numeric(bench.Catalog, "VIO1", 22, "V", 0, 1, "IO1");

            bench.Ctx.PPMU.Force(new[] { "IO1" }, 2.0, PpmuMode.FVMV, PpmuIRange._2mA, VRange.Normal);
            // Not judged, so no site is marked failed even though 2 V is outside the limits.
            Assert.All(bench.Ctx.PPMU.Measure(new[] { "IO1" }, false, binning), s => Assert.NotEqual(false, s.CurrentSiteState));
            // Force and measure forces its own value.
            var forced = bench.Ctx.PPMU.Force_N_Measure(new[] { "IO1" }, false, PpmuMode.FVMV, PpmuIRange._2mA, VRange.Normal, 1.5, 10, null);
            Assert.All(forced, s => Assert.Equal(1.5, s["IO1"].Result, VOLT_STEP));
            // The judged read still sees the 1.5 V left by Force_N_Measure.
            var sites = bench.Ctx.PPMU.Measure(new[] { "IO1" }, true, binning);

            Assert.Equal("PPMU_READ_ANALOG", bench.Board.Commands.Last().Name);
            Assert.All(sites, s => Assert.Equal(1.5, s["IO1"].Result, VOLT_STEP));
            Assert.All(sites, s => Assert.False(s.CurrentSiteState));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Both pins read 1 V over 100 kOhm, 1e-5 A, on every site.
        /// </summary>
        [Fact]
        public void OriginForceAndMeasureRunsEachShareGroupThroughThePpmuRelay()
        {
            using var bench = new TestBench();

            var sites = bench.Ctx.PPMU.Force_N_Measure(new[] { "IO1", "IO2" }, false, PpmuMode.FVMI, PpmuIRange._20uA, VRange.Normal, 1.0, 10, null);

            // Channels 1..4 fall in four share groups: a read for each, then back to isolation.
            Assert.Equal(4, bench.Board.Commands.Count(t => t.Name == "PPMU_READ"));
            // Four reads for channels 1 to 4; afterwards no channel is left on the PPMU relay.
            Assert.All(sites, s => Assert.Equal(1e-5, s["IO1"].Result, AMP_STEP_20UA));
            Assert.All(sites, s => Assert.Equal(1e-5, s["IO2"].Result, AMP_STEP_20UA));
            Assert.All(new[] { 1, 2, 3, 4 }, t => Assert.NotEqual(RelayState.PPMU, bench.Board.Pins[t].Relay));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// 10 uA into 100 kOhm gives 1 V on the test pin IO1; IO2 is the second pin the call takes.
        /// </summary>
        [Fact]
        public void FimvOffsetMeasureReadsTheTestPin()
        {
            using var bench = new TestBench();

            bench.Ctx.Relay.SwitchToPPMU(new[] { "IO1" });
            bench.Ctx.PPMU.Force(new[] { "IO1" }, 1e-5, PpmuMode.FIMV, PpmuIRange._20uA, VRange.Normal);
            var sites = bench.Ctx.PPMU.Measure_FIMV_Offset("IO1", "IO2", false, null, true);

            Assert.All(sites, s => Assert.Equal(1.0, s["IO1"].Result, VOLT_STEP));
            // Without an IR table the results are still judged when asked.
            var judged = bench.Ctx.PPMU.Measure_FIMV_Offset("IO1", "IO2", true, TestBench.Numeric(bench.Catalog, "VIO1", 23, "V", 0, 0.5f, "IO1"), true);
            // With limits 0 to 0.5 V, the 1 V reading fails on every site.
            Assert.All(judged, s => Assert.False(s.CurrentSiteState));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// 1 V over 25 ohm is 40 mA, which is why the 60 mA range is used.
        /// </summary>
        [Fact]
        public void TemperatureFollowsThePpmuPower()
        {
            using var bench = new TestBench();
            // Only channel 1, IO1 of site 1, gets the low resistance.
            bench.Board.Pins[1].PinOhms = 25;
            // At 1000 C per watt, each milliwatt raises the die by 1 C.
            bench.Board.Dut.CelsiusPerWatt = 1000;

            bench.Ctx.Relay.SwitchToPPMU(new[] { "IO1" });
            bench.Ctx.PPMU.Force(new[] { "IO1" }, 1.0, PpmuMode.FVMI, PpmuIRange._60mA, VRange.Normal);
            double[] temperatures = bench.Ctx.PPMU.ReadTemperature();

            // Site 1's pin: 1 V x 40 mA = 40 mW, 40 C above 25 C.
            Assert.All(temperatures, t => Assert.Equal(65.0, t));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// V170 throws on force and on measure before any command reaches the board, so the command
        /// list stays empty.
        /// </summary>
        [Fact]
        public void NonePpmuRefusesEveryCall()
        {
            using var bench = new TestBench("V170");

            var force = Assert.Throws<IxvotorException>(() => bench.Ctx.PPMU.Force(new[] { "IO1" }, 1.0, PpmuMode.FVMV, PpmuIRange._2mA, VRange.Normal));
            var measure = Assert.Throws<IxvotorException>(() => bench.Ctx.PPMU.Measure(new[] { "IO1" }, false, 1u));

            Assert.StartsWith("_20029", force.Message);
            Assert.StartsWith("_20029", measure.Message);
            Assert.Empty(bench.Board.Commands);
        }
    }
}
