using System;

namespace Ixvotor.Core.Model.Validation
{
    /// <summary>
    /// Validation rule: the value is in [min, max] range.
    /// </summary>
    public sealed partial class RangeValidationProvider<T> : IValidationProvider<T> where T : IComparable<T>
    {
        /// <summary>
        /// Gets the field name.
        /// </summary>
        public string Field { get; }

        /// <summary>
        /// Gets the min value.
        /// </summary>
        public T Min { get; }

        /// <summary>
        /// Gets the max value.
        /// </summary>
        public T Max { get; }

        /// <summary>
        /// Gets whether minimum value is inclusive.
        /// </summary>
        public bool MinEquals { get; }

        /// <summary>
        /// Gets whether maximum value is inclusive.
        /// </summary>
        public bool MaxEquals { get; }

        /// <summary>
        /// Gets or sets a function who doesn't do validation for value.
        /// </summary>
        public Func<T, bool> ExceptValidator;

        /// <summary>
        /// ExceptValidator is stored for values that skip validation. Bound flags default to
        /// inclusive on both ends.
        /// </summary>
        public RangeValidationProvider(string field, T min, T max, bool minEquals = true, bool maxEquals = true,
            Func<T, bool> exceptValidator = null)
        {
            this.Field = field;
            this.Min = min;
            this.Max = max;
            this.MinEquals = minEquals;
            this.MaxEquals = maxEquals;
            this.ExceptValidator = exceptValidator;
        }

        /// <summary>
        /// Values accepted by ExceptValidator skip the range check.
        /// </summary>
        public bool IsValid(T value, out string error)
        {
            if (ExceptValidator != null && ExceptValidator(value))
            {
                error = string.Empty;
                return true;
            }

            var compareMin = value.CompareTo(Min);
            var compareMax = Max.CompareTo(value);
            if ((MinEquals ? compareMin >= 0 : compareMin > 0) && (MaxEquals ? compareMax >= 0 : compareMax > 0))
            {
                error = string.Empty;
                return true;
            }

            error = $"[{Field}] must be in {(MinEquals ? "[" : "(")}{Min}, {Max}{(MaxEquals ? "]" : ")")}, Value: {value}";
            return false;
        }

        public override string ToString()
        {
            return $"Field: {Field}, Range: [{Min}, {Max}]";
        }
    }
}
