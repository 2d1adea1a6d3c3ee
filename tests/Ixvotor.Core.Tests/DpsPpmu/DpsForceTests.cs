using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Xunit;
using SystemDps = Ixvotor.Core.Primitives.IxvotorSystem.Dps;

namespace Ixvotor.Core.Tests.DpsPpmu
{
    /// <summary>
    /// J1: DPS force through IDPS, DpsBatch, the gang, the gain force and the relays.
    /// </summary>
    public class DpsForceTests
    {
        [Fact]
        public void ForceGoesToEveryChannelOfThePins()
        {
            using var bench = new TestBench();

            bench.Ctx.DPS.Force(new[] { "VDD" }, 1.2, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            bench.Ctx.DPS.Force(new[] { "VCC" }, 3.3, DpsMode.FVMI, DpsIRange._60mA, VRange.Normal);

            // One Force call per pin name fans out to both sites' channels, so channels 1 and 2
            // carry 1.2 V and channels 3 and 4 carry 3.3 V.
            Assert.Equal(new[] { 1.2, 1.2, 3.3, 3.3 }, new[] { 1, 2, 3, 4 }.Select(t => bench.Board.Dps[t].Force));
            Assert.Equal(DpsMode.FVMI, bench.Board.Dps[4].Mode);
            // The channel map's status info for site 2's VDD records the forced value as well as
            // the board.
            Assert.Equal(1.2, ((SupplyChannelInfo)bench.Ctx.ChannelMapProvider.GetChannelInfo(2, "VDD")).DPSStatusInfo.Force);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void ForceWithClampsSendsClampsRelaysDelayAndForceInOrder()
        {
            using var bench = new TestBench();
            // With a 50 us switch delay configured, the board must see a FLOW_DELAY of exactly
            // that length between the relay and the force.
            bench.Catalog.Configuration.DPSForceSwicthRelayDelayUs = 50;

            // The two trailing strings are the high and low current clamps; they become the two
            // DPS_CLAMP commands sent ahead of the relay and the force.
            bench.Ctx.DPS.Force(new[] { "VDD" }, 3.0, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal, "2mA", "-2mA");

            var names = bench.Board.Commands.Select(t => t.Name).ToList();
            Assert.Equal(new[] { "DPS_CLAMP", "DPS_CLAMP", "DPS_RELAY", "FLOW_DELAY", "DPS_FORCE" }, names);
            Assert.Equal(50, bench.Board.FlowDelayTotalUs);
            Assert.Equal(0.002, bench.Board.Dps[1].IClampHigh, 9);
            Assert.Equal(-0.002, bench.Board.Dps[2].IClampLow, 9);
            // 3 V into the 1 kOhm load would draw 3 mA: the 2 mA clamp holds it at 2 V.
            Assert.Equal(2.0, bench.Board.DpsReading(1).Volts, 6);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void ForceStepsEndAtTheLastStep()
        {
            using var bench = new TestBench();

            // Three steps of 0.5 V from 1.0 V go 1.0, 1.5 and 2.0; the whole ramp leaves as one
            // command and channel 3 ends at 2.0 V.
            bench.Ctx.DPS.Force(new[] { "VCC" }, 1.0, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal, stepCount: 3, stepDelay: 1000, stepValue: 0.5);

            Assert.Single(bench.Board.Commands);
            Assert.Equal(2.0, bench.Board.Dps[3].Force, 9);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void BatchForcesWhatWasSetAndRefusesWhatIsMissing()
        {
            using var bench = new TestBench();

            bench.Ctx.DPS.CreateBatch().SetPin("VCC").SetMode(DpsMode.FVMV).SetIRange(DpsIRange._60mA).SetVRange(VRange.Normal).SetForce(2.5).Execute();
            // The second batch never sets a range or a force, so Execute throws with code _50025
            // instead of sending.
            var missing = Assert.Throws<IxvotorException>(() => bench.Ctx.DPS.CreateBatch().SetPin("VCC").SetMode(DpsMode.FVMV).Execute());

            Assert.Equal(2.5, bench.Board.Dps[4].Force);
            Assert.StartsWith("_50025", missing.Message);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void GangSharesTheFirstChannelsLoad()
        {
            using var bench = new TestBench();

            // Channels 1 and 2 become one gang led by channel 1; SetDPSGang returns the bytes it
            // built, which are compared below.
            byte[] sent = SystemDps.SetDPSGang(new List<DPSGangInfo> { new DPSGangInfo { StartChannel = 1, GangCount = 2 } }, bench.Ctx);
            bench.Ctx.DPS.Force(new[] { "VDD" }, 2.0, DpsMode.FVMI, DpsIRange._60mA, VRange.Normal);
            var sites = bench.Ctx.DPS.Measure(new[] { "VDD" }, false, 100u);

            Assert.Equal(new byte[] { 0x0E, 0xE4, 0x01, 0x01, 0x02 }, sent);
            Assert.Equal(new[] { 1, 1 }, new[] { 1, 2 }.Select(t => bench.Board.Dps[t].GangFirst));
            // 2 V into channel 1's 1 kOhm: 2 mA, 1 mA from each channel of the gang.
            Assert.All(sites, s => Assert.Equal(0.001, s["VDD"].Result, 5));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Theory]
        [InlineData(false, null)]
        [InlineData(true, "_30019")]
        public void GainForceDrivesTheMasterAndItsSlave(bool bothSites, string error)
        {
            using var bench = new TestBench();
            // With site 2 marked, channel 2 serves as the slave of channel 1; with it unmarked,
            // GainForce throws _30019 before any command goes out.
            bench.Ctx.ChannelMapProvider.GetSiteInfo(2).IsMarked = !bothSites;

            if (error != null)
            {
                Assert.StartsWith(error, Assert.Throws<IxvotorException>(() => bench.Ctx.DPS.GainForce(new[] { "VDD" }, 3e-3, DpsMode.CIMV, HIRange.HI, HVRange.HV)).Message);
                Assert.Empty(bench.Board.Commands);
                return;
            }
            bench.Ctx.DPS.GainForce(new[] { "VDD" }, 3e-3, DpsMode.CIMV, HIRange.HI, HVRange.HV);

            // Of the 3 mA asked for, the master channel forces 1 mA in FIMV while the slave sits
            // in CVME at zero.
            Assert.Equal((DpsMode.FIMV, 1e-3), (bench.Board.Dps[1].Mode, bench.Board.Dps[1].Force));
            Assert.Equal((DpsMode.CVME, 0d), (bench.Board.Dps[2].Mode, bench.Board.Dps[2].Force));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void SwitchRelayOpensTheOutput()
        {
            using var bench = new TestBench();

            // Opening VCC's relays before the force means the output sees no load, so every site
            // reads 0 A.
            bench.Ctx.DPS.SwitchRelay(new[] { "VCC" }, DpsRelayState.OPEN);
            bench.Ctx.DPS.Force(new[] { "VCC" }, 2.0, DpsMode.FVMI, DpsIRange._60mA, VRange.Normal);
            var sites = bench.Ctx.DPS.Measure(new[] { "VCC" }, false, 100u);

            Assert.Equal(DpsRelayState.OPEN, bench.Board.Dps[3].Relay);
            Assert.All(sites, s => Assert.Equal(0, s["VCC"].Result, 5));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
