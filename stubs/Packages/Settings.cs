// Stand-in for Plugin.Settings: a key/value store kept in a JSON file in the app's data folder,
// so values survive a restart. Each value is stored as its own JSON text, so strings, numbers,
// bools and DateTime values (with their kind) read back unchanged.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static ISettings current;

        /// <summary>
        /// The folder of the settings file; setting it makes the next Current (and
        /// CrossSecureStorage.Current) read from there.
        /// </summary>
        public static string DataFolder
        {
            get => dataFolder;
            set
            {
                dataFolder = value;
                current = null;
                Plugin.SecureStorage.CrossSecureStorage.current = null;
            }
        }

        public static ISettings Current => current ?? (current = new FileStore(Path.Combine(DataFolder, "settings.json")));
    }

    internal class FileStore : ISettings
    {
        private readonly string path;
        private readonly Dictionary<string, string> values;

        public FileStore(string path)
        {
            this.path = path;
            values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (values)
            {
                return values.TryGetValue(key, out var json) ? JsonConvert.DeserializeObject<T>(json) : defaultValue;
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (values)
            {
                values[key] = JsonConvert.SerializeObject(value);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values));
            }
            return true;
        }
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool AddOrUpdateValue<T>(string key, T value);
    }
}
