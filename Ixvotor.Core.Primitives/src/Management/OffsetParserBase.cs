/*
 * Shared base for offset-file parsers. It provides a logger, checks for whether a string holds an
 * integer or a double, a generic converter that turns any failure into a logged IxvotorException,
 * and a reordering of PPMU value arrays. The converter and the double check both use invariant
 * culture, so parsing does not depend on the machine locale.
 */
using NLog;
using System;
using System.Globalization;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Primitives.Management
{
   public class OffsetParserBase
    {
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 偏移文件一行中各字段的分隔符
        /// </summary>
        protected const char SPLIT_CHAR = ',';

        /// <summary>
        /// In the shown code, 192 is the least array length for which the PPMU reordering happens.
        /// 64 is both the first swapped index and the distance between the two elements of a swap.
        /// </summary>
        private const int DEFALUT_ADD_MIN_RANGE = 65, DEFALUT_ADD_MAX_RANGE = 128, DEFALUT_SUB_MAX_RANGE = 192, DEFAULT_ADD_OR_SUB_VALUE = 64, SUBVALUE = 1;
   
        /// <summary>
        /// 将字符转成T类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="failMessage"></param>
        /// <returns></returns>
        protected T ConvertTo<T>(string value, string failMessage)
        {
            // Wraps any conversion failure in a IxvotorException that carries the caller's line
            // context, logs it and rethrows.
            try
            {
                // Example: ConvertTo<double>("1.5", msg) returns 1.5, while "abc" is logged and
                // rethrown as an IxvotorException with the caller's line context.
                return (T)Convert.ChangeType(value,
                    typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                IxvotorException exc = new IxvotorException(Level.Error, Module.HardwareInstrumentManagement, "_70114", ex, failMessage);
                logger.Error(exc);
                throw exc;
            }
        }
        /// <summary>
        /// 是否为整型
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected bool IsNumeric(string str)
        {
            int result;
            // Uses int.TryParse's default style and current culture, unlike IsDouble.
            return int.TryParse(str, out result);
        }
        protected bool IsDouble(string str)
        {
            double result;
            // Accepts exponents and thousands separators, such as "1e3" or "1,000", with '.' as
            // the decimal point.
            return double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// PPMU 电压值内部表示转换（64-127值与128-191交换）
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public static T[] ConvertPPMUValues<T>(T[] values)
        {
            // The values are copied into a new array, so the caller's array is left unchanged.
            T[] result = new T[values.Length];
            Array.Copy(values, 0, result, 0, result.Length);
            // Arrays shorter than 192 elements come back as an unchanged copy.
            if (result != null && result.Length >= DEFALUT_SUB_MAX_RANGE)
            {
                for (int index = 0; index < result.Length; index++)
                {
                    // Only indices 64 to 127 start a swap, each with the element 64 places later.
                    // So 64 swaps with 128 and 127 swaps with 191, each pair is exchanged once,
                    // and elements 0–63 and 192 onward stay where they are.
                    if ((DEFAULT_ADD_OR_SUB_VALUE <= index) && (index <= 127))
                    {
                        T temp = result[index];
                        result[index] = result[index + DEFAULT_ADD_OR_SUB_VALUE];
                        result[index + DEFAULT_ADD_OR_SUB_VALUE] = temp;

                    }
                }
            }

            return result;
        }



    }
}
