// Stand-in for Acr.Settings: CrossSettings.Current persisting typed values as JSON in the file CrossSettings.FilePath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Acr.Settings
{
    public interface ISettings
    {
        T Get<T>(string key, T defaultValue = default(T));
        void Set<T>(string key, T value);
        bool Contains(string key);
        bool Remove(string key);
        void Clear();
    }

    public static class CrossSettings
    {
        public static string FilePath { get; set; } = Environment.GetEnvironmentVariable("ELVATOR_SETTINGS") ?? Path.Combine(Path.GetTempPath(), "elvator-settings.json");

        public static ISettings Current { get; } = new JsonFileSettings();
    }

    class JsonFileSettings : ISettings
    {
        class Entry
        {
            public string Type { get; set; }
            public JToken Value { get; set; }
        }

        /// <summary>
        /// Every call rereads, and each write rewrites, the whole JSON file at FilePath, unlike
        /// Acr.Settings, which keeps values in the platform's preferences store.
        /// </summary>
        Dictionary<string, Entry> Load()
        {
            if (!File.Exists(CrossSettings.FilePath))
            {
                return new Dictionary<string, Entry>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(CrossSettings.FilePath)) ?? new Dictionary<string, Entry>();
        }

        void Save(Dictionary<string, Entry> values)
        {
            File.WriteAllText(CrossSettings.FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        public T Get<T>(string key, T defaultValue = default(T))
        {
            lock (this)
            {
                if (!Load().TryGetValue(key, out var entry))
                {
                    return defaultValue;
                }
                if (entry.Value == null || entry.Value.Type == JTokenType.Null)
                {
                    return default(T);
                }
                var value = entry.Value.ToObject(Type.GetType(entry.Type, true));
                return value is T typed ? typed : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (this)
            {
                var values = Load();
                var type = value == null ? typeof(T) : value.GetType();
                values[key] = new Entry { Type = type.FullName + ", " + type.Assembly.GetName().Name, Value = value == null ? JValue.CreateNull() : JToken.FromObject(value) };
                Save(values);
            }
        }

        public bool Contains(string key)
        {
            lock (this)
            {
                return Load().ContainsKey(key);
            }
        }

        public bool Remove(string key)
        {
            lock (this)
            {
                var values = Load();
                var removed = values.Remove(key);
                Save(values);
                return removed;
            }
        }

        public void Clear()
        {
            lock (this)
            {
                Save(new Dictionary<string, Entry>());
            }
        }
    }
}
