namespace Ixvotor.Core.Common
{
    /// <summary>
    /// Checksums of pattern data sent to and read back from the tester.
    /// </summary>
    public static class CRC
    {
        /// <summary>
        /// CRC-16 with the CCITT polynomial 0x1021, most significant bit first, no final XOR.
        /// </summary>
        /// <param name="data">bytes to check</param>
        /// <param name="initial">start value of the register</param>
        public static ushort CRC16_CCITT(byte[] data, ushort initial = 0)
        {
            ushort crc = initial;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
