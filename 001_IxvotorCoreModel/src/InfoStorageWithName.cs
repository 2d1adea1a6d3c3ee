using System;
using System.IO;
using Newtonsoft.Json;
using Ixvotor.Core.Model.Pattern;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
namespace Ixvotor.Core.Model
{
    /// <summary>
    /// Keeps one setting per pattern name; saved together as a single "&lt;JsonName&gt;.json" file.
    /// </summary>
    public class InfoStorageWithName<T> where T : IPatternNameProperty
    {
        public ConcurrentDictionary<string, T> ListInfoDic = new ConcurrentDictionary<string, T>();

        private string JsonName;
        public InfoStorageWithName(string name)
        {
            JsonName = name;
        }

        public void Clear()
        {
            // Swaps in a new dictionary; readers holding the old one are not affected.
            ListInfoDic = new ConcurrentDictionary<string, T>();
        }

        /// <summary>
        /// Inserts or overwrites the entry for the pattern name; the last update wins.
        /// </summary>
        public void UpdateInfos(T captureInfoInfo)
        {
            lock (this)
            {
                if (!ListInfoDic.ContainsKey(captureInfoInfo.PatternName))
                {
                    ListInfoDic.TryAdd(captureInfoInfo.PatternName, captureInfoInfo);
                }
                if (ListInfoDic.ContainsKey(captureInfoInfo.PatternName))
                {
                    ListInfoDic[captureInfoInfo.PatternName] = captureInfoInfo;
                }
                else
                {
                    ListInfoDic.TryAdd(captureInfoInfo.PatternName, captureInfoInfo);
                }
            }
        }

        public void SaveInfos(string Path)
        {
            // The saved list is a snapshot of the values; its order follows the dictionary and is
            // not fixed.
            SaveToJson(Path, JsonName ?? "", ListInfoDic.Select(x => x.Value).ToList());
        }

        public void LoadInfos(string path)
        {
            IList<T> captureSettingInfoList = LoadFromJson<IList<T>>(path, JsonName ?? "");
            if (captureSettingInfoList != null)
            {
                // A successful load replaces all current entries rather than merging with them.
                ListInfoDic = new ConcurrentDictionary<string, T>();
                foreach (var item in captureSettingInfoList)
                {
                    // If the file holds duplicate pattern names, only the first one is kept.
                    ListInfoDic.TryAdd(item.PatternName, item);
                }
            }
        }

        public IList<T> GetAllInfos()
        {
            return ListInfoDic.Select(x => x.Value).ToList();
        }

        public T GetInfo(string name)
        {
            if (ListInfoDic.ContainsKey(name))
            {
                return ListInfoDic[name];
            }
            // Returns null for reference types when the name is not found.
            return default(T);

        }
        private static object LockObj = new object();
        /// <summary>
        /// The static lock serializes writes from every storage of the same T.
        /// </summary>
        public void SaveToJson<T0>(string path, string param, T0 source)
        {
            lock (LockObj)
            {
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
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
            // A missing file or parse failure returns default, so LoadInfos keeps the current
            // data.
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
