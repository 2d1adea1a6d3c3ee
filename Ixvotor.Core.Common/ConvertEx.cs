/*
 * Turns setting text into a typed value. ChangeType tests the target type in a fixed order: the
 * three range types, then enums, then anything Convert.ChangeType handles. IsSupport names the
 * same set, so callers can check a type before converting. Range text goes through SplitRange,
 * which strips the brackets and splits on the comma before each side is parsed with the invariant
 * culture.
 */
using System;
using System.Globalization;

namespace Ixvotor.Core.Common
{
    /// <summary>
    /// Converts setting text to the types that settings use: the ranges ("[min,max]"), enums
    /// (through EnumEx, so alias texts are read) and the convertible primitives and strings.
    /// </summary>
    public static class ConvertEx
    {
        public static bool IsSupport(Type type)
        {
            return type == typeof(RangeInt)
                || type == typeof(RangeDouble)
                || type == typeof(RangeFloat)
                || type.IsEnum
                || typeof(IConvertible).IsAssignableFrom(type);
        }

        /// <summary>
        /// Numbers are read with the invariant culture. A range must be written "[min,max]".
        /// </summary>
        public static object ChangeType(string value, Type type)
        {
            if (type == typeof(RangeInt))
            {
                var (min, max) = SplitRange(value);
                // For "[ -5 , 10 ]", SplitRange gives "-5" and "10", so Min is -5 and Max is 10;
                // NumberStyles.Integer allows a sign but no decimal point.
                return new RangeInt { Min = int.Parse(min, NumberStyles.Integer, CultureInfo.InvariantCulture), Max = int.Parse(max, NumberStyles.Integer, CultureInfo.InvariantCulture) };
            }
            if (type == typeof(RangeDouble))
            {
                var (min, max) = SplitRange(value);
                // NumberStyles.Float also reads exponents, so "[1e-3,2]" gives 0.001 and 2.
                return new RangeDouble(double.Parse(min, NumberStyles.Float, CultureInfo.InvariantCulture), double.Parse(max, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            if (type == typeof(RangeFloat))
            {
                var (min, max) = SplitRange(value);
                return new RangeFloat { Min = float.Parse(min, NumberStyles.Float, CultureInfo.InvariantCulture), Max = float.Parse(max, NumberStyles.Float, CultureInfo.InvariantCulture) };
            }
            if (type.IsEnum)
            {
                // Case is ignored, so alias and member names match in any case.
                return EnumEx.Parse(type, value, true);
            }
            // The invariant culture makes "1.5" read as one and a half on every machine.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static (string min, string max) SplitRange(string value)
        {
            var text = value.Trim();
            // The text is trimmed first, so blanks around the brackets pass; "1,2" without
            // brackets throws with the untrimmed text.
            if (!text.StartsWith('[') || !text.EndsWith(']'))
            {
                throw new FormatException(value);
            }
            // Splitting on every comma makes "[1,2,3]" fail the count check; "[,]" passes it, but
            // its empty sides then fail to parse.
            var parts = text.Substring(1, text.Length - 2).Split(',');
            if (parts.Length != 2)
            {
                throw new FormatException(value);
            }
            return (parts[0].Trim(), parts[1].Trim());
        }
    }
}
