using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    /// <summary>
    /// Encodes a <see cref="PatternHead"/> into the 8-byte head of a vector line, the inverse of
    /// <see cref="TrimOrder.HandlePatternHeadCmd"/>: 4 bits misc_cfg, 4 bits pattern_rate, 4 bits
    /// cycle_cfg, 16 bits cycle_num, 8 bits cpld_index, 28 bits repeat_num, most significant bit
    /// first.
    /// </summary>
    public class PatternHeadCmd
    {
        public byte[] GetBytes(PatternHead head)
        {
            int repeat = head.repeat_num;
            return new byte[]
            {
                (byte)((head.misc_cfg & 0xF) << 4 | (head.pattern_rate & 0xF)),
                (byte)((head.cycle_cfg & 0xF) << 4 | (head.cycle_num >> 12) & 0xF),
                (byte)(head.cycle_num >> 4),
                (byte)((head.cycle_num & 0xF) << 4 | (head.cpld_index >> 4) & 0xF),
                (byte)((head.cpld_index & 0xF) << 4 | (repeat >> 24) & 0xF),
                (byte)(repeat >> 16),
                (byte)(repeat >> 8),
                (byte)repeat,
            };
        }
    }
}
