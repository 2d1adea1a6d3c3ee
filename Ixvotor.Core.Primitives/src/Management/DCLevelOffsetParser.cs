/*
 * Reads text lines into a per-channel table of four offset values, keyed by each line's first
 * field. Each line is trimmed and split on SPLIT_CHAR. Only lines with exactly five fields whose
 * last four pass IsDouble are used; all other lines are skipped without error. The accepted fields
 * are then parsed with the invariant culture, so a line that passes IsDouble but fails that parse
 * raises an exception instead of being skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvotor.Core.Primitives.Management
{
    public class DCLevelOffsetParser : OffsetParserBase
    {
        private const int DEFAULT_DCLEVEL_OFFSET_DATA_LENGTH = 5;

        private const int VIH_OFFSET_INDEX = 1;

        private const int VIL_OFFSET_INDEX = 2;

        private const int VOH_OFFSET_INDEX = 3;

        private const int VOL_OFFSET_INDEX = 4;

        public Dictionary<string, (double viH, double vil, double voh, double vol)> Parse(IEnumerable<string> allLines)
        {
            Dictionary<string, (double, double, double, double)> result = new Dictionary<string, (double, double, double, double)>();
            foreach(var line in allLines)
            {
                string trimmedString = line.Trim();

                var splitStrArray = trimmedString.Split(SPLIT_CHAR);
                
                // Other field counts fall through and are ignored; a blank line, for example,
                // splits into one field. An empty sequence of lines yields an empty dictionary.
                if(splitStrArray.Length == DEFAULT_DCLEVEL_OFFSET_DATA_LENGTH 
                    && IsDouble(splitStrArray[VIH_OFFSET_INDEX])
                    && IsDouble(splitStrArray[VIL_OFFSET_INDEX])
                    && IsDouble(splitStrArray[VOH_OFFSET_INDEX])
                    && IsDouble(splitStrArray[VOL_OFFSET_INDEX]))
                {
                    if(double.TryParse(splitStrArray[VIH_OFFSET_INDEX], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double viH) 
                        && double.TryParse(splitStrArray[VIL_OFFSET_INDEX], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double viL) 
                        && double.TryParse(splitStrArray[VOH_OFFSET_INDEX], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double voH)
                        && double.TryParse(splitStrArray[VOL_OFFSET_INDEX], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double voL))
                    {
                        // The first line for a channel wins and later lines with the same first
                        // field are dropped. Keys use the default case-sensitive string
                        // comparison, so channel names that differ only in case are kept as
                        // separate entries.
                        if(!result.ContainsKey(splitStrArray[0])) // Ignore redundant channel mappings.
                        {
                            result.Add(splitStrArray[0], 
                                (viH, viL, voH, voL)
                                );
                        }
                    }
                    else
                    {
                        // Reached only when IsDouble accepts a field that invariant-culture
                        // parsing rejects. The exception ends the whole parse, so entries already
                        // collected are never returned.
                        throw new Exception($"DCLevelOffsetParser Failed to parse line: {trimmedString}");
                    }
                }
            }

            return result;
        }
    }
}
