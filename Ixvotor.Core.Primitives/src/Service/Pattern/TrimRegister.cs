/*
 * Encodes a channel's binary trim value into command blocks of at most 32 bits each.
 * GetDeepTrimValueBytes splits the bit string into 32-bit chunks and returns parallel lists of
 * chunk depths and 4-byte values. GetBytes then wraps each pair with the header, the start cycle
 * and the channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class TrimRegister
    {
        private readonly byte[] HeadBytes = new byte[] { 0x0E, (byte)239 };

        private const int MAX_DEEP = 32;

        public TrimRegister(ushort channel, int startCycle, int deep, char[] trimValue)
        {
            Channel = GetUshortBytes(channel);
            // Converted once, so every block repeats the same start cycle rather than advancing it
            // per chunk.
            StartCycle = GetIntBytes(startCycle);
            Deep = deep;
            TrimValue = trimValue;
        }

        public byte[] Channel { get; set; }

        public byte[] StartCycle { get; set; }

        public int Deep { get; set; }

        public char[] TrimValue { get; set; }

        /// <summary>
        /// Block layout: 2-byte header, 4-byte start cycle, depth byte, 2-byte channel and 4-byte
        /// value, 13 bytes in all.
        /// </summary>
        public List<List<byte>> GetBytes()
        {
            var deepTrimValueBytes = GetDeepTrimValueBytes();
            List<List<byte>> listBytes = new List<List<byte>>();
            for (int i = 0; i < deepTrimValueBytes.Item1.Count; i++)
            {
                List<byte> bytes1 = new List<byte>();
                bytes1.AddRange(HeadBytes);
                bytes1.AddRange(StartCycle);
                bytes1.Add(deepTrimValueBytes.Item1[i]);
                bytes1.AddRange(Channel);
                bytes1.AddRange(deepTrimValueBytes.Item2[i]);
                listBytes.Add(bytes1);
            }
            return listBytes;
        }

        /// <summary>
        /// TrimValue must hold at least Deep characters, all 0 or 1, or Substring or
        /// Convert.ToInt32 throws. Example: Deep 70 gives depths 32, 32 and 6.
        /// </summary>
        private (List<byte>, List<byte[]>) GetDeepTrimValueBytes()
        {
            string trimValueMsg = new string(TrimValue);
            List<byte> deepList = new List<byte>();
            List<byte[]> valueBytes = new List<byte[]>();
            int wholeDeep = Deep / MAX_DEEP;
            for (int i = 0; i < wholeDeep; i++)
            {
                deepList.Add(Convert.ToByte(MAX_DEEP));
                // 32 bits starting with '1' are read as a negative int that holds the same bits.
                int valueInt = Convert.ToInt32(trimValueMsg.Substring(i * MAX_DEEP, MAX_DEEP), 2);
                byte[] byteGroup = GetIntBytes(valueInt);
                valueBytes.Add(byteGroup);
            }
            int remainDeep = Deep % MAX_DEEP;
            if (remainDeep != 0)
            {
                deepList.Add(Convert.ToByte(remainDeep));
                // A short final chunk is right-aligned in its int, so the bits 101 give 00 00 00
                // 05.
                int valueInt = Convert.ToInt32(trimValueMsg.Substring(wholeDeep * MAX_DEEP, remainDeep), 2);
                byte[] byteGroup = GetIntBytes(valueInt);
                valueBytes.Add(byteGroup);
            }
            return (deepList, valueBytes);
        }

        /// <summary>
        /// Gives big-endian bytes on a little-endian host by reversing BitConverter's order.
        /// </summary>
        private byte[] GetIntBytes(int intValue)
        {
            byte[] intBytes = BitConverter.GetBytes(intValue);
            Array.Reverse(intBytes);
            return intBytes;
        }

        private byte[] GetUshortBytes(ushort ushortValue)
        {
            byte[] ushortBytes = BitConverter.GetBytes(ushortValue);
            Array.Reverse(ushortBytes);
            return ushortBytes;
        }
    }
}
