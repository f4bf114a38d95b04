// Stands in for the PreviewLabs.PlayerPrefs plug-in: the game's file-backed key/value store.
// File format: plain text, one key a line, "type|key|value" (type i = int, s = string), with
// '\', '|', newline and carriage return escaped as \\, \|, \n and \r.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace PreviewLabs
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values = new Dictionary<string, object>();
		static List<string[]> history = new List<string[]>(); // {path, record} of each history copy
		static string loadedPath;

		public static string fileName { get { return Application.persistentDataPath + "/savedata.txt"; } }
		public static string fileNameBackup { get { return Application.persistentDataPath + "/savedata_backup.txt"; } }
		static string historyFileName { get { return Application.persistentDataPath + "/savedata_history.txt"; } }

		public static bool HasKey(string key) { Ensure(); return values.ContainsKey(key); }
		public static void DeleteKey(string key) { Ensure(); values.Remove(key); }
		public static void SetInt(string key, int value) { Ensure(); values[key] = value; }
		public static void SetString(string key, string value) { Ensure(); values[key] = value ?? ""; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static string GetString(string key) { return GetString(key, ""); }

		public static int GetInt(string key, int defaultValue)
		{
			Ensure();
			object v;
			if (!values.TryGetValue(key, out v)) return defaultValue;
			if (v is int) return (int)v;
			int parsed;
			return int.TryParse((string)v, out parsed) ? parsed : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			Ensure();
			object v;
			return values.TryGetValue(key, out v) ? v.ToString() : defaultValue;
		}

		/// <summary>Writes the store to fileName, then the same to fileNameBackup.</summary>
		public static void Flush()
		{
			Ensure();
			Directory.CreateDirectory(Application.persistentDataPath);
			string text = Serialize();
			File.WriteAllText(fileName, text);
			File.WriteAllText(fileNameBackup, text);
		}

		/// <summary>Writes a copy of the store to path and records it with the summary the game keeps
		/// for that copy (Unity's PlayerPrefs under the copy's file name).</summary>
		public static void FlushHistorySaveGame(string path)
		{
			Ensure();
			File.WriteAllText(path, Serialize());
			history.Add(new string[] { path, UnityEngine.PlayerPrefs.GetString(Path.GetFileName(path)) });
			StringBuilder sb = new StringBuilder();
			foreach (string[] h in history) sb.Append(Escape(h[0])).Append('|').Append(Escape(h[1])).Append('\n');
			File.WriteAllText(historyFileName, sb.ToString());
		}

		/// <summary>The records of the history copies written so far.</summary>
		public static ArrayList getSavedGames()
		{
			Ensure();
			ArrayList list = new ArrayList();
			foreach (string[] h in history) list.Add(h[1]);
			return list;
		}

		public static void RestoreBackup() { Ensure(); Load(fileNameBackup); }
		public static void reset() { Ensure(); Load(fileName); }
		public static void OpenSaveData() { Ensure(); Load(fileName); }

		// Loads the store (and the history records) when first used and whenever persistentDataPath changes.
		static void Ensure()
		{
			if (loadedPath == Application.persistentDataPath) return;
			loadedPath = Application.persistentDataPath;
			Load(fileName);
			history.Clear();
			if (File.Exists(historyFileName))
				foreach (string line in File.ReadAllLines(historyFileName))
					if (line.Length > 0) history.Add(Split(line));
		}

		static void Load(string file)
		{
			values.Clear();
			if (!File.Exists(file)) return;
			foreach (string line in File.ReadAllText(file).Split('\n'))
			{
				if (line.Length == 0) continue;
				string[] f = Split(line);
				if (f[0] == "i") values[f[1]] = int.Parse(f[2]);
				else values[f[1]] = f[2];
			}
		}

		static string Serialize()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in values)
				sb.Append(kv.Value is int ? "i|" : "s|").Append(Escape(kv.Key)).Append('|').Append(Escape(kv.Value.ToString())).Append('\n');
			return sb.ToString();
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("|", "\\|").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		// Splits a line at the unescaped '|' and unescapes each field.
		static string[] Split(string line)
		{
			List<string> fields = new List<string>();
			StringBuilder cur = new StringBuilder();
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (c == '|') { fields.Add(cur.ToString()); cur.Length = 0; }
				else if (c == '\\' && i + 1 < line.Length)
				{
					char n = line[++i];
					cur.Append(n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else cur.Append(c);
			}
			fields.Add(cur.ToString());
			return fields.ToArray();
		}
	}
}
