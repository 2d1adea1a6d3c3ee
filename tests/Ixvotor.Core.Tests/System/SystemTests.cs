using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.OI;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Primitives;
using Ixvotor.Core.Primitives.Service;
using Ixvotor.Core.Tests.Model;
using Xunit;

namespace Ixvotor.Core.Tests.SystemJobs
{
    public class SystemTests
    {
        [Theory]
        [InlineData(true, DpsMode.FVMI_All, PpmuMode.FIMV_all)]
        [InlineData(false, DpsMode.FZMV, PpmuMode.FZMV)]
        public void ResetSendsEachCommandAloneAndLeavesTheBoardReset(bool highVoltage, DpsMode dpsMode, PpmuMode ppmuMode)
        {
            using var bench = Benches.With("HighVoltageMode=" + highVoltage);
            var board = bench.Board;
            // A supply force and a PPMU switch are set up first, so the reset has states to undo.
            bench.Ctx.DPS.Force(new[] { "VDD" }, 1.2, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            bench.Ctx.Relay.SwitchToPPMU(new[] { "IO1" });
            // The command count is taken here so the checks below see only the reset's own
            // commands.
            int before = board.Commands.Count;

            bench.Ctx.System.Reset();

            var sent = board.Commands.Skip(before).ToList();
            // Reset must not group its commands into a BAG; each one goes out on its own.
            Assert.DoesNotContain(sent, t => t.Name == "BAG");
            Assert.Contains(sent, t => t.Name == "SYSTEM_RESET");
            Assert.All(board.Pins.Skip(1), t => Assert.Equal(RelayState.OPEN, t.Relay));
            // Index 0 is unused; DPS channels 1 to 32 must all return to INT.
            Assert.All(board.Dps.Skip(1).Take(32), t => Assert.Equal(DpsRelayState.INT, t.Relay));
            // The DPS mode after reset depends on the mode: FVMI_All in high-voltage mode, FZMV
            // otherwise. The force value is 0 in both cases.
            Assert.Equal((dpsMode, 0.0), (board.Dps[1].Mode, board.Dps[1].Force));
            Assert.Equal((ppmuMode, 11.2), (board.Ppmu[1].Mode, board.Ppmu[1].VClampHigh));
            // Offset settings for both DPS groups reach the board only in high-voltage mode.
            Assert.Equal(highVoltage, board.Settings.ContainsKey("DAC_CODE_OFFSET/1") && board.Settings.ContainsKey("DAC_CODE_OFFSET/2"));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Theory]
        [InlineData(4, new byte[] { 0, 1, 2, 3 })]
        [InlineData(2, new byte[] { 0, 1 })]
        public void DigitalCardResetResetsEachK7(int k7Count, byte[] k7s)
        {
            using var bench = Benches.With("MAX_K7_COUNT=" + k7Count);

            bench.Ctx.System.DigitalCardReset();

            // Each K7 index from 0 to count-1 gets its own three-byte command 0x0E 0x03 index.
            // With count 2, that is two commands.
            Assert.Equal(k7s.Select(t => new byte[] { 0x0E, 0x03, t }), bench.Board.Commands.Select(t => t.Bytes));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Theory]
        [InlineData(null)]
        [InlineData(DelayMode.Unreliable)]
        [InlineData(DelayMode.Reliable)]
        public void DelayWaitsOnTheHost(DelayMode? mode)
        {
            using var bench = new TestBench();
            var watch = Stopwatch.StartNew();

            if (mode == null)
            {
                bench.Ctx.System.Delay(40);
            }
            else
            {
                bench.Ctx.System.Delay(40, mode.Value);
            }

            // A 39 ms floor allows for timer rounding on a 40 ms delay. No mode sends anything to
            // the board.
            Assert.True(watch.ElapsedMilliseconds >= 39, watch.ElapsedMilliseconds.ToString());
            Assert.Empty(bench.Board.Commands);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Two slots selected as the README says: both are available, a slot's wait ends when the other
        /// slot reaches the same point. SlotResourceMultiples waits only when the setting is on.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SlotsSynchronise(bool slotResourceMultiples)
        {
            using var bench = new TestBench(fill: c => Benches.Configure(c, "SlotResourceMultiples=" + slotResourceMultiples), slots: 2);
            // A second runner context for slot 2 shares the same FlowContext, so both slots meet
            // at the same synchronisation point.
            using var slot2 = new FlowRunnerContext(bench.Flow, 2);
            bool ran = false;

            Assert.Equal(new[] { 1, 2 }, bench.Catalog.GetAvailableSlotInfos().Select(t => t.No));
            // Slot 1 waits on a background task, and its callback runs only once slot 2 arrives.
            var first = Task.Run(() => bench.Ctx.System.WaitSynchronization(() => ran = true));
            // Within 300 ms slot 1 must still be blocked and the callback not yet run.
            Assert.False(first.Wait(300) || ran);
            slot2.System.WaitSynchronization();
            Assert.True(first.Wait(5000) && ran);

            var other = Task.Run(() => ((SystemService)bench.Ctx.System).SlotResourceMultiples());
            // With the setting on, slot 1 blocks until slot 2 calls, so the 300 ms wait fails.
            // With it off, slot 1 returns at once within 5000 ms.
            Assert.Equal(!slotResourceMultiples, other.Wait(slotResourceMultiples ? 300 : 5000));
            ((SystemService)slot2.System).SlotResourceMultiples();
            Assert.True(other.Wait(5000));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void WaferInfoComesFromTheCatalogObject()
        {
            using var bench = new TestBench();
            // Before any object is set, a default WaferInfo is returned.
            Assert.Equal("", bench.Ctx.System.GetWaferInfo().WaferId);

            // Once the object is stored under WAFER_INFORMATION, each GetWaferInfo call reads it.
            bench.Catalog.SetObject("WAFER_INFORMATION", new WaferInfo { WaferId = "W07", LotId = "L1" });

            Assert.Equal(("W07", "L1"), (bench.Ctx.System.GetWaferInfo().WaferId, bench.Ctx.System.GetWaferInfo().LotId));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
