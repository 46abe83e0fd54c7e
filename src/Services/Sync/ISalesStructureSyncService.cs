/*
 * Downloads the whole sales structure as one response and saves it locally.
 */
using System.Threading.Tasks;
using DravaRo.Client.Models.Responses;

namespace DravaRo.Client.Services.Sync
{
    public interface ISalesStructureSyncService
    {
        Task<SalesStructureDataResponse> DownloadSalesStructureAsync(string authToken);
        Task SaveSalesStructureAsync(SalesStructureDataResponse salesStructure);
    }
}
