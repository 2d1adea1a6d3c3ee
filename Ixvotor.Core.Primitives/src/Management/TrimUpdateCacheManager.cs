/*
 * Holds three separate trim caches: a list of byte lists, per-pattern RAM caches keyed by pattern
 * name, and a list of compare byte lists. Each cache is emptied only by its own Initialize method.
 * The getters return the live collections, so changes made through them or through later Add calls
 * are seen by every holder.
 */
using System.Collections.Generic;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// Trim数据的缓存
    /// </summary>
    public class TrimUpdateCacheManager
    {
        /// <summary>
        /// The byte lists added here are stored as given, so changes the caller makes to them later
        /// show up in the cache.
        /// </summary>
        private List<List<byte>> _TrimBytes = new List<List<byte>>(); 
        private Dictionary<string, RAMPatternMemoryCache> _DicTrimPatternCache = new Dictionary<string, RAMPatternMemoryCache>();

        private List<List<byte>> _TrimCompareBytes = new List<List<byte>>();

        public TrimUpdateCacheManager()
        {
        }

        public void InitializeTrimBytes()
        {
            _TrimBytes.Clear();
        }

        public void Add(List<byte> bytes)
        {
            _TrimBytes.Add(bytes);
        }

        public List<List<byte>> Get()
        {
            return _TrimBytes;
        }

        public void InitializeDicTrimBytes()
        {
            _DicTrimPatternCache.Clear();
        }        

        /// <summary>
        /// Creates a RAMPatternMemoryCache the first time a pattern name is seen, then stores the
        /// bytes under that pattern's type and key, replacing any earlier value.
        /// </summary>
        public void Add(string patternName, K7Type k7Type, int key, byte[] value)
        {
            if (!_DicTrimPatternCache.ContainsKey(patternName))
            {
                _DicTrimPatternCache.Add(patternName, new RAMPatternMemoryCache());
            }
            _DicTrimPatternCache[patternName].AddDic(k7Type,key, value);
        }

        /// <summary>
        /// Returns the live dictionary, which InitializeDicTrimBytes empties in place.
        /// </summary>
        public Dictionary<string, RAMPatternMemoryCache> GetDic()
        {
            return _DicTrimPatternCache;
        }

        public void InitializeTrimCompareBytes()
        {
            _TrimCompareBytes.Clear();
        }

        public void AddCompareBytes(List<byte> bytes)
        {
            _TrimCompareBytes.Add(bytes);
        }

        public void AddRangeCompareBytes(List<List<byte>> bytes)
        {
            // Appends the given lists after those already cached. It does not replace them.
            _TrimCompareBytes.AddRange(bytes);
        }

        public List<List<byte>> GetCompareBytes()
        {
            return _TrimCompareBytes;
        }

    }
}
