// Stand-in for UnityEngine.PlayerPrefs: strings in memory; with PLAYERPREFS_FILE set, loaded from
// and saved to that file (one "key<TAB>value" a line).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly string File = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
        private static readonly Dictionary<string, string> Values = Load();

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            // Without PLAYERPREFS_FILE this does nothing and values stay in memory, unlike Unity,
            // which writes them to persistent storage.
            if (!string.IsNullOrEmpty(File)) System.IO.File.WriteAllLines(File, Values.Select(p => $"{p.Key}\t{p.Value}"));
        }

        private static Dictionary<string, string> Load()
        {
            if (string.IsNullOrEmpty(File) || !System.IO.File.Exists(File)) return new Dictionary<string, string>();
            return System.IO.File.ReadAllLines(File).Select(l => l.Split('\t')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
        }
    }
}
