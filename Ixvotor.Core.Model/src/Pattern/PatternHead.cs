using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern头结构
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public struct PatternHead
    {
        /// <summary>
        /// misc_cfg
        /// </summary>
        public ushort misc_cfg;

        /// <summary>
        /// pattern_rate
        /// </summary>
        public ushort pattern_rate;

        /// <summary>
        /// cycle_cfg
        /// </summary>
        public ushort cycle_cfg;

        /// <summary>
        /// cycle_num
        /// </summary>
        public ushort cycle_num;

        /// <summary>
        /// cpld_index
        /// </summary>
        public ushort cpld_index;

        /// <summary>
        /// repeat_num
        /// </summary>
        public int repeat_num;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_misc_cfg">misc_cfg</param>
        /// <param name="_pattern_rate">pattern_rate</param>
        /// <param name="_cycle_cfg">cycle_cfg</param>
        /// <param name="_cycle_num">cycle_num</param>
        /// <param name="_cpld_index">cpld_index</param>
        /// <param name="_repeat_num">repeat_num</param>
        public PatternHead(ushort _misc_cfg, ushort _pattern_rate, ushort _cycle_cfg, ushort _cycle_num, ushort _cpld_index, int _repeat_num)
        {
            // Field order and widths follow the header layout. Five ushorts are followed by a
            // 32-bit repeat_num, so keep this order.
            misc_cfg = _misc_cfg;
            pattern_rate = _pattern_rate;
            cycle_cfg = _cycle_cfg;
            cycle_num = _cycle_num;
            cpld_index = _cpld_index;
            repeat_num = _repeat_num;
        }
    }
}
