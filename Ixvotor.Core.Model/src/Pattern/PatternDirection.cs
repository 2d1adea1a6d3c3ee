/*
 * Holds, for one pattern and slot, a string-to-int table per K7Type. dicCount caches each table's
 * entry count. InitialDicCount is meant to run after dicDirs is filled.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern指令集
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class PatternDirection : IPatternNameProperty
    {
        /// <summary>
        /// Pattern名
        /// </summary>
        public string PatternName { get; set; }

        /// <summary>
        /// 指令集类型
        /// </summary>
        public int SlotNo { get; set; }

        /// <summary>
        /// 字典集
        /// </summary>
        public Dictionary<K7Type, Dictionary<string, int>> dicDirs = new Dictionary<K7Type, Dictionary<string, int>>();

        /// <summary>
        /// 字典长度集合
        /// </summary>
        public Dictionary<K7Type, int> dicCount = new Dictionary<K7Type, int>();

        /// <summary>
        /// 初始化字典集合
        /// </summary>
        public void InitialDicCount()
        {
            foreach (var item in dicDirs)
            {
                // The counts are copied once, so later edits to the tables leave them stale.
                // Dictionary.Add throws on a key already present, so a second call without
                // clearing dicCount fails.
                dicCount.Add(item.Key, item.Value.Count);
            }
        }
    }
}
