// Stand-in for UnityEngine.PlayerPrefs (typed key/value store kept in a JSON file in the data folder).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store = new Store();
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

        static string FilePath => Path.Combine(EngineRuntime.DataFolder, "playerprefs.json");

        internal static void Load()
        {
            store = new Store();
            if (!File.Exists(FilePath)) return;
            try { store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), options) ?? new Store(); }
            catch (JsonException e) { Debug.LogWarning($"PlayerPrefs file could not be read: {e.Message}"); }
        }

        public static void Save()
        {
            Directory.CreateDirectory(EngineRuntime.DataFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(store, options));
        }

        static void Remove(string key)
        {
            store.ints.Remove(key);
            store.floats.Remove(key);
            store.strings.Remove(key);
        }

        /// <summary>
        /// Each setter and delete here rewrites the whole file at once, whereas Unity keeps changes
        /// in memory until Save is called or the application quits normally.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); store.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); store.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); store.strings[key] = value; Save(); }

        public static int GetInt(string key, int defaultValue = 0) => store.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => store.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => store.strings.TryGetValue(key, out var v) ? v : defaultValue;

        public static bool HasKey(string key) => store.ints.ContainsKey(key) || store.floats.ContainsKey(key) || store.strings.ContainsKey(key);
        public static void DeleteKey(string key) { Remove(key); Save(); }
        public static void DeleteAll() { store = new Store(); Save(); }
    }
}
