/*
 * Keeps a concurrent map from pattern name to per-K7Type counts, plus a separate per-K7Type count
 * map. Clear empties both maps in place rather than replacing them, so any other holder of these
 * references sees them emptied too.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern指令总结信息
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class PatternDirectionSummary : IPatternNameProperty
    {
        /// <summary>
        /// Pattern名
        /// </summary>
        public string PatternName { get; set; }

        /// <summary>
        /// Pattern名=》[模式，行数
        /// </summary>
        public ConcurrentDictionary<string, Dictionary<K7Type, int>> dicCountList = new ConcurrentDictionary<string, Dictionary<K7Type, int>>();

        /// <summary>
        /// 模式 =>行数
        /// </summary>
        public Dictionary<K7Type, int> dicALLCount = new Dictionary<K7Type, int>();

        /// <summary>
        /// 清除字典信息
        /// </summary>
        public void Clear()
        {
            dicCountList.Clear();
            dicALLCount.Clear();
        }
    }
}
