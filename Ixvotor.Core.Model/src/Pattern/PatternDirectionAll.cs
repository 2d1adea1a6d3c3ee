/*
 * Per-pattern set of concurrent string-to-int tables keyed by K7Type, with no slot number.
 * InitialDicCount records each present table's size in dicCount.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern指令集
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class PatternDirectionAll : IPatternNameProperty
    {
        /// <summary>
        /// Pattern名
        /// </summary>
        public string PatternName { get; set; }

        /// <summary>
        /// 字典集
        /// </summary>
        public Dictionary<K7Type, ConcurrentDictionary<string, int>> dicDirs = new Dictionary<K7Type, ConcurrentDictionary<string, int>>();

        /// <summary>
        /// 字典长度集合
        /// </summary>
        public Dictionary<K7Type, int> dicCount = new Dictionary<K7Type, int>();

        /// <summary>
        /// 初始化字典集合
        /// </summary>
        public void InitialDicCount()
        {
            // Only K7Type values 0 through 3 are visited, and a type with no table is skipped.
            // Keys outside that span never reach dicCount. A second call throws on Add for any
            // type already counted.
            for (int i = 0; i < 4; i++)
            {
                if (dicDirs.ContainsKey((K7Type)i))
                {
                    dicCount.Add((K7Type)i, dicDirs[(K7Type)i].Count);
                }
            }
        }
    }
}
