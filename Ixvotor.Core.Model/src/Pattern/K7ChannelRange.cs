/*
 * Splits channel numbers into four consecutive blocks of 64, one per K7Type. Numbering starts at
 * 1, so channel 0 falls in no block. The static constructor builds the blocks once, and
 * RangeByTypeDictionary looks them up by type.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    ///  0号引脚不赋值
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public static class K7ChannelRange
    {
        /// <summary>
        /// 初始化
        /// </summary>
        static K7ChannelRange()
        {
            // With hcount 64, the blocks are U1 1–64, U2 65–128, U3 129–192 and U4 193–256.
            // Changing hcount resizes and shifts every block.
            int hcount = 64;
            U1 = new RangeInt { Min = 1, Max = hcount };
            U2 = new RangeInt { Min = hcount + 1, Max = hcount * 2 };
            U3 = new RangeInt { Min = (hcount * 2) + 1, Max = hcount * 3 };
            U4 = new RangeInt { Min = (hcount * 3) + 1, Max = hcount * 4 };
            RangeByTypeDictionary = new Dictionary<K7Type, RangeInt>()
            {
                { K7Type.U1,U1},
                { K7Type.U2,U2},
                { K7Type.U3,U3},
                { K7Type.U4,U4},

            };
        }

        public static RangeInt U1 { get; }

        public static RangeInt U2
        {
            get;
        }

        public static RangeInt U3 { get; }

        public static RangeInt U4
        {
            get;
        }

        public static Dictionary<K7Type, RangeInt> RangeByTypeDictionary { get; }
    }
}
