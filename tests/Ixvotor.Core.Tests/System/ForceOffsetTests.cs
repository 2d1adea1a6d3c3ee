using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;
using Xunit;

namespace Ixvotor.Core.Tests.SystemJobs
{
    public class ForceOffsetTests
    {
        private static readonly byte[] PmuInit = { 0x0E, 0xE0, 0x0A, 0x63, 0x8E };

        private static readonly byte[] DpsInit = { 0x0E, 0xE1, 0x0A, 0x63, 0x8E };

        /// <summary>
        /// The self-calibration file of the slot's board: 10 header lines (the DNA among them), a
        /// blank line, then channel, gain, offset, range, mode (PS = DPS channel). Offset 0 gives the
        /// DAC code 0x8000, 0.001 V gives 0x8003.
        /// </summary>
        private static void WriteOffsetFile(TestBench bench, string dna)
        {
            var header = new[] { "DNA," + dna, "SNID,SN01", "IP,127.0.0.1" }.Concat(Enumerable.Range(4, 7).Select(t => "Info" + t + ",-"));
            var rows = new[] { "1,1,0,2mA,FV", "2,1,0.001,2mA,FV", "1,1,0,60mA,MI", "PS1,1,0.001,60mA,FV", "PS2,1,0,60mA,FV" };
            Directory.CreateDirectory(bench.Flow.AppSettings.DCOffsetPath);
            File.WriteAllLines(Path.Combine(bench.Flow.AppSettings.DCOffsetPath, "Dna_" + SlotInfo.DEFAULT_DNA + ".csv"), header.Append("").Concat(rows));
        }

        [Theory]
        [InlineData(SlotInfo.DEFAULT_DNA, true, true)]
        [InlineData(SlotInfo.DEFAULT_DNA, false, true)]
        [InlineData(null, true, false)]
        [InlineData("ABCD", true, false)]
        public void SetForceOffsetSendsTheBlocksOfTheBoardFile(string fileDna, bool addInit, bool blocks)
        {
            using var bench = new TestBench();
            if (fileDna != null)
            {
                WriteOffsetFile(bench, fileDna);
            }

            bench.Ctx.System.DCSetting.SetForceOffset(addInit);

            var expected = new List<byte[]>();
            if (blocks)
            {
                // PPMU blocks by (range, mode) in file order: 2mA FV (range byte 3), 60mA MI (4).
                expected.Add(new byte[] { 0x0E, 0xE0, 0x03, 0x80, 0x00, 0x80, 0x03 });
                expected.Add(new byte[] { 0x0E, 0xE0, 0x04, 0x80, 0x00 });
            }
            if (addInit)
            {
                expected.Add(PmuInit);
            }
            if (blocks)
            {
                expected.Add(new byte[] { 0x0E, 0xE1, 0x04, 0x80, 0x03, 0x80, 0x00 });
            }
            if (addInit)
            {
                expected.Add(DpsInit);
            }
            Assert.Equal(expected, bench.Board.Commands.Select(t => t.Bytes));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
