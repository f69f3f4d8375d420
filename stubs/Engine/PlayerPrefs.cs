// Stand-in for the engine's API (PlayerPrefs, kept in persistentDataPath/PlayerPrefs.json), written for this project.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> d;
		static string F { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, string> D
		{
			get { return d ?? (d = File.Exists(F) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(F)) : new Dictionary<string, string>()); }
		}
		public static bool HasKey(string key) { return D.ContainsKey(key); }
		public static string GetString(string key, string defaultValue = "") { string v; return D.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetString(string key, string value) { D[key] = value; }
		/// <summary>
		/// Unsaved changes stay in memory and are lost on Engine.Reset; Unity also writes them when
		/// the application quits.
		/// </summary>
		public static void Save() { Directory.CreateDirectory(Application.persistentDataPath); File.WriteAllText(F, JsonSerializer.Serialize(D)); }
		public static void DeleteAll() { D.Clear(); }
	}
}
