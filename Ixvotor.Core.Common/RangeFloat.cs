using System.Globalization;

namespace Ixvotor.Core.Common
{
    /// <summary>
    /// A closed float range [Min, Max]. Its text form "[min,max]" is what ConvertEx reads.
    /// </summary>
    public class RangeFloat
    {
        public float Min { get; set; }

        public float Max { get; set; }

        /// <summary>
        /// Both ends are included.
        /// </summary>
        public bool IsInRange(float value)
        {
            return value >= Min && value <= Max;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0},{1}]", Min, Max);
        }
    }
}
