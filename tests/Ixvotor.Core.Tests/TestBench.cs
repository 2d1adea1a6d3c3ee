using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives;
using Ixvotor.Core.Tests.Model;
using Ixvotor.Stubs.TesterStandIn;

// The start's background pattern pre-handle has a static cancel flag: a flow that ends cancels
// every flow's pre-handle, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvotor.Core.Tests
{
    /// <summary>
    /// What a caller does before a test program runs: a catalog of one slot with two sites (IO1, IO2 on
    /// channels site, site+2; supplies VDD, VCC on DPS channels site, site+2), TcpInfo of slot 1 at the
    /// in-process tester stand-in, a fail bin SB_FAIL (5) / HB_FAIL (2), then FlowContext and FlowRunnerContext.
    /// </summary>
    public sealed class TestBench : IDisposable
    {
        /// <param name="files">Writes data files (Frequence.xml, offsets ...) into the data root before the contexts read it.</param>
        /// <param name="prepare">Called after <paramref name="fill"/> with the catalog and the data root (also the pattern
        /// workspace), before the start: for example Pattern.CompiledPattern.Add for a pattern the start loads.</param>
        /// <param name="slots">Slots 1..slots, each with two sites (slot n: sites 2n-1, 2n on the same channels).</param>
        public TestBench(string hardwareVersion = null, Action<FlowCatalog> fill = null, Action<string> files = null, Action<FlowCatalog, string> prepare = null, int slots = 1)
        {
            StandIn = TesterStandIn.Start(0, new StandInOptions { Slots = slots });
            Root = Path.Combine(Path.GetTempPath(), "ixvotor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            files?.Invoke(Root);
            Catalog = new FlowCatalog();
            if (hardwareVersion != null)
            {
                Catalog.UpdateConfig(new Dictionary<string, string> { ["HardwareVersion"] = hardwareVersion });
            }
            foreach (var tcp in Catalog.GetEnumerable<TcpInfo>().Where(t => t.No <= slots))
            {
                tcp.Ip = "127.0.0.1";
                tcp.Port = StandIn.PortOf(tcp.No);
                tcp.IsSelect = true;
            }
            var rows = new List<ChannelDataInfo>();
            foreach (int slot in Enumerable.Range(1, slots))
            {
                foreach (int site in new[] { 1, 2 })
                {
                    foreach (var (name, type, channel) in new[] { ("IO1", AllSignalType.IO, site), ("IO2", AllSignalType.IO, site + 2), ("VDD", AllSignalType.Power, site), ("VCC", AllSignalType.Power, site + 2) })
                    {
                        rows.Add(ModelTestCatalog.Row(name, slot, site + 2 * (slot - 1), channel, type));
                    }
                }
            }
            Catalog.UpdateChannelMap(rows);
            var hard = new HardBinInfo("HB_FAIL", 2, BinType.FAIL, BinMapColor.Red);
            Catalog.Update(Catalog.GetAll<HardBinInfo>().Append(hard).ToList());
            Catalog.Update(Catalog.GetAll<SoftBinMapInfo>().Append(new SoftBinMapInfo("SB_FAIL", 5, hard)).ToList());
            Catalog.AddJob("Main");
            fill?.Invoke(Catalog);
            prepare?.Invoke(Catalog, Root);
            Catalog.BuildQuery();
            Catalog.EvaluateAll();
            Flow = new FlowContext(Catalog, new AppSettings(), Root);
            Ctx = new FlowRunnerContext(Flow, 1);
        }

        public TesterStandIn StandIn { get; }

        public SlotBoard Board => StandIn.Slot(1);

        public string Root { get; }

        public FlowCatalog Catalog { get; }

        public FlowContext Flow { get; }

        public FlowRunnerContext Ctx { get; }

        /// <summary>
        /// A numeric binning on the given pins, failing into SB_FAIL.
        /// </summary>
        public static BinningInfo Numeric(FlowCatalog catalog, string name, uint testNo, string unit, float low, float high, params string[] pins)
        {
            return new BinningInfo
            {
                Name = name, TestSuite = name, TestNo = testNo, Type = BinningType.Numerical, Unit = unit,
                LowLimit = new Expressionable<float>(low), HighLimit = new Expressionable<float>(high),
                SignalGroup = catalog.CreateDummySignalGroup(pins),
                FailSoftBin = new SoftBinMapInfo { Name = "SB_FAIL" }, PassSoftBin = new SoftBinMapInfo { Name = "DEFAULT_SOFT_PASS_BIN" }
            };
        }

        public void Dispose()
        {
            Ctx.Dispose();
            Flow.Dispose();
            StandIn.Dispose();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
