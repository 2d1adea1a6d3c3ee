using System.Globalization;

namespace Ixvotor.Core.Common
{
    /// <summary>
    /// A closed integer range [Min, Max]. Its text form "[min,max]" is what ConvertEx reads.
    /// </summary>
    public class RangeInt
    {
        public int Min { get; set; }

        public int Max { get; set; }

        /// <summary>
        /// Both ends are included.
        /// </summary>
        public bool IsInRange(int value)
        {
            return value >= Min && value <= Max;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0},{1}]", Min, Max);
        }
    }
}
