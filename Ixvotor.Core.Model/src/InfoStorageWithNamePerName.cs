/*
 * Holds one setting per pattern name in memory and stores each in its own pattern folder as one
 * JSON file. UpdateInfos, Remove and Clear change the in-memory set; GetInfo and GetAllInfos read
 * it. SaveInfos writes every entry through SaveToJson, and LoadInfos rebuilds the whole set from
 * disk through LoadFromJson. The path argument is a format template whose {0} becomes the pattern
 * name.
 */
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
    /// Keeps one setting per pattern name; each is saved in its own pattern folder as
    /// "&lt;JsonName&gt;.json", the folder given by a path template whose {0} is the pattern name.
    /// </summary>
    public class InfoStorageWithNamePerName<T> where T : IPatternNameProperty
    {
        /// <summary>
        /// Keyed by PatternName. Clear and LoadInfos swap in a new dictionary rather than changing
        /// this one, so a reference taken earlier keeps the old entries.
        /// </summary>
        public ConcurrentDictionary<string, T> ListInfoDic = new ConcurrentDictionary<string, T>();

        private string JsonName;
        public InfoStorageWithNamePerName(string name)
        {
            JsonName = name;
        }

        public void Clear()
        {
            ListInfoDic = new ConcurrentDictionary<string, T>();
        }

        /// <summary>
        /// Adds the info under its PatternName or overwrites the one already there. The lock only
        /// orders calls made on this same instance.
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
            foreach (var item in ListInfoDic)
            {
                // The file path is the formatted folder plus JsonName plus ".json", joined with no
                // separator, so the template must end with one. With "data/{0}/", key "P1" and
                // JsonName "Capture", the file is "data/P1/Capture.json". A null JsonName gives a
                // file named ".json".
                SaveToJson(string.Format(Path, item.Key), JsonName ?? "", item.Value);
            }
        }

        /// <summary>
        /// Loads the entry of each name in source from its pattern folder; the loaded entries
        /// replace all current ones, and a name whose file is missing or unreadable is left out.
        /// </summary>
        public void LoadInfos(string path, IList<string> source)
        {
            var infoDic = new ConcurrentDictionary<string, T>();
            foreach (var name in source)
            {
                T info = LoadFromJson<T>(string.Format(path, name), JsonName ?? "");
                if (info != null)
                {
                    // Entries are keyed by the PatternName read from the file, not by the name in
                    // source. If two files carry the same PatternName, the first one loaded is
                    // kept.
                    infoDic.TryAdd(info.PatternName, info);
                }
            }
            // The new set is built apart and assigned in one step, so a reader sees either the old
            // set or the new one, never a half-loaded set.
            ListInfoDic = infoDic;
        }

        public void Remove(IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                // Names that are not present are skipped without error.
                ListInfoDic.TryRemove(name, out _);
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
            // A missing name gives default(T), which is null for reference types.
            return default(T);

        }
        /// <summary>
        /// Static, so one lock is shared by all instances with the same T; each closed generic type
        /// gets its own lock.
        /// </summary>
        private static object LockObj = new object();
        public static void SaveToJson<T0>(string path, string param, T0 source)
        {
            lock (LockObj)
            {
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                // File.CreateText overwrites any existing file.
                using(StreamWriter file = File.CreateText(path + param + ".json"))
                {
                    JsonSerializer json = new JsonSerializer();
                    json.Serialize(file, source);
                }
            }
        }

        public static T0 LoadFromJson<T0>(string path, string param)
        {
            // Creates the folder even on a read, so loading a name that has no data still leaves
            // an empty folder.
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            string jsonPath = path + param + ".json";
            if (!File.Exists(jsonPath)) return default(T0);
            try
            {
                T0 source = JsonConvert.DeserializeObject<T0>(File.ReadAllText(jsonPath));
                return source;
            }
            catch(Exception)
            {
                // Any read or parse error is swallowed and reported as default(T0), the same
                // result as a missing file.
                return default(T0);
            }
        }
    }
}
