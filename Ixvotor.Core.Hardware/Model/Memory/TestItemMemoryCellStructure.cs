namespace Ixvotor.Core.Hardware.Model.Memory
{
    /// <summary>
    /// One cell of the test item memory, 88 bits.
    /// </summary>
    public class TestItemMemoryCellStructure
    {
        public ushort ResidueSectorLinesInPatternOrConfigurationByte { get; set; }

        public int OperationType { get; set; }

        public int PatternSectorAddrOrblockEraseAddrOrBramAddr { get; set; }

        public int PatternSectorsOrBlockEraseNumbersOrBramBytes { get; set; }

        /// <summary>
        /// u16 residue lines, u8 operation, u32 address, u32 count (11 bytes, big-endian).
        /// </summary>
        public byte[] GetBytes()
        {
            int addr = PatternSectorAddrOrblockEraseAddrOrBramAddr;
            int count = PatternSectorsOrBlockEraseNumbersOrBramBytes;
            return new byte[]
            {
                (byte)(ResidueSectorLinesInPatternOrConfigurationByte >> 8), (byte)ResidueSectorLinesInPatternOrConfigurationByte,
                (byte)OperationType,
                (byte)(addr >> 24), (byte)(addr >> 16), (byte)(addr >> 8), (byte)addr,
                (byte)(count >> 24), (byte)(count >> 16), (byte)(count >> 8), (byte)count
            };
        }
    }
}
