/*
 * Encodes pattern engine commands as byte arrays, most of them starting with an opcode and the
 * target K7 written by the private K7 helper. Some methods return one command and some a list,
 * while the page and default-config methods append to a LinkedList the caller owns. The union
 * methods merge per-K7 command sets into one send order. The register and memory commands size
 * their data through Fit, which pads or cuts the bytes. The pattern version is set at
 * construction, and no other state is kept, so the download-mode properties rebuild their arrays
 * on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Model;
using Ixvotor.Core.Hardware.Model.Memory;
using Ixvotor.Core.Hardware.Utils;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// Pattern engine encoder (opcodes 0x90-0xAD and 0xB1-0xB2 of <see cref="HardwareOpcodes"/>).
    /// </summary>
    public class PatternHardware : IPatternHardware
    {
        /// <summary>
        /// Bits a register holds.
        /// </summary>
        private const int REGISTER_BIT_COUNT = 32;

        public PatternHardware(PatternVersion patternVersion)
        {
            PatternVersion = patternVersion;
        }

        public PatternVersion PatternVersion { get; }

        #region start / stop

        public byte[] GetPatternPreSetting(K7Type k7Type, int patternIndex)
        {
            // A fixed u16 field of 2 comes before the pattern index.
            return K7(HardwareOpcodes.PAT_PRESETTING, k7Type).U16(2).U16(patternIndex).ToArray();
        }

        public byte[] GetPatternPreSettingDir(byte[] directions, K7Type k7Type)
        {
            return K7(HardwareOpcodes.PAT_PRESETTING_DIR, k7Type).Block(directions).ToArray();
        }

        public byte[] GetPatternPreSettingDriverValue(byte[] driverValues, K7Type k7Type)
        {
            return K7(HardwareOpcodes.PAT_PRESETTING_DRIVER, k7Type).Block(driverValues).ToArray();
        }

        public byte[] GetPatternPreSettingCPLD(int cpld, K7Type k7Type)
        {
            return K7(HardwareOpcodes.PAT_PRESETTING_CPLD, k7Type).U16(cpld).ToArray();
        }

        public byte[] GetReadId8(K7Type k7Type, int patternIndex)
        {
            return K7(HardwareOpcodes.PAT_READ_ID8, k7Type).U16(patternIndex).ToArray();
        }

        public byte[] GetStartPatternPage(K7Type k7Type, int start, int amount)
        {
            return K7(HardwareOpcodes.PAT_START_PAGE, k7Type).U16(start).U16(amount).ToArray();
        }

        public byte[] GetStart(K7Type k7Type)
        {
            return K7(HardwareOpcodes.PAT_START, k7Type).ToArray();
        }

        public List<byte[]> GetUnionK7Cmd(LinkedList<byte[]>[] k7Cmds)
        {
            // Flattens the per-K7 lists in K7 order and then in list order, skipping null lists
            // and null commands.
            return k7Cmds.Where(t => t != null).SelectMany(t => t).Where(t => t != null).ToList();
        }

        /// <summary>
        /// One <see cref="HardwareOpcodes.PAT_LINE"/> per line and K7: lines in ascending order,
        /// and for each line the K7s in order.
        /// </summary>
        public List<byte[]> GetUnionK7Cmd(Dictionary<int, byte[]>[] k7Lines)
        {
            var cmds = new List<byte[]>();
            // Collects every line number across all non-null K7 maps, each once and in ascending
            // order, so a line found on several K7s is sent as a group.
            var lines = k7Lines.Where(t => t != null).SelectMany(t => t.Keys).Distinct().OrderBy(t => t);
            foreach (var line in lines)
            {
                for (int k7 = 0; k7 < k7Lines.Length; k7++)
                {
                    if (k7Lines[k7] != null && k7Lines[k7].TryGetValue(line, out var data))
                    {
                        // The line number goes out as u32, followed by the line's data block.
                        cmds.Add(K7(HardwareOpcodes.PAT_LINE, (K7Type)k7).U32(line).Block(data).ToArray());
                    }
                }
            }
            return cmds;
        }

        public List<byte[]> GetLindK7Cmd(LinkedList<byte[]> startCmds)
        {
            // Keeps the given order and drops only null entries.
            return startCmds.Where(t => t != null).ToList();
        }

        public List<byte[]> ClearErrorMemoryCMD(int k7Count)
        {
            return ClearError(k7Count, false);
        }

        public List<byte[]> ClearErrorMemoryAllCMD(int k7Count)
        {
            return ClearError(k7Count, true);
        }

        #endregion

        #region registers / memories

        /// <summary>
        /// A whole-register access; a write sends the value 0.
        /// </summary>
        public byte[] GetCfgBytes(bool isWrite, K7Type k7Type, RegListType regListType)
        {
            // Uses all 32 bits. A write therefore carries four zero bytes from Fit on an empty
            // array, and a read carries none.
            return Register(isWrite, k7Type, regListType, REGISTER_BIT_COUNT, new byte[0]);
        }

        public byte[] GetCfgBytes(RegCommand regCommand, int bitCount)
        {
            // Register data is fitted to bitCount / 8 bytes. With bitCount 12 only the first byte
            // is kept, and shorter data is padded with zeros.
            return Register(regCommand.IsWrite, regCommand.K7Types, regCommand.RegListTypes, bitCount, regCommand.RegDataBytes);
        }

        public byte[] GetMemBytes(MemoryCommand memoryCommand, int startBit, int bitCount)
        {
            var builder = K7(HardwareOpcodes.PAT_MEMORY, memoryCommand.K7Types)
                .Enum(memoryCommand.MemoryTypes).Bool(memoryCommand.IsWrite).U32(memoryCommand.MemAddr).U16(startBit).U16(bitCount);
            // Data is appended for every write, and also for a read that carries data. A read with
            // null data sends no data bytes.
            if (memoryCommand.IsWrite || memoryCommand.MemDataBytes != null)
            {
                // The length is the larger of bitCount / 8 and the data length, so data is padded
                // here but never cut. With bitCount 32 and 2 data bytes, those 2 bytes are sent
                // followed by 2 zeros; a write with null data sends bitCount / 8 zeros.
                builder.Bytes(Fit(memoryCommand.MemDataBytes, Math.Max(bitCount / 8, memoryCommand.MemDataBytes?.Length ?? 0)));
            }
            return builder.ToArray();
        }

        public byte[] GetSampleConfig(K7Type k7Type, ushort value)
        {
            return K7(HardwareOpcodes.PAT_SAMPLE_CONFIG, k7Type).U16(value).ToArray();
        }

        public byte[] DDS_Set(int first, int second)
        {
            // Unlike most commands here, no K7 type is written, only two u16 fields after the
            // opcode.
            return new CmdBuilder(HardwareOpcodes.PAT_DDS_SET).U16(first).U16(second).ToArray();
        }

        public byte[] GetDirections(int address, byte[] directions, K7Type k7Type)
        {
            return K7(HardwareOpcodes.PAT_DIRECTION, k7Type).U16(address).Block(directions).ToArray();
        }

        public byte[] GetDirectionSum(int count, K7Type k7Type)
        {
            return K7(HardwareOpcodes.PAT_DIRECTION_SUM, k7Type).U16(count).ToArray();
        }

        public void GetDefaultConfig(K7Type k7Type, LinkedList<byte[]> cmds)
        {
            // Sends the debug flag as false, while GetDefaultConfigDebug sends the same opcode
            // with true. Both append to the caller's list instead of returning a command.
            cmds.AddLast(K7(HardwareOpcodes.PAT_DEFAULT_CONFIG, k7Type).Bool(false).ToArray());
        }

        public void GetDefaultConfigDebug(K7Type k7Type, LinkedList<byte[]> cmds)
        {
            cmds.AddLast(K7(HardwareOpcodes.PAT_DEFAULT_CONFIG, k7Type).Bool(true).ToArray());
        }

        public void GetChannelPage(K7Type k7Type, LinkedList<byte[]> cmds)
        {
            cmds.AddLast(K7(HardwareOpcodes.PAT_CHANNEL_PAGE, k7Type).ToArray());
        }

        public void GetVolVohPage(K7Type k7Type, LinkedList<byte[]> cmds)
        {
            cmds.AddLast(K7(HardwareOpcodes.PAT_VOL_VOH_PAGE, k7Type).ToArray());
        }

        public List<byte[]> K7PowerUpCfg(K7Type k7Type, int k7Count, ushort powerUpIdx, ushort sampleDataIdx, ushort postTimingIdx, ushort whichSvmSetIdx,
            ushort postTimingPeriodIdx, ushort sampleDataPeriodIdx, ushort postTimingSetIdx, ushort sampleDataSetIdx, bool isACTimingMap, bool isDDR)
        {
            // The K7 count is a single byte, followed by the eight u16 indices in parameter order
            // and then the two flags.
            return new List<byte[]>
            {
                K7(HardwareOpcodes.PAT_K7_POWER_UP, k7Type).U8(k7Count)
                    .U16(powerUpIdx).U16(sampleDataIdx).U16(postTimingIdx).U16(whichSvmSetIdx)
                    .U16(postTimingPeriodIdx).U16(sampleDataPeriodIdx).U16(postTimingSetIdx).U16(sampleDataSetIdx)
                    .Bool(isACTimingMap).Bool(isDDR)
                    .ToArray()
            };
        }

        /// <summary>
        /// The clock commands first, then the register configuration.
        /// </summary>
        public List<byte[]> K7RegConfig(K7Type k7Type, int k7Count, ushort osrBdf, ushort osrAce, ushort dqsBdf, ushort dqsAce, ushort idelayBdf, ushort idelayAce,
            ushort bitslipBdf, ushort bitslipAce, bool isGroup2, bool isVersion2, int ddsBefore, int ddsAfter, List<byte[]> clockCmds)
        {
            // Copies the clock commands into a new list, so the caller's list is not changed. A
            // null list gives a result holding only the register command.
            var cmds = new List<byte[]>(clockCmds ?? new List<byte[]>());
            cmds.Add(K7(HardwareOpcodes.K7_REG_CONFIG, k7Type).U8(k7Count)
                .U16(osrBdf).U16(osrAce).U16(dqsBdf).U16(dqsAce).U16(idelayBdf).U16(idelayAce).U16(bitslipBdf).U16(bitslipAce)
                .Bool(isGroup2).Bool(isVersion2).U32(ddsBefore).U32(ddsAfter)
                .ToArray());
            return cmds;
        }

        #endregion

        #region pattern flash (ONOR)

        public List<byte[]> OnorAccess(K7Type k7Type)
        {
            return new List<byte[]> { K7(HardwareOpcodes.ONOR_ACCESS, k7Type).ToArray() };
        }

        public List<byte[]> GetReadOsrId(K7Type k7Type)
        {
            // Uses the same opcode as ReadOsrId; the flag is false here and true there.
            return new List<byte[]> { K7(HardwareOpcodes.ONOR_OSR_ID, k7Type).Bool(false).ToArray() };
        }

        public List<byte[]> ReadOsrId(K7Type k7Type)
        {
            return new List<byte[]> { K7(HardwareOpcodes.ONOR_OSR_ID, k7Type).Bool(true).ToArray() };
        }

        public byte[] GetOnorMasterStatus(K7Type k7Type)
        {
            return K7(HardwareOpcodes.ONOR_MASTER_STATUS, k7Type).ToArray();
        }

        public List<byte[]> ReadFF(K7Type k7Type, int startSector, int sectorCount, int sectorBytes, int lastSectorLines, K7Type readK7Type = default)
        {
            return new List<byte[]>
            {
                K7(HardwareOpcodes.ONOR_READ_FF, k7Type).U32(startSector).U32(sectorCount).U32(sectorBytes).U32(lastSectorLines).Enum(readK7Type).ToArray()
            };
        }

        public List<byte[]> ReadCrcReg(K7Type k7Type)
        {
            return new List<byte[]> { K7(HardwareOpcodes.ONOR_READ_CRC, k7Type).ToArray() };
        }

        public List<byte[]> OnorErase(K7Type k7Type, int startBlock, int blockCount, int blockBytes)
        {
            return new List<byte[]> { K7(HardwareOpcodes.ONOR_ERASE, k7Type).U32(startBlock).U32(blockCount).U32(blockBytes).ToArray() };
        }

        public List<byte[]> GetChipAllEraseOrders(K7Type k7Type)
        {
            return new List<byte[]> { K7(HardwareOpcodes.ONOR_CHIP_ERASE, k7Type).ToArray() };
        }

        /// <summary>
        /// True when the received id is one of the comma-separated ids expected
        /// (FlowConfiguration.SNOR_SPI_RECVSTR_BYTES).
        /// </summary>
        public bool CheckSpiRecv(string received, string expected)
        {
            // Splits the expected text on commas, strips spaces from both sides and compares
            // without regard to case. Received "ef 40 18" matches expected "EF4017,EF4018" through
            // the second id. A null expected or received value counts as empty.
            return (expected ?? string.Empty).Split(',').Any(t => string.Equals(Normalize(received), Normalize(t), StringComparison.OrdinalIgnoreCase));
        }

        public byte[] GetSendK7Cmd(int k7Count)
        {
            return new CmdBuilder(HardwareOpcodes.SEND_K7).U8(k7Count).ToArray();
        }

        /// <summary>
        /// This property and the five that follow build a new array every time they are read.
        /// </summary>
        public byte[] Cmd_2K7 => new CmdBuilder(HardwareOpcodes.K7_COUNT_MODE).U8(2).ToArray();

        public byte[] Cmd_4K7 => new CmdBuilder(HardwareOpcodes.K7_COUNT_MODE).U8(4).ToArray();

        public byte[] Str_Dmapt_U9 => new CmdBuilder(HardwareOpcodes.DOWNLOAD_MODE).U8(HardwareOpcodes.MODE_DMAPT_U9).ToArray();

        public byte[] File_Mode => new CmdBuilder(HardwareOpcodes.DOWNLOAD_MODE).U8(HardwareOpcodes.MODE_FILE).ToArray();

        public byte[] Command_Mode => new CmdBuilder(HardwareOpcodes.DOWNLOAD_MODE).U8(HardwareOpcodes.MODE_COMMAND).ToArray();

        public byte[] Start_Pat => new CmdBuilder(HardwareOpcodes.DOWNLOAD_MODE).U8(HardwareOpcodes.MODE_START_PAT).ToArray();

        #endregion

        private static CmdBuilder K7(byte opcode, K7Type k7Type)
        {
            // Every K7 command starts with its opcode followed by the K7 type enum. Callers chain
            // their own fields onto the returned builder.
            return new CmdBuilder(opcode).Enum(k7Type);
        }

        private static List<byte[]> ClearError(int k7Count, bool all)
        {
            var cmds = new List<byte[]>();
            // Builds one command for each K7 from 0 to k7Count - 1, casting each index to K7Type.
            // A k7Count of 0 or less gives an empty list.
            for (int k7 = 0; k7 < k7Count; k7++)
            {
                cmds.Add(K7(HardwareOpcodes.PAT_CLEAR_ERROR, (K7Type)k7).Bool(all).ToArray());
            }
            return cmds;
        }

        private static byte[] Register(bool isWrite, K7Type k7Type, RegListType regListType, int bitCount, byte[] data)
        {
            // The opcode depends on the direction, and the register list type and u16 bit count
            // follow in both cases.
            var builder = K7(isWrite ? HardwareOpcodes.REG_WRITE : HardwareOpcodes.REG_READ, k7Type).Enum(regListType).U16(bitCount);
            if (isWrite)
            {
                // Only writes carry data, fitted to the whole bytes of the bit count.
                builder.Bytes(Fit(data, bitCount / 8));
            }
            return builder.ToArray();
        }

        /// <summary>
        /// The first <paramref name="length"/> bytes of the data, filled up with zeros.
        /// </summary>
        private static byte[] Fit(byte[] data, int length)
        {
            // Length 4 with data 0A 0B gives 0A 0B 00 00, length 1 with the same data gives 0A,
            // and null data gives length zero bytes.
            var bytes = new byte[length];
            if (data != null)
            {
                Array.Copy(data, bytes, Math.Min(length, data.Length));
            }
            return bytes;
        }

        private static string Normalize(string hex)
        {
            // Removes only space characters. Tabs or other whitespace stay in and would stop a
            // match.
            return (hex ?? string.Empty).Replace(" ", string.Empty);
        }
    }
}
