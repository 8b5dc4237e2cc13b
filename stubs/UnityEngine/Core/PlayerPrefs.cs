// Stand-in of Unity's PlayerPrefs: kept in memory and saved as JSON under the persistent data path. For running Lorbetor off the engine.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static private Dictionary<string, JsonElement> s_Values;

		static private string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static private Dictionary<string, JsonElement> Values
		{
			get
			{
				if (s_Values == null)
				{
					s_Values = new Dictionary<string, JsonElement>();
					if (File.Exists(FilePath))
						s_Values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath));
				}
				return s_Values;
			}
		}

		internal static void Clear() { s_Values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }

		public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); }
		public static void SetFloat(string key, float value) { Values[key] = JsonSerializer.SerializeToElement(value); }
		public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			JsonElement e;
			// Any stored number counts here, so a key set with SetFloat to 2.7 reads back as 2;
			// Unity gives the default when the key holds another type.
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (int) e.GetDouble() : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0)
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (float) e.GetDouble() : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}
	}
}
