using System;
using System.Linq;
using Ixvotor.Core.Model;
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
            // Measure gives one entry per site; the bench has sites 1 and 2, and each must read
            // back the forced 1.2 V to two decimal places.
            var sites = bench.Ctx.DPS.Measure(new[] { "VDD" }, false, 100u);

            Assert.Equal(new[] { 1, 2 }, sites.Select(s => s.No).OrderBy(n => n));
            Assert.All(sites, s => Assert.Equal(1.2, s["VDD"].Result, 2));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// The HardwareVersion setting applies its generation's sub-versions before the runner
        /// context picks its classes.
        /// </summary>
        [Theory]
        [InlineData("V170", "DpsCommandFactoryBurnin", "NonePPMUService", "NoneRelayCommandFactory")]
        [InlineData("V160", "DpsCommandFactory", "PPMU256Service", "RelayCommandFactory")]
        [InlineData("V120", "DpsCommandFactory", "PPMUOriginService", "RelayCommandFactory")]
        public void HardwareVersionChoosesTheRunnerContextsClasses(string version, string dpsFactory, string ppmuService, string relayFactory)
        {
            using var bench = new TestBench(version);

            // The version string is parsed by name into HardwareAbstractVersion, so each
            // InlineData version must name a member of that enum; the class names are compared by
            // their type names.
            Assert.Equal(Enum.Parse<HardwareAbstractVersion>(version), bench.Flow.FlowConfiguration.HardwareAbstractVersion);
            Assert.Equal(dpsFactory, bench.Ctx.DPS.CommandFactory.GetType().Name);
            Assert.Equal(ppmuService, bench.Ctx.PPMU.GetType().Name);
            Assert.Equal(relayFactory, bench.Ctx.Relay.CommandFactory.GetType().Name);
        }
    }
}
