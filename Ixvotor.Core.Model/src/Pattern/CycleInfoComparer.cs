/*
 * Treats two CycleInfo objects as equal when their Cycle numbers match, and hashes by that number.
 * It is used only through the shared Default instance.
 */
using System.Collections.Generic;

namespace Ixvotor.Core.Model.Pattern
{
    class CycleInfoComparer : IEqualityComparer<CycleInfo>
    {
        private CycleInfoComparer() { }
        public static readonly CycleInfoComparer Default = new CycleInfoComparer();
        public bool Equals(CycleInfo x, CycleInfo y)
        {
            return x.Cycle == y.Cycle;
        }

        public int GetHashCode(CycleInfo obj)
        {
            return obj.Cycle;
        }
    }


}
