/*
 * Caches byte arrays in two levels, first by K7Type and then by an integer key. AddDic creates the
 * inner map the first time a type is used and then inserts or replaces the entry, so the last
 * array given for a key is the one kept.
 */
using System.Collections.Generic;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Management
{
    public class RAMPatternMemoryCache
    {
        /// <summary>
        /// The property is settable, so callers can replace the whole outer map.
        /// </summary>
        public Dictionary<K7Type, Dictionary<int, byte[]>> DicLineBytes { get; set; } = new Dictionary<K7Type, Dictionary<int, byte[]>>();

        public void AddDic(K7Type k7Type, int key, byte[] value)
        {
            if (!DicLineBytes.ContainsKey(k7Type))
            {
                DicLineBytes.Add(k7Type, new Dictionary<int, byte[]>() );
            }
            if (!DicLineBytes[k7Type].ContainsKey(key))
            {
                DicLineBytes[k7Type].Add(key, value);
            }
            else
            {
                DicLineBytes[k7Type][key] = value;
            }
        }

    }
}
