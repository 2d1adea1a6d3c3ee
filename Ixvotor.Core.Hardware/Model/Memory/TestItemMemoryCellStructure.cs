using Ixvotor.Core.Hardware.Utils;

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
            return new CmdBuilder()
                .U16(ResidueSectorLinesInPatternOrConfigurationByte).U8(OperationType)
                .U32(PatternSectorAddrOrblockEraseAddrOrBramAddr).U32(PatternSectorsOrBlockEraseNumbersOrBramBytes)
                .ToArray();
        }
    }
}
