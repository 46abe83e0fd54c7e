/*
 * Downloads sales event types per segment and assignees per segment and territory, and saves each
 * locally. It also pushes local sales events with the auth token and clears local events that are
 * already synced.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DravaRo.Client.Models;

namespace DravaRo.Client.Services.Sync
{
    public interface ISalesEventsSyncService
    {
        Task<IEnumerable<SalesEventType>> DownloadSalesEventsTypesAsync(string authToken, int selectedSegmentId);
        Task<IEnumerable<SalesEventAssigneeForOffline>> DownloadSalesEventsAssigneesAsync(string authToken, int selectedSegmentId, int selectedTerritoryId);
        Task SaveSalesEventsAssigneesAsync(IEnumerable<SalesEventAssigneeForOffline> assignees);
        Task SaveSalesEventTypesAsync(IEnumerable<SalesEventType> salesEventsTypes);
        Task SyncLocalSalesEventsAsync(string authToken);
        Task CleanLocalSyncedSalesEventsAsync();
    }
}
