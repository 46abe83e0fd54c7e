using System.Collections.Generic;
using System.Threading.Tasks;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;

namespace DravaRo.Client.UI.Localization
{
    /// <summary>
    /// The app strings synced from the server into the LocalAppResource table, served from memory
    /// once loaded. A key with no string reads as the key itself.
    /// </summary>
    public class LocalResourcesManager
    {
        private Dictionary<string, string> resources = new Dictionary<string, string>();

        public static LocalResourcesManager Instance { get; } = new LocalResourcesManager();

        public string GetString(string key)
        {
            return resources.TryGetValue(key, out var value) ? value : key;
        }

        public async Task LoadResourcesInMemoryAsync()
        {
            var connection = SQLiteDb.GetAsyncConnection();
            await connection.CreateTableAsync<LocalAppResource>();

            var loaded = new Dictionary<string, string>();
            foreach (var resource in await connection.Table<LocalAppResource>().ToListAsync())
            {
                loaded[resource.ResourceKey] = resource.ResourceValue;
            }
            resources = loaded;
        }

        public void ClearResourcesFromMemory()
        {
            resources = new Dictionary<string, string>();
        }
    }
}
