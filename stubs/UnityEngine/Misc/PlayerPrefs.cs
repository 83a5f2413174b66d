// Stand-in for Unity's PlayerPrefs (UnityEngine): values kept in <persistentDataPath>/PlayerPrefs.json,
// read lazily (again when the persistent path changes) and written on every change and on Save.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps int, float and string values in three maps loaded from one JSON file and rewritten
    /// whole. Each setter first clears the key from all three maps, so a key holds one type at a
    /// time, and a getter of another type then returns its default.
    /// </summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints = new Dictionary<string, int>();
            public Dictionary<string, float> Floats = new Dictionary<string, float>();
            public Dictionary<string, string> Strings = new Dictionary<string, string>();
        }

        private static Store _store;
        private static string _loadedFile;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        // Forgets the in-memory values; the next access reads the file again.
        public static void ResetCache()
        {
            _store = null;
            _loadedFile = null;
        }

        private static Store Current
        {
            get
            {
                var file = FilePath;
                if (_store == null || _loadedFile != file)
                {
                    _loadedFile = file;
                    _store = File.Exists(file)
                        ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) ?? new Store()
                        : new Store();
                }
                return _store;
            }
        }

        private static void Remove(Store s, string key)
        {
            s.Ints.Remove(key);
            s.Floats.Remove(key);
            s.Strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            var s = Current;
            Remove(s, key);
            s.Ints[key] = value;
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            var s = Current;
            Remove(s, key);
            s.Floats[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            var s = Current;
            Remove(s, key);
            s.Strings[key] = value ?? "";
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0) => Current.Ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Current.Floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Current.Strings.TryGetValue(key, out var v) ? v : defaultValue;

        public static bool HasKey(string key)
        {
            var s = Current;
            return s.Ints.ContainsKey(key) || s.Floats.ContainsKey(key) || s.Strings.ContainsKey(key);
        }

        public static void DeleteAll()
        {
            _store = new Store();
            _loadedFile = FilePath;
            Save();
        }

        public static void Save()
        {
            var s = Current;
            File.WriteAllText(_loadedFile, JsonConvert.SerializeObject(s, Formatting.Indented));
        }
    }
}
