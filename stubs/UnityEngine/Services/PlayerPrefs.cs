// Stand-in for UnityEngine.PlayerPrefs (Unity engine, absent here): kept in memory and in PlayerPrefs.txt under Engine.PersistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // File format: one line per key, "<tag>\t<key>\t<value>", tag i (int), f (float) or s (string);
        // key and value escape '\\' as "\\\\", tab as "\\t", newline as "\\n", carriage return as "\\r".
        private const string FileName = "PlayerPrefs.txt";

        private static readonly object gate = new object();
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        internal static void ResetState()
        {
            lock (gate) { values = null; loadedFrom = null; }
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            object v = Get(key);
            return v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            object v = Get(key);
            return v is float ? (float)v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            object v = Get(key);
            return v is string ? (string)v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (gate) { return Values().ContainsKey(key ?? ""); }
        }

        public static void DeleteKey(string key)
        {
            // Deleting also rewrites the file at once, where Unity waits for Save or quit.
            lock (gate) { if (Values().Remove(key ?? "")) Write(); }
        }

        public static void DeleteAll()
        {
            lock (gate) { Values().Clear(); Write(); }
        }

        public static void Save()
        {
            lock (gate) { Values(); Write(); }
        }

        private static object Get(string key)
        {
            lock (gate)
            {
                object v;
                return Values().TryGetValue(key ?? "", out v) ? v : null;
            }
        }

        private static void Set(string key, object value)
        {
            // Every change is written to the file at once; Unity keeps changes in memory until
            // Save or a normal quit writes them.
            lock (gate) { Values()[key ?? ""] = value; Write(); }
        }

        private static string FilePath()
        {
            return Path.Combine(Engine.PersistentDataPath, FileName);
        }

        private static Dictionary<string, object> Values()
        {
            string file = FilePath();
            if (values != null && loadedFrom == file) return values;
            values = new Dictionary<string, object>();
            loadedFrom = file;
            if (!File.Exists(file)) return values;
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]);
                string raw = Unescape(parts[2]);
                int i; float f;
                if (parts[0] == "i" && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) values[key] = i;
                else if (parts[0] == "f" && float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) values[key] = f;
                else if (parts[0] == "s") values[key] = raw;
            }
            return values;
        }

        private static void Write()
        {
            var sb = new StringBuilder();
            foreach (var entry in values)
            {
                string tag, raw;
                if (entry.Value is int) { tag = "i"; raw = ((int)entry.Value).ToString(CultureInfo.InvariantCulture); }
                else if (entry.Value is float) { tag = "f"; raw = ((float)entry.Value).ToString("R", CultureInfo.InvariantCulture); }
                else { tag = "s"; raw = (string)entry.Value; }
                sb.Append(tag).Append('\t').Append(Escape(entry.Key)).Append('\t').Append(Escape(raw)).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
            File.WriteAllText(loadedFrom, sb.ToString(), new UTF8Encoding(false));
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c != '\\' || i + 1 == s.Length) { sb.Append(c); continue; }
                char n = s[++i];
                sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
            }
            return sb.ToString();
        }
    }
}
