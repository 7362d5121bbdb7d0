// Part of the stand-in for the Unity engine: PlayerPrefs, kept in a file in persistentDataPath and
// written on Save.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
	/// <summary>
	/// All keys live as strings in one map, so GetInt parses a number stored by SetString, unlike
	/// Unity, which keeps each type apart.
	/// </summary>
	public static class PlayerPrefs {
		static readonly Dictionary<string, string> values = new Dictionary<string, string>();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		internal static void Load() {
			values.Clear();
			if (File.Exists(FilePath)) {
				foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8)) {
					int tab = line.IndexOf('\t');
					if (tab > 0) {
						values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");
					}
				}
			}
		}

		public static void Save() {
			var text = new StringBuilder();
			foreach (var pair in values) {
				text.Append(pair.Key).Append('\t').Append(pair.Value.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", "\\t")).Append('\n');
			}
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, text.ToString(), Encoding.UTF8);
		}

		public static int GetInt(string key, int defaultValue = 0) {
			string value;
			int result;
			return values.TryGetValue(key, out value) && int.TryParse(value, out result) ? result : defaultValue;
		}

		public static void SetInt(string key, int value) { values[key] = value.ToString(); }

		public static string GetString(string key, string defaultValue = "") {
			string value;
			return values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value) { values[key] = value ?? string.Empty; }
	}
}
