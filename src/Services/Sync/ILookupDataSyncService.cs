/*
 * Downloads every lookup list in one call and saves the lists locally. Customer status types are
 * synced by a separate call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DravaRo.Client.Models.Responses;

namespace DravaRo.Client.Services.Sync
{
    public interface ILookupDataSyncService
    {
        Task<IEnumerable<LookupDataResponse>> DownloadAllAsync(string authToken);
        Task SaveLookupDataAsync(IEnumerable<LookupDataResponse> lookupDataResponses);
        Task SyncCustomerStatusTypesAsync(string authToken);
    }
}
