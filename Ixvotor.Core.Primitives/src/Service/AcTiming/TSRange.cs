/*
 * Holds one time-range column taken from a header: its text and the lower and upper bounds parsed
 * from it. Dictionary keys are compared through TSRangeComparer.
 */
using System;

namespace Ixvotor.Core.Primitives.Service.AcTiming
{
    public class TSRange
    {
        public String Header { get; set; }
        public Int32 TMin { get; set; }
        public Int32 TMax { get; set; }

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
