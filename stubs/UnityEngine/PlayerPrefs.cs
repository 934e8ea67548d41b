// Stand-in for the Unity engine: PlayerPrefs, kept per engine instance in a file in its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        internal const string FileName = "PlayerPrefs.json";

        public static bool HasKey(string key)
        {
            return Prefs.values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            PrefsState prefs = Prefs;
            if (prefs.values.Remove(key))
                prefs.dirty = true;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object value;
            return Prefs.values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            object value;
            return Prefs.values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? "");
        }

        public static void Save()
        {
            Prefs.Save();
        }

        private static PrefsState Prefs
        {
            get { return Engine.Current.State<PrefsState>(); }
        }

        private static void Set(string key, object value)
        {
            PrefsState prefs = Prefs;
            prefs.values[key] = value;
            prefs.dirty = true;
        }
    }

    /// <summary>One engine's prefs: ints and strings by key, loaded from its data folder on first use and saved on dispose.</summary>
    internal sealed class PrefsState : IDisposable
    {
        public readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public bool dirty;
        private readonly string path;

        public PrefsState()
        {
            // Prefs are kept as a JSON file in the engine's data folder, unlike Unity, which uses
            // a platform store such as the registry on Windows. The file is written only by Save,
            // or on dispose when something has changed.
            path = Path.Combine(Engine.Current.DataPath, PlayerPrefs.FileName);
            if (!File.Exists(path))
                return;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                    {
                        if (p.Value.ValueKind == JsonValueKind.Number)
                            values[p.Name] = p.Value.GetInt32();
                        else if (p.Value.ValueKind == JsonValueKind.String)
                            values[p.Name] = p.Value.GetString();
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException)
            {
                Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message);
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, path, true);
            dirty = false;
        }

        public void Dispose()
        {
            if (dirty)
                Save();
        }
    }
}
