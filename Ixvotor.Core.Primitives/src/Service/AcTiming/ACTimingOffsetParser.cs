/*
 * Parses comma-separated text lines into three lookups: per-channel delay records, a per-slot
 * table that maps time-range columns to numbers, and a table keyed by channel, period, phase and
 * strobe. Each public method takes the lines as an enumerable and works alone, with no state
 * shared between calls. Field conversion, numeric checks and the logger come from the base class.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Management;

namespace Ixvotor.Core.Primitives.Service.AcTiming
{
    public class ACTimingOffsetParser : OffsetParserBase
    {
        /// <summary>
        /// A line must have at least a channel field and a delay field, as in the sample
        /// "10009,10". Any extra fields are ignored.
        /// </summary>
        private const int DEFAULT_DATA_LENGTH = 2; //10009,10

        /// <summary>
        /// Parse string content to IOChannelInfo with ACTimingOffsetInfo
        /// </summary>
        /// <param name="text"></param>
        /// <returns>IOChannelInfo list, each with its ACTimingOffsetInfo</returns>
        public List<IOChannelInfo> Parse(IEnumerable<string> text)
        {
            List<IOChannelInfo> ioChannelInfos = new List<IOChannelInfo>();
            // Every line is counted, empty ones included, so that lineInfo in an error names the
            // real position in the input.
            int lineNo = 0;
            foreach (var line in text)
            {
                lineNo++;
                if (!string.IsNullOrEmpty(line))
                {
                    var values = line.Split(',');
                    string lineInfo = string.Format("lineNo:{0},Content={1}", lineNo, line);
                    // A non-empty line with no comma yields one field and fails here, which aborts
                    // the whole parse. Nothing is returned for earlier lines.
                    if (values.Length >= DEFAULT_DATA_LENGTH)
                    {
                        var channelStr = values[0].Trim();
                        var delayStr = values[1].Trim();

                        // A row whose first field is not numeric, such as a header row, is skipped
                        // silently rather than treated as an error.
                        if (IsNumeric(channelStr))
                        {
                            IOChannelInfo ioChannelInfo = new IOChannelInfo();
                            ACTimingOffsetInfo ioChannelTTROffsetInfo = new ACTimingOffsetInfo();
                            // lineInfo is passed along so that a failed conversion can name the
                            // offending line and its content.
                            ioChannelInfo.No = ConvertTo<int>(channelStr, lineInfo);
                            ioChannelTTROffsetInfo.Delay = ConvertTo<double>(delayStr, lineInfo);
                            ioChannelInfo.ACTimingOffsetInfo = ioChannelTTROffsetInfo;

                            ioChannelInfos.Add(ioChannelInfo);
                        }


                    }
                    else
                    {
                        // The error is logged before it is thrown, so callers that catch it still
                        // leave a log record.
                        var ex = new IxvotorException(Level.Fatal, Module.Primitives, MessageDictionaryKeyHandler.MSGID70115, null, lineInfo);
                        logger.Error(ex);
                        throw ex;
                    }
                }
            }

            return ioChannelInfos;
        }

        /// <summary>
        /// TimesetTable解析
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public Dictionary<int, Dictionary<TSRange, double>> TDRParse(IEnumerable<string> text)
        {
            Dictionary<int, Dictionary<TSRange, double>> rt = new Dictionary<int, Dictionary<TSRange, double>>();

            // The first line is the header; Enumerable.First throws on empty input. The text is
            // enumerated again by Skip(1) below.
            String[] headerSplitValue = text.First().Split(',');
            Dictionary<int, TSRange> ranges = new Dictionary<int, TSRange>();
            for (int i = 0; i < headerSplitValue.Length; i++)
            {
                string hv = headerSplitValue[i];
                // A column counts as a range when its header contains "to" and does not begin with
                // "H". The first two digit runs give the bounds, so "10to20" yields TMin 10 and
                // TMax 20. A header with fewer than two numbers throws on match[1].
                if (hv.Contains("to") && !hv.StartsWith("H"))
                {
                    var match = Regex.Matches(hv, "[0-9]+");
                    TSRange range = new TSRange();
                    range.TMin = int.Parse(match[0].Value);
                    range.TMax = int.Parse(match[1].Value);
                    range.Header = hv;
                    // Ranges are keyed by column index, so data cells are matched to their header
                    // by position.
                    ranges.Add(i, range);
                }
            }
            // Min throws when no header column is a range. Columns before the first range column
            // are never read.
            var startIndex = ranges.Min(x => x.Key);



            foreach (var line in text.Skip(1))
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                var splitValue = line.Split(',');
                // The slot comes from the second field and is parsed with the current culture.
                // Rows for the same slot merge into one inner table.
                var slot = int.Parse(splitValue[1]);
                if (!rt.ContainsKey(slot))
                    rt.Add(slot, new Dictionary<TSRange, double>(new TSRangeComparer()));

                // When a later row repeats a slot and header, its value overwrites the earlier one
                // instead of throwing.
                for (int i = startIndex; i < splitValue.Length; i++)
                {
                    if (ranges.ContainsKey(i))
                    {
                        if (!rt[slot].ContainsKey(ranges[i]))
                            rt[slot].Add(ranges[i], double.Parse(splitValue[i], CultureInfo.InvariantCulture));
                        else
                            rt[slot][ranges[i]] = double.Parse(splitValue[i], CultureInfo.InvariantCulture);
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// ComPareStrobeOffset Table
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public Dictionary<ComPareStrobeOffset, string> ComPareStropeOffsetParse(IEnumerable<string> text)
        {
            // Key equality is decided by ComPareStropeOffsetComparer.Default, not by reference.
            Dictionary<ComPareStrobeOffset, string> offsetKeyValuePairs = new Dictionary<ComPareStrobeOffset, string>(ComPareStropeOffsetComparer.Default);
            // The first line is treated as a header and skipped.
            foreach (var line in text.Skip(1))
            {
                // Only exactly empty lines are skipped. A whitespace-only line reaches int.Parse
                // and throws.
                if (line != String.Empty)
                {
                    var splitValue = line.Split(',');
                    ComPareStrobeOffset key = new ComPareStrobeOffset();

                    // Fields 0 to 3 form the key, and field 4 is stored untrimmed as the value. A
                    // line with fewer than five fields throws an index error.
                    key.Channel = int.Parse(splitValue[0]);
                    key.Period = splitValue[1].Trim();
                    key.Phase = splitValue[2].Trim();
                    key.ComPareStrobe = splitValue[3].Trim();

                    // A repeated key is an error rather than an overwrite, and the message lists
                    // all four key parts.
                    if (offsetKeyValuePairs.ContainsKey(key))
                    {
                        throw new Exception(string.Format(" ComPareStropeOffset Error: key has already set. Channel = {0} Period = {1} Phase={2} ComPareStrobe={3}", key.Channel, key.Period, key.Phase, key.ComPareStrobe));
                    }

                    offsetKeyValuePairs.Add(key, splitValue[4]);
                }

            }
            return offsetKeyValuePairs;
        }

    }

}
