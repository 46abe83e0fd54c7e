/*
 * Downloads sales event types and assignees for offline use, and uploads sales events recorded on
 * the device. Saving types or assignees rebuilds the local tables: a non-empty download drops,
 * recreates and refills them, while an empty download leaves them as they were. Local events not
 * yet synced are sent one by one through the inherited save call, and each success marks its row
 * synced with a timestamp. CleanLocalSyncedSalesEventsAsync deletes only marked rows, so running
 * it before a sync pass never removes pending events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;
using DravaRo.Client.Services.Sync;
using SQLite;

namespace DravaRo.Client.Services.Sync
{
    public class SalesEventsSyncService : SalesEventsCreator, ISalesEventsSyncService
    {
        private readonly SQLiteAsyncConnection connection;

        public SalesEventsSyncService()
        {
            connection = SQLiteDb.GetAsyncConnection();
        }

        public async Task<KeyValuePair<int, IEnumerable<SalesEventType>>> DownloadSalesEventsTypesAsync(string authToken,
            int customerId, CustomerAppType customerAppType)
        {
            // The segment comes from the app type through GetSegmentId. Returning the customer id
            // alongside the types lets a caller holding several such results tell which customer
            // each belongs to.
            var segmentId = customerAppType.GetSegmentId();
            var url = ApiEndpoint + "/API/SalesEvent/GetSalesEventTypes?";
            url += $"SelectedCustomer={customerId}&";
            url += $"SelectedSegment={segmentId}";
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url));

            var salesEventTypes = await this.SendAuthenticatedRequestAsync<IEnumerable<SalesEventType>>(request, authToken,
                Enumerable.Empty<SalesEventType>());
            return new KeyValuePair<int, IEnumerable<SalesEventType>>(customerId, salesEventTypes);
        }

        public async Task<IEnumerable<SalesEventType>> DownloadSalesEventsTypesAsync(string authToken, int selectedSegmentId)
        {
            // Sends SelectedSegment=-1 rather than the chosen segment, then keeps only types whose
            // SegmentId equals selectedSegmentId. That filter is lazy and runs when the caller
            // enumerates the result.
            var url = ApiEndpoint + "/API/SalesEvent/GetSalesEventTypes?SelectedSegment=-1";
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url));

            var salesEventTypes = await this.SendAuthenticatedRequestAsync<IEnumerable<SalesEventType>>(request, authToken, Enumerable.Empty<SalesEventType>());
            return salesEventTypes.Where(salesEventType => salesEventType.SegmentId == selectedSegmentId);
        }

        public async Task<IEnumerable<SalesEventAssigneeForOffline>> DownloadSalesEventsAssigneesAsync(string authToken,
            int selectedSegmentId, int selectedTerritoryId)
        {
            var url = ApiEndpoint + "/API/SalesEvent/GetSalesEventAssignees?";
            url += $"SelectedSegmentId={selectedSegmentId}&";
            url += $"SelectedTerritoryId={selectedTerritoryId}";

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url));

            return await this.SendAuthenticatedRequestAsync<IEnumerable<SalesEventAssigneeForOffline>>(
                request,
                authToken,
                Enumerable.Empty<SalesEventAssigneeForOffline>());
        }

        /// <summary>
        /// An empty download returns before the drop, keeping the previously saved assignees.
        /// </summary>
        public async Task SaveSalesEventsAssigneesAsync(IEnumerable<SalesEventAssigneeForOffline> assignees)
        {
            if (!assignees.Any())
            {
                return;
            }

            // Both tables are dropped before any insert, so rows from an earlier download never
            // mix with the new ones.
            await connection.DropTableAsync<LocalSalesEventAssignee>();
            await connection.DropTableAsync<LocalCustomerSalesEventAssignee>();
            await connection.CreateTableAsync<LocalSalesEventAssignee>();
            await connection.CreateTableAsync<LocalCustomerSalesEventAssignee>();

            foreach (var assignee in assignees)
            {
                // One link row per customer id ties the assignee's email and user id to that
                // customer, and a missing UserID is stored as 0 here. For example, an assignee
                // with CustomerId [7, 9] gives two link rows.
                if (assignee.CustomerId != null && assignee.CustomerId.Any())
                {
                    var customerAssignees =
                        assignee.CustomerId.Select(customerId =>
                            new LocalCustomerSalesEventAssignee()
                            {
                                CustomerId = customerId,
                                AssigneeEmail = assignee.Email,
                                UserID = assignee.UserID ?? 0
                            }).ToList();
                    await connection.InsertAllAsync(customerAssignees);
                }

                var localAssignee = new LocalSalesEventAssignee
                {
                    Email = assignee.Email,
                    FullName = assignee.FullName
                };
                // On the assignee row itself, a missing UserID leaves the property at its default
                // instead of writing a value.
                if (assignee.UserID.HasValue)
                {
                    localAssignee.UserID = assignee.UserID.Value;
                }
                await connection.InsertAsync(localAssignee);
            }
        }

        public async Task SaveSalesEventTypesAsync(IEnumerable<SalesEventType> salesEventsTypes)
        {
            if (!salesEventsTypes.Any())
            {
                return;
            }

            // Recreating the table means every saved type comes from this download alone.
            await connection.DropTableAsync<LocalSalesEventType>();
            await connection.CreateTableAsync<LocalSalesEventType>();

            await InsertSalesEventsTypesAsync(salesEventsTypes);
        }

        public async Task SyncLocalSalesEventsAsync(string authToken)
        {
            //Get all salesEvents where IsSync is false
            var localSalesEvents = await connection.Table<LocalSalesEvent>().Where(x => !x.IsSynced).ToListAsync();

            if (localSalesEvents.Any())
            {
                // Events are uploaded in sequence, and a failed upload leaves IsSynced false so
                // the event is retried on the next call.
                foreach (var localSalesEvent in localSalesEvents)
                {
                    //Upload salesEvent
                    var uploaded = await UploadLocalSalesEventAsync(authToken, localSalesEvent);
                    if (uploaded)
                    {
                        //Set SyncedAt and IsSync true to the salesEvent
                        await UpdateLocalSalesEventSyncInfoAsync(localSalesEvent);
                    }
                }
            }
        }

        public async Task CleanLocalSyncedSalesEventsAsync()
        {
            // Deletes only rows already marked by a successful upload.
            var sql = $"DELETE FROM LocalSalesEvent WHERE IsSynced = 1";
            await connection.ExecuteAsync(sql);
        }

        private async Task InsertSalesEventsTypesAsync(IEnumerable<SalesEventType> salesEventsTypes)
        {
            var salesEventsTypesToAdd = new List<LocalSalesEventType>();

            foreach (var type in salesEventsTypes)
            {
                // A type is added only if its ActivityTypeId is in neither the table nor the
                // pending batch. A later type with a repeated id is skipped together with all its
                // sub-types.
                var activityTypeExist = await connection.Table<LocalSalesEventType>().Where(x => x.ActivityTypeId == type.ActivityTypeId).FirstOrDefaultAsync() != null ||
                                        salesEventsTypesToAdd.Any(x => x.ActivityTypeId == type.ActivityTypeId);

                if (!activityTypeExist)
                {
                    salesEventsTypesToAdd.Add(new LocalSalesEventType()
                    {
                        ActivityTypeId = type.ActivityTypeId,
                        TypeName = type.TypeName,
                        SegmentId = type.SegmentId,
                        CustomerStatus = type.CustomerStatus,
                        Admin = type.Admin
                    });


                    // Each sub-type becomes its own row keyed by ActivityTypeId plus
                    // ActivitySubTypeId, with no segment, status or admin values, and pairs
                    // already in the batch are skipped. For example, type 3 with sub-types 1 and
                    // 2, followed by another type 3, yields the rows (3), (3,1) and (3,2).
                    if (type.SubTypes != null && type.SubTypes.Any())
                    {
                        foreach (var subType in type.SubTypes)
                        {
                            var existInBatch = salesEventsTypesToAdd.Any(x => x.ActivityTypeId == subType.ActivityTypeId
                            && x.ActivitySubTypeId == subType.ActivitySubTypeId);

                            if (!existInBatch)
                            {
                                salesEventsTypesToAdd.Add(new LocalSalesEventType()
                                {
                                    ActivityTypeId = subType.ActivityTypeId,
                                    ActivitySubTypeId = subType.ActivitySubTypeId,
                                    TypeName = subType.SubTypeName,
                                });
                            }
                        }
                    }
                }
            }

            // All new rows are written in a single InsertAllAsync call after the loop.
            await connection.InsertAllAsync(salesEventsTypesToAdd);
        }

        private async Task<bool> UploadLocalSalesEventAsync(string authToken, LocalSalesEvent localSalesEvent)
        {
            // Copies the local event into the upload model, sending FullDayEvent as
            // ExchangeAppointmentFullDayFlag.
            var salesEvent = new SalesEventForAdding
            {
                ActivityTypeId = localSalesEvent.ActivityTypeId,
                ActivitySubTypeId = localSalesEvent.ActivitySubTypeId,
                ActivityTypeDescription = localSalesEvent.ActivityTypeDescription,
                ActivitySubTypeDescription = localSalesEvent.ActivitySubTypeDescription,
                CustomerId = localSalesEvent.CustomerId,
                EventStartDate = localSalesEvent.EventStartDate,
                EventStartTime = localSalesEvent.EventStartTime,
                EventEndDate = localSalesEvent.EventEndDate,
                EventEndTime = localSalesEvent.EventEndTime,
                ExchangeAppointmentFullDayFlag = localSalesEvent.FullDayEvent,
                ExchangeAppointmentAddToOutlookFlag = localSalesEvent.ExchangeAppointmentAddToOutlookFlag,
                Comments = localSalesEvent.Comments,
                JobberPresent = localSalesEvent.JobberPresent,
                IsUkOrIreland = localSalesEvent.IsUkOrIreland,
                TravelTime = localSalesEvent.TravelTime,
                TimeOnsite = localSalesEvent.TimeOnsite,
                ShiftPattern = localSalesEvent.ShiftPattern,
            };

            // The segment, the segment item id and the local UpdatedAtUtc are passed separately to
            // the inherited save. Its bool result decides whether the event is marked synced.
            return await ExecuteSaveSalesEventAsync(authToken, salesEvent, localSalesEvent.SelectedSegment, localSalesEvent.SelectedSegmentItemId, localSalesEvent.UpdatedAtUtc);
        }

        private async Task UpdateLocalSalesEventSyncInfoAsync(LocalSalesEvent salesEvent)
        {
            // The timestamp is taken in UTC, and UpdateAsync writes the changed row back matched
            // on its primary key.
            salesEvent.SyncedAtUtc = DateTime.UtcNow;
            salesEvent.IsSynced = true;
            await connection.UpdateAsync(salesEvent);
        }
    }
}
