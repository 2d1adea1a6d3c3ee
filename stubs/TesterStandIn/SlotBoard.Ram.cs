// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Hardware;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// Pattern RAM of a slot board: the words of the dynamic patterns, the patterns they make, and
    /// the trims that change them (0x0E 0xEF trim register, 0x0E 0x3C compare trim, line writes).
    /// </summary>
    public sealed partial class SlotBoard
    {
        /// <summary>
        /// The RAM pattern table ends at this address (RAMCommand: the last row at 16377).
        /// </summary>
        private const int RAM_TABLE_END = 16377;

        private const int RAM_WORD_BYTES = 32;

        /// <summary>
        /// Head of the trim register command (TrimRegister: 0x0E 0xEF).
        /// </summary>
        internal const byte TRIM_REGISTER = 0xEF;

        /// <summary>
        /// Blocks of the trim register request being received (start, channel, depth, value).
        /// </summary>
        private readonly List<(long Start, int Channel, int Deep, long Value)> _trimBlocks = new List<(long, int, int, long)>();

        /// <summary>
        /// Compare trim blocks waiting for their end (0x0E 0x3C 0x02).
        /// </summary>
        private readonly List<(long Start, int Channel, int Deep, byte[] Data)> _compareBlocks = new List<(long, int, int, byte[])>();

        /// <summary>
        /// Pattern RAM of each K7 (0..3): one 32-byte word by address (head, compare X, compare,
        /// driver: 8 bytes each).
        /// </summary>
        public SortedDictionary<int, byte[]>[] PatRam { get; } = Enumerable.Range(0, K7_COUNT).Select(t => new SortedDictionary<int, byte[]>()).ToArray();

        /// <summary>
        /// 0xA0 on the pattern RAM: a write, or an access that carries bytes after its fields (the
        /// lines RAMCommand writes, and the line form TrimCommand sends: RAMCommand's order head,
        /// then the line), stores the bytes as the word at the address; a read answers the word
        /// (zeros where none). Start bit and bit count do not matter here.
        /// </summary>
        private byte[] PatRamAccess(int k7, bool write, long address, int bits, FieldReader f)
        {
            var ram = PatRam[K7Index(k7)];
            if (write || f.Remaining > 0)
            {
                ram[(int)address] = f.Rest();
                return Empty;
            }
            var word = new byte[bits / 8];
            if (ram.TryGetValue((int)address, out var stored))
            {
                Array.Copy(stored, word, Math.Min(word.Length, stored.Length));
            }
            return word;
        }

        /// <summary>
        /// The dynamic pattern #index: its row in the table of K7 0 (the words from RAM_TABLE_END
        /// down: u16 index, u16 start, u16 depth), then from each K7 its words start..start+depth-1,
        /// one vector each, repeated by the head's repeat_num (its low 28 bits; 0 counts as 1). Per K7
        /// node channel n (slot channel k7*64 + n) the bits (n-1)%8 of bytes 7-(n-1)/8 of compare X,
        /// compare and driver give the char: 000 '0', 001 '1', 010 'L', 011 'H', else 'X'. Channels
        /// that are X on every line are left out. Null when no row names the index.
        /// </summary>
        private PatternProgram RamProgram(int index)
        {
            var table = PatRam[0];
            for (int address = RAM_TABLE_END; table.TryGetValue(address, out var row) && row.Length >= 6; address--)
            {
                if ((row[0] << 8 | row[1]) != index)
                {
                    continue;
                }
                int start = row[2] << 8 | row[3], deep = row[4] << 8 | row[5];
                var program = new PatternProgram { Index = index, Name = "RAM#" + index };
                var columns = new List<(int Channel, char[] Chars)>();
                var repeats = new int[deep];
                for (int k = 0; k < K7_COUNT; k++)
                {
                    var words = Enumerable.Range(start, deep).Select(t => PatRam[k].TryGetValue(t, out var w) && w.Length >= RAM_WORD_BYTES ? w : null).ToList();
                    if (words.All(t => t == null))
                    {
                        continue;
                    }
                    for (int i = 0; i < deep; i++)
                    {
                        repeats[i] = words[i] == null ? Math.Max(1, repeats[i]) : Math.Max(1, (words[i][4] & 0xF) << 24 | words[i][5] << 16 | words[i][6] << 8 | words[i][7]);
                    }
                    for (int n = 1; n <= CHANNELS_PER_K7; n++)
                    {
                        var chars = words.Select(w => w == null ? 'X' : VectorChar(w, n)).ToArray();
                        if (chars.Any(t => t != 'X'))
                        {
                            columns.Add((k * CHANNELS_PER_K7 + n, chars));
                        }
                    }
                }
                program.Pins.AddRange(columns.Select(t => t.Channel));
                for (int i = 0; i < deep; i++)
                {
                    program.Vectors.Add(new PatternProgram.Vector { Chars = new string(columns.Select(t => t.Chars[i]).ToArray()), Repeat = repeats[i] });
                }
                return program;
            }
            return null;
        }

        private static char VectorChar(byte[] word, int node)
        {
            int bit(int part) => word[8 + part * 8 + 7 - (node - 1) / 8] >> ((node - 1) % 8) & 1;
            switch (bit(0) << 2 | bit(1) << 1 | bit(2))
            {
                case 0: return '0';
                case 1: return '1';
                case 2: return 'L';
                case 3: return 'H';
                default: return 'X';
            }
        }

        /// <summary>
        /// Sets the compare X (part 0), compare (1) or driver (2) bit of a channel in a RAM word.
        /// </summary>
        private void SetRamBit(int channel, long address, int part, bool value, ReceivedCommand r)
        {
            int k7 = (channel - 1) / CHANNELS_PER_K7, node = (channel - 1) % CHANNELS_PER_K7 + 1;
            if (channel < 1 || k7 >= K7_COUNT || !PatRam[k7].TryGetValue((int)address, out var word) || word.Length < RAM_WORD_BYTES)
            {
                Error(r, $"trim of channel {channel} at RAM address {address}: no pattern line there");
                return;
            }
            int index = 8 + part * 8 + 7 - (node - 1) / 8;
            byte mask = (byte)(1 << (node - 1) % 8);
            word[index] = (byte)(value ? word[index] | mask : word[index] & ~mask);
        }

        /// <summary>
        /// 0x0E 0xEF u32 start (RAM address of the first line), u8 depth (1..32), u16 channel (slot
        /// channel), u32 value: the driver bits of the channel in depth lines. TrimRegister sends a
        /// request of more than 32 lines as blocks with the same start, the first ones 32 deep, the
        /// first block holding the last lines: the blocks of a request (same start and channel, after
        /// 32-deep blocks only) are gathered, and block j, after which d lines of the request remain
        /// before it, sets lines start+d..; bit i of a block's value is its line i. A request is
        /// applied at the next other command.
        /// </summary>
        private byte[] TrimRegister(FieldReader f)
        {
            long start = f.U32();
            int deep = f.U8(), channel = f.U16();
            long value = f.U32();
            if (_trimBlocks.Count > 0 && (_trimBlocks[0].Start != start || _trimBlocks[0].Channel != channel || _trimBlocks.Last().Deep != 32))
            {
                ApplyTrimRegister();
            }
            _trimBlocks.Add((start, channel, deep, value));
            return Empty;
        }

        private void ApplyTrimRegister()
        {
            int remaining = _trimBlocks.Sum(t => t.Deep);
            foreach (var block in _trimBlocks)
            {
                remaining -= block.Deep;
                for (int i = 0; i < block.Deep; i++)
                {
                    SetRamBit(block.Channel, block.Start + remaining + i, 2, (block.Value >> i & 1) == 1, null);
                }
            }
            _trimBlocks.Clear();
        }

        /// <summary>
        /// 0x0E 0x3C 0x01 u32 start (RAM address), u16 channel, u8 depth, then a nibble per line
        /// (high nibble first, the last byte padded): bit 2 compare X, bit 1 compare, bit 0 driver
        /// (0 '0', 1 '1', 2 'L', 3 'H', 7 'X'); kept until 0x0E 0x3C 0x02, which applies them.
        /// </summary>
        private byte[] CompareTrim(FieldReader f, ReceivedCommand r)
        {
            int sub = f.U8();
            if (sub == 0x01)
            {
                r.Name = "TRIM_COMPARE";
                long start = f.U32();
                int channel = f.U16(), deep = f.U8();
                _compareBlocks.Add((start, channel, deep, f.Bytes((deep + 1) / 2)));
                return Empty;
            }
            if (sub != 0x02)
            {
                return null;
            }
            r.Name = "TRIM_COMPARE_END";
            foreach (var block in _compareBlocks)
            {
                for (int i = 0; i < block.Deep; i++)
                {
                    int state = block.Data[i / 2] >> (i % 2 == 0 ? 4 : 0) & 0xF;
                    for (int part = 0; part < 3; part++)
                    {
                        SetRamBit(block.Channel, block.Start + i, part, (state >> (2 - part) & 1) == 1, r);
                    }
                }
            }
            _compareBlocks.Clear();
            return Empty;
        }
    }
}
