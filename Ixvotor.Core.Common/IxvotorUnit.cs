using System;
using System.Collections.Generic;

namespace Ixvotor.Core.Common
{
    /// <summary>
    /// Unit-prefix conversion: a unit is an optional metric prefix (p n u µ m k K M G) before a
    /// base unit (V A s Hz W Ohm Ω F), for example "mV", "uA", "ns", "MHz". A value "in the base
    /// unit" is in V, A, s, ... A unit that is empty, a bare base unit or unknown scales by 1.
    /// </summary>
    public static class IxvotorUnit
    {
        private static readonly Dictionary<char, int> PrefixExponents = new Dictionary<char, int>
        {
            { 'p', -12 }, { 'n', -9 }, { 'u', -6 }, { 'µ', -6 }, { 'm', -3 }, { 'k', 3 }, { 'K', 3 }, { 'M', 6 }, { 'G', 9 },
        };

        private static readonly HashSet<string> BaseUnits = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "V", "A", "s", "Hz", "W", "Ohm", "Ω", "F",
        };

        /// <summary>
        /// A value given in <paramref name="unit"/>, in the base unit (5 "uA" gives 5E-06).
        /// </summary>
        public static double ConvertFrom(double value, string unit)
        {
            return Scale(value, GetExponent(unit));
        }

        /// <summary>
        /// A value in the base unit, in <paramref name="unit"/> (0.005 to "mA" gives 5).
        /// </summary>
        public static double ConvertTo(double value, string unit)
        {
            return Scale(value, -GetExponent(unit));
        }

        /// <summary>
        /// A value given in <paramref name="fromUnit"/>, in <paramref name="toUnit"/> (1500 "mV" to
        /// "V" gives 1.5).
        /// </summary>
        public static double Convert(double value, string fromUnit, string toUnit)
        {
            return Scale(value, GetExponent(fromUnit) - GetExponent(toUnit));
        }

        private static int GetExponent(string unit)
        {
            var text = unit?.Trim();
            if (string.IsNullOrEmpty(text) || BaseUnits.Contains(text))
            {
                return 0;
            }
            if (text.Length > 1 && PrefixExponents.TryGetValue(text[0], out var exponent) && BaseUnits.Contains(text.Substring(1)))
            {
                return exponent;
            }
            return 0;
        }

        /// <summary>
        /// Divides for negative exponents so that 1500 mV gives exactly 1.5.
        /// </summary>
        private static double Scale(double value, int exponent)
        {
            return exponent >= 0 ? value * Math.Pow(10, exponent) : value / Math.Pow(10, -exponent);
        }
    }
}
