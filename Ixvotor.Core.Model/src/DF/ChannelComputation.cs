/*
 * Transforms or reduces the Result values of a ChannelDataFrameColumn: Abs and Round rewrite each
 * item in place and return the same column, while the others compute one double from all items.
 */
using System;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Model.DF
{
    internal class ChannelComputation : IDataFrameColumnComputation<ChannelDataFrameColumn>
    {
        public static ChannelComputation Instance = new ChannelComputation();

        public ChannelDataFrameColumn Abs(ChannelDataFrameColumn column)
        {
            foreach (var item in column)
            {
                item.Result = Math.Abs(item.Result);
            }
            return column;
        }

        public ChannelDataFrameColumn Round(ChannelDataFrameColumn column)
        {
            foreach (var item in column)
            {
                // Math.Round without a mode rounds halves to even, so 2.5 becomes 2 and 3.5
                // becomes 4.
                item.Result = Math.Round(item.Result);
            }
            return column;
        }

        /// <summary>
        /// Has no empty-column guard, unlike Mean and Median.
        /// </summary>
        public double Max(ChannelDataFrameColumn column)
        {
            return column.Max(t => t.Result);
        }

        public double Min(ChannelDataFrameColumn column)
        {
            return column.Min(t => t.Result);
        }

        public double Mean(ChannelDataFrameColumn column)
        {
            // An empty column gives 0 instead of dividing by zero.
            if (column.Length == 0) return 0;
            return column.Sum(t => t.Result) / column.Length;
        }

        /// <summary>
        /// Sorts the results and takes the middle one, or averages the two middle ones for an even
        /// count, e.g. 5, 1, 3, 2 sorts to 1, 2, 3, 5, index 2 holds 3 and index 1 holds 2, giving
        /// 2.5.
        /// </summary>
        public double Median(ChannelDataFrameColumn column)
        {
            if (column.Length == 0) return 0;
            var column1 = column.OrderBy(t => t.Result).Select(t => t.Result).ToArray();
            var index = column1.Length / 2;
            var odd = column1[index];
            if (column.Length % 2 == 0)
            {
                var even = column1[index - 1];
                return (odd + even) / 2;
            }
            return odd;
        }

        public double Product(ChannelDataFrameColumn column)
        {
            // Starting at 1 makes an empty column's product 1.
            var ret = (double)1;
            foreach (var item in column)
            {
                ret = item.Result * ret;
            }
            return ret;
        }

        public double Sum(ChannelDataFrameColumn column)
        {
            return column.Sum(t => t.Result);
        }
    }
}
