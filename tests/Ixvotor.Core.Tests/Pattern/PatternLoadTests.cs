using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Service.Pattern;
using Xunit;

namespace Ixvotor.Core.Tests.Pattern
{
    public class PatternLoadTests
    {
        /// <summary>
        /// Two K7s, short delays, and the CRC check after the download.
        /// </summary>
        internal static void TwoK7(FlowCatalog catalog)
        {
            // Every test here uses this as the bench's fill. With MAX_K7_COUNT at 2, pin i goes to
            // K7 i % 2, so IO1 lands on K7 0 and IO2 on K7 1.
            catalog.UpdateConfig(new Dictionary<string, string>
            {
                ["MAX_K7_COUNT"] = "2", ["DELAY_BEFORE_READ_ID_MS"] = "1", ["DELAY_ERASE_BLOCK_MS"] = "1", ["IS_CHECK_PATTERN_LOADING"] = "true",
            });
        }

        [Fact]
        public void Start_LoadsCompiledPatternsIntoFlash_MissingBinaryLeavesPatternNotCompiled()
        {
            using var bench = new TestBench(fill: TwoK7, prepare: (catalog, root) =>
            {
                CompiledPattern.Add(catalog, root, "P1", 1, new[] { "IO1", "IO2" }, new[] { "01", "HL*3", "10" });
                // The trailing 1 leaves out P2's binary for K7 1. Without it P2 is not downloaded,
                // so its PrepareDown stays false and it gets no pattern record.
                CompiledPattern.Add(catalog, root, "P2", 2, new[] { "IO1", "IO2" }, new[] { "11" }, 1);
            });

            var storage = bench.Flow.PatternContext.PatternStorageService;
            string binaries = Path.Combine(bench.Root, "Pattern", "PatternData", "P1", "PatternBinary");
            for (int k7 = 0; k7 < 2; k7++)
            {
                // Only P1 reaches flash, so each K7 holds exactly one page, at address 0, and it
                // is byte-equal to the binary CompiledPattern wrote.
                var page = Assert.Single(bench.Board.Flash[k7]);
                Assert.Equal(0, page.Key);
                Assert.Equal(File.ReadAllBytes(Path.Combine(binaries, $"P1_K7{(K7Type)k7}_1.bin")), page.Value);
            }
            var loaded = Assert.Single(bench.Board.Patterns).Value;
            Assert.Equal(new[] { 1, 2, 3, 4 }, loaded.Pins);
            // The 5 cycles come from 1 + 3 + 1, for "01", "HL*3" and "10".
            Assert.Equal(5, loaded.Cycles);
            var patterns = bench.Catalog.GetAll<PatternInfo>();
            Assert.Equal(new[] { true, false }, patterns.Select(t => t.PrepareDown));
            Assert.Equal(new[] { "P1" }, storage.GetAllPatternRecord().Select(t => t.PatternName));
            Assert.Equal(new byte[] { 0x0E, 0xE6, 0x04, 0, 1 }, bench.Flow.PatternContext.DicPatternOrders[0]["P1_K7U1_1"].ListPatternStartInstruction.Single());
            string crc = File.ReadAllText(Path.Combine(bench.Root, "Pattern", "Summary", "PatternCrc_Slot1.txt"));
            // The summary must hold four passing results and no failing one, meaning every CRC
            // check after the download matched.
            Assert.Equal(4, crc.Split('\n').Count(t => t.Contains("Result:  True")));
            Assert.DoesNotContain("False", crc);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Sectors 31 and 32 span two 16-sector blocks: both are erased and checked, sector 0 is
        /// left alone.
        /// </summary>
        [Fact]
        public void Erase_UnalignedRange_ErasesAndChecksTheRangeOnly()
        {
            using var bench = new TestBench(fill: TwoK7);
            // Keys are byte addresses, so with 4096-byte sectors 32 * 4096 is sector 32, inside
            // the erased range 31 to 32. Only the page of sector 0 may survive.
            bench.Board.Flash[0][0] = new byte[] { 0 };
            bench.Board.Flash[0][32 * 4096] = new byte[] { 0 };

            new EraseOnorDomain(bench.Ctx).ChipErase(bench.Catalog.Configuration.StartK7Type, 31, 2);

            Assert.Equal(new long[] { 0 }, bench.Board.Flash[0].Keys);
        }

        /// <summary>
        /// K7 0 has exactly 256 directions and K7 1 has 300: K7 0 is finished after the first
        /// group, so the second holds K7 1's last 44, a sum command per board, the start
        /// configuration and the start command.
        /// </summary>
        [Fact]
        public void DirectionGroups_BoardWithExactly256Directions_StopsAfterItsFullGroup()
        {
            using var bench = new TestBench(fill: TwoK7);
            var tables = bench.Flow.PatternContext.DicK7DirectionTable[0];
            // Keys 2 to 255 go to K7 0 and keys 2 to 299 go to K7 1. TryAdd leaves any key already
            // present untouched.
            for (int i = 2; i < 300; i++)
            {
                if (i < 256)
                {
                    tables[0].TryAdd(i.ToString("X16"), i);
                }
                tables[1].TryAdd(i.ToString("X16"), i);
            }

            var groups = new PatternDirectionDomain(bench.Flow.PatternContext, bench.Ctx.Pattern.Hardware).GetAllK7DireactionInstructionLinkedListSplit256(1, 2);

            Assert.Equal(2, groups.Count);
            // The 44 is 300 - 256, K7 1's directions past its first full group. The two 2s are the
            // sum commands, then the start configuration with the start command.
            Assert.Equal(44 + 2 + 2, groups[1].Count);
        }
    }
}
