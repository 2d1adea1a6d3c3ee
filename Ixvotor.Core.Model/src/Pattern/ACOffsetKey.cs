/*
 * Pairs a channel number with a period string as a key, and compares keys by those two values
 * rather than by reference.
 */
using System.Collections.Generic;

namespace Ixvotor.Core.Model.Pattern
{
    public class ACOffsetKey
    {
        public int Channel { get; set; }
        public string Period { get; set; }
    }

    public class ACOffsetKeyComparer : IEqualityComparer<ACOffsetKey>
    {
        private ACOffsetKeyComparer()
        {

        }

        /// <summary>
        /// 用于比较两个键值是否相等
        /// </summary>
        public bool Equals(ACOffsetKey x, ACOffsetKey y)
        {
            return x.Channel == y.Channel && x.Period == y.Period;

        }

        public int GetHashCode(ACOffsetKey obj)
        {
            int hash = 17;
            // Example: channel 1 and a null period give 17*23+1=392, then 392*23+0=9016; keys that
            // are equal always hash equal.
            hash = hash * 23 + obj.Channel.GetHashCode();
            hash = hash * 23 + (obj.Period?.GetHashCode() ?? 0);
            return hash;
        }

        public static readonly ACOffsetKeyComparer Default = new ACOffsetKeyComparer();
    }
}
