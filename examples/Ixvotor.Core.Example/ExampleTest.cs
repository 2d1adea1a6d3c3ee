using System.Collections.Generic;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Primitives.Extend;

namespace Ixvotor.Core.Example
{
    /// <summary>
    /// A small test program: each method forces, measures and judges against the binning of its
    /// test number, or runs a pattern; the judger bins the sites.
    /// </summary>
    public class ExampleTest : IxvotorCode
    {
        /// <summary>
        /// VDD forced to 1.2 V, its voltage measured (T100: 1.1 V to 1.3 V).
        /// </summary>
        public List<SiteInfo> VddVoltage()
        {
            DPS.Force(new[] { "VDD" }, 1.2, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            return DPS.Measure(new[] { "VDD" }, true, 100u);
        }

        /// <summary>
        /// VCC forced to 2 V, its current into the device measured (T200: 1.5 mA to 2.5 mA).
        /// </summary>
        public List<SiteInfo> VccCurrent()
        {
            DPS.Force(new[] { "VCC" }, 2.0, DpsMode.FVMI, DpsIRange._60mA, VRange.Normal);
            return DPS.Measure(new[] { "VCC" }, true, 200u);
        }

        /// <summary>
        /// IO pins switched to the PPMU and forced to 1 V, their current measured (T300: 8 uA to
        /// 12 uA).
        /// </summary>
        public List<SiteInfo> IoLeakage()
        {
            RELAY.SwitchToPPMU(new[] { "IO1", "IO2" });
            PPMU.Force(new[] { "IO1", "IO2" }, 1.0, PpmuMode.FVMI, PpmuIRange._20uA, VRange.Normal);
            return PPMU.Measure(new[] { "IO1", "IO2" }, true, 300u);
        }

        /// <summary>
        /// The same force with the IO relays open: no current flows (T400: -0.5 uA to 0.5 uA);
        /// the pins go back to the digital card after.
        /// </summary>
        public List<SiteInfo> IoOpen()
        {
            RELAY.SwitchToOpen(new[] { "IO1", "IO2" });
            var sites = PPMU.Measure(new[] { "IO1", "IO2" }, true, 400u);
            RELAY.SwitchToDigitalCard(new[] { "IO1", "IO2" });
            return sites;
        }

        /// <summary>
        /// Pattern PAT run once on the digital card with levels for VDD 1.2 V (drive 1.2 V / 0 V,
        /// compare above 0.8 V / below 0.4 V): pass or fail per site.
        /// </summary>
        public Dictionary<int, bool> Functional()
        {
            PATTERN.DCLevel.Set(new[] { "IO1", "IO2" }, 1.2, 0, 0.8, 0.4);
            return PATTERN.Burst("PAT", new List<string> { "IO1", "IO2" });
        }
    }
}
