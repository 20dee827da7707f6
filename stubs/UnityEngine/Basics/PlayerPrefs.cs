// Stand-in for UnityEngine.PlayerPrefs: keys kept in memory, read from PlayerPrefs.json under
// Application.persistentDataPath at first access and written there on Save.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Guards every call so that any thread may use these methods, whereas Unity lets
        /// PlayerPrefs be called only from the main thread and throws elsewhere.
        /// </summary>
        static readonly object Lock = new object();
        static Dictionary<string, object> s_Values;

        /// <summary>
        /// Unity keeps these keys in a platform store, such as the registry on Windows or a plist
        /// on macOS, not in a file under persistentDataPath.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        // Forgets the loaded keys so the next access reads the file again (after the host moves the folder).
        internal static void Reset() { lock (Lock) s_Values = null; }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                string path = FilePath;
                if (!File.Exists(path)) return s_Values;
                try
                {
                    // Stored as { key: { "t": "i"|"f"|"s", "v": value } } so each key keeps its type.
                    foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
                    {
                        var v = p.Value["v"];
                        switch ((string)p.Value["t"])
                        {
                            case "i": s_Values[p.Name] = (int)v; break;
                            case "f": s_Values[p.Name] = (float)v; break;
                            default: s_Values[p.Name] = (string)v; break;
                        }
                    }
                }
                catch (Exception e) when (e is JsonException || e is IOException || e is InvalidCastException || e is FormatException)
                {
                    Debug.LogWarning("[PlayerPrefs] could not read " + path + ": " + e.Message);
                }
                return s_Values;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (Lock) return key != null && Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        }

        static void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (Lock) Values[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static bool HasKey(string key) { lock (Lock) return key != null && Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (Lock) if (key != null) Values.Remove(key); }
        public static void DeleteAll() { lock (Lock) Values.Clear(); }

        // As Unity's desktop players do, keys in memory are written when the application quits.
        internal static void SaveOnQuit()
        {
            try { lock (Lock) if (s_Values != null) Save(); }
            catch (IOException e) { Debug.LogWarning("[PlayerPrefs] could not save: " + e.Message); }
        }

        public static void Save()
        {
            lock (Lock)
            {
                var o = new JObject();
                foreach (var kv in Values)
                    o[kv.Key] = new JObject
                    {
                        ["t"] = kv.Value is int ? "i" : kv.Value is float ? "f" : "s",
                        ["v"] = JToken.FromObject(kv.Value)
                    };
                string path = FilePath, tmp = path + ".tmp";
                File.WriteAllText(tmp, o.ToString(Formatting.Indented));
                File.Move(tmp, path, true);
            }
        }
    }
}
