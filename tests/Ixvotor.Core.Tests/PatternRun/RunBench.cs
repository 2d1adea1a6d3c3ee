using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives;
using Ixvotor.Core.Tests.Levels;
using Ixvotor.Core.Tests.Pattern;

namespace Ixvotor.Core.Tests.PatternRun
{
    /// <summary>
    /// A bench with a compiled pattern loaded by the start, and the supply, levels and timing under
    /// which the stand-in's DUT passes it (for the pattern run, shmoo and trim tests).
    /// <para><see cref="PAT"/> on IO1, IO2: "10", "LH", "HL" twice, "01" (source lines 3 to 6,
    /// cycles 0 to 4); with <see cref="WeakSite2"/> site 2's IO1 high reaches only 0.9 V, so a VOH
    /// above it fails site 2 on line 5 (cycles 2 and 3).</para>
    /// </summary>
    public static class RunBench
    {
        public const string PAT = "PAT";

        public static readonly string[] Pins = { "IO1", "IO2" };

        public static readonly string[] Vectors = { "10", "LH", "HL*2", "01" };

        /// <summary>
        /// A bench (with Frequence.xml) whose start loads <see cref="PAT"/> (index 1) and what
        /// <paramref name="prepare"/> adds after it.
        /// </summary>
        public static TestBench Create(string hardwareVersion = null, Action<FlowCatalog> fill = null, Action<FlowCatalog, string> prepare = null)
        {
            return LevelsBench.Create(hardwareVersion, catalog =>
            {
                fill?.Invoke(catalog);
                catalog.Configuration.DELAY_BEFORE_READ_ID_MS = 1;
                catalog.Configuration.DELAY_ERASE_BLOCK_MS = 1;
            }, prepare: (catalog, root) =>
            {
                CompiledPattern.Add(catalog, root, PAT, 1, Pins, Vectors);
                prepare?.Invoke(catalog, root);
            });
        }

        /// <summary>
        /// VDD (DPS channel 1 feeds the DUT) at <paramref name="vdd"/>, VIH = VDD, VIL 0, the given
        /// VOH, VOL 0.4 V, a period of <paramref name="period"/> ns on IO1 and IO2.
        /// </summary>
        public static void SetLevels(IFlowRunnerContext ctx, double voh = 0.8, double vdd = 1.2, double period = 100)
        {
            ctx.DPS.Force(new[] { "VDD" }, vdd, DpsMode.FVMV, DpsIRange._60mA, VRange.Normal);
            ctx.Pattern.DCLevel.Set(Pins, vdd, 0, voh, 0.4);
            ctx.Pattern.ACTiming.Execute(Pins.Select(t => LevelsBench.Setting(t, period, 0, 0, 0, 0.5)).ToArray());
        }

        public static void WeakSite2(TestBench bench)
        {
            bench.Board.Dut.OutputHighVolts[2] = 0.9;
        }

        /// <summary>
        /// Waits for the start's background pre-handle to write the pattern's cycle index (the
        /// error lines need it).
        /// </summary>
        public static void WaitCycleIndex(TestBench bench, string pattern = PAT)
        {
            var storage = bench.Flow.PatternContext.PatternStorageService;
            if (!SpinWait.SpinUntil(() => storage.GetPatternCycleIndex(pattern) != null, 10000))
            {
                throw new TimeoutException("no cycle index of " + pattern);
            }
        }

        /// <summary>
        /// Compiles "{pattern}_Child_{start}_{end}" (#<paramref name="index"/>, the part between
        /// the labels) and gives the pattern those labels, as the compiler splits a labelled
        /// pattern.
        /// </summary>
        public static void AddChild(FlowCatalog catalog, string root, string pattern, string start, string end, int index, string[] vectors)
        {
            string child = $"{pattern}_Child_{start}_{end}";
            CompiledPattern.Add(catalog, root, child, index, Pins, vectors);
            catalog.Update(catalog.GetAll<PatternInfo>().Where(t => t.PatternName != child).ToList());
            var repository = CompiledPattern.Repository(root);
            repository.LoadPatternRecordCompile(new List<string> { pattern });
            var record = repository.GetPatternRecordCompile(pattern);
            record.StartLabels.Add(start);
            record.NormalLabels.Add(end);
            repository.UpdatePatternRecordCompile(record);
            repository.SavePatternRecordCompile();
        }

        /// <summary>
        /// Makes the vector lines <paramref name="lines"/> (from 0) of a compiled pattern capture
        /// vectors ("C"), with the compiler's capture info of every K7 and slot: the cycles of
        /// those lines as <paramref name="opCode"/>.
        /// </summary>
        public static void Capture(FlowCatalog catalog, string root, string pattern, string[] vectors, OpCode opCode, params int[] lines)
        {
            var repository = CompiledPattern.Repository(root);
            foreach (string file in Directory.GetFiles(repository.GetPatternTempPath(pattern), "*.bin"))
            {
                var text = File.ReadAllText(file).Split('\n');
                foreach (int line in lines)
                {
                    text[2 + line] = "C" + text[2 + line].Substring(1);
                }
                File.WriteAllText(file, string.Join("\n", text));
            }
            var repeats = vectors.Select(t => t.Contains('*') ? int.Parse(t.Split('*')[1]) : 1).ToList();
            var cycles = lines.SelectMany(t => Enumerable.Range(repeats.Take(t).Sum(), repeats[t]).Select(c => (long)c)).ToList();
            foreach (int slot in catalog.GetAll<SlotInfo>().Select(t => t.No))
            {
                for (int k7 = 0; k7 < catalog.Configuration.MAX_K7_COUNT; k7++)
                {
                    var info = new CaptureInfo { PatternName = $"{pattern}_K7{(K7Type)k7}_{slot}", SignalNames = Pins.ToList() };
                    info.DicCapInfo[opCode.ToString()] = cycles;
                    info.GetGrabDeep();
                    repository.UpdateCaptureInfos(info, slot);
                }
            }
            repository.SaveCaptureInfos();
        }
    }
}
