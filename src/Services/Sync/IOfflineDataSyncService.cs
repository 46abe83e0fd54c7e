/*
 * The steps of offline sync. They create or delete the local support tables, delete all tables,
 * reset the sync status, and sync sales structure, app resources, lookup data, customers,
 * contacts, event types and events. The customer, contact and event type steps take a segment and
 * a territory.
 */
using System.Threading.Tasks;

namespace DravaRo.Client.Services.Sync
{
    public interface IOfflineDataSyncService
    {
        Task CreateOfflineSupportTablesAsync();
        Task DeleteOfflineSupportTablesAsync();
        Task DeleteAllTablesAsync();
        Task ResetSyncStatusAsync();
        Task SyncSalesStructureAsync(string authToken);
        Task SyncAppResourcesAsync(string authToken);
        Task SyncLookupDataAsync(string authToken);
        Task SyncCustomersAsync(string authToken, int selectedSegmentId, int selectedTerritoryId);
        Task SyncCustomersContactsAsync(string authToken, int selectedSegmentId, int selectedTerritoryId);
        Task SyncSalesEventsTypesAsync(string authToken, int selectedSegmentId, int selectedTerritoryId);
        Task SyncSalesEventsAsync(string authToken);
    }
}
