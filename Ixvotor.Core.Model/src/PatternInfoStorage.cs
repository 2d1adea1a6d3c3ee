/*
 * Keeps pattern infos in memory, grouped by slot number and keyed by pattern name, and saves or
 * loads them as one JSON file per slot. UpdateInfos adds or replaces single entries. LoadInfos
 * replaces a slot's whole map from its file. SaveInfos writes every slot currently held. GetInfo
 * looks entries up, and Clear empties memory only.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{

	[DocBrowsable(DocBrowsableState.Never)]
	public class PatternInfoStorage<T> where T: IPatternNameProperty
	{

		/// <summary>
		/// Prefix for the per-slot file names; for example, name "Pat" and slot 2 give
		/// "Pat_2.json".
		/// </summary>
		private readonly string _jsonName;
		

		#region "Property & Field"

		/// <summary>
		/// Outer key is the slot number; the inner dictionary is keyed by PatternName.
		/// </summary>
		private ConcurrentDictionary<int, Dictionary<string, T>> MapInfoDict { get; }
						= new ConcurrentDictionary<int, Dictionary<string, T>>();

		#endregion

		public PatternInfoStorage(string name)
		{
			_jsonName = name;
		}

		/// <summary>
		/// 獲取指定Pattern名稱的Info
		/// </summary>
		/// <param name="patName"></param>
		/// <param name="slotNo"></param>
		/// <returns></returns>
		public T GetInfo(string patName, int slotNo)
		{
			if (MapInfoDict.TryGetValue(slotNo, out var map)
					&& map.TryGetValue(patName, out var info))
			{
				return info;
			}
			
			// A missing slot or a missing name gives default(T), which is null when T is a
			// reference type.
			return default(T);
		}

		/// <summary>
		/// 刪除所有已解析過的資料
		/// </summary>
		public void Clear()
		{
			MapInfoDict.Clear();
		}

		public void UpdateInfos(T info, int slotNo)
		{
			// GetOrAdd returns the single stored map for the slot. The inner Dictionary is not
			// thread-safe, so writes to it are made under a lock on the map.
			var map = MapInfoDict.GetOrAdd(slotNo, _ => new Dictionary<string, T>());

			lock (map)
			{
				// An info whose PatternName is already present replaces the earlier entry.
				map[info.PatternName] = info;
			}
		}

		public void LoadInfos(int slotNo, string path)
		{
			var info = LoadFromJson<List<T>>(path, $"{_jsonName}_{slotNo}");
			// A missing file or unreadable JSON comes back as null, and the slot's current map is
			// then kept as it is.
			if (info != null)
			{
				// ToDictionary throws if two infos in the file share a PatternName.
				var dict = info.ToDictionary(t => t.PatternName);
				// Replaces the slot's whole map, so entries added earlier through UpdateInfos for
				// this slot are dropped.
				MapInfoDict.AddOrUpdate(slotNo, dict, (k, v) => dict);
			}
		}

		private static T1 LoadFromJson<T1>(string path, string param)
		{
			// The directory is created even though this method only reads.
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			string filePath = Path.Combine(path, param + ".json");
			if (!File.Exists(filePath))
			{
				return default(T1);
			}

			try
			{
				return (T1)JsonConvert.DeserializeObject<T1>(File.ReadAllText(filePath));
			}
			catch
			{
				// Any read or parse error is swallowed and reported as default, the same as a
				// missing file.
				return default(T1);
			}
		}

		public void SaveInfos(string Path)
		{
			// Writes only the slots now in memory; files of slots emptied by Clear stay on disk.
			foreach (var pair in MapInfoDict)
			{
				int slotNo = pair.Key;
				var patternInfos = pair.Value.Select(t => t.Value).ToList();
				SaveToJson(Path, $"{_jsonName}_{slotNo}", patternInfos);
			}
		}

		private static void SaveToJson<T1>(string path, string param, IEnumerable<T1> source)
				where T1 : IPatternNameProperty
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			string filePath = Path.Combine(path, param + ".json");				
			try
			{
				// File.CreateText overwrites an existing file of the same name.
				using (StreamWriter file = File.CreateText(filePath))
				{
					JsonSerializer _Serializer = new JsonSerializer();
					_Serializer.Serialize(file, source);
				}
			}
			catch (System.Exception ex)
			{
				// The exception is wrapped so that the message names the file that failed.
				throw new System.InvalidOperationException("Error writing to file " + filePath + ".", ex);
			}
		}

		/// <summary>
		/// Writes the raw buffer to "{param}.bin" under path, creating the directory if needed;
		/// FileMode.Create truncates any existing file.
		/// </summary>
		public static void SaveToBin(string path, string param, byte[] buffer)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			string filePath = Path.Combine(path, param + ".bin");
			try
			{
				using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
				{
					file.Write(buffer, 0, buffer.Length);
				}
			}
			catch (System.Exception ex)
			{
				throw new System.InvalidOperationException("Error writing to file " + filePath + ".", ex);
			}
		}

	}  // End of class
}  // End of namespace
