// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.Relay;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// Pattern engine of a slot board: the pattern flash, the loaded patterns, the run through the
    /// DUT model, and the result memories (error summary, error log, capture, frequency, trigger).
    /// </summary>
    public sealed partial class SlotBoard
    {
        /// <summary>
        /// Most records the error log of one K7 keeps (the project reads at most 8192).
        /// </summary>
        private const int LOG_DEPTH = 8192;

        private const int RECORD_BYTES = 12;

        private readonly Dictionary<int, PatternProgram> _patterns = new Dictionary<int, PatternProgram>();

        private readonly byte[][] _crcPairs = new byte[K7_COUNT][];

        private bool _patternsDirty;

        private bool _fileMode;

        private bool _runPending;

        #region state

        /// <summary>
        /// Pattern flash of each K7 (0..3): the data of each page write by its write address.
        /// </summary>
        public SortedDictionary<long, byte[]>[] Flash { get; } = new SortedDictionary<long, byte[]>[K7_COUNT];

        /// <summary>
        /// The loaded patterns by index: those found in the flash.
        /// </summary>
        public IReadOnlyDictionary<int, PatternProgram> Patterns
        {
            get
            {
                lock (_lock)
                {
                    RebuildPatterns();
                    return new Dictionary<int, PatternProgram>(_patterns);
                }
            }
        }

        /// <summary>
        /// The last pattern run, its cycle count and its run time (cycles x longest pin period).
        /// </summary>
        public PatternProgram LastPattern { get; private set; }

        public int LastRunCycles { get; private set; }

        public double LastRunMs { get; private set; }

        /// <summary>
        /// Error summary per K7 block (index 0 = block 1): failing cycles, and the OR of their fail
        /// bitmaps (bit 63 - i = channel block*64 - i, as the project reads it).
        /// </summary>
        public uint[] ErrorCount { get; } = new uint[K7_COUNT];

        public ulong[] ErrorBitmap { get; } = new ulong[K7_COUNT];

        /// <summary>
        /// Error log per K7 block: (cycle, fail bitmap) of each failing cycle, first 8192.
        /// </summary>
        public List<(uint Cycle, ulong Bitmap)>[] ErrorLog { get; } = new List<(uint, ulong)>[K7_COUNT];

        /// <summary>
        /// Capture memory per K7 block: (cycle, bitmap of the pattern pins read high) of each C
        /// vector cycle.
        /// </summary>
        public List<(uint Cycle, ulong Bitmap)>[] CaptureLog { get; } = new List<(uint, ulong)>[K7_COUNT];

        /// <summary>
        /// Frequency counter per pin channel: rising edges on the pin during the last run.
        /// </summary>
        public int[] FrequencyCount { get; } = new int[PIN_CHANNELS + 1];

        /// <summary>
        /// PPMU trigger channels (0x57) and the groups measured at each T vector since.
        /// </summary>
        public int[] TriggerChannels { get; private set; } = new int[0];

        public List<byte[]> TriggerGroups { get; } = new List<byte[]>();

        /// <summary>
        /// Page window of 0x96 per K7: first page and page count.
        /// </summary>
        public Dictionary<int, (int Start, int Amount)> SelectedPages { get; } = new Dictionary<int, (int, int)>();

        /// <summary>
        /// Direction table entries (0x9B), key "k7/address".
        /// </summary>
        public Dictionary<string, byte[]> Directions { get; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// Memory words written with 0xA0 (a write, or any access carrying bytes after its fields)
        /// to the memories other than the pattern RAM, key "k7/memoryType/address/startBit".
        /// </summary>
        public Dictionary<string, byte[]> Memories { get; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// Register writes of 0xB1, key "k7/regListType".
        /// </summary>
        public Dictionary<string, byte[]> K7Registers { get; } = new Dictionary<string, byte[]>();

        #endregion

        private byte[] DecodePattern(byte op, FieldReader f, ReceivedCommand r)
        {
            switch (op)
            {
                case HardwareOpcodes.ONOR_CMD:
                    r.Name = nameof(HardwareOpcodes.ONOR_CMD);
                    WritePages(f.Rest(), 0, r);
                    return Empty;
                case HardwareOpcodes.PAT_PRESETTING:
                {
                    r.Name = nameof(HardwareOpcodes.PAT_PRESETTING);
                    int k7 = f.U8();
                    f.U16();
                    Settings["PRESETTING_INDEX/" + k7] = BitConverter.GetBytes(f.U16());
                    return Empty;
                }
                case HardwareOpcodes.PAT_PRESETTING_DIR:
                case HardwareOpcodes.PAT_PRESETTING_DRIVER:
                    r.Name = OpcodeName(op);
                    Settings[r.Name + "/" + f.U8()] = f.Block();
                    return Empty;
                case HardwareOpcodes.PAT_PRESETTING_CPLD:
                case HardwareOpcodes.PAT_SAMPLE_CONFIG:
                case HardwareOpcodes.PAT_DIRECTION_SUM:
                    r.Name = OpcodeName(op);
                    Settings[r.Name + "/" + f.U8()] = BitConverter.GetBytes(f.U16());
                    return Empty;
                case HardwareOpcodes.PAT_READ_ID8:
                {
                    r.Name = nameof(HardwareOpcodes.PAT_READ_ID8);
                    f.U8();
                    RebuildPatterns();
                    var id = new byte[8];
                    if (_patterns.TryGetValue(f.U16(), out var program))
                    {
                        var name = Encoding.ASCII.GetBytes(program.Name);
                        Array.Copy(name, id, Math.Min(8, name.Length));
                    }
                    return id;
                }
                case HardwareOpcodes.PAT_START_PAGE:
                    r.Name = nameof(HardwareOpcodes.PAT_START_PAGE);
                    SelectedPages[K7Index(f.U8())] = (f.U16(), f.U16());
                    return Empty;
                case HardwareOpcodes.PAT_START:
                    r.Name = nameof(HardwareOpcodes.PAT_START);
                    StartPages(K7Index(f.U8()), r);
                    return Empty;
                case HardwareOpcodes.PAT_CLEAR_ERROR:
                {
                    r.Name = nameof(HardwareOpcodes.PAT_CLEAR_ERROR);
                    int k7 = f.U8();
                    ClearResults(K7s(k7), f.Bool());
                    return Empty;
                }
                case HardwareOpcodes.PAT_LINE:
                    // The line (its line form: a 0xA0 order head, then the line) is run as a command.
                    r.Name = nameof(HardwareOpcodes.PAT_LINE);
                    f.U8();
                    f.U32();
                    Handle(f.Block());
                    return Empty;
                case HardwareOpcodes.PAT_DIRECTION:
                {
                    r.Name = nameof(HardwareOpcodes.PAT_DIRECTION);
                    int k7 = f.U8();
                    Directions[$"{k7}/{f.U16()}"] = f.Block();
                    return Empty;
                }
                case HardwareOpcodes.PAT_DEFAULT_CONFIG:
                    r.Name = nameof(HardwareOpcodes.PAT_DEFAULT_CONFIG);
                    Settings[r.Name + "/" + f.U8()] = new[] { (byte)f.U8() };
                    return Empty;
                case HardwareOpcodes.PAT_CHANNEL_PAGE:
                case HardwareOpcodes.PAT_VOL_VOH_PAGE:
                case HardwareOpcodes.ONOR_CHIP_ERASE:
                {
                    r.Name = OpcodeName(op);
                    int k7 = f.U8();
                    if (op == HardwareOpcodes.ONOR_CHIP_ERASE)
                    {
                        foreach (int k in K7s(k7))
                        {
                            Flash[k].Clear();
                        }
                        _patternsDirty = true;
                    }
                    else
                    {
                        Settings[r.Name + "/" + k7] = Empty;
                    }
                    return Empty;
                }
                case HardwareOpcodes.PAT_MEMORY:
                {
                    r.Name = nameof(HardwareOpcodes.PAT_MEMORY);
                    int k7 = f.U8(), type = f.U8();
                    bool write = f.Bool();
                    long address = f.U32();
                    int startBit = f.U16(), bits = f.U16();
                    string key = $"{k7}/{type}/{address}/{startBit}";
                    if (type == (int)MemoryType.PATRAM)
                    {
                        return PatRamAccess(k7, write, address, bits, f);
                    }
                    // Data after the fields is written, also without the write flag (the encoder
                    // sends the data of every memory command that has some).
                    if (write || f.Remaining > 0)
                    {
                        Memories[key] = f.Rest();
                        return Empty;
                    }
                    return Memories.TryGetValue(key, out var word) && word.Length == bits / 8 ? word : new byte[bits / 8];
                }
                case HardwareOpcodes.PAT_DDS_SET:
                case HardwareOpcodes.PAT_K7_POWER_UP:
                case HardwareOpcodes.K7_REG_CONFIG:
                case HardwareOpcodes.SEND_K7:
                case HardwareOpcodes.K7_COUNT_MODE:
                    r.Name = OpcodeName(op);
                    Settings[r.Name] = f.Rest();
                    return Empty;
                case HardwareOpcodes.ONOR_ACCESS:
                    r.Name = nameof(HardwareOpcodes.ONOR_ACCESS);
                    f.U8();
                    return (byte[])_options.FlashId.Clone();
                case HardwareOpcodes.ONOR_OSR_ID:
                    r.Name = nameof(HardwareOpcodes.ONOR_OSR_ID);
                    f.U8();
                    return f.Bool() ? (byte[])_options.FlashId.Clone() : Empty;
                case HardwareOpcodes.ONOR_MASTER_STATUS:
                    r.Name = nameof(HardwareOpcodes.ONOR_MASTER_STATUS);
                    f.U8();
                    // Every write is done when its command returns: ready.
                    return new byte[4];
                case HardwareOpcodes.ONOR_READ_FF:
                {
                    // Reads sectors [start, start + count) and lastBytes more back into the CRC
                    // engine of the K7 (every K7 for ALL_K7 / START_*_K7). With sector bytes 0
                    // (the erase check) both CRCs are of the whole region as read, 0xFF where
                    // erased; else (the download check) of flash chips 0 and 1 over the pages in it.
                    r.Name = nameof(HardwareOpcodes.ONOR_READ_FF);
                    int k7 = f.U8();
                    long start = f.U32() * _options.SectorBytes, count = f.U32(), sectorBytes = f.U32();
                    long end = start + count * _options.SectorBytes + f.U32();
                    f.U8();
                    foreach (int k in K7s(k7))
                    {
                        _crcPairs[k] = sectorBytes == 0
                            ? RegionCrcs(Flash[k], start, end)
                            : OnorCrcs(Flash[k].Where(t => t.Key >= start && t.Key < end));
                    }
                    return Empty;
                }
                case HardwareOpcodes.ONOR_READ_CRC:
                {
                    r.Name = nameof(HardwareOpcodes.ONOR_READ_CRC);
                    int k7 = K7Index(f.U8());
                    return _crcPairs[k7] ?? OnorCrcs(Flash[k7]);
                }
                case HardwareOpcodes.ONOR_ERASE:
                {
                    r.Name = nameof(HardwareOpcodes.ONOR_ERASE);
                    int k7 = f.U8();
                    long start = f.U32(), count = f.U32(), bytes = f.U32();
                    foreach (int k in K7s(k7))
                    {
                        foreach (var key in Flash[k].Keys.Where(t => t >= start * bytes && t < (start + count) * bytes).ToList())
                        {
                            Flash[k].Remove(key);
                        }
                    }
                    _patternsDirty = true;
                    return Empty;
                }
                case HardwareOpcodes.DOWNLOAD_MODE:
                {
                    r.Name = nameof(HardwareOpcodes.DOWNLOAD_MODE);
                    int mode = f.U8();
                    if (mode == HardwareOpcodes.MODE_FILE || mode == HardwareOpcodes.MODE_COMMAND)
                    {
                        _fileMode = mode == HardwareOpcodes.MODE_FILE;
                    }
                    Settings[r.Name] = new[] { (byte)mode };
                    return Empty;
                }
                case HardwareOpcodes.REG_WRITE:
                {
                    r.Name = nameof(HardwareOpcodes.REG_WRITE);
                    int k7 = f.U8(), type = f.U8(), bits = f.U16();
                    byte[] data = f.Bytes(bits / 8);
                    foreach (int k in K7s(k7))
                    {
                        K7Registers[$"{k}/{type}"] = data;
                    }
                    return Empty;
                }
                case HardwareOpcodes.REG_READ:
                {
                    // Also reached by the busy polls that overwrite byte 1 of another command
                    // with 0xB2 (then only the K7 byte follows). The engine finishes every
                    // command at once, so no register ever reads busy.
                    r.Name = nameof(HardwareOpcodes.REG_READ);
                    f.U8();
                    int type = f.Remaining > 0 ? f.U8() : -1;
                    if (f.Remaining >= 2)
                    {
                        f.U16();
                    }
                    var reply = new byte[4 * K7_COUNT];
                    for (int k = 0; k < K7_COUNT; k++)
                    {
                        if (K7Registers.TryGetValue($"{k}/{type}", out var value))
                        {
                            Array.Copy(value, 0, reply, 4 * k, Math.Min(4, value.Length));
                        }
                    }
                    return reply;
                }
                case HardwareOpcodes.READ_ERROR_SUMMARY:
                {
                    r.Name = nameof(HardwareOpcodes.READ_ERROR_SUMMARY);
                    var reply = new List<byte>();
                    for (int k = 0; k < K7_COUNT; k++)
                    {
                        reply.AddRange(Record(ErrorCount[k], ErrorBitmap[k]));
                    }
                    return reply.ToArray();
                }
                case HardwareOpcodes.READ_LOG:
                    r.Name = nameof(HardwareOpcodes.READ_LOG);
                    return ReadLog(f.U8(), f.U8(), f.U16(), f.U16(), r);
                case HardwareOpcodes.CLEAR_CAPTURE:
                    r.Name = nameof(HardwareOpcodes.CLEAR_CAPTURE);
                    foreach (var log in CaptureLog)
                    {
                        log.Clear();
                    }
                    return Empty;
                default:
                    return null;
            }
        }

        #region flash

        /// <summary>
        /// Page writes: one or more segments of u32 address, data, CRC16 of the data (0x71: one
        /// segment for K7 0; 0x74 and file mode: one segment per K7, all with the same address).
        /// </summary>
        private void WritePages(byte[] bytes, int start, ReceivedCommand r)
        {
            var segments = SplitSegments(bytes, start);
            if (segments == null)
            {
                Error(r, "page write: no address/data/CRC16 segments found (CRC mismatch?)");
                return;
            }
            for (int k7 = 0; k7 < segments.Count && k7 < K7_COUNT; k7++)
            {
                Flash[k7][segments[k7].Address] = segments[k7].Data;
            }
            if (segments.Count > K7_COUNT)
            {
                Error(r, $"page write with {segments.Count} segments, the board has {K7_COUNT} K7");
            }
            _patternsDirty = true;
        }

        /// <summary>
        /// Splits the segments: first as k equal parts (every CRC right and every address the same;
        /// the most parts first, k = 8..2, as fewer parts of such a frame pass the CRC too), else by
        /// walking each data part up to a matching CRC (also for one part: a CRC16 run over data and
        /// its CRC is 0, so segments of unequal length at address 0 would pass as one).
        /// </summary>
        private static List<(long Address, byte[] Data)> SplitSegments(byte[] bytes, int start)
        {
            int total = bytes.Length - start;
            for (int k = 8; k >= 2; k--)
            {
                if (total % k != 0 || total / k < 6)
                {
                    continue;
                }
                int length = total / k;
                var parts = Enumerable.Range(0, k).Select(t => Segment(bytes, start + t * length, length)).ToList();
                if (parts.All(t => t.HasValue) && parts.All(t => t.Value.Address == parts[0].Value.Address))
                {
                    return parts.Select(t => t.Value).ToList();
                }
            }
            var segments = new List<(long, byte[])>();
            int position = start;
            while (position < bytes.Length)
            {
                if (bytes.Length - position < 6)
                {
                    return null;
                }
                long address = BigEndian(bytes, position, 4);
                ushort crc = 0;
                int end = -1;
                for (int e = position + 4; e + 2 <= bytes.Length; e++)
                {
                    if (crc == BigEndian(bytes, e, 2) && (e + 2 == bytes.Length || (e + 6 <= bytes.Length && BigEndian(bytes, e + 2, 4) == address)))
                    {
                        end = e;
                        break;
                    }
                    crc = Crc16(crc, bytes[e]);
                }
                if (end < 0)
                {
                    return null;
                }
                segments.Add((address, bytes.Skip(position + 4).Take(end - position - 4).ToArray()));
                position = end + 2;
            }
            return segments;
        }

        private static (long Address, byte[] Data)? Segment(byte[] bytes, int start, int length)
        {
            var data = bytes.Skip(start + 4).Take(length - 6).ToArray();
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc = Crc16(crc, b);
            }
            return crc == BigEndian(bytes, start + length - 2, 2) ? (BigEndian(bytes, start, 4), data) : ((long, byte[])?)null;
        }

        /// <summary>
        /// CRC-16, polynomial 0x1021, MSB first, start 0, no final XOR (CCITT as the downloads use).
        /// </summary>
        private static ushort Crc16(ushort crc, byte b)
        {
            crc ^= (ushort)(b << 8);
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        /// <summary>
        /// The CRC16 of flash chips 0 and 1 over the given pages, their bytes dealt one by one over
        /// OnorCount chips, as the downloads compute the expected values.
        /// </summary>
        private byte[] OnorCrcs(IEnumerable<KeyValuePair<long, byte[]>> pages)
        {
            ushort first = 0, second = 0;
            long index = 0;
            foreach (byte b in pages.SelectMany(t => t.Value))
            {
                long chip = index++ % Math.Max(1, _options.OnorCount);
                if (chip == 0) first = Crc16(first, b);
                if (chip == 1) second = Crc16(second, b);
            }
            return new[] { (byte)(first >> 8), (byte)first, (byte)(second >> 8), (byte)second };
        }

        /// <summary>
        /// The CRC16 of the flash bytes [start, end) as read back (0xFF where nothing is written),
        /// twice.
        /// </summary>
        private static byte[] RegionCrcs(SortedDictionary<long, byte[]> flash, long start, long end)
        {
            var region = Enumerable.Repeat((byte)0xFF, (int)(end - start)).ToArray();
            foreach (var page in flash.Where(t => t.Key < end && t.Key + t.Value.Length > start))
            {
                for (long a = Math.Max(start, page.Key); a < Math.Min(end, page.Key + page.Value.Length); a++)
                {
                    region[a - start] = page.Value[a - page.Key];
                }
            }
            ushort crc = 0;
            foreach (byte b in region)
            {
                crc = Crc16(crc, b);
            }
            return new[] { (byte)(crc >> 8), (byte)crc, (byte)(crc >> 8), (byte)crc };
        }

        private static long BigEndian(byte[] bytes, int start, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                value = value << 8 | bytes[start + i];
            }
            return value;
        }

        /// <summary>
        /// The text of flash pages (padding bytes 0x00 and 0xFF left out).
        /// </summary>
        private static string FlashText(IEnumerable<byte[]> pages)
        {
            return new string(pages.SelectMany(t => t).Where(t => t != 0x00 && t != 0xFF).Select(t => (char)t).ToArray());
        }

        private void RebuildPatterns()
        {
            if (!_patternsDirty && _patterns.Count > 0)
            {
                return;
            }
            _patternsDirty = false;
            _patterns.Clear();
            var errors = new List<string>();
            for (int k7 = 0; k7 < K7_COUNT; k7++)
            {
                foreach (var program in PatternProgram.Parse(FlashText(Flash[k7].Values), errors))
                {
                    if (!_patterns.TryGetValue(program.Index, out var first))
                    {
                        _patterns[program.Index] = program;
                    }
                    else if (!first.Join(program))
                    {
                        errors.Add($"pattern {program.Index} in K7 {k7} has other vector lines than in the K7 before");
                    }
                }
            }
            foreach (var error in errors.Distinct())
            {
                Error(null, error);
            }
        }

        #endregion

        #region run

        /// <summary>
        /// 0x0E 0xE6 0x04: runs pattern #index. A pattern that is not loaded runs nothing and
        /// leaves every K7 with an error count and no fail bits (every site fails).
        /// </summary>
        private void StartPattern(int index, ReceivedCommand r)
        {
            RebuildPatterns();
            if (!_patterns.TryGetValue(index, out var program) && (program = RamProgram(index)) == null)
            {
                Error(r, $"pattern #{index} is not loaded");
                ClearResults(Enumerable.Range(0, K7_COUNT), true);
                for (int k = 0; k < K7_COUNT; k++)
                {
                    ErrorCount[k] = 1;
                }
                return;
            }
            Run(program);
        }

        /// <summary>
        /// 0x97 after 0x96: runs the first pattern found in the selected flash pages, if any.
        /// </summary>
        private void StartPages(int k7, ReceivedCommand r)
        {
            if (!SelectedPages.TryGetValue(k7, out var window))
            {
                return;
            }
            var pages = Flash[k7].Where(t => t.Key >= (long)window.Start * _options.PageBytes && t.Key < (long)(window.Start + window.Amount) * _options.PageBytes);
            var programs = PatternProgram.Parse(FlashText(pages.Select(t => t.Value)), new List<string>());
            if (programs.Count > 0)
            {
                Run(programs[0]);
            }
        }

        private void ClearResults(IEnumerable<int> k7s, bool all)
        {
            foreach (int k in k7s)
            {
                ErrorCount[k] = 0;
                ErrorBitmap[k] = 0;
                if (all)
                {
                    ErrorLog[k].Clear();
                    CaptureLog[k].Clear();
                }
            }
        }

        /// <summary>
        /// Runs a pattern through the DUT model (see the top comment of TesterStandIn.cs) and
        /// fills the result memories.
        /// </summary>
        public void Run(PatternProgram program)
        {
            lock (_lock)
            {
                ClearResults(Enumerable.Range(0, K7_COUNT), true);
                Array.Clear(FrequencyCount, 0, FrequencyCount.Length);
                var pins = program.Pins.Select(t => t >= 1 && t <= PIN_CHANNELS ? Pins[t] : null).ToArray();
                var vdd = Dut.VddChannel >= 1 && Dut.VddChannel <= _options.DpsChannels && Dps[Dut.VddChannel].IsConnected
                    ? DpsReading(Dut.VddChannel).Volts : 0;
                double longest = pins.Where(t => t != null).Select(PeriodNs).DefaultIfEmpty(PeriodNs(null)).Max();
                bool supplyOk = vdd >= Dut.VddMin;
                bool timingOk = longest >= Dut.MinPeriodNs && pins.Where(t => t != null).All(t => PeriodNs(t) >= Dut.MinPeriodNs);
                var high = new bool[pins.Length];
                uint cycle = 0;
                foreach (var vector in program.Vectors)
                {
                    for (int repeat = 0; repeat < vector.Repeat; repeat++, cycle++)
                    {
                        bool inputsOk = true;
                        for (int i = 0; i < pins.Length; i++)
                        {
                            char c = vector.Chars[i];
                            if (pins[i] != null && (c == '0' || c == '1'))
                            {
                                inputsOk &= pins[i].Relay == RelayState.FPGA
                                    && (c == '1' ? pins[i].Vih >= Dut.InputHighRatio * vdd : pins[i].Vil <= Dut.InputLowRatio * vdd);
                            }
                        }
                        bool works = supplyOk && timingOk && inputsOk;
                        var fails = new ulong[K7_COUNT];
                        var reads = new ulong[K7_COUNT];
                        for (int i = 0; i < pins.Length; i++)
                        {
                            var pin = pins[i];
                            char c = vector.Chars[i];
                            if (pin == null)
                            {
                                continue;
                            }
                            bool level = high[i];
                            if (c == '0' || c == '1')
                            {
                                level = c == '1';
                            }
                            else if (c == 'H' || c == 'L' || vector.Kind == 'C')
                            {
                                double seen = SeenVolts(pin, c == 'H', works, vdd);
                                level = seen > vdd / 2;
                                ulong bit = 1UL << (63 - (CHANNELS_PER_K7 - 1 - (pin.Channel - 1) % CHANNELS_PER_K7));
                                int block = (pin.Channel - 1) / CHANNELS_PER_K7;
                                if ((c == 'H' && seen < pin.Voh) || (c == 'L' && seen > pin.Vol))
                                {
                                    fails[block] |= bit;
                                }
                                if (seen >= pin.Voh)
                                {
                                    reads[block] |= bit;
                                }
                            }
                            if (level && !high[i])
                            {
                                FrequencyCount[pin.Channel]++;
                            }
                            high[i] = level;
                        }
                        for (int k = 0; k < K7_COUNT; k++)
                        {
                            if (fails[k] != 0)
                            {
                                ErrorCount[k]++;
                                ErrorBitmap[k] |= fails[k];
                                if (ErrorLog[k].Count < LOG_DEPTH)
                                {
                                    ErrorLog[k].Add((cycle, fails[k]));
                                }
                            }
                            if (vector.Kind == 'C' && CaptureLog[k].Count < LOG_DEPTH && program.Pins.Any(t => (t - 1) / CHANNELS_PER_K7 == k))
                            {
                                CaptureLog[k].Add((cycle, reads[k]));
                            }
                        }
                        if (vector.Kind == 'T')
                        {
                            TriggerGroups.Add(Codes(TriggerChannels.Select(t => PpmuCode(t, true))));
                        }
                    }
                }
                LastPattern = program;
                LastRunCycles = (int)cycle;
                LastRunMs = cycle * longest / 1e6;
                _runPending = true;
            }
        }

        /// <summary>
        /// The voltage the comparator sees: on the digital card (relay FPGA) the DUT output —
        /// stuck pins at their level, a working DUT at what the vector expects (VDD or 0 V), a DUT
        /// that does not work floating at VT — and off the card the VT voltage.
        /// </summary>
        private double SeenVolts(PinState pin, bool expectHigh, bool works, double vdd)
        {
            if (pin.Relay != RelayState.FPGA)
            {
                return pin.VtVolts;
            }
            if (Dut.StuckAt.TryGetValue(pin.Channel, out bool stuckHigh) && vdd >= Dut.VddMin)
            {
                return stuckHigh ? vdd : 0;
            }
            return works ? (expectHigh ? (Dut.OutputHighVolts.TryGetValue(pin.Channel, out double weak) ? Math.Min(weak, vdd) : vdd) : 0) : pin.VtVolts;
        }

        private double PeriodNs(PinState pin)
        {
            return pin != null && pin.PeriodNs > 0 ? pin.PeriodNs : DdsPeriodNs > 0 ? DdsPeriodNs : Dut.DefaultPeriodNs;
        }

        /// <summary>
        /// 0x1E: [1, 0] when the pattern started last ran longer than the timeout, else [0, 0].
        /// </summary>
        private byte[] CheckBusy(long timeoutMs)
        {
            bool timedOut = _runPending && LastRunMs > timeoutMs;
            _runPending = false;
            return new byte[] { (byte)(timedOut ? 1 : 0), 0 };
        }

        #endregion

        #region result reads

        /// <summary>
        /// 0xC1: u16 record count of that memory, then a 12-byte record per address (zeros past
        /// the last): error log (code 0, address 1 = first record), capture (code 1, from
        /// CaptureStartAddress), frequency (codes 2 and 3: record k of the window = channel
        /// (block-1)*64 + k + 1, count in the last 4 bytes).
        /// </summary>
        private byte[] ReadLog(int block, int code, int start, int end, ReceivedCommand r)
        {
            if (block < 1 || block > K7_COUNT || end < start)
            {
                Error(r, $"no log of block {block}, addresses {start}..{end}");
                return Empty;
            }
            var reply = new List<byte>();
            if (code == 2 || code == 3)
            {
                reply.AddRange(new byte[] { 0, CHANNELS_PER_K7 });
                for (int address = start; address <= end; address++)
                {
                    int channel = (block - 1) * CHANNELS_PER_K7 + address - start + 1;
                    int count = address - start < CHANNELS_PER_K7 ? FrequencyCount[channel] : 0;
                    reply.AddRange(new byte[8]);
                    reply.AddRange(new[] { (byte)(count >> 24), (byte)(count >> 16), (byte)(count >> 8), (byte)count });
                }
                return reply.ToArray();
            }
            if (code != 0 && code != 1)
            {
                Error(r, $"unknown memory code {code}");
                return Empty;
            }
            var log = code == 0 ? ErrorLog[block - 1] : CaptureLog[block - 1];
            int first = code == 0 ? 1 : _options.CaptureStartAddress;
            reply.AddRange(new[] { (byte)(log.Count >> 8), (byte)log.Count });
            for (int address = start; address <= end; address++)
            {
                int index = address - first;
                reply.AddRange(index >= 0 && index < log.Count ? Record(log[index].Cycle, log[index].Bitmap) : new byte[RECORD_BYTES]);
            }
            return reply.ToArray();
        }

        private static byte[] Record(uint cycle, ulong bitmap)
        {
            var record = new byte[RECORD_BYTES];
            for (int i = 0; i < 4; i++)
            {
                record[i] = (byte)(cycle >> (24 - 8 * i));
            }
            for (int i = 0; i < 8; i++)
            {
                record[4 + i] = (byte)(bitmap >> (56 - 8 * i));
            }
            return record;
        }

        /// <summary>
        /// K7 byte of a command: 0..3, anything else (ALL_K7, START_*_K7) counts as K7 0.
        /// </summary>
        private static int K7Index(int k7)
        {
            return k7 < K7_COUNT ? k7 : 0;
        }

        /// <summary>
        /// The K7s a command addresses: its K7 0..3, or every K7 for anything else.
        /// </summary>
        private static IEnumerable<int> K7s(int k7)
        {
            return k7 < K7_COUNT ? new[] { k7 } : Enumerable.Range(0, K7_COUNT);
        }

        #endregion
    }
}
