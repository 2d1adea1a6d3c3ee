using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Service.Pattern;

namespace Ixvotor.Core.Tests.Pattern
{
    /// <summary>
    /// What the pattern compiler (not part of the product) leaves in a workspace, for
    /// <c>new TestBench(prepare: (c, root) =&gt; CompiledPattern.Add(c, root, ...))</c>; the start then loads
    /// it into the stand-in. The pattern source, the compile record and per K7 an order info (as
    /// PatternInfoRepository stores them) and a binary "{pat}_K7{K7Type}_{slot}.bin" in the stand-in's
    /// text format: pin i goes into the binary of K7 i % MAX_K7_COUNT (with the channels of all its
    /// sites), each binary holding every vector line.
    /// </summary>
    public static class CompiledPattern
    {
        /// <summary>
        /// Adds pattern <paramref name="name"/> (#<paramref name="index"/>, its load index: the
        /// compiled patterns count from 1 in catalog order) on <paramref name="pins"/>, one char per
        /// pin in each vector ("01HLX", or "01HLX*3" for three cycles), compiled for every slot; the
        /// binaries of the K7s in <paramref name="skipK7"/> are left out.
        /// </summary>
        public static void Add(FlowCatalog catalog, string root, string name, int index, string[] pins, string[] vectors, params int[] skipK7)
        {
            var repository = new PatternInfoRepository();
            repository.SetWorkspaceFolder(root);
            var lines = vectors.Select(t => t.Split('*')).Select(t => (Chars: t[0], Repeat: t.Length > 1 ? int.Parse(t[1]) : 1)).ToList();
            string source = repository.GetPatternFilePath() + name + ".atp";
            File.WriteAllLines(source, new[] { $"vector ($tset, {string.Join(", ", pins)})", "{" }
                .Concat(lines.Select(t => $"{(t.Repeat > 1 ? "REPEAT " + t.Repeat + " " : "")}> TS1 {string.Join(" ", t.Chars.ToCharArray())};"))
                .Concat(new[] { $"HALT > TS1 {string.Join(" ", pins.Select(t => "X"))};", "}" }));
            int k7Count = catalog.Configuration.MAX_K7_COUNT;
            var hardware = new PatternHardware(catalog.Configuration.PatternVersion);
            var binaries = new List<(string File, byte[] Bytes)>();
            foreach (int slot in catalog.GetAll<SlotInfo>().Select(t => t.No))
            {
                for (int k7 = 0; k7 < k7Count; k7++)
                {
                    var columns = Enumerable.Range(0, pins.Length).Where(t => t % k7Count == k7).ToList();
                    var channels = columns.Select(t => catalog.GetEnumerable<ChannelInfo>().Where(c => c.Name == pins[t] && c.SlotNo == slot).OrderBy(c => c.SiteNo).Select(c => c.No).ToList()).ToList();
                    string text = $"PATTERN {index} {name}\nPINS {string.Join(" ", channels.SelectMany(t => t))}\n"
                        + string.Concat(lines.Select(t => $"V {string.Concat(columns.Select((c, i) => new string(t.Chars[c], channels[i].Count)))} {t.Repeat}\n")) + "END\n";
                    binaries.Add(($"{name}_K7{(K7Type)k7}_{slot}.bin", skipK7.Contains(k7) ? null : text.Select(t => (byte)t).ToArray()));
                    repository.UpdatePatternInfoCompiles(new PatternOrderInfoCompile
                    {
                        PatternName = $"{name}_K7{(K7Type)k7}_{slot}", PatternType = PatternType.Nor,
                        PreSettingDir = hardware.GetPatternPreSettingDir(new byte[8], (K7Type)k7),
                        PreSettingDriverValue = hardware.GetPatternPreSettingDriverValue(new byte[8], (K7Type)k7),
                        PreSettingCPLD = hardware.GetPatternPreSettingCPLD(0, (K7Type)k7),
                    }, slot);
                }
            }
            int sectorBytes = catalog.Configuration.PAT_SECTOR_SIZE_BYTES;
            repository.UpdatePatternRecordCompile(new PatternRecordCompile
            {
                PatternName = name, PinNames = pins.ToList(), Vector = lines.Count, Cycle = lines.Sum(t => t.Repeat), FilledLines = lines.Count,
                PatternDeep = lines.Count, BlockDeep = binaries.Max(t => ((t.Bytes?.Length ?? 0) + sectorBytes - 1) / sectorBytes),
                LastWriteTime = File.GetLastWriteTime(source), CompiledTime = DateTime.Now.ToString("s"),
            });
            repository.SaveCompileInfos();
            foreach (var binary in binaries.Where(t => t.Bytes != null))
            {
                File.WriteAllBytes(repository.GetPatternTempPath(name) + binary.File, binary.Bytes);
            }
            catalog.Update(catalog.GetAll<PatternInfo>().Append(new PatternInfo(name, source, index) { PrepareDown = true }).ToList());
        }
    }
}
