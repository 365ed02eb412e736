// Stands in for the Anti-Cheat Toolkit's ObscuredPrefs: a store of its own, apart from PlayerPrefs, kept in plain text
// in ObscuredPrefs.json in Application.persistentDataPath. Each value keeps the type it was set as (i:, f:, s:), and a value
// read as another type gives that type's default, as PlayerPrefs do.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        private static Dictionary<string, string> _values;
        private static string _file;

        public static int GetInt(string key) => int.TryParse(Get(key, "i:"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;

        public static void SetInt(string key, int value) => Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture));

        public static float GetFloat(string key) => float.TryParse(Get(key, "f:"), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0f;

        public static void SetFloat(string key, float value) => Set(key, "f:" + value.ToString(CultureInfo.InvariantCulture));

        public static bool GetBool(string key) => GetInt(key) == 1;

        public static void SetBool(string key, bool value) => SetInt(key, value ? 1 : 0);

        public static string GetString(string key) => Get(key, "s:") ?? string.Empty;

        public static void SetString(string key, string value) => Set(key, "s:" + value);

        public static void DeleteAll()
        {
            Load().Clear();
            Write();
        }

        private static string Get(string key, string type) =>
            Load().TryGetValue(key, out var value) && value.StartsWith(type) ? value.Substring(type.Length) : null;

        private static void Set(string key, string value)
        {
            Load()[key] = value;
            Write();
        }

        /// <summary>
        /// Reads the file of the current data folder; a changed folder is read anew.
        /// </summary>
        private static Dictionary<string, string> Load()
        {
            var file = Path.Combine(Application.persistentDataPath, "ObscuredPrefs.json");
            if (_values == null || _file != file)
            {
                _file = file;
                _values = File.Exists(file)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                    : new Dictionary<string, string>();
            }
            return _values;
        }

        private static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, JsonSerializer.Serialize(_values));
        }
    }
}
