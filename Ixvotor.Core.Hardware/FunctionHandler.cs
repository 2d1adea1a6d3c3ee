using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixvotor.Core.Hardware
{
    /// <summary>
    /// Helpers shared by the command builders.
    /// </summary>
    public static class FunctionHandler
    {
        /// <summary>
        /// Units a value text may end with, longest first, and their factors.
        /// </summary>
        private static readonly (string Unit, double Factor)[] Units =
        {
            ("mv", 1e-3), ("uv", 1e-6), ("ma", 1e-3), ("ua", 1e-6), ("na", 1e-9), ("v", 1), ("a", 1)
        };

        /// <summary>
        /// A voltage or current text such as "5mA", "-1.2V" or "0.5" in volts or amperes. Units
        /// are case-insensitive; a text that is not a number throws FormatException.
        /// </summary>
        public static double ConvertVoltageCurrentStrToDouble(string value)
        {
            string text = value.Trim().ToLowerInvariant();
            double factor = 1;
            foreach (var unit in Units)
            {
                if (text.EndsWith(unit.Unit))
                {
                    text = text.Substring(0, text.Length - unit.Unit.Length).Trim();
                    factor = unit.Factor;
                    break;
                }
            }
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture) * factor;
        }

        /// <summary>
        /// The low <paramref name="byteCount"/> bytes of the value, most significant first; e.g.
        /// (300, 2) gives 0x01 0x2C.
        /// </summary>
        public static byte[] GetBytesByIndex(int value, int byteCount)
        {
            var bytes = new byte[byteCount];
            for (int i = 0; i < byteCount; i++)
            {
                bytes[byteCount - 1 - i] = (byte)(value >> (8 * i));
            }
            return bytes;
        }

        /// <summary>
        /// Packs framed commands into bags of at most <paramref name="maxCmdCount"/> commands. A bag
        /// is the 2 head bytes, the u16 command count, then the commands in order (see
        /// <see cref="HardwareOpcodes"/>, packed bags).
        /// </summary>
        public static List<List<byte>> GetPackCmdBagsByMaxCmdCount(List<List<byte>> cmds, int maxCmdCount, byte[] head)
        {
            var bags = new List<List<byte>>();
            for (int start = 0; start < cmds.Count; start += maxCmdCount)
            {
                int count = Math.Min(maxCmdCount, cmds.Count - start);
                var bag = new List<byte>(head) { (byte)(count >> 8), (byte)count };
                for (int i = start; i < start + count; i++)
                {
                    bag.AddRange(cmds[i]);
                }
                bags.Add(bag);
            }
            return bags;
        }
    }
}
