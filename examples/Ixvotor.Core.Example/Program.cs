using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives;
using Ixvotor.Core.Primitives.Service.Pattern;

namespace Ixvotor.Core.Example
{
    /// <summary>
    /// The caller's part of the start: fills a catalog (one slot, two sites) and writes a small
    /// compiled pattern (the compiler's output) into the pattern workspace, creates the flow context
    /// and the runner context of slot 1 (which load the pattern into the tester), hands it to
    /// <see cref="ExampleTest"/> and prints each result, the pattern's pass or fail per site and the
    /// sites' bins. A forced value changed in ExampleTest changes the printed value, and a value
    /// outside the limits puts the sites into the test's fail bin.
    /// <para>dotnet run --project examples/Ixvotor.Core.Example -- [port (5025)], with the tester
    /// (or its stand-in) listening for slot 1 on 127.0.0.1 at that port.</para>
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 5025;
            string workspace = Path.Combine(Path.GetTempPath(), "ixvotor-example");
            if (Directory.Exists(workspace))
            {
                Directory.Delete(workspace, true);
            }
            var catalog = FillCatalog(port, workspace);
            // The data files (Frequence.xml, init values, offsets ...) are read from the root of the
            // settings; FlowContext's third argument would name another folder.
            using (var flowContext = new FlowContext(catalog, AppSettings.Resolve()))
            using (var runnerContext = new FlowRunnerContext(flowContext, 1))
            {
                var test = new ExampleTest();
                test.Inject(runnerContext);
                Print(runnerContext, 100, test.VddVoltage());
                Print(runnerContext, 200, test.VccCurrent());
                Print(runnerContext, 300, test.IoLeakage());
                Print(runnerContext, 400, test.IoOpen());
                foreach (var site in test.Functional().OrderBy(t => t.Key))
                {
                    Console.WriteLine($"pattern PAT: site {site.Key} {(site.Value ? "pass" : "fail")}");
                }
                foreach (var site in runnerContext.ChannelMapProvider.GetAllSiteInfos())
                {
                    var bin = site.SiteTestInfo;
                    Console.WriteLine($"site {site.No}: {bin.Status}, soft bin {bin.SoftBin} {bin.SoftBinName}, hard bin {bin.HardBin} {bin.HardBinName}, test {bin.TestNo}");
                }
            }
            return 0;
        }

        /// <summary>
        /// Slot 1 with sites 1 and 2: IO1, IO2 on IO channels site, site+2; VDD, VCC on DPS
        /// channels site, site+2; a fail bin per test and a numeric binning per test; pattern PAT
        /// compiled into <paramref name="workspace"/>.
        /// </summary>
        private static FlowCatalog FillCatalog(int port, string workspace)
        {
            var catalog = new FlowCatalog();
            // The hardware generation; its versions choose the runner context's classes.
            catalog.UpdateConfig(new Dictionary<string, string> { ["HardwareVersion"] = "V120Sync" });
            // Slot 1 at the stand-in, selected before UpdateChannelMap copies it into the slot.
            foreach (var tcp in catalog.GetEnumerable<TcpInfo>().Where(t => t.No == 1))
            {
                tcp.Ip = "127.0.0.1";
                tcp.Port = port;
                tcp.IsSelect = true;
            }
            var rows = new List<ChannelDataInfo>();
            foreach (int site in new[] { 1, 2 })
            {
                rows.Add(new ChannelDataInfo { SignalName = "IO1", SlotNumber = 1, SiteNumber = site, ChannelNumber = site, SignalType = AllSignalType.IO });
                rows.Add(new ChannelDataInfo { SignalName = "IO2", SlotNumber = 1, SiteNumber = site, ChannelNumber = site + 2, SignalType = AllSignalType.IO });
                rows.Add(new ChannelDataInfo { SignalName = "VDD", SlotNumber = 1, SiteNumber = site, ChannelNumber = site, SignalType = AllSignalType.Power });
                rows.Add(new ChannelDataInfo { SignalName = "VCC", SlotNumber = 1, SiteNumber = site, ChannelNumber = site + 2, SignalType = AllSignalType.Power });
            }
            catalog.UpdateChannelMap(rows);

            var dcFail = new HardBinInfo("HB_DC_FAIL", 2, BinType.FAIL, BinMapColor.Red);
            catalog.Update(catalog.GetAll<HardBinInfo>().Append(dcFail).ToList());
            catalog.Update(catalog.GetAll<SoftBinMapInfo>().Concat(new[]
            {
                new SoftBinMapInfo("SB_VDD_FAIL", 10, dcFail),
                new SoftBinMapInfo("SB_VCC_FAIL", 11, dcFail),
                new SoftBinMapInfo("SB_LEAK_FAIL", 12, dcFail),
                new SoftBinMapInfo("SB_OPEN_FAIL", 13, dcFail),
            }).ToList());
            catalog.Update(new List<BinningInfo>
            {
                Numeric(catalog, "VddVoltage", 100, "V", 1.1f, 1.3f, "SB_VDD_FAIL", "VDD"),
                Numeric(catalog, "VccCurrent", 200, "mA", 1.5f, 2.5f, "SB_VCC_FAIL", "VCC"),
                Numeric(catalog, "IoLeakage", 300, "uA", 8f, 12f, "SB_LEAK_FAIL", "IO1", "IO2"),
                Numeric(catalog, "IoOpen", 400, "uA", -0.5f, 0.5f, "SB_OPEN_FAIL", "IO1", "IO2"),
            });
            catalog.AddJob("Main");
            catalog.SetObject(FlowCatalogObject.WORKING_FOLDER, workspace);
            WritePattern(catalog, workspace, "PAT", new[] { "IO1", "IO2" }, new[] { "10", "HL", "LH", "01" });
            catalog.BuildQuery();
            catalog.EvaluateAll();
            return catalog;
        }

        private static BinningInfo Numeric(FlowCatalog catalog, string name, uint testNo, string unit, float low, float high, string failBin, params string[] pins)
        {
            return new BinningInfo
            {
                Name = name, TestSuite = name, TestNo = testNo, Type = BinningType.Numerical, Unit = unit,
                LowLimit = new Expressionable<float>(low), HighLimit = new Expressionable<float>(high),
                SignalGroup = catalog.CreateDummySignalGroup(pins),
                FailSoftBin = new SoftBinMapInfo { Name = failBin }, PassSoftBin = new SoftBinMapInfo { Name = "DEFAULT_SOFT_PASS_BIN" }
            };
        }

        /// <summary>
        /// What the pattern compiler (not part of this repository) leaves in the workspace for a
        /// pattern of one char per pin and vector (0/1 drive, H/L compare): its source, its record,
        /// and per K7 an order info and a binary (pin i on K7 i % MAX_K7_COUNT, in the tester's
        /// format), the pattern indexed 1 in the catalog.
        /// </summary>
        private static void WritePattern(FlowCatalog catalog, string workspace, string name, string[] pins, string[] vectors)
        {
            var repository = new PatternInfoRepository();
            repository.SetWorkspaceFolder(workspace);
            string source = repository.GetPatternFilePath() + name + ".atp";
            File.WriteAllLines(source, new[] { $"vector ($tset, {string.Join(", ", pins)})", "{" }
                .Concat(vectors.Select(t => $"> TS1 {string.Join(" ", t.ToCharArray())};")).Append("}"));
            int k7Count = catalog.Configuration.MAX_K7_COUNT;
            var hardware = new PatternHardware(catalog.Configuration.PatternVersion);
            for (int k7 = 0; k7 < k7Count; k7++)
            {
                var columns = Enumerable.Range(0, pins.Length).Where(t => t % k7Count == k7).ToList();
                var channels = columns.Select(t => catalog.GetEnumerable<ChannelInfo>().Where(c => c.Name == pins[t] && c.SlotNo == 1).OrderBy(c => c.SiteNo).Select(c => c.No).ToList()).ToList();
                string text = $"PATTERN 1 {name}\nPINS {string.Join(" ", channels.SelectMany(t => t))}\n"
                    + string.Concat(vectors.Select(v => $"V {string.Concat(columns.Select((c, i) => new string(v[c], channels[i].Count)))} 1\n")) + "END\n";
                File.WriteAllText(repository.GetPatternTempPath(name) + $"{name}_K7{(K7Type)k7}_1.bin", text);
                repository.UpdatePatternInfoCompiles(new PatternOrderInfoCompile
                {
                    PatternName = $"{name}_K7{(K7Type)k7}_1", PatternType = PatternType.Nor,
                    PreSettingDir = hardware.GetPatternPreSettingDir(new byte[8], (K7Type)k7),
                    PreSettingDriverValue = hardware.GetPatternPreSettingDriverValue(new byte[8], (K7Type)k7),
                    PreSettingCPLD = hardware.GetPatternPreSettingCPLD(0, (K7Type)k7),
                }, 1);
            }
            repository.UpdatePatternRecordCompile(new PatternRecordCompile
            {
                PatternName = name, PinNames = pins.ToList(), Vector = vectors.Length, Cycle = vectors.Length, FilledLines = vectors.Length,
                PatternDeep = vectors.Length, BlockDeep = 1, LastWriteTime = File.GetLastWriteTime(source), CompiledTime = DateTime.Now.ToString("s"),
            });
            repository.SaveCompileInfos();
            catalog.Update(new List<PatternInfo> { new PatternInfo(name, source, 1) { PrepareDown = true } });
        }

        /// <summary>
        /// Each pin's result in the unit of the test's binning, with its limits.
        /// </summary>
        private static void Print(FlowRunnerContext context, uint testNo, List<SiteInfo> sites)
        {
            var binning = context.BinHandler.GetBinningByTestNo(testNo);
            foreach (var site in sites.OrderBy(t => t.No))
            {
                foreach (var pin in binning.Signals.Select(t => t.Name))
                {
                    var channel = site[pin];
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "T{0} {1}: site {2} {3} = {4:0.###} {5} (limits {6} .. {7})",
                        testNo, binning.Name, site.No, pin, binning.Convert(channel.Result, channel.Unit), binning.Unit,
                        (float)binning.LowLimit, (float)binning.HighLimit));
                }
            }
        }
    }
}
