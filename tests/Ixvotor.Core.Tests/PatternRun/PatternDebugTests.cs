using System.Linq;
using Ixvotor.Core.Primitives.IxvotorSystem;
using Ixvotor.Core.Tests.Levels;
using Xunit;
using static Ixvotor.Core.Tests.PatternRun.RunBench;

namespace Ixvotor.Core.Tests.PatternRun
{
    public class PatternDebugTests
    {
        /// <summary>
        /// The debug view of PAT: its load index, its run time under timing T (5 cycles of 100 ns,
        /// in ms) and per K7 its presetting (index 1) and the direction, driver and CPLD presettings
        /// a burst sends.
        /// </summary>
        [Fact]
        public void GetPatternInfo_GivesIndexRunTimeAndTheK7Presettings()
        {
            using var bench = Create(fill: c => c.Update(new[] { LevelsBench.Timing(c, "T", 100, 0.25f, 0.5f) }));
            SetLevels(bench.Ctx);
            bench.Board.Commands.Clear();
            bench.Ctx.Pattern.Burst(PAT, Pins);

            var info = PatternDebug.GetPatternInfo(bench.Ctx, PAT, "T");

            Assert.Equal((1, 0.0005, null), (info.Id, info.Time, info.Cycles));
            Assert.Equal(16, info.Configs.Count);
            Assert.All(info.Configs.Where((t, i) => i % 4 == 0), t => Assert.Equal(new byte[] { 0x0E, 0x90 }, t.Take(2)));
            Assert.All(info.Configs.Where((t, i) => i % 4 == 0), t => Assert.Equal(new byte[] { 0, 1 }, t.Skip(t.Length - 2)));
            Assert.All(info.Configs.Where((t, i) => i % 4 != 0), t => Assert.Contains(bench.Board.Commands, c => c.Bytes.SequenceEqual(t)));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
