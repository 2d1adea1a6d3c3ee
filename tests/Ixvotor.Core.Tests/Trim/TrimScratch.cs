using System;
using System.IO;
using System.Linq;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Tests.Pattern;
using Xunit;
using Xunit.Abstractions;

namespace Ixvotor.Core.Tests.Trim
{
    public class TrimScratch
    {
        private readonly ITestOutputHelper _out;
        public TrimScratch(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Scratch()
        {
            using var bench = new TestBench(files: root => File.WriteAllText(Path.Combine(root, "Frequence.xml"), Levels.LevelsBench.FREQUENCE_XML),
                prepare: (catalog, root) => CompiledPattern.Add(catalog, root, "R1", 1, new[] { "IO1", "IO2" }, new[] { "0L", "SEND1 1H", "0L" }, true));
            bench.Board.Dut.StuckAt[3] = false;
            bench.Ctx.DPS.Force(new[] { "VDD" }, 1.2, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            bench.Ctx.Pattern.DCLevel.Set(new[] { "IO1", "IO2" }, 1.2, 0.0, 0.8, 0.4);
            bench.Ctx.Pattern.ACTiming.Execute(Levels.LevelsBench.Setting("IO1", 100, 0, 0, 0, 0.5), Levels.LevelsBench.Setting("IO2", 100, 0, 0, 0, 0.5));
            foreach (var k in bench.Board.PatRam[0]) _out.WriteLine($"{k.Key}: {BitConverter.ToString(k.Value)}");
            try
            {
                var r = bench.Ctx.Pattern.Burst("R1", new[] { "IO1", "IO2" }, 1);
                _out.WriteLine($"pass {r.PatternResult} ps {string.Join(",", r.PassSites)} fs {string.Join(",", r.FailSites)}");
                bench.Ctx.Pattern.Update("R1", "IO2", 1, 4, 1, new[] { '0' });
                bench.Ctx.Pattern.Refresh();
                r = bench.Ctx.Pattern.Burst("R1", new[] { "IO1", "IO2" }, 1);
                _out.WriteLine($"pass {r.PatternResult} ps {string.Join(",", r.PassSites)} fs {string.Join(",", r.FailSites)}");
            }
            catch (Exception e) { _out.WriteLine(e.ToString()); }
            _out.WriteLine(bench.Board.LastPattern?.ToString());
            foreach (var c in bench.Board.Commands.Skip(0)) _out.WriteLine(c.ToString());
            foreach (var e in bench.StandIn.Errors) _out.WriteLine("ERR " + e);
        }
    }
}
