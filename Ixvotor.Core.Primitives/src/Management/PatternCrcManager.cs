/*
 * Collects CRC comparison records for each pattern, where each record pairs an OnorId with an
 * expected and an actual CRC. Callers may Add from several threads, and Initialize empties the
 * collection for a new run. ToString builds a report that lists every pattern's records sorted by
 * OnorId and then a Result section naming the failing ids. PrintResult writes that report to a
 * file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ixvotor.Core.Common;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// PatternCrc 管理器
    /// </summary>
    public class PatternCrcManager
    {
        /// <summary>
        /// Divider line placed around each pattern's block and around the Result section of the
        /// report.
        /// </summary>
        private const string Separator = "-----------------------------------------------------------------------------------------------------------------------------------------------";

        /// <summary>
        /// 构造函数
        /// </summary>
        public PatternCrcManager()
        {
            this.PatternCrcDic = new ConcurrentDictionary<string, List<OnorCrcInfo>>()
                ;
        }

        /// <summary>
        /// Maps a pattern name to its records. The lists themselves are ordinary Lists, which is
        /// why Add locks each one while appending.
        /// </summary>
        private ConcurrentDictionary<string, List<OnorCrcInfo>> PatternCrcDic { get; set; }
        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize()
        {
            this.PatternCrcDic.Clear();
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="onorCrcInfo"></param>
        public void Add(string patternName, OnorCrcInfo onorCrcInfo)
        {
            // The check and the insert are two steps, so a lost insert falls back to the existing
            // list; List is not thread-safe, so each list is locked while appending.
            if (this.PatternCrcDic.ContainsKey(patternName))
            {
                var list = this.PatternCrcDic[patternName];
                lock (list)
                {
                    list.Add(onorCrcInfo);
                }
            }
            else if (!PatternCrcDic.TryAdd(patternName, new List<OnorCrcInfo>() { onorCrcInfo }))
            {
                var list = this.PatternCrcDic[patternName];
                lock (list)
                {
                    list.Add(onorCrcInfo);
                }
            }
        }

        /// <summary>
        /// Builds the failure summary. It adds one entry for each pattern that has at least one
        /// mismatched record, for example "error OnorId: 3,7". If every record matches, it returns
        /// an empty string.
        /// </summary>
        private string FindResult()
        {
            StringBuilder buffer = new StringBuilder();
            foreach (var item in this.PatternCrcDic)
            {
                var patternName = item.Key;
                var errorItems = item.Value.Where(x => x.Result == false);
                if (errorItems.Any())
                {
                    var errorOnorIds = string.Join(",", errorItems.Select(x => x.OnorId));
                    buffer.AppendFormat("PatternName: {0,20} , error OnorId: {1}", patternName, errorOnorIds);
                }
            }
            return buffer.ToString();
        }

        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            foreach (var item in this.PatternCrcDic)
            {
                var patternName = item.Key;
                // Sorting by OnorId makes the report order independent of the order in which
                // records were added.
                var values = item.Value.OrderBy(x => x.OnorId);
                buffer.AppendFormat("PatternName: {0}\n{1}\n", patternName, Separator);

                foreach (var value in values)
                {
                    buffer.AppendLine(value.ToString());
                }
                buffer.AppendFormat("{0}\n\n", Separator);
            }
            buffer.AppendLine("Result:");
            buffer.AppendLine(Separator);
            buffer.AppendLine(this.FindResult());
            buffer.AppendLine(Separator);
            return buffer.ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        public void PrintResult(string path)
        {
            // WriteAllText creates the file or overwrites an existing one with the full report.
            File.WriteAllText(path, this.ToString());
        }


    }

    /// <summary>
    /// One CRC check. Its pass or fail state is not stored; Result works it out from the two byte
    /// arrays each time it is read.
    /// </summary>
    public class OnorCrcInfo
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id"></param>
        /// <param name="actualCrc"></param>
        /// <param name="expectCrc"></param>
        public OnorCrcInfo(int id, byte[] actualCrc, byte[] expectCrc)
        {
            this.OnorId = id;
            this.ActualCrc = actualCrc;
            this.ExpectCrc = expectCrc;
        }

        public int OnorId { get; set; }
        public byte[] ActualCrc { get; set; }
        public byte[] ExpectCrc { get; set; }

        public bool Result
        {
            // True only when both arrays have the same length and the same bytes in order.
            // SequenceEqual throws if either array is null.
            get { return this.ExpectCrc.SequenceEqual(ActualCrc); }
        }

        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            // Fixed-width fields keep report rows aligned: the id is right-aligned in 3
            // characters, each hex CRC in 20 and the result in 5, with two spaces between fields.
            buffer.Append(string.Format("OnorId: {0,3}", this.OnorId))
                .Append(' ', 2)
                .Append(string.Format("ExpectCrc: {0,20}", HexHelper.ByteToHexStr(this.ExpectCrc, true)))
                .Append(' ', 2)
                .Append(string.Format("ActualCrc: {0,20}", HexHelper.ByteToHexStr(this.ActualCrc, true)))
                .Append(' ', 2)
                .Append(string.Format("Result: {0,5}", this.Result))
                ;
            return buffer.ToString();
        }

    }
}
