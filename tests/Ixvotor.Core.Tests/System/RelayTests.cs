using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Primitives.Service.Internal;
using Xunit;

namespace Ixvotor.Core.Tests.SystemJobs
{
    public class RelayTests
    {
        [Fact]
        public void SwitchesSendTheWholeRecordedVectorAndTheStandInFollows()
        {
            using var bench = new TestBench();
            var board = bench.Board;

            // IO1 covers channels 1 and 2 and IO2 covers 3 and 4, so channel 5 keeps FPGA.
            bench.Ctx.Relay.SwitchToPPMU(new[] { "IO1" }).SwitchToOpen(new[] { "IO2" });
            Assert.Equal(new[] { RelayState.PPMU, RelayState.PPMU, RelayState.OPEN, RelayState.OPEN, RelayState.FPGA },
                Enumerable.Range(1, 5).Select(t => board.Pins[t].Relay));
            var last = board.Commands.Last();
            Assert.Equal("RELAY_SET", last.Name);
            // Bytes 3 and 4, read high byte first, must give 256 even though only four channels
            // changed.
            Assert.Equal(256, (last.Bytes[3] << 8) | last.Bytes[4]);

            bench.Ctx.Relay.SwitchToDigitalCard(new[] { "IO1" });
            InternalServiceFactory.Create(bench.Ctx).SwitchToShort(new[] { "IO2" });
            Assert.Equal(new[] { RelayState.FPGA, RelayState.FPGA, RelayState.SHORT, RelayState.SHORT }, Enumerable.Range(1, 4).Select(t => board.Pins[t].Relay));
            // Board pin index 0 is skipped, so recorder entry 0 lines up with board channel 1.
            Assert.Equal(bench.Ctx.RelayStateRecorder.RelayStates, board.Pins.Skip(1).Select(t => t.Relay));

            // With no pins the batch switches every channel (but those of marked sites).
            bench.Ctx.Relay.CreateBatch().SetMode(RelayMode.PowerMeasureUnit).SetPin("IO2").Execute();
            // With SetPin, only IO2's channels switch; channel 4 is IO2 on site 2.
            Assert.Equal(RelayState.PPMU, board.Pins[4].Relay);
            bench.Ctx.Relay.CreateBatch().SetMode(RelayMode.Open).Execute();
            Assert.All(board.Pins.Skip(1), t => Assert.Equal(RelayState.OPEN, t.Relay));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void CloneCopiesTheCatalogRelayAndRefusesUnknownNames()
        {
            // The fill step adds a catalog relay named R1 in ToPPMU mode.
            using var bench = new TestBench(fill: c => c.Update(new List<RelayInfo> { new RelayInfo { Name = "R1", Mode = RelayMode.ToPPMU } }));

            var clone = bench.Ctx.Relay.Clone("R1");
            clone.Mode = RelayMode.Open;

            // Changing the clone's mode leaves R1 in the catalog unchanged.
            Assert.Equal(RelayMode.ToPPMU, bench.Catalog.GetByName<RelayInfo>("R1").Mode);
            Assert.Throws<KeyNotFoundException>(() => bench.Ctx.Relay.Clone("R2"));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void RelayVersionNoneRefusesAndSendsNothing()
        {
            // Hardware version V170 makes every relay call below refuse.
            using var bench = new TestBench("V170");

            var ex = Assert.Throws<IxvotorException>(() => bench.Ctx.Relay.SwitchToDigitalCard(new[] { "IO1" }));
            Assert.StartsWith("_40000", ex.Message);
            Assert.Throws<IxvotorException>(() => bench.Ctx.Relay.CreateBatch());
            // Both refusals happen before any command reaches the board.
            Assert.Empty(bench.Board.Commands);
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
