/*
 * Holds the captured samples of one pattern run and reads them per pin and site. Samples are keyed
 * by channel number, then the OpCode's name, then a long serial number, each value a single char.
 * GetBinaryValue returns the raw chars; the GetULongValue and GetUIntValue overloads join them
 * into a string, optionally cut a slice and reverse it for LSB_FIRST, then parse it as base 2. A
 * missing entry, a bad slice or a failed parse is logged as an IxvotorException with its message
 * code and then thrown.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern.Read
{
    public class DigCapResult
    {
        public DigCapResult(IFlowRunnerContext context, string patternName, Dictionary<int, Dictionary<string, Dictionary<long, char>>> dicCapValue)
        {
            this.Context = context;
            this.PatternName = patternName;
            this.DicCapValue = dicCapValue;
        }

        private string PatternName { get; set; }

        private IFlowRunnerContext Context { get; set; }

        private Dictionary<int, Dictionary<string, Dictionary<long, char>>> DicCapValue { get; set; }

        public char[] GetBinaryValue(string pinName, int site, OpCode opCode)
        {
            // The pin and site are mapped to a hardware channel number, which is the outer key of
            // DicCapValue.
            int chanelNo = Context.ChannelMapProvider.GetChannelInfo(site, pinName, false).No;
            // The middle key is the enum member's name, so stored keys must match
            // OpCode.ToString().
            string opCodeString = opCode.ToString();

            if (DicCapValue.TryGetValue(chanelNo, out var dicPinValue) &&
                dicPinValue.TryGetValue(opCodeString, out var dicSerialNoBytes))
            {
                // Values come in the dictionary's enumeration order, not sorted by the long serial
                // key.
                return dicSerialNoBytes.Values.ToArray();
            }
            else
            {
                // 取不到值，说明出现异常
                var exception = new IxvotorException(Level.ERROR, Module.PATTERN, "_50021", null, PatternName, pinName, site, opCode);
                // A missing channel and a missing OpCode both end here: error _50021 is logged,
                // then the same exception is thrown.
                _logger.Error(exception);
                throw exception;
            }
        }

        public ulong GetULongValue(string pinName, int site, OpCode opCode, BitOrder bitOrder = BitOrder.MSB_FIRST) // 获取Pin Site的某一次OpCode的采样数据的结果，只有64位Ulong型
        {
            // The chars must be '0' or '1' for the base-2 parse; by default the first char is the
            // most significant bit.
            string val = new string(GetBinaryValue(pinName, site, opCode));

            if (bitOrder == BitOrder.LSB_FIRST)
            {
                // LSB_FIRST reverses the string so the last sample becomes the most significant
                // bit, e.g. "110" reads 6 MSB first and 3 LSB first.
                val = new string(val.Reverse().ToArray());
            }

            return ConvertToUInt64(val, 2);
        }

        public ulong GetULongValue(string pinName, int site, OpCode opCode, int startIndex, int depth, BitOrder bitOrder = BitOrder.MSB_FIRST)
        {
            string val = new string(GetBinaryValue(pinName, site, opCode));
            // The slice must lie inside the data, e.g. startIndex 2 and depth 4 on 5 samples give
            // 6 > 5 and throw _50028.
            if (startIndex < 0 || depth < 0 || startIndex + depth > val.Length)
            {
                var exception = new IxvotorException(Level.ERROR, Module.PATTERN, "_50028", null, PatternName, startIndex, depth, val.Length);
                _logger.Error(exception);
                throw exception;
            }

            // The slice is taken before any reversal, so LSB_FIRST reverses only the chosen
            // window: "10110" with startIndex 1 and depth 3 gives "011", read as 3, or reversed as
            // "110", read as 6.
            val = val.Substring(startIndex, depth);

            if (bitOrder == BitOrder.LSB_FIRST)
            {
                val = new string(val.Reverse().ToArray());
            }

            return ConvertToUInt64(val, 2);
        }

        public uint GetUIntValue(string pinName, int site, OpCode opCode, BitOrder bitOrder = BitOrder.MSB_FIRST) // 获取Pin Site的某一次OpCode的采样数据的结果，只有32位Uint型
        {
            // Same path as the 64-bit overload, but a value that does not fit 32 bits fails in
            // ConvertToUInt32.
            string val = new string(GetBinaryValue(pinName, site, opCode));

            if (bitOrder == BitOrder.LSB_FIRST)
            {
                val = new string(val.Reverse().ToArray());
            }

            return ConvertToUInt32(val, 2);
        }

        public uint GetUIntValue(string pinName, int site, OpCode opCode, int startIndex, int depth, BitOrder bitOrder = BitOrder.MSB_FIRST)
        {
            string val = new string(GetBinaryValue(pinName, site, opCode));
            if (startIndex < 0 || depth < 0 || startIndex + depth > val.Length)
            {
                var exception = new IxvotorException(Level.ERROR, Module.PATTERN, "_50028", null, PatternName, startIndex, depth, val.Length);
                _logger.Error(exception);
                throw exception;
            }

            val = val.Substring(startIndex, depth);

            if (bitOrder == BitOrder.LSB_FIRST)
            {
                val = new string(val.Reverse().ToArray());
            }

            return ConvertToUInt32(val, 2);
        }

        /// <summary>
        /// Each failure is logged with its own code and rethrown as a new exception of the caught
        /// category that carries the code's message and keeps the original as inner exception;
        /// _50022 reports the string length against the 64-bit limit.
        /// </summary>
        private ulong ConvertToUInt64(string binaryString, int fromBase)
        {
            try
            {
                return Convert.ToUInt64(binaryString, fromBase);
            }
            catch (OverflowException ex)
            {
                var exception = new IxvotorException(Level.ERROR, Module.PATTERN, "_50022", null, PatternName, binaryString.Length, 64);
                _logger.Error(exception);
                throw new OverflowException(exception.Message, ex);
            }
            catch (FormatException ex)
            {
                var exception = new IxvotorException(Level.ERROR, Module.PATTERN, "_50030", null, PatternName, binaryString);
                _logger.Error(exception);
                throw new FormatException(exception.Message, ex);
            }
            catch (ArgumentException ex)
            {
                // ArgumentException subclasses also land here and are rethrown as a plain
                // ArgumentException.
                var exception = new IxvotorException(Level.ERROR, Module.PATTERN, "_50031", null, PatternName, binaryString);
                _logger.Error(exception);
                throw new ArgumentException(exception.Message, ex);
            }
            catch (Exception ex)
            {
                var exception = new IxvotorException(Level.ERROR, Module.PATTERN, "_50032", null, PatternName, binaryString);
                _logger.Error(exception);
                throw new Exception(exception.Message, ex);
            }
        }

        private uint ConvertToUInt32(string binaryString, int fromBase)
        {
            try
            {
                return Convert.ToUInt32(binaryString, fromBase);
            }
            catch (OverflowException ex)
            {
                // Same mapping as ConvertToUInt64, but _50022 reports the 32-bit limit.
                var exception = new IxvotorException(Level.ERROR, Module.PATTERN, "_50022", null, PatternName, binaryString.Length, 32);
                _logger.Error(exception);
                throw new OverflowException(exception.Message, ex);
            }
            catch (FormatException ex)
            {
                var exception = new IxvotorException(Level.ERROR, Module.PATTERN, "_50030", null, PatternName, binaryString);
                _logger.Error(exception);
                throw new FormatException(exception.Message, ex);
            }
            catch (ArgumentException ex)
            {
                var exception = new IxvotorException(Level.ERROR, Module.PATTERN, "_50031", null, PatternName, binaryString);
                _logger.Error(exception);
                throw new ArgumentException(exception.Message, ex);
            }
            catch (Exception ex)
            {
                var exception = new IxvotorException(Level.ERROR, Module.PATTERN, "_50032", null, PatternName, binaryString);
                _logger.Error(exception);
                throw new Exception(exception.Message, ex);
            }
        }

        /// <summary>
        /// One static logger shared by all instances.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
