using System.Linq;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Xunit;

namespace Ixvotor.Core.Tests.Start
{
    public class StartTests
    {
        [Fact]
        public void RunnerContextOverTheStandInMeasuresWhatWasForced()
        {
            using var bench = new TestBench();

            bench.Ctx.DPS.Force(new[] { "VDD" }, 1.2, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            var sites = bench.Ctx.DPS.Measure(new[] { "VDD" }, false, 100u);

            Assert.Equal(new[] { 1, 2 }, sites.Select(s => s.No).OrderBy(n => n));
            Assert.All(sites, s => Assert.Equal(1.2, s["VDD"].Result, 2));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
