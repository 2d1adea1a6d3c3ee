using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.DebugTool;
using Xunit;

namespace Ixvotor.Core.Tests.Logging
{
    public class DebugToolTests
    {
        /// <summary>
        /// The first temperature read sees the supplies' heat, the reset switches them off, the
        /// second read then gives 25 C (400 counts) on each of the 4 sensors; a command without
        /// expected bytes fails alone (it stopped the file before the mend).
        /// </summary>
        [Fact]
        public void XmlCommandsAreSentAndEachReplyIsComparedWithItsExpectedBytes()
        {
            using var bench = new TestBench();
            bench.Ctx.DPS.Force(new[] { "VDD" }, 5, DpsMode.FVMI, DpsIRange._60mA, VRange.Normal);
            string path = Path.Combine(bench.Root, "commands.xml");
            File.WriteAllText(path, "<root>"
                + Cmd("hot", "0E 05 01", 0, "00 00")
                + Cmd("reset", "0E 02", 1, "00 00")
                + Cmd("cold", "0E 05 01", 0, "01 90 01 90 01 90 01 90")
                + Cmd("unchecked", "0E 05 01", 0, null)
                + Cmd("still cold", "0E 05 01", 0, "01 92 01 92 01 92 01 92")
                + "</root>");
            var log = new List<string>();

            ReadXmlCommand.GetXmlCommand(path, bench.Ctx.Communicator, log.Add);

            // Only the unchecked command and the last read fail; each log entry carries its own
            // Result line.
            Assert.Equal(new[] { "True", "True", "True", "False", "False" }, log.Select(t => Field(t, "Result")));
            // The first read's reply is 01 92 per sensor, 0x0192 = 402 counts, two above the 400
            // that the cold read expects.
            Assert.Equal("01 92 01 92 01 92 01 92", Field(log[0], "Receive"));
            // The last five commands the board got are the five from the file, in file order.
            Assert.Equal(new[] { "READ_TEMPERATURE", "SYSTEM_RESET", "READ_TEMPERATURE", "READ_TEMPERATURE", "READ_TEMPERATURE" }, bench.Board.Commands.Skip(bench.Board.Commands.Count - 5).Select(t => t.Name));
            Assert.Empty(bench.StandIn.Errors);
        }

        private static string Cmd(string name, string hex, int delay, string expected)
        {
            // Leaving out expected gives a command with nothing to compare against, the unchecked
            // case.
            return $"<cmd><name>{name}</name><commandcontext>{hex}</commandcontext><delay>{delay}</delay>{(expected == null ? "" : $"<expected>{expected}</expected>")}</cmd>";
        }

        private static string Field(string log, string name)
        {
            // Takes the first line starting with the name and " : " and returns the rest trimmed;
            // First throws if no such line exists.
            return log.Split('\n').First(t => t.StartsWith(name + " : ")).Substring(name.Length + 3).Trim();
        }

        /// <summary>
        /// The setting commands of a pattern are written, then read back from FPGA U9 (pattern name
        /// ..._U9_slot): each reply is the configuration the setting command left.
        /// </summary>
        [Fact]
        public void FpgaRegistersReadBackThePatternsSettingCommands()
        {
            using var bench = new TestBench();
            byte[] presetting = { 0x0E, 0xE6, 0x06, 0x00, 0x02, 0x00, 0x07, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77 };
            byte[] start = { 0x0E, 0xE6, 0x03, 0x00, 0x01, 0x00, 0x07, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };
            bench.Ctx.Communicator.Send(presetting);
            bench.Ctx.Communicator.Send(start);
            var orders = new InfoStorageWithSlotPerName<PatternOrderInfo>("PatternOrderInfo");
            var order = new PatternOrderInfo { PatternName = "PAT_U9_1" };
            order.ListPatternValidInstruction.AddLast(presetting);
            order.ListPatternStartInstruction.AddLast(start);
            // Both setting commands are stored under slot 1 for the pattern name the read-back is
            // given, the valid instruction before the start instruction.
            orders.UpdateInfos(order, 1);
            var log = new List<string>();

            ReadFPGARegValue.SendReadCommands("PAT_U9_1", bench.Ctx.Communicator, orders, log.Add);

            // Each read command is its setting command with the second byte 0xE6 replaced by 0x0F,
            // the rest unchanged, in stored order.
            Assert.Equal(new[] { "0E 0F 06 00 02 00 07 11 22 33 44 55 66 77", "0E 0F 03 00 01 00 07 01 02 03 04 05 06 07" }, log.Select(t => Field(t, "Send")));
            Assert.All(log, t => Assert.Equal(Field(t, "SetConfig Command"), Field(t, "Receive")));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void UserDataIsKeptByCaseInsensitiveNameUntilTheFlowEnds()
        {
            using var bench = new TestBench();
            var global = bench.Flow.GlobalUserData;
            var local = bench.Ctx.LocalUserData;

            global.SetObject("Trim", new List<int> { 3 });
            local.SetObject("Trim", "local");

            Assert.Equal(new List<int> { 3 }, global.GetObject<List<int>>("TRIM"));
            // The name matches but the stored value is a list, so asking for a string gives null.
            Assert.Null(global.GetObject<string>("trim"));
            // The local store keeps its own value under the same name.
            Assert.Equal("local", local.GetObject("trim"));
            bench.Flow.Dispose();
            // Disposing the flow empties the global store.
            Assert.Null(global.GetObject("Trim"));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
