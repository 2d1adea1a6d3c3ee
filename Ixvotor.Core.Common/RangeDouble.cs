using System.Globalization;

namespace Ixvotor.Core.Common
{
    /// <summary>
    /// A closed double range [Min, Max]. Its text form "[min,max]" is what ConvertEx reads.
    /// </summary>
    public class RangeDouble
    {
        public RangeDouble()
        {
        }

        public RangeDouble(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }

        public double Max { get; set; }

        /// <summary>
        /// Both ends are included.
        /// </summary>
        public bool IsInRange(double value)
        {
            return value >= Min && value <= Max;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0},{1}]", Min, Max);
        }
    }
}
