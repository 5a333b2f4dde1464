// Stand-in for the Unity engine: PlayerPrefs, kept in a small text file so values last between runs.
// The file is $UNITY_PLAYERPREFS_PATH, else ~/.local/share/Program/playerprefs.txt; it is written on every
// change and on Save. One line per key: type (i, f or s), tab, key, tab, value (tabs, newlines, backslashes escaped).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, (char type, string value)> values;

        static string FilePath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_PATH");
                if (!string.IsNullOrEmpty(p)) return p;
                var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(home, ".local", "share", "Program", "playerprefs.txt");
            }
        }

        static Dictionary<string, (char type, string value)> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, (char, string)>();
                try
                {
                    var path = FilePath;
                    if (File.Exists(path))
                        foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
                        {
                            var parts = line.Split('\t');
                            if (parts.Length != 3 || parts[0].Length != 1) continue;
                            values[Unescape(parts[1])] = (parts[0][0], Unescape(parts[2]));
                        }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read the file: " + e.Message); }
                return values;
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
            => Values.TryGetValue(key, out var v) && v.type == 'i' && int.TryParse(v.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;

        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue)
            => Values.TryGetValue(key, out var v) && v.type == 'f' && float.TryParse(v.value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue)
            => Values.TryGetValue(key, out var v) && v.type == 's' ? v.value : defaultValue;

        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, 's', value ?? "");

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            try
            {
                var path = FilePath;
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                var sb = new StringBuilder();
                foreach (var kv in Values.OrderBy(k => k.Key, StringComparer.Ordinal))
                    sb.Append(kv.Value.type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value.value)).Append('\n');
                File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write the file: " + e.Message); }
        }

        static void Set(string key, char type, string value)
        {
            Values[key] = (type, value);
            // Unity keeps changes in memory until Save or quit; this stub writes the whole file on
            // every Set, DeleteKey and DeleteAll.
            Save();
        }

        /// <summary>Engine.Reset: forget the cache, so the file (and its path) is read again on next use.</summary>
        internal static void Reset() => values = null;

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
