using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.IxvotorSystem;
using Ixvotor.Core.Tests.Levels;
using Ixvotor.Core.Tests.Pattern;
using Ixvotor.Core.Tests.PatternRun;
using Xunit;

namespace Ixvotor.Core.Tests.Trim
{
#pragma warning disable CS0612
    /// <summary>
    /// Trims of the dynamic (RAM) pattern <see cref="PAT"/> on IO1, IO2, loaded after the 2 lines
    /// of R0: "10", "HL" (SEND1, source line 4, cycle 1, RAM address 3), "01". Site 2's IO1 high
    /// reaches only 0.9 V, so with VOH 1 V site 2 fails the H of line 4 until a trim changes that
    /// vector of site 2.
    /// </summary>
    public class TrimTests
    {
        private const string PAT = "R";

        private static readonly string[] Vectors = { "10", "SEND1 HL", "01" };

        private static TestBench Create(bool ttrTrim = true, string hardwareVersion = null)
        {
            var bench = LevelsBench.Create(hardwareVersion, c =>
            {
                c.Configuration.StopOnFail = false;
                c.Configuration.TTR_TRIM = ttrTrim;
            }, prepare: (catalog, root) =>
            {
                CompiledPattern.Add(catalog, root, "R0", 1, RunBench.Pins, new[] { "11", "00" }, true);
                CompiledPattern.Add(catalog, root, PAT, 2, RunBench.Pins, Vectors, true);
            });
            RunBench.SetLevels(bench.Ctx, voh: 1.0);
            RunBench.WeakSite2(bench);
            return bench;
        }

        private static int[] FailSites(TestBench bench)
        {
            return bench.Ctx.Pattern.Burst(PAT, RunBench.Pins, 1).FailSites.OrderBy(t => t).ToArray();
        }

        public static IEnumerable<object[]> Trims()
        {
            var trims = new Dictionary<string, Action<IFlowRunnerContext>>
            {
                ["Update lines + Refresh"] = c => { c.Pattern.Update(PAT, "IO1", 2, 4, 1, new[] { '0' }); c.Pattern.Refresh(); },
                ["Update opcode + Refresh"] = c => { c.Pattern.Update(PAT, "IO1", 2, OpCode.SEND1, new[] { '0' }); c.Pattern.Refresh(); },
                ["Update opcode value + Refresh(pattern, opcode)"] = c => { c.Pattern.Update(PAT, "IO1", 2, OpCode.SEND1, 0L); c.Pattern.Refresh(PAT, OpCode.SEND1); },
                ["UpdatePatternCache line + RefreshPatternMemory"] = c => { c.Pattern.UpdatePatternCache(PAT, "IO1", 2, 4, 'L'); c.Pattern.RefreshPatternMemory(); },
                ["UpdatePatternCache lines + RefreshPatternMemory"] = c => { c.Pattern.UpdatePatternCache(PAT, "IO1", 2, new[] { 4 }, new[] { 'L' }); c.Pattern.RefreshPatternMemory(); },
                ["UpdatePatternCache opcode + RefreshPatternMemory"] = c => { c.Pattern.UpdatePatternCache(PAT, "IO1", 2, OpCode.SEND1, new[] { 'L' }); c.Pattern.RefreshPatternMemory(); },
                ["ModifyVectorData opcode + FlushVectorData"] = c => { c.Pattern.ModifyVectorData(PAT, "IO1", 2, OpCode.SEND1, new[] { 'L' }); c.Pattern.FlushVectorData(); },
                ["ModifyVectorData lines + FlushVectorData"] = c => { c.Pattern.ModifyVectorData(PAT, "IO1", 2, 4, 1, new[] { 'X' }); c.Pattern.FlushVectorData(); },
                ["TrimPatternCode"] = c =>
                {
                    TrimPatternCode.TrimChangeSingleColumn(PAT, "IO1", 2, new[] { 4 }, 0, c);
                    TrimPatternCode.SendTrimInfo(PAT, new[] { 4 }, c);
                },
            };
            return trims.Select(t => new object[] { t.Key, t.Value });
        }

        /// <summary>
        /// Each way of trimming changes site 2's IO1 on line 4 (to L, X or a drive 0) in the loaded
        /// pattern, so the failing site passes on the next run; site 1's column stays as it was.
        /// </summary>
        [Theory]
        [MemberData(nameof(Trims))]
        public void Trim_OneColumnOfTheLoadedPattern_FailingSitePassesOnTheNextRun(string way, Action<IFlowRunnerContext> trim)
        {
            using var bench = Create();
            Assert.Equal(new[] { 2 }, FailSites(bench));

            trim(bench.Ctx);

            Assert.True(FailSites(bench).Length == 0, way);
            Assert.Equal('H', bench.Board.LastPattern.Vectors[1].Chars[bench.Board.LastPattern.Pins.IndexOf(1)]);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// A flow with a flash pattern (RunBench's) beside the RAM pattern starts; the flash pattern
        /// fails site 2 as its vectors give, and a trim of the RAM pattern changes only that pattern's result.
        /// </summary>
        [Fact]
        public void FlashAndRamPatterns_FlowStarts_FlashRunsAndTrimTakes()
        {
            using var bench = RunBench.Create(fill: c => (c.Configuration.StopOnFail, c.Configuration.TTR_TRIM) = (false, true),
                prepare: (catalog, root) => CompiledPattern.Add(catalog, root, PAT, 2, RunBench.Pins, Vectors, true));
            RunBench.SetLevels(bench.Ctx, voh: 1.0);
            RunBench.WeakSite2(bench);
            Assert.Equal(new[] { 2 }, bench.Ctx.Pattern.Burst(RunBench.PAT, RunBench.Pins, 1).FailSites);
            Assert.Equal(new[] { 2 }, FailSites(bench));

            bench.Ctx.Pattern.Update(PAT, "IO1", 2, 4, 1, new[] { '0' });
            bench.Ctx.Pattern.Refresh();

            Assert.Empty(FailSites(bench));
            Assert.Equal(new[] { 2 }, bench.Ctx.Pattern.Burst(RunBench.PAT, RunBench.Pins, 1).FailSites);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Trims longer than a register block (32 drive bits, 255 compare states) go in several
        /// blocks; the loaded pattern then holds every new vector, in order, from the start line on.
        /// </summary>
        [Fact]
        public void LongTrims_GoInSeveralBlocks_EveryLineChanges()
        {
            using var bench = LevelsBench.Create(fill: c => c.Configuration.StopOnFail = false,
                prepare: (catalog, root) => CompiledPattern.Add(catalog, root, PAT, 1, RunBench.Pins, Enumerable.Repeat("HL", 300).ToArray(), true));
            RunBench.SetLevels(bench.Ctx);
            var drive = Enumerable.Range(0, 70).Select(t => t % 3 == 0 ? '1' : '0').ToArray();
            var compare = Enumerable.Range(0, 270).Select(t => "01HLX"[t * 7 % 5]).ToArray();

            bench.Ctx.Pattern.Update(PAT, "IO1", 2, 5, drive.Length, drive);
            bench.Ctx.Pattern.Refresh();
            bench.Ctx.Pattern.ModifyVectorData(PAT, "IO2", 1, 10, compare.Length, compare);
            bench.Ctx.Pattern.FlushVectorData();
            bench.Ctx.Pattern.Burst(PAT, false);

            var loaded = bench.Board.LastPattern;
            string Column(int channel) => new string(loaded.Vectors.Select(t => t.Chars[loaded.Pins.IndexOf(channel)]).ToArray());
            Assert.Equal("HH" + new string(drive.Select(t => t == '1' ? 'H' : 'L').ToArray()) + new string('H', 228), Column(2));
            Assert.Equal(new string('L', 7) + new string(compare) + new string('L', 23), Column(3));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// With TTR_TRIM off the calls that need it refuse with _50008 and send nothing;
        /// ModifyVectorData by opcode refuses only from hardware version V160 (V16) on.
        /// </summary>
        [Theory]
        [InlineData("Update lines", null, true)]
        [InlineData("Update opcode", null, true)]
        [InlineData("Refresh", null, true)]
        [InlineData("ModifyVectorData lines", null, true)]
        [InlineData("FlushVectorData", null, true)]
        [InlineData("ModifyVectorData opcode", "V160", true)]
        [InlineData("ModifyVectorData opcode", null, false)]
        public void TtrTrimOff_CallsRefuse(string call, string hardwareVersion, bool refuses)
        {
            using var bench = Create(false, hardwareVersion);
            var calls = new Dictionary<string, Action<IPattern>>
            {
                ["Update lines"] = p => p.Update(PAT, "IO1", 2, 4, 1, new[] { '0' }),
                ["Update opcode"] = p => p.Update(PAT, "IO1", 2, OpCode.SEND1, new[] { '0' }),
                ["Refresh"] = p => p.Refresh(),
                ["ModifyVectorData lines"] = p => p.ModifyVectorData(PAT, "IO1", 2, 4, 1, new[] { 'L' }),
                ["FlushVectorData"] = p => p.FlushVectorData(),
                ["ModifyVectorData opcode"] = p => p.ModifyVectorData(PAT, "IO1", 2, OpCode.SEND1, new[] { 'L' }),
            };
            int sent = bench.Board.Commands.Count;

            var error = Record.Exception(() => calls[call](bench.Ctx.Pattern));

            if (refuses)
            {
                Assert.StartsWith("_50008", Assert.IsType<IxvotorException>(error).Message);
                Assert.Empty(bench.Ctx.TrimUpdateCacheManager.GetCompareBytes());
            }
            else
            {
                Assert.Null(error);
                Assert.Single(bench.Ctx.TrimUpdateCacheManager.GetCompareBytes());
            }
            Assert.Equal(sent, bench.Board.Commands.Count);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Trims the code refuses (a drive value on a compare vector, H/L through the drive
        /// register, an opcode the pattern lacks, a char outside 01HLX) change nothing: site 2
        /// still fails.
        /// </summary>
        [Theory]
        [InlineData("UpdatePatternCache drive on compare", "_50015")]
        [InlineData("Update compare char", "_50011")]
        [InlineData("ModifyVectorData missing opcode", "_50010")]
        [InlineData("UpdatePatternCache unknown char", "_50014")]
        public void RefusedTrims_LeaveThePatternAsItWas(string call, string key)
        {
            using var bench = Create();
            var calls = new Dictionary<string, Action<IPattern>>
            {
                ["UpdatePatternCache drive on compare"] = p => p.UpdatePatternCache(PAT, "IO1", 2, 4, '0'),
                ["Update compare char"] = p => p.Update(PAT, "IO1", 2, 4, 1, new[] { 'L' }),
                ["ModifyVectorData missing opcode"] = p => p.ModifyVectorData(PAT, "IO1", 2, OpCode.SEND2, new[] { 'L' }),
                ["UpdatePatternCache unknown char"] = p => p.UpdatePatternCache(PAT, "IO1", 2, 4, 'Z'),
            };

            var error = Record.Exception(() => calls[call](bench.Ctx.Pattern));
            bench.Ctx.Pattern.Refresh();
            bench.Ctx.Pattern.RefreshPatternMemory();
            bench.Ctx.Pattern.FlushVectorData();

            Assert.StartsWith(key, Assert.IsType<IxvotorException>(error).Message);
            Assert.Equal(new[] { 2 }, FailSites(bench));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
#pragma warning restore CS0612
}
