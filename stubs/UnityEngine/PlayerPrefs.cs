// Stand-in for Unity's UnityEngine.PlayerPrefs: keys and values kept in memory and in the file
// PlayerPrefs.json under Application.persistentDataPath, read on first use and written by Save
// (and when the application quits).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps only string and float values; Unity's PlayerPrefs also keeps ints through SetInt and
    /// GetInt, and removes a single key with DeleteKey.
    /// </summary>
    public sealed class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";
        static Dictionary<string, object> values;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null) values = Read();
                return values;
            }
        }

        /// <summary>
        /// Unity keeps these values in a platform store, such as the registry on Windows or a plist
        /// on macOS, not in a JSON file under persistentDataPath.
        /// </summary>
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        static Dictionary<string, object> Read()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            string path = FilePath;
            if (!File.Exists(path)) return result;
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path, Encoding.UTF8)))
            {
                foreach (JsonProperty entry in doc.RootElement.EnumerateObject())
                {
                    JsonElement type = entry.Value.GetProperty("type");
                    JsonElement value = entry.Value.GetProperty("value");
                    if (type.GetString() == "float") result[entry.Name] = value.GetSingle();
                    else result[entry.Name] = value.GetString();
                }
            }
            return result;
        }

        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static void SetFloat(string key, float value) { Values[key] = value; }

        public static string GetString(string key, string defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object value;
            if (!Values.TryGetValue(key, out value)) return defaultValue;
            return value is float ? (float)value : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, object> entry in Values)
                    {
                        writer.WriteStartObject(entry.Key);
                        if (entry.Value is float)
                        {
                            writer.WriteString("type", "float");
                            writer.WriteNumber("value", (float)entry.Value);
                        }
                        else
                        {
                            writer.WriteString("type", "string");
                            writer.WriteString("value", (string)entry.Value);
                        }
                        writer.WriteEndObject();
                    }
                    writer.WriteEndObject();
                }
                File.WriteAllBytes(path, stream.ToArray());
            }
        }

        /// <summary>Forgets the values in memory; the next use reads the file again.</summary>
        internal static void Unload() { values = null; }
    }
}
