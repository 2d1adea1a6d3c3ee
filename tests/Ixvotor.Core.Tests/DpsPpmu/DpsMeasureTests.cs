/*
 * Checks the DPS read paths of a TestBench against its simulated board: single and averaged reads,
 * reads split by measure type, init-value and self-calibration corrections, the gain pair,
 * temperature, the HV relay set-up and burn-in current monitoring. Each test forces through
 * bench.Ctx.DPS, measures, and compares per-site results, with a tolerance of one ADC step where a
 * voltage is read back. Limits made by TestBench.Numeric tie a measure to a bin, so the tests also
 * see pass or fail per site and the soft bin name. Channel 4 is site 2's VCC, which is why
 * changing its load splits the sites.
 */
using System.IO;
using System.Linq;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Xunit;

namespace Ixvotor.Core.Tests.DpsPpmu
{
    /// <summary>
    /// J2, J3: DPS measure (single, averaged, per measure type, gain, temperature, HVRelay) with
    /// the init values and offsets, judged against the binning; burn-in current monitoring.
    /// </summary>
    public class DpsMeasureTests
    {
        /// <summary>
        /// One ADC step of the 25 V span.
        /// </summary>
        private const double VOLT_STEP = 25d / 65535;

        [Fact]
        public void ForcedVoltagesAndLoadCurrentsReadBackPerSiteAndJudge()
        {
            using var bench = new TestBench();
            // Halving site 2's VCC load doubles its current, pushing it past the 5 mA limit below
            // while site 1 stays inside.
            bench.Board.Dps[4].LoadOhms = 500;

            bench.Ctx.DPS.Force(new[] { "VDD" }, 1.2, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            bench.Ctx.DPS.Force(new[] { "VCC" }, 3.3, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            // With a null limit the readings are only collected, not judged; each site's tuple
            // holds VDD then VCC.
            var volts = bench.Ctx.DPS.Measure(new[] { "VDD", "VCC" }, false, null).ToDictionary(t => t.No, t => (t["VDD"].Result, t["VCC"].Result));
            // Switching VCC to FVMI makes the same pins read current instead of voltage.
            bench.Ctx.DPS.Force(new[] { "VCC" }, 3.3, DpsMode.FVMI, DpsIRange._60mA, VRange.Normal);
            var sites = bench.Ctx.DPS.Measure(new[] { "VCC" }, true, TestBench.Numeric(bench.Catalog, "IVCC", 10, "mA", 0, 5, "VCC"));

            foreach (int site in new[] { 1, 2 })
            {
                Assert.Equal(1.2, volts[site].Item1, VOLT_STEP);
                Assert.Equal(3.3, volts[site].Item2, VOLT_STEP);
            }
            // 3.3 V into 1 kOhm and 500 Ohm; 5 mA is the high limit.
            Assert.Equal(3.3e-3, sites.Single(t => t.No == 1)["VCC"].Result, 1e-5);
            Assert.Equal(6.6e-3, sites.Single(t => t.No == 2)["VCC"].Result, 1e-5);
            // Site 1 passes at 3.3 mA; site 2 fails at 6.6 mA and lands in SB_FAIL.
            Assert.Equal(new bool?[] { true, false }, sites.OrderBy(t => t.No).Select(t => t.CurrentSiteState));
            Assert.Equal("SB_FAIL", sites.Single(t => t.No == 2).SiteTestInfo.SoftBinName);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void AveragedMeasureAsksTheBoardForTheMean()
        {
            using var bench = new TestBench();

            bench.Ctx.DPS.Force(new[] { "VDD" }, 1.5, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            // Asking for 4 reads with 10 turns the read into DPS_READ_AVERAGE, and both numbers
            // travel in its payload.
            var sites = bench.Ctx.DPS.Measure(new[] { "VDD" }, false, null, 4, 10);

            Assert.Equal("DPS_READ_AVERAGE", bench.Board.Commands.Last().Name);
            Assert.Equal(new byte[] { 0x0E, 0x32, 4, 0, 10 }, bench.Board.Commands.Last().Bytes);
            Assert.All(sites, s => Assert.Equal(1.5, s["VDD"].Result, VOLT_STEP));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void MeasureByTypeKeepsEachTypeAndJudgesTheChosenOne()
        {
            using var bench = new TestBench();

            bench.Ctx.DPS.Force(new[] { "VDD" }, 2.0, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            // Average, Max and Min are all kept, but JudgeType.Max compares the maximum against
            // the 1.5 V high limit, so a steady 2.0 V fails every site.
            var sites = bench.Ctx.DPS.Measure(new[] { "VDD" }, 8, 5, JudgeType.Max, MeasureType.Average | MeasureType.Max | MeasureType.Min,
                TestBench.Numeric(bench.Catalog, "VDD_MAX", 11, "V", 0, 1.5f, "VDD"));

            Assert.Equal("DPS_READ_ANALOG", bench.Board.Commands.Last().Name);
            Assert.All(sites, s => Assert.Equal(new[] { 2.0, 2.0, 2.0, 2.0 }, new[] { s["VDD"].Result, s["VDD"].AverageResult, s["VDD"].MaxResult, s["VDD"].MinResult }.Select(t => System.Math.Round(t, 3))));
            Assert.All(sites, s => Assert.False(s.CurrentSiteState));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void InitValuesAndOffsetsFromTheirFilesCorrectTheReading()
        {
            // The self-calibration file's name and first row carry the slot's DNA, so the default
            // DNA is used to make them match.
            string dna = SlotInfo.DEFAULT_DNA;
            using var bench = new TestBench(files: root =>
            {
                Directory.CreateDirectory(Path.Combine(root, "DPSPPMUParam"));
                Directory.CreateDirectory(Path.Combine(root, "SelfCalibration"));
                // Init values for the FVMV, 60 mA, Normal range: channel 2's is 1000 below channel
                // 1's.
                File.WriteAllLines(Path.Combine(root, "DPSPPMUParam", "DPS_FVMV__60mA_Normal.csv"), new[] { "channel,value", "1,22412", "2,21412" });
                // Ten header rows, the first holding the DNA, then a table where PS1 has gain 2
                // and offset 0.1 and PS2 to PS64 are neutral.
                File.WriteAllLines(Path.Combine(root, "SelfCalibration", "Dna_" + dna + ".csv"),
                    Enumerable.Range(0, 10).Select(t => t == 0 ? "DNA," + dna : "H" + t + ",-").Concat(new[] { "channel,gain,offset,range,mode", "PS1,2,0.1,60mA,MV" })
                    .Concat(Enumerable.Range(2, 63).Select(t => $"PS{t},1,0,60mA,MV")));
            });

            bench.Ctx.DPS.Force(new[] { "VDD" }, 1.2, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            var sites = bench.Ctx.DPS.Measure(new[] { "VDD" }, false, null).ToDictionary(t => t.No, t => t["VDD"].Result);

            // Channel 1 takes the calibration: 2 x 1.2 V + 0.1 V = 2.5 V, allowed two steps
            // because the gain doubles the step.
            Assert.Equal(2 * 1.2 + 0.1, sites[1], 2 * VOLT_STEP);
            // Channel 2 has neutral calibration, but its init value is 1000 steps lower, so it
            // reads 1000 steps (about 0.38 V) high.
            Assert.Equal(1.2 + 1000 * VOLT_STEP, sites[2], VOLT_STEP);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void GainMeasureReadsThePairThroughItsSlave()
        {
            using var bench = new TestBench();
            // Marking site 2 frees channel 2 to serve as the gain slave, as in the force tests.
            bench.Ctx.ChannelMapProvider.GetSiteInfo(2).IsMarked = true;

            bench.Ctx.DPS.GainForce(new[] { "VDD" }, 3e-3, DpsMode.CIMV, HIRange.HI, HVRange.HV);
            // Only site 1 is checked, since channel 1, the master, is site 1's VDD.
            var site = bench.Ctx.DPS.GainMeasure(new[] { "VDD" }, false, null, 4, 10).Single(t => t.No == 1);

            // The master forces 1 mA into its 1 kOhm load; the slave follows it.
            Assert.Equal(1.0, site["VDD"].Result, VOLT_STEP);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void TemperatureFollowsThePowerDelivered()
        {
            using var bench = new TestBench();
            // With 200 Ohm on both VCC channels, 10 V draws 50 mA from each, and every temperature
            // reading rises by the same amount.
            bench.Board.Dps[3].LoadOhms = bench.Board.Dps[4].LoadOhms = 200;

            bench.Ctx.DPS.Force(new[] { "VCC" }, 10, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            double[] temperatures = bench.Ctx.DPS.ReadTemperature();

            // 2 x 10 V x 50 mA = 1 W: 25 C + 2 C.
            Assert.Equal(new[] { 27.0, 27.0, 27.0, 27.0 }, temperatures);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("_8_X")]
        public void HVRelayCapturesTheGainZeroOn8X(string hardwareVersion)
        {
            using var bench = new TestBench(hardwareVersion);
            bench.StandIn.Options.AdcZeroCode = 22000;

            // With the default hardware version, HVRelay sends no command at all.
            bench.Ctx.DPS.HVRelay(null);

            if (hardwareVersion == null)
            {
                Assert.Empty(bench.Board.Commands);
                return;
            }
            Assert.All(bench.Ctx.AllPinInitDataManager.Get("DPSGainInitValue"), t => Assert.Equal(22000, t));
            // On 8_X it also sets channels 3 and 4 to FVMI and FIMV and switches the load-board
            // relays.
            Assert.Equal((DpsMode.FVMI, DpsMode.FIMV), (bench.Board.Dps[3].Mode, bench.Board.Dps[4].Mode));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, bench.Board.LoadBoardRelays);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void BurninCurrentMonitoringConfiguresAndOpensAlarmedChannels()
        {
            using var bench = new TestBench("V170");
            var factory = bench.Ctx.DPS.CommandFactory;
            // VDD's relays start at INT, so the alarm's effect shows as a change to OPEN.
            bench.Ctx.DPS.SwitchRelay(new[] { "VDD" }, DpsRelayState.INT);

            // The config names only VDD, so only channels 1 and 2 get a monitor config and channel
            // 3 stays null.
            bench.Ctx.Communicator.Send(factory.GetDPSCurrentMonitoringConfigCmd(
                new DpsCurrentMonitorConfigInfo(true, false, 10, 5, 0.5, 0.05) { PinNames = new[] { "VDD" } }));
            // A hand-built reply: at 25 V over 65535 codes, 2621 and 5243 codes above 22412 are
            // about 1 V and 2 V, and alarm bit 1 flags the second channel.
            var info = factory.CalcMonitorVoltageAndCurrent(new CurrentMonitorReplyData
            {
                DpsRanges = new byte[] { 3, 3 },
                DpsChannelVoltageAdc = new[] { 22412 + 2621, 22412 + 5243 },
                DpsChannelCurAdc = new[] { 22412 + 13107, 22412 },
                DpsOverVoltageAlarmCode = 0b10,
            });

            Assert.NotNull(bench.Board.Dps[1].CurrentMonitorConfig);
            Assert.NotNull(bench.Board.Dps[2].CurrentMonitorConfig);
            Assert.Null(bench.Board.Dps[3].CurrentMonitorConfig);
            Assert.Equal(new[] { 1.0, 2.0 }, info.DpsVoltageValues.Select(t => System.Math.Round(t, 3)));
            Assert.Equal(new[] { 1e-3, 0 }, info.DpsCurrentValues.Select(t => System.Math.Round(t, 6)));
            Assert.Equal(new[] { false, true }, info.DpsOverVoltageAlarmArray);
            // The alarmed channel 2 is opened in the relay recorder, while channel 1 keeps INT.
            Assert.Equal(new[] { DpsRelayState.INT, DpsRelayState.OPEN }, bench.Ctx.RelayStateRecorder.DpsRelayStateArray.Take(2).Select(t => t.DpsRelayState));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
