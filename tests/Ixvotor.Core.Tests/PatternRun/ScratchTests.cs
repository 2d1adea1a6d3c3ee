using System;
using System.IO;
using System.Linq;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Tests.Pattern;
using Xunit;
using Xunit.Abstractions;

namespace Ixvotor.Core.Tests.PatternRun
{
    public class ScratchTests
    {
        private readonly ITestOutputHelper _out;
        public ScratchTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Scratch()
        {
            using var bench = new TestBench("V130", files: root => File.WriteAllText(Path.Combine(root, "Frequence.xml"), Levels.LevelsBench.FREQUENCE_XML),
                prepare: (catalog, root) => CompiledPattern.Add(catalog, root, "P1", 1, new[] { "IO1", "IO2" }, new[] { "10", "LH", "HL*2", "01" }));
            bench.Ctx.DPS.Force(new[] { "VDD" }, 1.2, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            bench.Ctx.Pattern.DCLevel.Set(new[] { "IO1", "IO2" }, 1.2, 0.0, 1.0, 0.4);
            bench.Board.Dut.OutputHighVolts[2] = 0.9;
            System.Threading.SpinWait.SpinUntil(() => bench.Flow.PatternContext.PatternStorageService.GetPatternCycleIndex("P1") != null, 10000);
            bench.Ctx.Pattern.ACTiming.Execute(Levels.LevelsBench.Setting("IO1", 100, 0, 0, 0, 0.5), Levels.LevelsBench.Setting("IO2", 100, 0, 0, 0, 0.5));
            try
            {
                var r = bench.Ctx.Pattern.Burst("P1", new[] { "IO1", "IO2" }, 3);
                _out.WriteLine($"pass {r.PatternResult} lines {string.Join(";", r.ReadErrorMsgs.Select(m => m.ErrorCycle + ":" + m.Errorline + ":" + m.ChannelInfo.No))} ps {string.Join(",", r.PassSites)} fs {string.Join(",", r.FailSites)}");
            }
            catch (Exception e) { _out.WriteLine(e.ToString()); }
            foreach (var c in bench.Board.Commands) _out.WriteLine(c.ToString());
            for (int k = 0; k < 4; k++) foreach (var pg in bench.Board.Flash[k]) _out.WriteLine($"K7 {k} @{pg.Key}: " + BitConverter.ToString(pg.Value));
            _out.WriteLine(BitConverter.ToString(bench.Board.Commands.First(c => c.Name.StartsWith("PAGE_WRITE")).Bytes));
            foreach (var e in bench.StandIn.Errors) _out.WriteLine("ERR " + e);
        }
    }
}
