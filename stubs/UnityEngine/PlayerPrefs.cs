// Stand-in for the Unity engine API: PlayerPrefs, kept as JSON in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;
		static string file;

		static Dictionary<string, object> Prefs
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				// Unity does not keep prefs under persistentDataPath. Here, changing that path
				// drops unsaved values and reloads from the new folder's file.
				if (prefs != null && path == file) return prefs;
				if (prefs == null) AppDomain.CurrentDomain.ProcessExit += (s, e) => Save();
				file = path;
				prefs = new Dictionary<string, object>();
				if (File.Exists(path))
					foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
						prefs[kv.Key] = kv.Value.ValueKind == JsonValueKind.Number ? kv.Value.GetInt32() : kv.Value.GetString();
				return prefs;
			}
		}

		public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static void SetInt(string key, int value) => Prefs[key] = value;
		public static void SetString(string key, string value) => Prefs[key] = value;
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void Save()
		{
			if (prefs != null) File.WriteAllText(file, JsonSerializer.Serialize(prefs));
		}
	}
}
