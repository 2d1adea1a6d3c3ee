/*
 * Turns comma-separated text lines into frequency-range delay records, using the base class's
 * numeric checks and conversions. Each non-empty line is read as minimum frequency, maximum
 * frequency and delay, and any fields after the third are ignored. A line with fewer than three
 * fields is logged and stops the whole parse with an exception. A line whose first three fields do
 * not all pass IsDouble is skipped without an error.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Primitives.Management
{
   public class ACTimingByPeriodRangeOffsetPaser: OffsetParserBase
    {
        /// <summary>
        /// Least number of comma-separated fields a line must have: minimum frequency, maximum
        /// frequency and delay.
        /// </summary>
        private const int DEFAULT_DATA_LENGTH = 3;

        /// <summary>
        /// 解析文本，并转化为List对象
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public List<ACTimingByFrequencyRangeOffsetInfo> ParseToListObj(IEnumerable<string> text)
        {
            int lineCount = 0;
            var addressValueInfoList = new List<ACTimingByFrequencyRangeOffsetInfo>();
            foreach (var lineTest in text)
            {
                // The counter grows before the empty-line check, so the lineNo in error messages
                // matches the line's position in the input, blank lines included.
                lineCount++;
                if (string.IsNullOrEmpty(lineTest))
                    continue;

                var resources = lineTest.Split(',');
                var failMessage = $"lineNo:{lineCount},Content={lineTest}";
                // Example: "1.5, 2.0, 10" becomes MinFrequency 1.5, MaxFrequency 2.0 and Delay 10.
                if (resources.Length >= DEFAULT_DATA_LENGTH)
                {
                    var minFrequency = resources[0].Trim();
                    var maxFrequency = resources[1].Trim();
                    var delay = resources[2].Trim();
                    // A row is added only when all three fields parse as doubles. Otherwise it is
                    // dropped, and the exception branch below is not reached.
                    if (IsDouble(minFrequency) && IsDouble(maxFrequency) && IsDouble(delay))
                    {
                        var info = new ACTimingByFrequencyRangeOffsetInfo()
                        {
                            MinFrequency = ConvertTo<double>(minFrequency, failMessage),
                            MaxFrequency = ConvertTo<double>(maxFrequency, failMessage),
                            Delay = ConvertTo<double>(delay, failMessage),

                        };

                        addressValueInfoList.Add(info);
                    }


                }
                else
                {
                    // Lines already read stay in the local list, but the list is not returned once
                    // this throws.
                    IxvotorException ex = new IxvotorException(Level.Error, Module.HardwareInstrumentManagement, "_70115",message: failMessage);
                    logger.Error(ex);
                    throw ex;

                }

            }

            return addressValueInfoList;
        }
    }
}
