/*
 * Treats two TSRange objects as equal when their Header strings match exactly, ignoring TMin and
 * TMax, so the header text alone identifies a column.
 */
using System;
using System.Collections.Generic;

namespace Ixvotor.Core.Primitives.Service.AcTiming
{
    public class TSRangeComparer: IEqualityComparer<TSRange>
    {
        public bool Equals(TSRange x, TSRange y)
        {
            return x.Header.Equals(y.Header);
        }

        public int GetHashCode(TSRange obj)
        {
            return obj.Header.GetHashCode();
        }
    }
}
