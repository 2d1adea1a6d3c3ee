/*
 * Sets VT on both pins by values, then on IO2 alone by an info, and checks that each channel holds
 * the termination for the VT factory the version picked.
 */
using System;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.VT;
using Ixvotor.Core.Primitives.Service.DcLevel;
using Xunit;
using static Ixvotor.Core.Tests.Levels.LevelsBench;

namespace Ixvotor.Core.Tests.Levels
{
    public class VtTests
    {
        /// <summary>
        /// VT88C_A is the configuration's default (no hardware version names it), VT88D_A is
        /// set directly, V170 (burn-in) names None, which sends nothing.
        /// </summary>
        [Theory]
        [InlineData(null, null, typeof(VTCommandFactory_88C_A))]
        [InlineData(null, VTVersion.VT88D_A, typeof(VTCommandFactory_88D_A))]
        [InlineData("V170", null, typeof(VTCommandFactory_None))]
        public void UpdateVtByValuesAndByInfoHoldsTheTermination(string hardwareVersion, VTVersion? version, Type factory)
        {
            // VTVersion is overwritten only when a version is given; otherwise the configuration's
            // value, from the hardware version or the default, stays.
            using var bench = Create(hardwareVersion, c => c.Configuration.VTVersion = version ?? c.Configuration.VTVersion);
            var vt = bench.Ctx.Pattern.DCLevel.VT;

            vt.UpdateVT(Pins, 1.5, 80);
            vt.UpdateVT(new[] { "IO2" }, new VTInfo { Voltage = new Expressionable<double>(2), Resistance = new Expressionable<double>(120) });

            Assert.IsType(factory, vt.CommandFactory);
            bool sends = factory != typeof(VTCommandFactory_None);
            foreach (int channel in new[] { 1, 2, 3, 4 })
            {
                var pin = bench.Board.Pins[channel];
                // The None factory leaves volts, ohms and relay at zero; otherwise channels 1 and
                // 2 (IO1) keep 1.5 V and 80 Ohm, while 3 and 4 (IO2) take the info's 2 V and 120
                // Ohm.
                var expected = !sends ? (0d, 0d, 0) : channel <= 2 ? (1.5, 80d, (int)VTTMUXRelayMode.ON) : (2d, 120d, (int)VTTMUXRelayMode.ON);
                Assert.Equal(expected, (pin.VtVolts, pin.VtOhms, pin.VtTmuxRelay));
            }
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
