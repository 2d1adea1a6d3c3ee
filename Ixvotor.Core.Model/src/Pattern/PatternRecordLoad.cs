/*
 * Records what the platform reports after loading a pattern. It reuses the compile record's shape
 * and adds the slot numbers, load time, load index and start address. The only behaviour is
 * GetFileHash, which returns an uppercase MD5 hex digest of a string, computed the same way as for
 * the compile record, so both types give equal digests for the same input.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// ATE加载Pattern之后返回的信息
    /// 此类型与ToJson生成的类型一致
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class PatternRecordLoad : IPatternNameProperty
    {
        public List<string> PinNames { get; set; } = new List<string>();
        public ConcurrentDictionary<int, List<HashSet<int>>> ChannelInfo { get; set; } = new ConcurrentDictionary<int, List<HashSet<int>>>();
        public HashSet<int> SlotNumbers { get; set; } = new HashSet<int>();
        public List<string> StartLabels { get; set; } = new List<string>();
        public List<string> NormalLabels { get; set; } = new List<string>();
        public bool Visiable { get; set; } = true;
        public PatternRecordLoad()
        {
        }

        public int FilledLines { get; set; }
        public int Cycle { get; set; }
        public int BlockDeep { get; set; }
        public int Vector { get; set; }
        public string PatternName { get; set; }
        /// <summary>
        /// IPN的值,用于标识这个Pattern是否是动态的
        /// </summary>
        public bool IsDynamic { get; set; }
        public TrimStorageType TrimStorageType { get; set; }
        public bool IsCompareXChange { get; set; }
        public string CompiledTime { get; set; }

        public string LoadTime { get; set; }
        public int PatternIndex { get; set; }
        public int StartAddr { get; set; }

        public int PatternDeep { get; set; }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string PatternFilePath { get; set; }

        public string PatternFileHash { get; set; }
        public DateTime LastWriteTime { get; set; }

        /// 转化成MD5格式
        public string GetFileHash(string fileName)
        {
            using MD5 md5 = MD5.Create();
            // The digest covers the UTF-32 bytes of the fileName string, not the file's contents;
            // the 16 bytes become 32 uppercase hex characters after the dashes are removed.
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF32.GetBytes(fileName))).Replace("-", "").ToUpperInvariant();
        }
    }
}
