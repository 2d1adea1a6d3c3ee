/*
 * Round-trips application settings through AppSettings.json in the settings folder and checks how
 * UpdateFrom carries settings and root-based paths over from a flow.
 */
using System.IO;
using Ixvotor.Core.Common;
using Ixvotor.Core.Primitives;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixvotor.Core.Tests.Logging
{
    public class AppSettingsTests
    {
        [Fact]
        public void SettingsAreCreatedSavedAndResolvedFromTheSettingsFolder()
        {
            // The file is removed first so that Resolve(true) has to create it.
            string path = Path.Combine(ApplicationDataPath.Settings, "AppSettings.json");
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            var created = AppSettings.Resolve(true);
            bool fileCreated = File.Exists(path);
            created.DatalogReadErrorLine = true;
            created.SocketDumpFolder = "dump";
            created.SlotSyncClockPort = 7;
            created.Language = "zh-CN";
            created.Save();
            // The saved JSON uses its own keys: the dump folder is written as OfflineRecorderPath,
            // SocketDumpData as RAW, and neither SocketDumpMode nor RootPath appears.
            var json = JObject.Parse(File.ReadAllText(path));
            var resolved = AppSettings.Resolve();
            // Deleted before the asserts, so a failing assert cannot leave the file behind for the
            // next run.
            File.Delete(path);

            Assert.True(fileCreated);
            Assert.Equal("dump", (string)json["OfflineRecorderPath"]);
            Assert.Equal("RAW", (string)json["SocketDumpData"]);
            Assert.Null(json["SocketDumpMode"]);
            Assert.Null(json["RootPath"]);
            // The separator was never set, so its "@" comes through creation, save and resolve
            // unchanged.
            Assert.Equal((true, "dump", 7, "zh-CN", "@"), (resolved.DatalogReadErrorLine, resolved.SocketDumpFolder, resolved.SlotSyncClockPort, resolved.Language, resolved.DatalogTestNameSeparator));
        }

        [Fact]
        public void UpdateFromCarriesTheSettingsAndTheRootOfTheFlow()
        {
            using var bench = new TestBench();
            bench.Flow.AppSettings.Language = "zh-CN";
            var settings = new AppSettings();

            settings.UpdateFrom(bench.Flow.AppSettings);

            Assert.Equal("zh-CN", settings.Language);
            Assert.Equal(Path.Combine(bench.Root, "Frequence.xml"), settings.FreqXmlFile);
            Assert.Equal(Path.Combine(bench.Root, "DebugToolConfig.xml"), settings.DebugToolXmlParamPath);
            Assert.Equal(Path.Combine(bench.Root, "SelfCalibration"), settings.DCOffsetPath);
            Assert.Equal(Path.Combine(bench.Root, "DPSPPMUParam", "FPGADelayConfig.csv"), settings.FPGADelayInfoPath);
            // A fresh AppSettings without UpdateFrom puts its calibration folder under the
            // application data root instead of the bench's root.
            Assert.Equal(Path.Combine(ApplicationDataPath.RootPath, "SelfCalibration"), new AppSettings().DCOffsetPath);
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
