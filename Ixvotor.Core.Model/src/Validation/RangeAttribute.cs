using System;

namespace Ixvotor.Core.Model.Validation
{
    /// <summary>
    /// The range defintion.
    /// </summary>
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// Gets the range value (e.g.: "50~200").
        /// </summary>
        public string Range { get; }

        /// <summary>
        /// Gets the unit (e.g.: V, mA, uA...).
        /// </summary>
        public string Unit { get; }

        /// <summary>
        /// Gets or sets whether allow NaN.
        /// </summary>
        public bool AllowNaN { get; set; }

        /// <summary>
        /// Range is kept as text such as "50~200" and is not parsed here.
        /// </summary>
        public RangeAttribute(string range, string unit = "", bool allowNaN = false)
        {
            Range = range;
            Unit = unit;
            AllowNaN = allowNaN;
        }
    }
}
