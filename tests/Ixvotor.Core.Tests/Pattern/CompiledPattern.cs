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
            Add(catalog, root, name, index, pins, vectors, false, skipK7);
        }

        /// <summary>
        /// As above; a <paramref name="dynamic"/> pattern (PatternInfo.IsDynamic, loaded into the pattern RAM)
        /// gets instead of binaries per K7 an order info of type Ram and a trim order: per vector one line,
        /// keyed by its last cycle (counted from 0, as the cycle index the compiler writes too), in hex
        /// "head_.._compareX_compare_driver" (the 8-byte PatternHeadCmd head with repeat_num = the repeat,
        /// then 8 bytes each; K7 node channel n = (channel-1)%64+1 at bit (n-1)%8 of byte 7-(n-1)/8; the
        /// states 0 = 000, 1 = 001, L = 010, H = 011, X = 111 in compareX/compare/driver; channels not in the
        /// pattern X). A vector may start with its opcode: "SEND1 01".
        /// </summary>
        public static void Add(FlowCatalog catalog, string root, string name, int index, string[] pins, string[] vectors, bool dynamic, params int[] skipK7)
        {
            var repository = Repository(root);
            var opCodes = vectors.Select(t => t.Contains(' ') ? Enum.Parse<OpCode>(t.Split(' ')[0]) : OpCode.None).ToList();
            var lines = vectors.Select(t => t.Split(' ').Last().Split('*')).Select(t => (Chars: t[0], Repeat: t.Length > 1 ? int.Parse(t[1]) : 1)).ToList();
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
                    binaries.Add(($"{name}_K7{(K7Type)k7}_{slot}.bin", skipK7.Contains(k7) || dynamic ? null : text.Select(t => (byte)t).ToArray()));
                    if (dynamic)
                    {
                        repository.UpdateTrimInfoCompiles(RamLines(catalog, slot, k7, name, pins, lines, opCodes), slot);
                    }
                    repository.UpdatePatternInfoCompiles(new PatternOrderInfoCompile
                    {
                        PatternName = $"{name}_K7{(K7Type)k7}_{slot}", PatternType = dynamic ? PatternType.Ram : PatternType.Nor,
                        PreSettingDir = hardware.GetPatternPreSettingDir(new byte[8], (K7Type)k7),
                        PreSettingDriverValue = hardware.GetPatternPreSettingDriverValue(new byte[8], (K7Type)k7),
                        PreSettingCPLD = hardware.GetPatternPreSettingCPLD(0, (K7Type)k7),
                    }, slot);
                }
            }
            int sectorBytes = catalog.Configuration.PAT_SECTOR_SIZE_BYTES;
            repository.UpdatePatternRecordCompile(new PatternRecordCompile
            {
                PatternName = name, PinNames = pins.ToList(), Vector = lines.Count, IsDynamic = dynamic, Cycle = lines.Sum(t => t.Repeat), FilledLines = lines.Count,
                PatternDeep = lines.Count, BlockDeep = binaries.Max(t => ((t.Bytes?.Length ?? 0) + sectorBytes - 1) / sectorBytes),
                LastWriteTime = File.GetLastWriteTime(source), CompiledTime = DateTime.Now.ToString("s"),
            });
            if (dynamic)
            {
                var cycleIndex = new PatternCycleIndex(name) { MaxLine = 3 + lines.Count };
                for (int i = 0, cycle = -1; i < lines.Count; i++)
                {
                    cycle += lines[i].Repeat;
                    cycleIndex.CycleTumple.Add(new CycleInfo(cycle, 3 + i, lines[i].Repeat));
                }
                cycleIndex.CycleTumple.Add(new CycleInfo(lines.Sum(t => t.Repeat), 3 + lines.Count, 1));
                repository.UpdatePatternCycleIndex(cycleIndex);
            }
            repository.SaveCompileInfos();
            foreach (var binary in binaries.Where(t => t.Bytes != null))
            {
                File.WriteAllBytes(repository.GetPatternTempPath(name) + binary.File, binary.Bytes);
            }
            catalog.Update(catalog.GetAll<PatternInfo>().Append(new PatternInfo(name, source, index) { PrepareDown = true, IsDynamic = dynamic }).ToList());
        }

        /// <summary>
        /// The pattern repository of the workspace <paramref name="root"/>.
        /// </summary>
        internal static PatternInfoRepository Repository(string root)
        {
            var repository = new PatternInfoRepository();
            repository.SetWorkspaceFolder(root);
            return repository;
        }

        private static TrimOrderCompile RamLines(FlowCatalog catalog, int slot, int k7, string name, string[] pins, List<(string Chars, int Repeat)> lines, List<OpCode> opCodes)
        {
            var order = new TrimOrderCompile
            {
                PatternName = $"{name}_K7{(K7Type)k7}_{slot}", PatternNameOrigin = name, K7Type = (K7Type)k7, SignalNames = pins.ToList(),
                DicPatternMsg = new Dictionary<int, string>(),
            };
            var channels = pins.Select(t => catalog.GetEnumerable<ChannelInfo>().Where(c => c.Name == t && c.SlotNo == slot).Select(c => c.No).ToList()).ToList();
            int cycle = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                cycle += lines[i].Repeat;
                var states = new ulong[3] { ulong.MaxValue, ulong.MaxValue, ulong.MaxValue };
                for (int p = 0; p < pins.Length; p++)
                {
                    int state = "01LH".IndexOf(lines[i].Chars[p]);
                    foreach (int channel in channels[p].Where(t => (t - 1) / 64 == k7))
                    {
                        int bit = (channel - 1) % 64;
                        for (int s = 0; s < 3; s++)
                        {
                            bool set = state < 0 || (state >> (2 - s) & 1) == 1;
                            states[s] = set ? states[s] | 1UL << bit : states[s] & ~(1UL << bit);
                        }
                    }
                }
                string head = Convert.ToHexString(new PatternHeadCmd().GetBytes(new PatternHead(0, 0, 0, 0, 0, lines[i].Repeat)));
                order.DicPatternMsg[cycle] = $"{head.Substring(0, 2)}_{head.Substring(2, 2)}_{head.Substring(4, 2)}_{head.Substring(6, 2)}_{head.Substring(8)}_"
                    + string.Join("_", states.Select(t => t.ToString("X16")));
                if (opCodes[i] != OpCode.None)
                {
                    order.OpCodeTuple.Add((cycle, opCodes[i]));
                }
            }
            return order;
        }
    }
}
