/*
 * Ties a slot number and a K7Type to a concurrent string-to-int table. Several threads may read
 * and write that table without extra locking.
 */
using System.Collections.Concurrent;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern指令
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class Direction
    {
        /// <summary>
        /// Slot号
        /// </summary>
        public int SlotNo { get; set; }

        public K7Type K7Type { get; set; }

        /// <summary>
        /// 字典表
        /// </summary>
        public ConcurrentDictionary<string, int> Table { get; set; }
    }
}
