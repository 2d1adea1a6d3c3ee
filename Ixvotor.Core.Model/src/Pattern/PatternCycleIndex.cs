/*
 * Models a pattern's cycle index as a list of (Cycle, Line, Repeat) entries and prepares lookup
 * forms of it. PatternCycleIndex is the editable holder, and its Clone copies the list while
 * sharing the CycleInfo objects. PatternCycleIndexEx takes a snapshot of one index when it is
 * constructed. It precomputes ascending and descending orderings, a cycle-keyed and a line-keyed
 * dictionary, and the first entry with Repeat 1, so later reads need no recomputation. Adding or
 * removing entries in the source list afterwards leaves the snapshot unchanged, but edits to
 * shared CycleInfo objects show through.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern结构索引信息
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class CycleInfo
    {
        public CycleInfo()
        {
        }

        public CycleInfo(int cycle, int line, int repeat)
        {
            this.Cycle = cycle;
            this.Line = line;
            this.Repeat = repeat;
        }

        public int Cycle { get; set; }

        public int Line { get; set; }

        public int Repeat { get; set; }
    }

    /// <summary>
    /// Pattern结构索引信息
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class PatternCycleIndex : System.ICloneable,IPatternNameProperty
    {
        /// <summary>
        /// Pattern 结构索引集合
        /// </summary>
        public List<CycleInfo> CycleTumple { get; set; } = new List<CycleInfo>();

        /// <summary>
        /// Pattern结构索引信息
        /// </summary>
        /// <param name="patternName">Pattern名</param>
        public PatternCycleIndex(string patternName)
        {
            this.PatternName = patternName;
        }


        /// <summary>
        /// 最大行号
        /// </summary>
        public int MaxLine { get; set; }

        /// <summary>
        /// Pattern名
        /// </summary>
        public string PatternName { get; set; }

        /// <summary>
        /// 克隆自身
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // ToList copies the list but not its entries. Changing a CycleInfo through the clone
            // therefore also changes the original's entry.
            return new PatternCycleIndex(PatternName) { MaxLine = this.MaxLine, PatternName = this.PatternName, CycleTumple = CycleTumple.ToList() };
        }
    }

    /// <summary>
    /// 搬运PatternCycleIndex减少计算开销
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class PatternCycleIndexEx
    {
        /// <summary>
        /// 最大行号
        /// </summary>
        public int MaxLine { get; }

        /// <summary>
        /// Pattern名
        /// </summary>
        public string PatternName { get; }

        /// <summary>
        /// Pattern 结构索引集合
        /// </summary>
        public List<CycleInfo> CycleTumple { get; }

        /// <summary>
        /// 集展开的Cycle列表（按Cycle行号从高到低排序）
        /// </summary>
        public List<CycleInfo> OrderByDescendingCycleInfos { get; }

        /// <summary>
        /// 集展开的Cycle列表（按Cycle行号从低到高排序）
        /// </summary>
        public List<CycleInfo> OrderByAscendingCycleInfos { get; }

        /// <summary>
        /// 以cycle为键值的CycleInfo字典
        ///  （Cycle是不可重复的）
        /// </summary>
        public Dictionary<int, CycleInfo> CycleInfoByCyleDictioanry { get; }

        /// <summary>
        /// 以Line为键值的CycleInfo字典
        /// （Line是不可重复的）
        /// </summary>
        public Dictionary<int, CycleInfo> CycleInfoByLineDictioanry { get; }

        /// <summary>
        /// 只执行一次光标记
        /// </summary>
        public CycleInfo RepeatOnceOnly { get; }

        /// <summary>
        /// CycleTupmle存在Cycle相同的情况
        /// </summary>
        private class CycleInfoComparer : IEqualityComparer<CycleInfo>
        {
            /// <summary>
            /// Selects which single CycleInfo field the comparer reads, so one class serves both
            /// dictionary builds.
            /// </summary>
            private enum ComparerField
            {
                Cycle,
                Line
            }
            /// <summary>
            /// 比较Cycle
            /// </summary>
            public static readonly CycleInfoComparer Cycle = new CycleInfoComparer(ComparerField.Cycle);

            /// <summary>
            /// 比较Line
            /// </summary>
            public static readonly CycleInfoComparer Line = new CycleInfoComparer(ComparerField.Line);
            private ComparerField _field;

            private CycleInfoComparer(ComparerField field)
            {
                _field = field;
            }

            /// <summary>
            /// Only the selected field counts. Under Cycle, entries (4, 10, 1) and (4, 11, 2) are
            /// equal.
            /// </summary>
            public bool Equals(CycleInfo x, CycleInfo y)
            {
                switch (_field)
                {
                    case ComparerField.Cycle:
                        return x.Cycle == y.Cycle;

                    case ComparerField.Line:
                        return x.Line == y.Line;
                }

                // Reachable only if _field lies outside the enum. The private constructor is only
                // called with Cycle or Line, so the two static instances never get here.
                throw new System.InvalidOperationException();
            }

            /// <summary>
            /// The raw field value serves as the hash. This stays consistent with Equals because
            /// both read the same field.
            /// </summary>
            public int GetHashCode(CycleInfo obj)
            {
                switch (_field)
                {
                    case ComparerField.Cycle:
                        return obj.Cycle;

                    case ComparerField.Line:
                        return obj.Line;
                }
                throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="source"></param>
        public PatternCycleIndexEx(PatternCycleIndex source)
        {
            MaxLine = source.MaxLine;
            PatternName = source.PatternName;
            CycleTumple = source.CycleTumple.ToList();


            // Sorts by the (Cycle, Line) tuple: Cycle first, with Line breaking ties. For example,
            // (5,2), (3,1), (5,7) in descending order becomes (5,7), (5,2), (3,1).
            OrderByDescendingCycleInfos = source.CycleTumple.OrderByDescending(x => (x.Cycle, x.Line)).ToList();
            OrderByAscendingCycleInfos = source.CycleTumple.OrderBy(x => (x.Cycle, x.Line)).ToList();

            CycleInfoByCyleDictioanry = source.CycleTumple.Distinct(CycleInfoComparer.Cycle).ToDictionary(x => x.Cycle, x => x);
            // Deduplicates on Line the same way, separately from the cycle pass. Each line maps to
            // the first entry that has it.
            CycleInfoByLineDictioanry = source.CycleTumple.Distinct(CycleInfoComparer.Line).ToDictionary(x => x.Line, x => x);

            // Null when no entry has Repeat equal to 1.
            RepeatOnceOnly = source.CycleTumple.FirstOrDefault(x => x.Repeat == 1);
        }
    }
}
