// Working replacement for the anti-cheat library's ObscuredPrefs: typed preferences kept in memory
// and saved, plainly and with nothing obscured, to a file that the host names.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace CodeStage.AntiCheat.ObscuredTypes {
    public static class ObscuredPrefs {
        static Dictionary<string, string> values = new Dictionary<string, string>();
        static string file;

        // The host's part: where progress is kept; null keeps it in memory only. Loads what is there.
        public static void Load(string path) {
            file = path;
            values = path != null && File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        static void Set(string key, string value) {
            values[key] = value;
            if (file != null) File.WriteAllText(file, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
        }
        static string Get(string key) => values.TryGetValue(key, out string v) ? v : null;

        public static bool HasKey(string key) => values.ContainsKey(key);
        public static int GetInt(string key) => int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;
        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static float GetFloat(string key) => float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0;
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static bool GetBool(string key) => Get(key) == "True";
        public static void SetBool(string key, bool value) => Set(key, value.ToString());
        public static string GetString(string key) => Get(key) ?? "";
        public static void SetString(string key, string value) => Set(key, value);
    }
}
