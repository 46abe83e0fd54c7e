/*
 * Reads and updates a customer's sales events: the event list and the event types per selected
 * segment, one extended event by activity id, and the list of statuses.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DravaRo.Client.Models;

namespace DravaRo.Client.Services
{
    public interface ISalesEventsService
    {
        Task<IEnumerable<SalesEvent>> GetSalesEventsAsync(string authToken, int customerId, int selectedSegmentId);
        /// <summary>
        /// When left out, SelectedSalesStructureSegment is -1, here and in UpdateSalesEventAsync.
        /// </summary>
        Task<IEnumerable<SalesEventType>> GetSalesEventsTypesAsync(string authToken, int customerId, int selectedSegmentId, int SelectedSalesStructureSegment = -1);
        Task<SalesEventExtended> DownloadSalesEventsByActivityIdAsync(string authToken, string activityId);
        Task<bool> UpdateSalesEventAsync(string authToken, SalesEvent updatedSalesEvent, SalesEventExtended updatedSalesEventExt, int selectedSegmentId, int SelectedSalesStructureSegment = -1);
        Task<IEnumerable<SalesEventStatus>> GetSalesEventStatusesAsync(string authToken);
    }
}
