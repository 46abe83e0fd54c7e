// Stand-in for Plugin.SecureStorage: no key store here, so the values are kept in their own file
// beside the settings file, in CrossSettings.DataFolder.
using System.IO;
using Plugin.Settings;

namespace Plugin.SecureStorage
{
    public static class CrossSecureStorage
    {
        /// <summary>
        /// Dropped when CrossSettings.DataFolder is set, so the next Current reads from there.
        /// </summary>
        internal static SecureStorageImplementation current;

        public static SecureStorageImplementation Current =>
            current ?? (current = new SecureStorageImplementation(CrossSettings.DataFolder));
    }

    public class SecureStorageImplementation
    {
        private readonly FileStore store;

        internal SecureStorageImplementation(string folder)
        {
            store = new FileStore(Path.Combine(folder, "securestorage.json"));
        }

        public string GetValue(string key, string defaultValue = null) => store.GetValueOrDefault(key, defaultValue);

        public bool SetValue(string key, string value) => store.AddOrUpdateValue(key, value);
    }
}
