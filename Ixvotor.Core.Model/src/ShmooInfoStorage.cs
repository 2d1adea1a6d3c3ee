/*
 * Static helpers that write any object to "{param}.json" inside a directory and read one back with
 * Newtonsoft.Json.
 */
using System.IO;
using Ixvotor.Core.Common.Attributes;
using Newtonsoft.Json;

namespace Ixvotor.Core.Model
{
	[DocBrowsable(DocBrowsableState.Never)]
	public static class ShmooInfoStorage
	{

		public static void SaveToJson<T>(string path, string param, T source)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			string filePath = Path.Combine(path, param + ".json");
			try
			{
				using (StreamWriter file = File.CreateText(filePath))
				{
					JsonSerializer _Serializer = new JsonSerializer();
					_Serializer.Serialize(file, source);
				}
			}
			catch (System.Exception ex)
			{
				throw new System.InvalidOperationException("Error writing to file " + filePath + ".", ex);
			}
		}

		public static T LoadFromJson<T>(string path)
		{
			// Unlike SaveToJson, path here is the full file path. A missing file or any parse
			// error gives default(T).
			if (!File.Exists(path))
			{
				return default(T);
			}

			try
			{
				return (T)JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
			}
			catch
			{
				return default(T);
			}
		}
	}
}
