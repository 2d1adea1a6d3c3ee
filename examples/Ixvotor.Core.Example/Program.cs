using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives;

namespace Ixvotor.Core.Example
{
    /// <summary>
    /// The caller's part of the start: fills a catalog (one slot, two sites), creates the flow
    /// context and the runner context of slot 1, hands it to <see cref="ExampleTest"/> and prints
    /// each result and the sites' bins. A forced value changed in ExampleTest changes the printed
    /// value, and a value outside the limits puts the sites into the test's fail bin.
    /// <para>dotnet run --project examples/Ixvotor.Core.Example -- [port (5025)], with the tester
    /// (or its stand-in) listening for slot 1 on 127.0.0.1 at that port.</para>
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 5025;
            var catalog = FillCatalog(port);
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
        /// channels site, site+2; a fail bin per test and a numeric binning per test.
        /// </summary>
        private static FlowCatalog FillCatalog(int port)
        {
            var catalog = new FlowCatalog();
            // The hardware generation; its versions choose the runner context's classes.
            catalog.UpdateConfig(new Dictionary<string, string> { ["HardwareVersion"] = "V120Sync" });
            var rows = new List<ChannelDataInfo>();
            foreach (int site in new[] { 1, 2 })
            {
                rows.Add(new ChannelDataInfo { SignalName = "IO1", SlotNumber = 1, SiteNumber = site, ChannelNumber = site, SignalType = AllSignalType.IO });
                rows.Add(new ChannelDataInfo { SignalName = "IO2", SlotNumber = 1, SiteNumber = site, ChannelNumber = site + 2, SignalType = AllSignalType.IO });
                rows.Add(new ChannelDataInfo { SignalName = "VDD", SlotNumber = 1, SiteNumber = site, ChannelNumber = site, SignalType = AllSignalType.Power });
                rows.Add(new ChannelDataInfo { SignalName = "VCC", SlotNumber = 1, SiteNumber = site, ChannelNumber = site + 2, SignalType = AllSignalType.Power });
            }
            catalog.UpdateChannelMap(rows);
            foreach (var tcp in catalog.GetEnumerable<TcpInfo>().Where(t => t.No == 1))
            {
                tcp.Ip = "127.0.0.1";
                tcp.Port = port;
                tcp.IsSelect = true;
            }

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
