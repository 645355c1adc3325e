// Stands in for Plugin.Settings (Xam.Plugins.Settings, not served here): the app's key/value
// settings, kept in memory for the process. Only the members the app calls.
using System.Collections.Generic;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly MemorySettings current = new MemorySettings();

        public static ISettings Current => current;

        /// <summary>Forgets every value (a fresh install).</summary>
        public static void Clear() => current.Clear();

        class MemorySettings : ISettings
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            T Get<T>(string key, T defaultValue, string fileName)
            {
                lock (values)
                    return values.TryGetValue((fileName ?? "") + "/" + key, out var value) && value is T typed ? typed : defaultValue;
            }

            bool Set(string key, object value, string fileName)
            {
                lock (values)
                {
                    key = (fileName ?? "") + "/" + key;
                    if (values.TryGetValue(key, out var old) && Equals(old, value))
                        return false;
                    values[key] = value;
                    return true;
                }
            }

            public void Clear()
            {
                lock (values)
                    values.Clear();
            }

            public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
            public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
            public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);
            public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value, fileName);
        }
    }
}
