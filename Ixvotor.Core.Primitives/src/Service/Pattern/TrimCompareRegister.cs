/*
 * Encodes a per-channel trim comparison sequence into command blocks of at most 255 cycles each.
 * GetBytes turns each state character into one hex digit and splits the sequence by depth. For
 * every chunk it writes the header, the chunk's start cycle, the channel, the chunk depth and the
 * packed digits.
 */
using Ixvotor.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class TrimCompareRegister
    {
        private readonly byte[] HeadBytes = new byte[] { 0x0E, 0x3C, 0x01 };

        private const int MAX_DEEP = 255;

        /// <summary>
        /// The channel is stored as two bytes in reversed BitConverter order, which is big-endian
        /// on little-endian hosts. The start cycle stays an int because each chunk advances it.
        /// </summary>
        public TrimCompareRegister(ushort channel, int startCycle, int deep, char[] trimValue)
        {
            Channel = GetUshortBytes(channel);
            StartCycle = startCycle;
            Deep = deep;
            TrimValue = trimValue;
        }

        public byte[] Channel { get; set; }

        public int StartCycle { get; set; }

        public int Deep { get; set; }

        public char[] TrimValue { get; set; }

        public List<List<byte>> GetBytes()
        {
            // 0, 1, L, H and X become 0, 1, 2, 3 and 7; any other character passes through
            // unchanged.
            char ConvertChar(char bit)
            {
                switch (bit)
                {
                    case '0':
                        return '0';
                    case '1':
                        return '1';
                    case 'L':
                        return '2';
                    case 'H':
                        return '3';
                    case 'X':
                        return '7';
                    default: return bit;
                }
            }
            string trimValueMsg = new string(TrimValue.Select(ConvertChar).ToArray());
            List<List<byte>> listBytes = new();
            void AddByteBlock(int startCycle, int startIndex, int length, byte deepByte)
            {
                List<byte> iReGroup = new();
                iReGroup.AddRange(HeadBytes);
                iReGroup.AddRange(GetIntBytes(startCycle));
                iReGroup.AddRange(Channel);
                iReGroup.Add(deepByte);
                iReGroup.AddRange(GetDatas(trimValueMsg.Substring(startIndex, length)));
                listBytes.Add(iReGroup);
            }
            // Example: Deep 600 with start 10 gives chunks at cycles 10, 265 and 520 with depths
            // 255, 255 and 90, and Deep 0 gives an empty list. TrimValue must hold at least Deep
            // characters or Substring throws.
            int wholeDeep = Deep / MAX_DEEP;
            for (int i = 0; i < wholeDeep; i++)
            {
                AddByteBlock(i * MAX_DEEP + StartCycle, i * MAX_DEEP, MAX_DEEP, MAX_DEEP);
            }
            int remainDeep = Deep % MAX_DEEP;
            if (remainDeep != 0)
            {
                AddByteBlock(wholeDeep * MAX_DEEP + StartCycle, wholeDeep * MAX_DEEP, remainDeep, (byte)remainDeep);
            }
            return listBytes;
        }

        private byte[] GetDatas(string trimValueMsg)
        {
            // An odd count of digits, such as the 255 of a full chunk, is padded with a trailing
            // '0' so the digits come in pairs.
            if (trimValueMsg.Length % 2 != 0)
            {
                trimValueMsg = trimValueMsg.PadRight(trimValueMsg.Length + 1, '0');
            }
            return HexHelper.HexStrToBytes(trimValueMsg);
        }

        /// <summary>
        /// Four bytes, in reversed BitConverter order.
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
