/*
 * Implements arithmetic and comparisons for ChannelDataFrameColumn, whose elements are ChannelInfo
 * objects and whose Result is the value worked on. Column-with-column operations walk the left
 * column and pair each item with the right column's item for the same SiteNo; column-with-scalar
 * operations apply to every item. Arithmetic writes into the Result of the existing ChannelInfo
 * objects and returns nothing, so the operand itself changes, along with any SiteInfo holding
 * those objects. Comparisons change no values; they return a new column, under the left name,
 * holding only the items that pass.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Model.DF
{
    internal class ChannelArithmetic : IDataFrameColumnArithmetic<ChannelDataFrameColumn>
    {
        /// <summary>
        /// The class keeps no fields of its own, so one shared instance serves every caller.
        /// </summary>
        public static ChannelArithmetic Instance = new ChannelArithmetic();

        /// <summary>
        /// Adds right's Result into left's item for the same site, e.g. left site 1 = 2 and right
        /// site 1 = 5 leaves left site 1 = 7; right stays unchanged, and right items whose site
        /// isn't in left are never read.
        /// </summary>
        public void Add(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            foreach (var item in left)
            {
                var item1 = right[item.SiteNo];
                item.Result += item1.Result;
            }
        }

        public void Add(ChannelDataFrameColumn column, double scalar)
        {
            foreach (var item in column)
            {
                item.Result += scalar;
            }
        }

        /// <summary>
        /// Addition commutes, so the scalar-first form reuses the column-first one; the
        /// scalar-first Subtract, Divide and Modulo can't and have their own loops.
        /// </summary>
        public void Add(double scalar, ChannelDataFrameColumn column)
        {
            Add(column, scalar);
        }

        /// <summary>
        /// Computes left minus right per site into left, e.g. 9 and 4 leave 5 in left's item.
        /// </summary>
        public void Subtract(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            foreach (var item in left)
            {
                var item1 = right[item.SiteNo];
                item.Result -= item1.Result;
            }
        }

        public void Subtract(ChannelDataFrameColumn column, double scalar)
        {
            foreach (var item in column)
            {
                item.Result -= scalar;
            }
        }

        /// <summary>
        /// Scalar minus each result: 10 - col with Result 3 yields 7.
        /// </summary>
        public void Subtract(double scalar, ChannelDataFrameColumn column)
        {
            foreach (var item in column)
            {
                item.Result = scalar - item.Result;
            }
        }

        public void Multiply(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            foreach (var item in left)
            {
                var item1 = right[item.SiteNo];
                item.Result *= item1.Result;
            }
        }

        public void Multiply(ChannelDataFrameColumn column, double scalar)
        {
            foreach (var item in column)
            {
                item.Result *= scalar;
            }
        }

        public void Multiply(double scalar, ChannelDataFrameColumn column)
        {
            Multiply(column, scalar);
        }

        public void Divide(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            foreach (var item in left)
            {
                var item1 = right[item.SiteNo];
                // Results are doubles, so a zero divisor gives infinity or NaN instead of an
                // exception, e.g. 1 / 0 = +Infinity and 0 / 0 = NaN.
                item.Result /= item1.Result;
            }
        }

        public void Divide(ChannelDataFrameColumn column, double scalar)
        {
            foreach (var item in column)
            {
                item.Result /= scalar;
            }
        }

        /// <summary>
        /// Scalar divided by each result: 10 / col with Result 4 yields 2.5.
        /// </summary>
        public void Divide(double scalar, ChannelDataFrameColumn column)
        {
            foreach (var item in column)
            {
                item.Result = scalar / item.Result;
            }
        }

        public void Modulo(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            foreach (var item in left)
            {
                var item1 = right[item.SiteNo];
                // A double remainder takes the sign of the left value, e.g. -7 % 3 gives -1 and
                // 7.5 % 2 gives 1.5.
                item.Result %= item1.Result;
            }
        }

        public void Modulo(ChannelDataFrameColumn column, double scalar)
        {
            foreach (var item in column)
            {
                item.Result %= scalar;
            }
        }

        /// <summary>
        /// Scalar modulo each result: 10 % col with Result 4 yields 2.
        /// </summary>
        public void Modulo(double scalar, ChannelDataFrameColumn column)
        {
            foreach (var item in column)
            {
                item.Result = scalar % item.Result;
            }
        }

        /// <summary>
        /// Keeps left's items whose Result equals the right item for the same site; with left sites
        /// 1 and 2 at 3 and 4 and right at 3 and 5, only site 1 remains. The result is a filter,
        /// not a column of true/false values, and its items are the same objects as left's.
        /// </summary>
        public ChannelDataFrameColumn ElementwiseEquals(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            // Uses exact double equality, so values that differ only by rounding, such as 0.1 +
            // 0.2 and 0.3, don't match.
            List<ChannelInfo> ret = left.Where(t => t.Result == right[t.SiteNo].Result).ToList();
            return new ChannelDataFrameColumn(left.Name, ret);
        }

        public ChannelDataFrameColumn ElementwiseEquals(ChannelDataFrameColumn column, double scalar)
        {
            List<ChannelInfo> ret = column.Where(t => t.Result == scalar).ToList();
            return new ChannelDataFrameColumn(column.Name, ret);
        }

        public ChannelDataFrameColumn ElementwiseNotEquals(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            List<ChannelInfo> ret = left.Where(t => t.Result != right[t.SiteNo].Result).ToList();
            return new ChannelDataFrameColumn(left.Name, ret);
        }

        public ChannelDataFrameColumn ElementwiseNotEquals(ChannelDataFrameColumn column, double scalar)
        {
            List<ChannelInfo> ret = column.Where(t => t.Result != scalar).ToList();
            return new ChannelDataFrameColumn(column.Name, ret);
        }

        public ChannelDataFrameColumn ElementwiseGreaterThanOrEqual(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            List<ChannelInfo> ret = left.Where(t => t.Result >= right[t.SiteNo].Result).ToList();
            return new ChannelDataFrameColumn(left.Name, ret);
        }

        /// <summary>
        /// Same filtering against a fixed bound, e.g. Results 1, 5 and 9 against 5 keep the items
        /// holding 5 and 9.
        /// </summary>
        public ChannelDataFrameColumn ElementwiseGreaterThanOrEqual(ChannelDataFrameColumn column, double scalar)
        {
            List<ChannelInfo> ret = column.Where(t => t.Result >= scalar).ToList();
            return new ChannelDataFrameColumn(column.Name, ret);
        }

        public ChannelDataFrameColumn ElementwiseLessThanOrEqual(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            List<ChannelInfo> ret = left.Where(t => t.Result <= right[t.SiteNo].Result).ToList();
            return new ChannelDataFrameColumn(left.Name, ret);
        }

        public ChannelDataFrameColumn ElementwiseLessThanOrEqual(ChannelDataFrameColumn column, double scalar)
        {
            List<ChannelInfo> ret = column.Where(t => t.Result <= scalar).ToList();
            return new ChannelDataFrameColumn(column.Name, ret);
        }

        public ChannelDataFrameColumn ElementwiseGreaterThan(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            List<ChannelInfo> ret = left.Where(t => t.Result > right[t.SiteNo].Result).ToList();
            return new ChannelDataFrameColumn(left.Name, ret);
        }

        public ChannelDataFrameColumn ElementwiseGreaterThan(ChannelDataFrameColumn column, double scalar)
        {
            List<ChannelInfo> ret = column.Where(t => t.Result > scalar).ToList();
            return new ChannelDataFrameColumn(column.Name, ret);
        }

        public ChannelDataFrameColumn ElementwiseLessThan(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            List<ChannelInfo> ret = left.Where(t => t.Result < right[t.SiteNo].Result).ToList();
            return new ChannelDataFrameColumn(left.Name, ret);
        }

        public ChannelDataFrameColumn ElementwiseLessThan(ChannelDataFrameColumn column, double scalar)
        {
            List<ChannelInfo> ret = column.Where(t => t.Result < scalar).ToList();
            return new ChannelDataFrameColumn(column.Name, ret);
        }
    }
}
