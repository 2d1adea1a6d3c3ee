using System;
using System.IO;
using Newtonsoft.Json;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Pattern;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

namespace Ixvotor.Core.Model
{
    /// <summary>
    /// Groups settings per slot, one list per slot number; within a slot each pattern name is kept
    /// at most once by UpdateInfos. The settings of one pattern (named "{pattern}_K7{type}_{slot}"
    /// per K7) are saved together in its pattern folder, given by a path template whose {0} is the
    /// pattern name.
    /// </summary>
    [DocBrowsableAttribute(DocBrowsableState.Never)]
    public class InfoStorageWithSlotPerName<T> where T : IPatternNameProperty
    {
        public ConcurrentDictionary<int, IList<T>> ListInfoDic = new ConcurrentDictionary<int, IList<T>>();
        private string JsonName;
        public InfoStorageWithSlotPerName(string name)
        {
            JsonName = name;
        }

        public void Clear()
        {
            // Replaces the dictionary instead of emptying it, so a caller holding the old instance
            // keeps the old data.
            ListInfoDic = new ConcurrentDictionary<int, IList<T>>();
        }

        /// <summary>
        /// The index is zero-based while slot keys are one-based: index 0 reads slot 1. Throws if
        /// two entries in the slot share a pattern name.
        /// </summary>
        public SlotInfos this[int index]
        {
            get
            {
                // Returns a new dictionary, so edits to it do not change the stored list.
                return new SlotInfos(ListInfoDic.TryGetValue(index + 1, out var infos) ? infos : new List<T>());
            }
        }

        /// <summary>
        /// The settings of one slot by pattern name; a name that is not there reads as null.
        /// </summary>
        public class SlotInfos : Dictionary<string, T>
        {
            public SlotInfos(IEnumerable<T> infos) : base(infos.ToDictionary(x => x.PatternName))
            {
            }

            public new T this[string patternName] => TryGetValue(patternName, out var info) ? info : default(T);
        }

        /// <summary>
        /// Adds an empty list for the slot if it has none yet.
        /// </summary>
        public void TryAdd(int slotNo)
        {
            ListInfoDic.TryAdd(slotNo, new List<T>());
        }

        /// <summary>
        /// Replaces all slots with the given lists.
        /// </summary>
        public void Update(Dictionary<int, List<T>> infos)
        {
            ListInfoDic = new ConcurrentDictionary<int, IList<T>>(infos.Select(x => new KeyValuePair<int, IList<T>>(x.Key, x.Value)));
        }

        public void UpdateInfos(T captureInfoInfo, int slotNo)
        {
            // The lists inside are plain List<T> and not thread-safe, so updates and deletes lock
            // on this instance.
            lock (this)
            {
                if (!ListInfoDic.ContainsKey(slotNo))
                {
                    ListInfoDic.TryAdd(slotNo, new List<T>());
                }
                var pattern = ListInfoDic[slotNo].FirstOrDefault(x => x?.PatternName == captureInfoInfo.PatternName);
                if (pattern != null)
                {
                    // Replaces in place so the pattern keeps its position in the slot list.
                    ListInfoDic[slotNo][ListInfoDic[slotNo].IndexOf(pattern)] = captureInfoInfo;
                }
                else
                {
                    ListInfoDic[slotNo].Add(captureInfoInfo);
                }
            }
        }

        public void Delete(string Name, int slotNo)
        {
            lock (this)
            {
                if (ListInfoDic.ContainsKey(slotNo))
                {
                    var pattern = ListInfoDic[slotNo].FirstOrDefault(x => x?.PatternName == Name);
                    if (pattern != null)
                    {
                        ListInfoDic[slotNo].Remove(pattern);
                    }
                }
            }
        }

        public void SaveInfos(string Path)
        {
            // Writes one file per slot and pattern, the list of its settings, named
            // "<JsonName>_<slot>.json" in the pattern's folder; slot 3 of "Capture" gives
            // "Capture_3.json".
            foreach (var item in ListInfoDic)
            {
                foreach (var group in item.Value.GroupBy(t => FolderName(t.PatternName)))
                {
                    SaveToJson(string.Format(Path, group.Key), string.Format("{0}_{1}", JsonName, item.Key), group.ToList());
                }
            }
        }

        /// <summary>
        /// The pattern folder of a setting: its name without the "_K7{type}_{slot}" ending
        /// ("P1_K7U1_1" is in "P1"), else the name itself.
        /// </summary>
        private static string FolderName(string name)
        {
            int k7 = name.LastIndexOf("_K7", StringComparison.Ordinal);
            return k7 > 0 ? name.Substring(0, k7) : name;
        }

        /// <summary>
        /// Loads the slot's settings of each name in source from its pattern folder; the loaded
        /// settings replace the slot's list, and a name whose file is missing or unreadable is left
        /// out.
        /// </summary>
        public void LoadInfos(int slotNo, string path, IList<string> source)
        {
            var captureSettingInfoList = new List<T>();
            foreach (var name in source)
            {
                var infos = LoadFromJson<List<T>>(string.Format(path, name), string.Format("{0}_{1}", JsonName, slotNo));
                if (infos != null)
                {
                    captureSettingInfoList.AddRange(infos);
                }
            }
            ListInfoDic[slotNo] = captureSettingInfoList;
        }

        /// <summary>
        /// Returns null (for reference types) when the slot or the name is not found.
        /// </summary>
        public T GetInfoByPatNameWithSlot(string patName, int slotNo)
        {
            if (ListInfoDic.ContainsKey(slotNo))
            {
                return ListInfoDic[slotNo].FirstOrDefault(x => x?.PatternName == patName);
            }
            return default(T);
        }

        public IEnumerable<T> GetInfosByAllSlot()
        {
            return ListInfoDic.Values.SelectMany(x => x);
        }

        /// <summary>
        /// Every entry with its slot number and pattern name.
        /// </summary>
        public IEnumerable<(int Slot, string Pattern, T Info)> GetAllInfoTuples()
        {
            return ListInfoDic.SelectMany(x => x.Value.Select(t => (x.Key, t.PatternName, t))).ToList();
        }

        public IList<T> GetInfosBySlot(int slotNo)
        {
            if (ListInfoDic.ContainsKey(slotNo))
            {
                return ListInfoDic[slotNo].ToList();
            }
            return new List<T>();;
        }
        private static object LockObj = new object();

        /// <summary>
        /// The lock is static, so writes from every storage of the same T are serialized.
        /// </summary>
        public void SaveToJson<T0>(string path, string param, T0 source)
        {
            lock (LockObj)
            {
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                // The path is joined by plain concatenation, so it must end with a directory
                // separator.
                using(StreamWriter file = File.CreateText(path + param + ".json"))
                {
                    JsonSerializer json = new JsonSerializer();
                    json.Serialize(file, source);
                }
            }
        }

        public T0 LoadFromJson<T0>(string path, string param)
        {
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            string jsonPath = path + param + ".json";
            // A missing file, and any read or parse error below, all yield default (null for
            // lists).
            if (!File.Exists(jsonPath)) return default(T0);
            try
            {
                T0 source = JsonConvert.DeserializeObject<T0>(File.ReadAllText(jsonPath));
                return source;
            }
            catch(Exception)
            {
                return default(T0);
            }
        }
    }
}
