/*
 * Turns big-endian byte pairs into temperatures at 0.0625 per count, and formats arrays of
 * temperatures as single-line labelled strings for DPS or PPMU boards, numbered from 1.
 */
using System.Collections.Generic;
using System.Text;

namespace Ixvotor.Core.Primitives.Utils
{
    /// <summary>
    /// 获取设备温度.
    /// </summary>
    public static class TemperatureUtils
    {
        private const double DEFAULT_CALC_TEMP_CONSTANT = 0.0625;

        /// <summary>
        /// 计算温度值.
        /// </summary>
        private static double CalcTemp(byte high, byte low)
        {
            // For example, bytes 0x01 and 0x90 give 400 * 0.0625 = 25.0. The bytes are unsigned,
            // so the result is never negative.
            return (high * 256 + low) * DEFAULT_CALC_TEMP_CONSTANT;
        }

        [System.Obsolete]
        public static double[] GetTemperature(List<byte> data)
        {
            // A null list fails at ToArray, before the null check in the array overload is
            // reached.
            return GetTemperature(data.ToArray());
        }

        public static double[] GetTemperature(byte[] data)
        {
            var temps = new List<double>();
            if (data != null)
            {
                // A null array yields an empty result, while an odd length makes data[i + 1] go
                // out of range.
                for (var i = 0; i < data.Length; i += 2)
                {
                    temps.Add(CalcTemp(data[i], data[i + 1]));
                }
            }

            return temps.ToArray();
        }

        public static string GetDpsTemperatureString(double[] temps)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < temps.Length; i++)
            {
                // The "00" format rounds to a whole number with at least two digits, so 25.6
                // prints as 26 and 5 prints as 05.
                sb.Append($"DPS:{i + 1}  Temp:{temps[i]:00}    ");
            }

            return sb.ToString();
        }

        public static string GetPPMUTemperatureString(double[] temps)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < temps.Length; i++)
            {
                sb.Append($"Ppmu:{i + 1}  Temp:{temps[i]:00}    ");
            }

            return sb.ToString();
        }
    }
}
