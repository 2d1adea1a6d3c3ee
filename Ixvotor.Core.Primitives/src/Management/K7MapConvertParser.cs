/*
 * Reads text lines into a dictionary that maps the first integer on each line to the second. A
 * line such as "12, 40" is trimmed and split on commas, and both fields parse because int.TryParse
 * allows surrounding spaces, which gives the entry 12 → 40.
 */
using System;
using System.Collections.Generic;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// 解析映射文件
    /// </summary>
    public class K7MapConvertParser : OffsetParserBase
    {

        /// <summary>
        /// 获取K7对象字典
        /// </summary>
        /// <param name="allLines"></param>
        /// <returns></returns>
        public Dictionary<int, int> GetK7MapConvertDic(IEnumerable<string> allLines)
        {
            var resultDic = new Dictionary<int, int>();
            foreach (var line in allLines)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    var subItems = line.Trim().Split(',');
                    // Blank lines, lines with fewer than two fields and lines whose first two
                    // fields are not integers are skipped without error. Any fields after the
                    // second are ignored.
                    if (subItems.Length >= 2
                        && int.TryParse(subItems[0], out int k7Channel)
                        && int.TryParse(subItems[1], out int k9Channel))
                    {
                        // The indexer is used instead of Add, so a duplicate first number does not
                        // throw; the last line that uses it wins.
                        resultDic[k7Channel] = k9Channel;
                    }
                }
            }

            return resultDic;
        }
    }
}
