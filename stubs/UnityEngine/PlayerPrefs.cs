// Stand-in for UnityEngine.PlayerPrefs: string preferences kept in a JSON file (path, stand-in only), written on each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public static class PlayerPrefs {
		static string filePath = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
		static Dictionary<string, string> values;

		public static string path { get { return filePath; } set { filePath = value; values = null; } }

		static Dictionary<string, string> Values {
			get {
				if (values == null)
					values = File.Exists(filePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath)) : new Dictionary<string, string>();
				return values;
			}
		}
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
		/// <summary>
		/// Unity itself holds such changes in memory and writes them only on Save or a normal quit.
		/// </summary>
		public static void SetString(string key, string value) { Values[key] = value; Save(); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save() { File.WriteAllText(filePath, JsonSerializer.Serialize(Values)); }
	}
}
