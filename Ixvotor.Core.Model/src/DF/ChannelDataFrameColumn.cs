/*
 * Wraps a list of ChannelInfo objects as a data-frame column whose per-row value is each channel's
 * Result, indexed by SiteNo. Arithmetic methods and operators hand the column to the
 * ChannelArithmetic singleton and return the same column object. Comparison methods return
 * whatever column ChannelArithmetic builds. Aggregates and Abs/Round go through the
 * ChannelComputation singleton. Apply, Filter and Clamp read or write Result on the shared
 * ChannelInfo objects directly, so a filtered column and its source change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Model.DF
{
    /// <summary>
    /// Row values are the Result fields of the held channels, in list order; the declared element
    /// type passed to the base is ChannelInfo, while GetValues exposes doubles.
    /// </summary>
    public class ChannelDataFrameColumn : DataFrameColumn, IEnumerable<ChannelInfo>
    {
        /// <summary>
        /// Lookup from SiteNo to channel, built once in the constructor; it is not updated if the
        /// Channels list is changed afterwards.
        /// </summary>
        private readonly Dictionary<int, ChannelInfo> _rowIndexToCellDictionary;
        /// <summary>
        /// The caller's list itself, kept by reference, so outside additions or removals show up in
        /// enumeration, GetValues and Apply but not in Length or the SiteNo lookup.
        /// </summary>
        private readonly List<ChannelInfo> _channels;

        /// <summary>
        /// Every arithmetic method in this group returns this rather than a new column, so any
        /// change made by ChannelArithmetic is visible through the receiver and through every other
        /// reference to it.
        /// </summary>
        public ChannelDataFrameColumn Add(ChannelDataFrameColumn column)
        {
            ChannelArithmetic.Instance.Add(this, column);
            return this;
        }

        public ChannelDataFrameColumn Add(double value)
        {
            ChannelArithmetic.Instance.Add(this, value);
            return this;
        }

        /// <summary>
        /// The Reverse forms pass the scalar as the left operand so that non-commutative operations
        /// keep their order, e.g. ReverseSubtract(10) on a result of 3 gives 10 - 3 = 7, not 3 -
        /// 10.
        /// </summary>
        public ChannelDataFrameColumn ReverseAdd(double value)
        {
            ChannelArithmetic.Instance.Add(value, this);
            return this;
        }

        public ChannelDataFrameColumn Subtract(ChannelDataFrameColumn column)
        {
            ChannelArithmetic.Instance.Subtract(this, column);
            return this;
        }

        public ChannelDataFrameColumn Subtract(double value)
        {
            ChannelArithmetic.Instance.Subtract(this, value);
            return this;
        }

        public ChannelDataFrameColumn ReverseSubtract(double value)
        {
            ChannelArithmetic.Instance.Subtract(value, this);
            return this;
        }

        public ChannelDataFrameColumn Multiply(ChannelDataFrameColumn column)
        {
            ChannelArithmetic.Instance.Multiply(this, column);
            return this;
        }

        public ChannelDataFrameColumn Multiply(double value)
        {
            ChannelArithmetic.Instance.Multiply(this, value);
            return this;
        }

        public ChannelDataFrameColumn ReverseMultiply(double value)
        {
            ChannelArithmetic.Instance.Multiply(value, this);
            return this;
        }

        public ChannelDataFrameColumn Divide(ChannelDataFrameColumn column)
        {
            ChannelArithmetic.Instance.Divide(this, column);
            return this;
        }

        public ChannelDataFrameColumn Divide(double value)
        {
            ChannelArithmetic.Instance.Divide(this, value);
            return this;
        }

        public ChannelDataFrameColumn ReverseDivide(double value)
        {
            ChannelArithmetic.Instance.Divide(value, this);
            return this;
        }

        public ChannelDataFrameColumn Modulo(ChannelDataFrameColumn column)
        {
            ChannelArithmetic.Instance.Modulo(this, column);
            return this;
        }

        public ChannelDataFrameColumn Modulo(double value)
        {
            ChannelArithmetic.Instance.Modulo(this, value);
            return this;
        }

        public ChannelDataFrameColumn ReverseModulo(double value)
        {
            ChannelArithmetic.Instance.Modulo(value, this);
            return this;
        }

        /// <summary>
        /// Comparison methods return the column produced by ChannelArithmetic instead of this.
        /// </summary>
        public ChannelDataFrameColumn ElementwiseEquals(ChannelDataFrameColumn column)
        {
            return ChannelArithmetic.Instance.ElementwiseEquals(this, column);
        }

        public ChannelDataFrameColumn ElementwiseEquals(double scalar)
        {
            return ChannelArithmetic.Instance.ElementwiseEquals(this, scalar);
        }

        public ChannelDataFrameColumn ElementwiseNotEquals(ChannelDataFrameColumn column)
        {
            return ChannelArithmetic.Instance.ElementwiseNotEquals(this, column);
        }

        public ChannelDataFrameColumn ElementwiseNotEquals(double scalar)
        {
            return ChannelArithmetic.Instance.ElementwiseNotEquals(this, scalar);
        }

        public ChannelDataFrameColumn ElementwiseGreaterThanOrEqual(ChannelDataFrameColumn column)
        {
            return ChannelArithmetic.Instance.ElementwiseGreaterThanOrEqual(this, column);
        }

        public ChannelDataFrameColumn ElementwiseGreaterThanOrEqual(double scalar)
        {
            return ChannelArithmetic.Instance.ElementwiseGreaterThanOrEqual(this, scalar);
        }

        public ChannelDataFrameColumn ElementwiseLessThanOrEqual(ChannelDataFrameColumn column)
        {
            return ChannelArithmetic.Instance.ElementwiseLessThanOrEqual(this, column);
        }

        public ChannelDataFrameColumn ElementwiseLessThanOrEqual(double scalar)
        {
            return ChannelArithmetic.Instance.ElementwiseLessThanOrEqual(this, scalar);
        }

        public ChannelDataFrameColumn ElementwiseGreaterThan(ChannelDataFrameColumn column)
        {
            return ChannelArithmetic.Instance.ElementwiseGreaterThan(this, column);
        }

        public ChannelDataFrameColumn ElementwiseGreaterThan(double scalar)
        {
            return ChannelArithmetic.Instance.ElementwiseGreaterThan(this, scalar);
        }

        public ChannelDataFrameColumn ElementwiseLessThan(ChannelDataFrameColumn column)
        {
            return ChannelArithmetic.Instance.ElementwiseLessThan(this, column);
        }

        public ChannelDataFrameColumn ElementwiseLessThan(double scalar)
        {
            return ChannelArithmetic.Instance.ElementwiseLessThan(this, scalar);
        }

        /// <summary>
        /// Operators only forward to the instance methods; a + b yields the very object a, so the
        /// left column is what any in-place change lands on.
        /// </summary>
        public static ChannelDataFrameColumn operator +(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            return left.Add(right);
        }

        public static ChannelDataFrameColumn operator +(ChannelDataFrameColumn column, double value)
        {
            return column.Add(value);
        }

        /// <summary>
        /// With the scalar on the left the column is still the object used and returned; the scalar
        /// goes to the Reverse method to preserve operand order.
        /// </summary>
        public static ChannelDataFrameColumn operator +(double value, ChannelDataFrameColumn column)
        {
            return column.ReverseAdd(value);
        }

        public static ChannelDataFrameColumn operator -(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            return left.Subtract(right);
        }

        public static ChannelDataFrameColumn operator -(ChannelDataFrameColumn column, double value)
        {
            return column.Subtract(value);
        }

        public static ChannelDataFrameColumn operator -(double value, ChannelDataFrameColumn column)
        {
            return column.ReverseSubtract(value);
        }

        public static ChannelDataFrameColumn operator *(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            return left.Multiply(right);
        }

        public static ChannelDataFrameColumn operator *(ChannelDataFrameColumn column, double value)
        {
            return column.Multiply(value);
        }

        public static ChannelDataFrameColumn operator *(double value, ChannelDataFrameColumn column)
        {
            return column.ReverseMultiply(value);
        }

        public static ChannelDataFrameColumn operator /(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            return left.Divide(right);
        }

        public static ChannelDataFrameColumn operator /(ChannelDataFrameColumn column, double value)
        {
            return column.Divide(value);
        }

        public static ChannelDataFrameColumn operator /(double value, ChannelDataFrameColumn column)
        {
            return column.ReverseDivide(value);
        }

        public static ChannelDataFrameColumn operator %(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            return left.Modulo(right);
        }

        public static ChannelDataFrameColumn operator %(ChannelDataFrameColumn column, double value)
        {
            return column.Modulo(value);
        }

        public static ChannelDataFrameColumn operator %(double value, ChannelDataFrameColumn column)
        {
            return column.ReverseModulo(value);
        }

        /// <summary>
        /// == and != are overloaded to return a column, not bool, so they cannot serve as reference
        /// or null checks on this type; cast to object for that.
        /// </summary>
        public static ChannelDataFrameColumn operator ==(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            return left.ElementwiseEquals(right);
        }

        public static ChannelDataFrameColumn operator ==(ChannelDataFrameColumn column, double value)
        {
            return column.ElementwiseEquals(value);
        }

        /// <summary>
        /// Equality is symmetric, so the scalar-first form reuses the column-first method
        /// unchanged.
        /// </summary>
        public static ChannelDataFrameColumn operator ==(double value, ChannelDataFrameColumn column)
        {
            return column.ElementwiseEquals(value);
        }

        public static ChannelDataFrameColumn operator !=(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            return left.ElementwiseNotEquals(right);
        }

        public static ChannelDataFrameColumn operator !=(ChannelDataFrameColumn column, double value)
        {
            return column.ElementwiseNotEquals(value);
        }

        public static ChannelDataFrameColumn operator !=(double value, ChannelDataFrameColumn column)
        {
            return column.ElementwiseNotEquals(value);
        }

        public static ChannelDataFrameColumn operator >(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            return left.ElementwiseGreaterThan(right);
        }

        public static ChannelDataFrameColumn operator >(ChannelDataFrameColumn column, double value)
        {
            return column.ElementwiseGreaterThan(value);
        }

        /// <summary>
        /// A scalar-first comparison is flipped to keep its meaning: 5 &gt; col asks whether each
        /// value is below 5, hence ElementwiseLessThan(5).
        /// </summary>
        public static ChannelDataFrameColumn operator >(double value, ChannelDataFrameColumn column)
        {
            return column.ElementwiseLessThan(value);
        }

        public static ChannelDataFrameColumn operator <(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            return left.ElementwiseLessThan(right);
        }

        public static ChannelDataFrameColumn operator <(ChannelDataFrameColumn column, double value)
        {
            return column.ElementwiseLessThan(value);
        }

        /// <summary>
        /// 5 &lt; col means each value is above 5, so it becomes ElementwiseGreaterThan(5).
        /// </summary>
        public static ChannelDataFrameColumn operator <(double value, ChannelDataFrameColumn column)
        {
            return column.ElementwiseGreaterThan(value);
        }

        public static ChannelDataFrameColumn operator >=(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            return left.ElementwiseGreaterThanOrEqual(right);
        }

        public static ChannelDataFrameColumn operator >=(ChannelDataFrameColumn column, double value)
        {
            return column.ElementwiseGreaterThanOrEqual(value);
        }

        /// <summary>
        /// 5 &gt;= col is true where the value is at most 5, so it maps to
        /// ElementwiseLessThanOrEqual.
        /// </summary>
        public static ChannelDataFrameColumn operator >=(double value, ChannelDataFrameColumn column)
        {
            return column.ElementwiseLessThanOrEqual(value);
        }

        public static ChannelDataFrameColumn operator <=(ChannelDataFrameColumn left, ChannelDataFrameColumn right)
        {
            return left.ElementwiseLessThanOrEqual(right);
        }

        public static ChannelDataFrameColumn operator <=(ChannelDataFrameColumn column, double value)
        {
            return column.ElementwiseLessThanOrEqual(value);
        }

        /// <summary>
        /// 5 &lt;= col holds where the value is at least 5, hence ElementwiseGreaterThanOrEqual.
        /// </summary>
        public static ChannelDataFrameColumn operator <=(double value, ChannelDataFrameColumn column)
        {
            return column.ElementwiseGreaterThanOrEqual(value);
        }

        /// <summary>
        /// Abs and Round return what ChannelComputation gives back.
        /// </summary>
        public ChannelDataFrameColumn Abs()
        {
            return ChannelComputation.Instance.Abs(this);
        }

        public ChannelDataFrameColumn Round()
        {
            return ChannelComputation.Instance.Round(this);
        }

        /// <summary>
        /// The scalar aggregates below all delegate to ChannelComputation with this column.
        /// </summary>
        public double Max()
        {
            return ChannelComputation.Instance.Max(this);
        }


        public double Min()
        {
            return ChannelComputation.Instance.Min(this);
        }

        public double Mean()
        {
            return ChannelComputation.Instance.Mean(this);
        }

        public double Median()
        {
            return ChannelComputation.Instance.Median(this);
        }
        public double Product()
        {
            return ChannelComputation.Instance.Product(this);
        }

        public double Sum()
        {
            return ChannelComputation.Instance.Sum(this);
        }




        /// <summary>
        /// Indexed by SiteNo, not by position; an unknown site number makes the dictionary throw
        /// KeyNotFoundException.
        /// </summary>
        public ChannelInfo this[int siteNo] => this._rowIndexToCellDictionary[siteNo];

        /// <summary>
        /// Returns the live internal list, not a copy.
        /// </summary>
        public List<ChannelInfo> Channels => _channels;

        /// <summary>
        /// Length is fixed from the channel count here; a null list fails at channels.Count()
        /// before any field is set.
        /// </summary>
        public ChannelDataFrameColumn(string name, List<ChannelInfo> channels)
                    : base(name, channels.Count(), typeof(ChannelInfo))
        {
            _channels = channels;

            // ToDictionary throws ArgumentException if two channels share a SiteNo, so site
            // numbers must be unique within one column.
            _rowIndexToCellDictionary = _channels.ToDictionary(t => t.SiteNo, t => t);
        }

        /// <summary>
        /// Yields the ChannelInfo objects themselves in list order, so callers can change their
        /// Result fields while iterating.
        /// </summary>
        public IEnumerator<ChannelInfo> GetEnumerator()
        {
            foreach (var c in _channels)
            {
                yield return c;
            }
        }

        /// <summary>
        /// The non-generic enumeration path of the base class ends up here and walks the same
        /// channels.
        /// </summary>
        protected override IEnumerator GetEnumeratorCore()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Overwrites every channel's Result with the same value; an empty list leaves nothing
        /// changed.
        /// </summary>
        internal override void ApplyImplementation(double value)
        {
            _channels.ForEach(t => { t.Result = value; });
        }

        /// <summary>
        /// Feeds each current Result through func and stores its return, e.g. func x =&gt; x * 2
        /// turns results 1 and 4 into 2 and 8.
        /// </summary>
        internal override void ApplyImplementation(Func<double, double> func)
        {
            _channels.ForEach(t => { t.Result = func.Invoke(t.Result); });
        }


        /// <summary>
        /// Builds a new list on each call, so the returned values are a snapshot that later changes
        /// to the channels do not alter.
        /// </summary>
        public override IReadOnlyList<double> GetValues()
        {
            return this._channels.Select(t => t.Result).ToList();
        }

        /// <summary>
        /// 将结果数组的所有值设为指定值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public ChannelDataFrameColumn Apply(double value)
        {
            // Changes the channels in place and returns this for chaining.
            ApplyImplementation(value);
            return this;
        }

        /// <summary>
        /// 应用自定义方法，刷新结果数组值
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public ChannelDataFrameColumn Apply(Func<double, double> func)
        {
            // Func is invoked once per channel in list order.
            ApplyImplementation(func);
            return this;
        }

        /// <summary>
        /// 对结果数组进行集合过滤，返回新集合
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public ChannelDataFrameColumn Filter(Func<double, bool> func)
        {
            // The new column holds a new list but the same ChannelInfo objects, so Apply or Clamp
            // on the filtered column also changes the source column's channels; an empty match
            // gives an empty column.
            var channels = this._channels.Where(t => func.Invoke(t.Result)).ToList();
            return new ChannelDataFrameColumn(this.Name, channels);
        }

        /// <summary>
        /// 对结果数组进行集合过滤，返回满足最大最小范围的新集合
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public ChannelDataFrameColumn Filter(double min, double max)
        {
            // Both bounds are inclusive: with min 2 and max 5, results 2 and 5 stay and 5.1 is
            // dropped; a NaN result never passes either comparison and is dropped.
            var channels = this._channels.Where(t => t.Result >= min && t.Result <= max).ToList();
            return new ChannelDataFrameColumn(this.Name, channels);
        }

        /// <summary>
        /// 将结果数组的数值夹在min~max范围之内
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public ChannelDataFrameColumn Clamp(double min, double max)
        {
            // Each channel is adjusted in place and this is returned; a NaN result fails both
            // tests and is left as it is.
            foreach (var c in _channels)
            {
                if (c.Result < min)
                {
                    c.Result = min;
                }
                // This test runs after the min step, so when min exceeds max the max wins: with
                // min 5, max 3 and a result of 1, it becomes 5 and then 3.
                if (c.Result > max)
                {
                    c.Result = max;
                }
            }
            return this;
        }

        public override bool Equals(object obj)
        {

            // DataFrameColumn defines no Equals, so this reaches object.Equals, and only the very
            // same instance gets past this check.
            if (!base.Equals(obj))
                return false;

            ChannelDataFrameColumn other = obj as ChannelDataFrameColumn;
            // The cast to object is needed because != on this type returns a column, not a bool,
            // and cannot be used as a null test.
            if ((object)other != null)
            {
                // Names are compared ignoring case.
                if (!string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                // Channels are compared pairwise in order with each ChannelInfo's own Equals, so
                // the same channels in another order do not match.
                if (!_channels.SequenceEqual(other._channels))
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // The hash comes only from the name, so it throws if Name is null.
            return Name.GetHashCode();
        }
    }
}
