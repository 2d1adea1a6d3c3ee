/*
 * Checks FlowConfiguration as filled through FlowCatalog.UpdateConfig from a string-to-string map.
 * Settings are matched to properties by name regardless of case, and keys that match no property
 * are kept as extension settings. Each call starts again from defaults. GetAllConfigs lists values
 * under their setting names, and feeding that output into another catalog reproduces the same
 * listing. Theories also cover which settings a flow mode enables and the profile a hardware
 * version string selects.
 */
using System.Collections.Generic;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Dps;
using Xunit;

namespace Ixvotor.Core.Tests.Model
{
    public class FlowConfigurationTests
    {
        [Fact]
        public void UpdateConfigParsesSettingsByNameAndResetsOnTheNextCall()
        {
            var catalog = new FlowCatalog();
            // Key case is ignored, so "dpsversion" sets DpsVersion. A range is written as "[min,
            // max]", and MyOwnKey becomes an extension setting.
            catalog.UpdateConfig(new Dictionary<string, string>
            {
                ["dpsversion"] = "dps12",
                ["VTVRange"] = "[0.5, 4]",
                ["MaxFlowCmdCount"] = "42",
                ["MyOwnKey"] = "x",
            });
            var config = catalog.Configuration;

            Assert.Equal(DpsVersion.Dps12, config.DpsVersion);
            // Choosing Dps12 also makes the catalog's DPS channel range end at 12.
            Assert.Equal(12, catalog.DpsChannelRange.Max);
            Assert.Equal((0.5, 4.0), (config.VTVRange.Min, config.VTVRange.Max));
            Assert.Equal(42, config.MaxFlowCmdCount);
            Assert.True(catalog.TryGetExtensionConfig("MYOWNKEY", out string value));
            Assert.Equal("x", value);
            // Text that does not parse makes Update return false and keeps the earlier value of
            // 42.
            Assert.False(config.Update("MaxFlowCmdCount", "many"));
            Assert.Equal(42, config.MaxFlowCmdCount);

            // An empty map resets everything: DpsVersion returns to Dps32 and the extension key is
            // gone. The same config object is checked, so the reset happens in place.
            catalog.UpdateConfig(new Dictionary<string, string>());
            Assert.Equal(DpsVersion.Dps32, config.DpsVersion);
            Assert.False(catalog.TryGetExtensionConfig("MyOwnKey", out _));
        }

        [Theory]
        [InlineData("HardwareVersion", nameof(FlowConfiguration.HardwareAbstractVersion), "V150")]
        [InlineData("EnableSecondPhase", nameof(FlowConfiguration.EnableL2FreqCoef), "True")]
        [InlineData("DPSForceSwicthRelayDelay", nameof(FlowConfiguration.DPSForceSwicthRelayDelayUs), "1234")]
        [InlineData("Resend_Next_Pkt", nameof(FlowConfiguration.ResendNextPkt), "True")]
        public void SettingNamesThatDifferFromPropertiesAreSetAndListedByTheSettingName(string setting, string property, string text)
        {
            var catalog = new FlowCatalog();
            catalog.UpdateConfig(new Dictionary<string, string> { [setting] = text });

            // Reflection reads the property by name, so the test shows that a setting whose name
            // differs from its property lands on the right property and is listed back under the
            // setting name.
            Assert.Equal(text, typeof(FlowConfiguration).GetProperty(property).GetValue(catalog.Configuration).ToString());
            Assert.Equal(text, catalog.Configuration.GetAllConfigs()[setting]);
        }

        // Failed before EnumEx.Format printed the first declared name: PatternVersion showed "Type_1_2".
        [Fact]
        public void GetAllConfigsPrintsFirstDeclaredEnumNamesAndReadsBackTheSame()
        {
            var configs = new FlowCatalog().Configuration.GetAllConfigs();
            var other = new FlowCatalog();
            other.UpdateConfig(configs);

            // The default PatternVersion is listed as Origin_K7_Sync.
            Assert.Equal("Origin_K7_Sync", configs["PatternVersion"]);
            Assert.Equal(configs, other.Configuration.GetAllConfigs());
        }

        [Theory]
        [InlineData(0, "CycleTimeMs", true)]
        [InlineData(1, "CycleTimeMs", false)]
        [InlineData(1, "StopOnFail", true)]
        [InlineData(1, "MyOwnKey", true)]
        public void IsEnabledFollowsTheFlowMode(int flowMode, string setting, bool expected)
        {
            // Flow mode 0 enables CycleTimeMs and mode 1 does not. StopOnFail and extension keys
            // stay enabled in mode 1.
            var catalog = new FlowCatalog(flowMode);
            catalog.UpdateConfig(new Dictionary<string, string> { ["MyOwnKey"] = "x" });

            Assert.Equal(expected, catalog.Configuration.IsEnabled(setting));
        }

        [Theory]
        [InlineData("Burnin", HardwareAbstractVersion.V170, DpsVersion.Dps12, PpmuVersion.None, PatternVersion.K7_Sync_V2, 32, 10)]
        [InlineData("FW v1.1.1.2.1_15_33B", HardwareAbstractVersion.V140, DpsVersion.Dps32, PpmuVersion.Origin, PatternVersion.K7_Sync_V3, 8, 7.5)]
        public void ChoosingAHardwareVersionSetsItsProfile(string text, HardwareAbstractVersion version, DpsVersion dps, PpmuVersion ppmu,
            PatternVersion pattern, int frequencyDoubling, double minPeriod)
        {
            var catalog = new FlowCatalog();
            // One hardware version text sets several properties at once, down to the minimum AC
            // period. Both a plain name and a firmware string are accepted.
            catalog.UpdateConfig(new Dictionary<string, string> { ["HardwareVersion"] = text });
            var config = catalog.Configuration;

            Assert.Equal((version, dps, ppmu, pattern), (config.HardwareAbstractVersion, config.DpsVersion, config.PpmuVersion, config.PatternVersion));
            Assert.Equal((frequencyDoubling, minPeriod), (config.FrequencyDoubling, config.ACTimingPeriodRange.Min));
        }
    }
}
