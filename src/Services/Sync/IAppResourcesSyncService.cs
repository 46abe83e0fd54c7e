/*
 * Downloads the app resources as a list of string-to-string maps and saves a list of the same
 * shape locally.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DravaRo.Client.Services.Sync
{
    public interface IAppResourcesSyncService
    {
        Task<List<Dictionary<string, string>>> DownloadAppResourcesAsync(string authToken);
        Task SaveAppResourcesAsync(List<Dictionary<string, string>> appResources);
    }
}
