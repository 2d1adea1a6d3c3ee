using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.VT;
using Ixvotor.Core.Primitives.IxvotorSystem;
using Ixvotor.Core.Primitives.Management;
using Ixvotor.Core.Primitives.Service.AcTiming;
using Xunit;
using static Ixvotor.Core.Tests.Levels.LevelsBench;

namespace Ixvotor.Core.Tests.Levels
{
    public class AcTimingTests
    {
        /// <summary>
        /// Period and edges, levels and VT on IO1 and IO2 (channels 1-4) through the AC timing
        /// factory each version picks (Origin is no hardware version's pattern version: set
        /// directly), drive off "NA" (the full period) from the configuration; a second Execute
        /// with IO2's drive-on changed sends only IO2's channels.
        /// </summary>
        [Theory]
        [InlineData(null, PatternVersion.Origin, typeof(ACTimingCommandFactory))]
        [InlineData("V120Sync", null, typeof(ACTimingCommandFactoryNew))]
        [InlineData("V130", null, typeof(ACTimingCommandFactoryV3))]
        [InlineData("V140", null, typeof(ACTimingCommandFactoryV4))]
        public void TimingLevelsAndVtOnTwoPinsHoldAndOnlyChangesAreResent(string hardwareVersion, PatternVersion? patternVersion, Type factory)
        {
            using var bench = Create(hardwareVersion, c =>
            {
                c.Configuration.PatternVersion = patternVersion ?? c.Configuration.PatternVersion;
                c.Configuration.DIGITALCARD_INPUT_DELAY = "NA";
            });
            var io1 = Setting("IO1", 100, 0.25, 0.25, 0.75, 0.5);
            var io2 = Setting("IO2", 100, 0.125, 0.5, 0.875, 1.5);

            bench.Ctx.Pattern.ACTiming.Execute(io1, io2);
            bench.Ctx.Pattern.DCLevel.Set(Pins, 3.3, 0.2, 1.8, 1.2);
            bench.Ctx.Pattern.DCLevel.VT.UpdateVT(Pins, 1.5, 50);

            Assert.IsType(factory, bench.Ctx.Pattern.ACTiming.CommandFactory);
            foreach (int channel in new[] { 1, 2, 3, 4 })
            {
                var pin = bench.Board.Pins[channel];
                bool isIo1 = channel <= 2;
                Assert.Equal(100, Period(bench.Board, channel));
                Assert.Equal(isIo1 ? (8, 8, 24, 32, 16, 0) : (4, 16, 28, 32, 16, 1), (pin.DriveOnStep, pin.DriveDataStep, pin.DriveReturnStep, pin.DriveOffStep, pin.CompareOpen, pin.Cross));
                Assert.Equal((3.3, 0.2, 1.8, 1.2), (pin.Vih, pin.Vil, pin.Voh, pin.Vol));
                Assert.Equal((1.5, 50d, (int)VTTMUXRelayMode.ON), (pin.VtVolts, pin.VtOhms, pin.VtTmuxRelay));
            }

            bench.Board.Commands.Clear();
            io2.EdgeInfo.DriverOn = 0.375;
            bench.Ctx.Pattern.ACTiming.Execute(io1, io2);

            Assert.Equal(new[] { 3, 4 }, Channels(bench.Board, "AC_CHX", "AC_CPX"));
            Assert.Equal(12, bench.Board.Pins[4].DriveOnStep);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void ExecuteByNameThenByClonedInfosLeavesTheCatalogTiming()
        {
            using var bench = Create();
            bench.Catalog.Update(new[] { Timing(bench.Catalog, "T", 100, 0.25f, 0.5f) });

            bench.Ctx.Pattern.ACTiming.Execute("T");
            Assert.Equal((100d, 8, 16), (bench.Board.DdsPeriodNs, bench.Board.Pins[3].DriveOnStep, bench.Board.Pins[3].CompareOpen));

            var infos = bench.Ctx.Pattern.ACTiming.Clone("T");
            infos[0].Period = new Expressionable<double>(200);
            infos[0].DriveOn = new Expressionable<float>(0.5f);
            bench.Ctx.Pattern.ACTiming.Execute(infos.ToArray());

            Assert.Equal((200d, 16), (bench.Board.DdsPeriodNs, bench.Board.Pins[3].DriveOnStep));
            Assert.Equal(100d, (double)bench.Catalog.GetByName<ACTimingInfo>("T").Period);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// A delay of 25 ns for the frequency of a 100 ns period (10 MHz) moves the strobe by a
        /// quarter period: open 0.5 is sent as 24/32.
        /// </summary>
        [Fact]
        public void TheAcOffsetFileMovesTheStrobeByItsDelay()
        {
            using var bench = Create(files: WriteAcOffsetFile);

            bench.Ctx.Pattern.ACTiming.Execute(Setting("IO1", 100, 0.25, 0, 0, 0.5));

            Assert.Equal((24, 0), (bench.Board.Pins[1].CompareOpen, bench.Board.Pins[1].Cross));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// The setting commands alone, with a TDR table for another channel only: IO1's strobe
        /// keeps the frequency delay, as in the table commands.
        /// </summary>
        [Theory]
        [InlineData("V120Sync")]
        [InlineData("V130")]
        [InlineData("V140")]
        public void ATdrTableForAnotherChannelKeepsTheDelayOfTheSettingCommands(string hardwareVersion)
        {
            using var bench = Create(hardwareVersion, files: WriteAcOffsetFile);
            bench.Ctx.TDROFFSET[99] = new Dictionary<TSRange, double> { [new TSRange { Header = "T1", TMin = 50, TMax = 200 }] = 1 };

            bench.Ctx.Communicator.Send(bench.Ctx.Pattern.ACTiming.CommandFactory.GetACTimingCmdBySetting(new List<ACTimingSetting> { Setting("IO1", 100, 0.25, 0, 0, 0.5) }));

            Assert.Equal((24, 0), (bench.Board.Pins[1].CompareOpen, bench.Board.Pins[1].Cross));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// An AC offset file giving a 25 ns delay from 5 to 20 MHz.
        /// </summary>
        private static void WriteAcOffsetFile(string root)
        {
            Directory.CreateDirectory(Path.Combine(root, "DPSPPMUParam"));
            File.WriteAllText(Path.Combine(root, "DPSPPMUParam", OffsetManager.AC_TIMING_OFFSET_FILE), "minFrequency,maxFrequency,delay\n5000,20000,25\n");
        }

        /// <summary>
        /// An open between two 1/32 steps goes to the step above it: 0.49 of the period is 15.68
        /// steps, sent as 16; 0.51 is 16.32, sent as 17.
        /// </summary>
        [Theory]
        [InlineData(0.49, 16)]
        [InlineData(0.51, 17)]
        public void AnOpenBetweenStepsGoesToTheStepAboveIt(double open, int step)
        {
            using var bench = Create();

            bench.Ctx.Pattern.ACTiming.Execute(Setting("IO1", 100, 0.25, 0, 0, open));

            Assert.Equal((step, 0), (bench.Board.Pins[1].CompareOpen, bench.Board.Pins[1].Cross));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Two clock (RL) timings of one name, on IO1 (channels 1, 2) and IO2 (3, 4): each clock
        /// takes the next tap.
        /// </summary>
        [Theory]
        [InlineData("V120Sync")]
        [InlineData("V130")]
        [InlineData("V140")]
        public void ClockTimingsOfOneNameGetTheirOwnTaps(string hardwareVersion)
        {
            using var bench = Create(hardwareVersion);
            ACTimingInfo Clock(string pin)
            {
                var timing = Timing(bench.Catalog, "T", 100, 0.25f, 0.5f);
                timing.Format = FmtMode.RL;
                timing.SignalGroup = bench.Catalog.CreateDummySignalGroup(new[] { pin });
                return timing;
            }
            bench.Catalog.Update(new[] { Clock("IO1"), Clock("IO2") });

            bench.Ctx.Pattern.ACTiming.Execute("T");

            Assert.Equal(new[] { 0, 0, 1, 1 }, new[] { 1, 2, 3, 4 }.Select(t => bench.Board.Pins[t].Taps));
        }

        /// <summary>
        /// The packed commands go out in a 0xFF 0xEE bag; the ready-for-trim frame follows only
        /// when TTR_TRIM is off.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TtrExecutePacksTheTimingIntoABag(bool ttrTrim)
        {
            using var bench = Create(fill: c => c.Configuration.TTR_TRIM = ttrTrim);

            bench.Ctx.Pattern.ACTiming.TTRExecute(Setting("IO1", 100, 0.25, 0, 0, 0.5));

            var names = bench.Board.Commands.Select(t => t.Name).ToList();
            Assert.Equal("BAG", names[0]);
            Assert.Equal(!ttrTrim, names.Last() == "READY_FOR_START_TRIM");
            Assert.Equal((100d, 8), (bench.Board.DdsPeriodNs, bench.Board.Pins[1].DriveOnStep));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// The obsolete static entry: the clock alone, the channel states of a timing list, and
        /// the channel caches rebuilt so that the same states are sent again.
        /// </summary>
        [Fact]
        public void StaticAcTimmingSetsTheClockAndTheChannelsAndResendsAfterInitialization()
        {
            using var bench = Create();
            var timings = new List<ACTimingInfo> { Timing(bench.Catalog, "T", 100, 0.25f, 0.5f) };

            AcTimming.GetAcTimmingCmd(250, true, bench.Ctx);
            AcTimming.SetFPGAChanneStates("T", timings, bench.Ctx);
            Assert.Equal((250d, 8), (bench.Board.DdsPeriodNs, bench.Board.Pins[2].DriveOnStep));

            bench.Board.Commands.Clear();
            AcTimming.SetFPGAChanneStates("T", timings, bench.Ctx);
            Assert.Empty(Channels(bench.Board, "AC_CHX", "AC_CPX"));

            AcTimming.InitializationFPGAChannel(bench.Ctx);
            AcTimming.SetFPGAChanneStates("T", timings, bench.Ctx);
            Assert.Equal(new[] { 1, 2, 3, 4 }, Channels(bench.Board, "AC_CHX", "AC_CPX"));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// A timing whose open and close differ, a period outside Frequence.xml, no setting.
        /// </summary>
        [Theory]
        [InlineData("openClose", "_10007")]
        [InlineData("period", "_10006")]
        [InlineData("none", "_50018")]
        public void ExecuteRefusesWhatTheTimingCannotCarry(string what, string key)
        {
            using var bench = Create();
            var timing = Timing(bench.Catalog, "T", 100, 0.25f, 0.5f);
            timing.Close = new Expressionable<float>(0.75f);
            bench.Catalog.Update(new[] { timing });

            Action execute = what switch
            {
                "openClose" => () => bench.Ctx.Pattern.ACTiming.Execute("T"),
                "period" => () => bench.Ctx.Pattern.ACTiming.Execute(Setting("IO1", 2, 0, 0, 0, 0)),
                _ => () => bench.Ctx.Pattern.ACTiming.Execute(new ACTimingSetting[0]),
            };

            Assert.Contains(key, Assert.Throws<IxvotorException>(execute).Message);
            Assert.Empty(Channels(bench.Board, "AC_CHX", "AC_CPX"));
        }
    }
}
