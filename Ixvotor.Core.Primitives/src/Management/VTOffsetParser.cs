/*
 * Reads text lines into a per-channel table of a reference voltage and a load resistance, keyed by
 * each line's first field. Each line is trimmed and split on SPLIT_CHAR. Lines with exactly three
 * fields whose second and third pass IsDouble become entries, and all other lines are skipped
 * silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvotor.Core.Primitives.Management
{
    public class VTOffsetParser : OffsetParserBase
    {
        private const int DEFAULT_VT_OFFSET_DATA_LENGTH = 3;

        private const int VREF_OFFSET_INDEX = 1;

        private const int RLOAD_OFFSET_INDEX = 2;

        public Dictionary<string, (double vRef, double rLoad)> Parse(IEnumerable<string> allLines)
        {
            Dictionary<string, (double, double)> result = new Dictionary<string, (double, double)>();
            foreach(var line in allLines)
            {
                string trimmedString = line.Trim();

                var splitStrArray = trimmedString.Split(SPLIT_CHAR);
                
                // For example, a line holding a channel name, 1.2 and 50 separated by SPLIT_CHAR
                // maps that name to (1.2, 50.0). A fourth field would make the line be skipped.
                if(splitStrArray.Length == DEFAULT_VT_OFFSET_DATA_LENGTH
                    && IsDouble(splitStrArray[VREF_OFFSET_INDEX])
                    && IsDouble(splitStrArray[RLOAD_OFFSET_INDEX]))
                {
                    if(double.TryParse(splitStrArray[VREF_OFFSET_INDEX], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double vRef) 
                        && double.TryParse(splitStrArray[RLOAD_OFFSET_INDEX], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double rLoad))
                    {
                        // Only the first line seen for a channel key is kept, using case-sensitive
                        // key comparison.
                        if(!result.ContainsKey(splitStrArray[0])) // Ignore redundant channel mappings.
                        {
                            result.Add(splitStrArray[0], 
                                (vRef, rLoad)
                                );
                        }
                    }
                    else
                    {
                        // Thrown when IsDouble accepts a field that invariant-culture parsing does
                        // not. This stops the whole parse and discards the entries already
                        // collected.
                        throw new Exception($"VTOffsetParser Failed to parse line: {trimmedString}");
                    }
                }
            }

            return result;
        }
    }
}
