/*
 * Tests the static helpers that sit beside the services. The hardware version reads answer empty
 * and send nothing unless their flag is true. A breakpoint throws with its name. The relay,
 * load-board and reset helpers reach the same board state as the services when told to send.
 */
using System.Linq;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Primitives.Exceptions;
using Ixvotor.Core.Primitives.IxvotorSystem;
using Xunit;
using ObsoleteLoadBoardRelay = Ixvotor.Core.Primitives.IxvotorSystem.Obsolete.LoadBoardRelay;
using ObsoleteReset = Ixvotor.Core.Primitives.IxvotorSystem.Obsolete.Reset;

#pragma warning disable CS0612

namespace Ixvotor.Core.Tests.SystemJobs
{
    public class MiscTests
    {
        [Fact]
        public void HardwareVersionsAreReadAsText()
        {
            using var bench = new TestBench();

            // With the flag false, nothing is sent and both results are empty.
            Assert.Equal("", ReadHardwareVersion.ReadArmVersion(bench.Ctx.Communicator, false));
            Assert.Empty(ReadHardwareVersion.ReadCPLDVersion(bench.Ctx.Communicator, false));
            Assert.Empty(bench.Board.Commands);

            Assert.Equal("TesterStandIn ARM 1.0 slot 1", ReadHardwareVersion.ReadArmVersion(bench.Ctx.Communicator, true));
            // Each CPLD line's second space-separated word names the part, in the order DPS, PPMU,
            // MOLEX.
            Assert.Equal(new[] { "DPS", "PPMU", "MOLEX" }, ReadHardwareVersion.ReadCPLDVersion(bench.Ctx.Communicator, true).Select(t => t.Split(' ')[1]));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void BreakpointStopsWithItsName()
        {
            // AddBreakPoint always ends in a BreakpointException whose message holds the
            // breakpoint name.
            var ex = Assert.Throws<BreakpointException>(() => Breakpoint.AddBreakPoint("B1"));
            Assert.Contains("B1", ex.Message);
        }

        /// <summary>
        /// The static helpers build what the services build and send it only when asked.
        /// </summary>
        [Fact]
        public void StaticHelpersSendWhatTheServicesBuild()
        {
            using var bench = new TestBench();
            var board = bench.Board;

            // With the send flag false, the command is only built: byte 1 is 0x61 and the board
            // has received nothing.
            byte[] cmd = Relay.GetRelayCmdAllChannel(RelayMode.ToPPMU, false, bench.Ctx);
            Assert.Equal(0x61, cmd[1]);
            Assert.Empty(board.Commands);

            // IO1 (channels 1 and 2) ends on PPMU, and IO2 (channels 3 and 4) ends on FPGA.
            Relay.GetRelayCmdByPinName(new[] { "IO1" }, new[] { "IO2" }, true, bench.Ctx);
            Assert.Equal(new[] { RelayState.PPMU, RelayState.PPMU, RelayState.FPGA, RelayState.FPGA }, Enumerable.Range(1, 4).Select(t => board.Pins[t].Relay));

            // A single active channel 2 sets the second bit from the top of the last byte, 0x40.
            ObsoleteLoadBoardRelay.GetLoadBoardCmd(LoadBoardRelayMode.SINGLE_CHANNEL_ACTIVE, new[] { 2 }, true, bench.Ctx);
            Assert.Equal(new byte[] { 0, 0, 0, 0x40 }, board.LoadBoardRelays);

            ObsoleteReset.DigitalCardReset(bench.Ctx);
            ObsoleteReset.SystemReset(bench.Ctx);
            // The two resets together send four K7_RESET commands, and pin 1's relay ends open.
            Assert.Equal(4, board.Commands.Count(t => t.Name == "K7_RESET"));
            Assert.Equal(RelayState.OPEN, board.Pins[1].Relay);
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
