/*
 * Downloads customer records and customer extended data from the web API with authenticated GET
 * requests, stores them in local SQLite tables, and sends locally edited technician counts and
 * annual shop sales back. Each download method builds a query string from segment, territory and
 * an optional modified-since date, then hands the request to SendAuthenticatedRequestAsync from
 * BaseService. The save methods replace rows: customers are matched by CtsId, segments, actions
 * and sales events are wiped and reloaded, and extended values are matched by customer and
 * component. Pending-change flags on LocalCustomer tie both directions together: a customer save
 * never deletes rows with a flag set, and PushCustomersChangesAsync sends those rows and then
 * clears the flags.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Models.Responses;
using DravaRo.Client.Persistance;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;

using Action = DravaRo.Client.Models.Responses.Action;

namespace DravaRo.Client.Services.Sync
{
    public class CustomerSyncService : BaseService, ICustomersSyncService
    {
		/// <summary>
		/// Single async SQLite connection obtained in the constructor and used by every read,
		/// delete and insert in this class.
		/// </summary>
		readonly SQLite.SQLiteAsyncConnection connection;

        public CustomerSyncService()
        {
			connection = SQLiteDb.GetAsyncConnection();
        }

        public async Task<IEnumerable<CustomerDetailsForVPMobile>> DownloadCustomersAsync(
            string authToken, int selectedSegmentId, int selectedTerritoryId, DateTime? lastDownloadDateTime)
        {
            // The query string is built by hand, so the trailing '?' and '&' separators must stay
            // in step with the parameters appended after them.
            var endpoint = ApiEndpoint + "/API/Customers/GetCustomerDetailsForVPMobile?";

            // Since GetCustomerDetailsForVPMobile is so slow, always include SelectedSegmentID and SelectedTerritoryID.
            endpoint += $"SelectedSegmentID={selectedSegmentId}&";
            endpoint += $"SelectedTerritoryID={selectedTerritoryId}";

            if (lastDownloadDateTime != null)
            {
                // Only the date part is sent, formatted with the invariant culture as four-digit
                // year, two-digit month and two-digit day separated by slashes, so device regional
                // settings cannot change it; without a last download time no ModifiedDate
                // parameter is sent.
                endpoint += $"&ModifiedDate={lastDownloadDateTime.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}";
            }

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpoint, UriKind.Absolute));

            return await SendAuthenticatedRequestAsync<IEnumerable<CustomerDetailsForVPMobile>>(
                request, authToken, Enumerable.Empty<CustomerDetailsForVPMobile>());
        }

        public async Task<CustomerExtendedDataResponse> DownloadCustomersExtendedDataAsync(
            string authToken, int selectedSegmentId, int selectedTerritoryId, DateTime? lastDownloadDateTime)
        {
            var endpoint = ApiEndpoint + "/API/Customers/GetCustomerExtendedDataForVPMobile?";

            // Since GetCustomerExtendedDataForVPMobile is so slow, always include SelectedSegmentId and SelectedTerritoryId
            endpoint += $"SelectedSegmentId={selectedSegmentId}&";
            endpoint += $"SelectedTerritoryId={selectedTerritoryId}";

            if (lastDownloadDateTime != null)
            {
                endpoint += $"&ModifiedDate={lastDownloadDateTime.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}";
            }

            // Declared outside the try so the finally block can dispose the request even when
            // sending throws; the exception still reaches the caller.
            CustomerExtendedDataResponse customerExtendedDataResponse = null;
            HttpRequestMessage request = null;

            try 
            {
                request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpoint, UriKind.Absolute));

                customerExtendedDataResponse = await SendAuthenticatedRequestAsync<CustomerExtendedDataResponse>(
                    request, authToken, new CustomerExtendedDataResponse());
            }
            finally
            {
                request?.Dispose();
            }
                              
            return customerExtendedDataResponse;
        }

        public async Task SaveCustomersAsync(IEnumerable<CustomerDetailsForVPMobile> customers)
        {
            // An empty download returns here without deleting any stored customer.
            if (!customers.Any()) return;

            // Maps each downloaded record to a LocalCustomer keyed by CtsId; the pending flags
            // start false and the timestamps at DateTime.MinValue, so a freshly downloaded row is
            // not selected by PushCustomersChangesAsync.
            var localCustomers = customers.Select(x => new LocalCustomer
            {
                CtsId = x.Id,
                CustomerFirstName = x.CustomerFirstName,
                Address = x.Address,
                City = x.City,
                State = x.State,
                Zip = x.Zip,
                ZipExt = x.ZipExt,
                CustomerTypeName = x.CustomerTypeName,
                CustomerTypeId = x.CustomerTypeId,
                CustomerCountry = x.CustomerCountry,
                Status = x.Status,
                StatusId = x.StatusId,
                ApprovedCollisionTarget = x.ApprovedCollisionTarget,
                ApprovedCommercialTarget = x.ApprovedCommercialTarget,
                UnapprovedCollisionTarget = x.UnapprovedCollisionTarget,
                UnapprovedCommercialTarget = x.UnapprovedCommercialTarget,
                Distributors = x.Distributors,
                PaintLines = x.PaintLines,
                AppType = x.AppType,
                NumberOfTechsHasPendingChanges = false, // Initialized to false to be updated later.
                NumberOfTechsUpdatedAtUtc = DateTime.MinValue, // Initialized to MinValue to be updated later.
                NumberOfTechsPushedAtUtc = DateTime.MinValue, // Initialized to MinValue to be updated later.
                AnnualShopSalesHasPendingChanges = false, // Initialized to false to be updated later.
                AnnualShopSalesUpdatedAtUtc = DateTime.MinValue, // Initialized to MinValue to be updated later.
                AnnualShopSalesPushedAtUtc = DateTime.MinValue, // Initialized to MinValue to be updated later.
                Latitude = x.Latitude,
                Longitude = x.Longitude,
                Target = x.Target
            });
            var ctsIds = localCustomers.Select(x => x.CtsId).ToList();

            // The delete must finish before the insert; it removes only stored rows with these
            // CtsIds and no pending changes, so local edits still waiting to be pushed are not
            // deleted.
            await BatchDeleteCustomersAsync(ctsIds);
            await connection.InsertAllAsync(localCustomers);
        }

        public async Task SaveCustomersSegmentsAsync(IEnumerable<CustomerDetailsForVPMobile> customers)
        {
            if (!customers.Any()) return;

            List<LocalSegment> localSegments = new List<LocalSegment>();
            List<LocalAction> localActions = new List<LocalAction>();
            List<LocalCustomerSalesEvent> localCustomerSalesEvents = new List<LocalCustomerSalesEvent>();

            // All three tables are cleared for every customer, not only those in this download,
            // before any new row is built; if building later throws, for example int.Parse on a
            // non-numeric ID, the tables stay empty.
            await connection.ExecuteAsync("DELETE FROM LocalSegment;");
            await connection.ExecuteAsync("DELETE FROM LocalAction;");
            await connection.ExecuteAsync("DELETE FROM LocalCustomerSalesEvent;");

            foreach (var customer in customers)
            {
                // Segments and actions are flattened into rows that carry the owning customer's
                // Id; Selected is copied as received.
                var customerSegments = customer.Segments.Select(x => new LocalSegment
                    {
                        CustomerID = customer.Id,
                        SegmentID = int.Parse(x.ID),
                        SegmentName = x.Name,
                        Selected = x.Selected
                    });
                localSegments.AddRange(customerSegments);

                var customerActions = customer.Actions.Select(x => new LocalAction
                    {
                        CustomerID = customer.Id,
                        ActionID = int.Parse(x.ID),
                        ActionName = x.Name,
                        Selected = x.Selected
                    });
                localActions.AddRange(customerActions);

                foreach (var s in customer.SalesEvents)
                {                
                    DateTime completedDate = DateTime.Today;

                    try
                    {
                        // TryParse writes its out value even when parsing fails, so an unparseable
                        // CompletedDate gives DateTime.MinValue rather than today.
                        DateTime.TryParse(s.CompletedDate, out completedDate);
                    }
                    catch (Exception ex)
                    {
                        // An exception here is reported to App Center and only this sales event is
                        // skipped; the remaining events are still saved.
                        Crashes.TrackError(ex);
                        continue;
                    }                 

                    // JobberPresent and the Outlook flag are true only for the exact string
                    // "True"; any other casing or value, including null, gives false.
                    var customerSalesEvent = new LocalCustomerSalesEvent
                        { 
                            ActivityTypeId = (int)s.ActivityId, 
                            ActivityTypeDescription = s.ActivityTypeName, 
                            Comments = s.Comments, 
                            JobberPresent = s.JobberPresent == "True",
                            EventEndDate = completedDate, 
                            CustomerId = customer.Id,
                            CreatedBy = s.CreatedBy,
                            EventStatus = s.EventStatus,
                            EventStatusDescription = s.EventStatusDescription,
                            ExchangeAppointmentAddToOutlookFlag = s.OutlookSentFlag == "True" 
                        };

                    localCustomerSalesEvents.Add(customerSalesEvent);
                }
            }

            // Rows are collected across all customers and written after the loop in three bulk
            // inserts, one per table.
            await connection.InsertAllAsync(localSegments);
            await connection.InsertAllAsync(localActions);
            await connection.InsertAllAsync(localCustomerSalesEvents);
        }

        public async Task SaveCustomersExtendedDataAsync(CustomerExtendedDataResponse extendedDataResponse)
        {
            // Returns early when there are no values, even if components were sent, so components
            // are stored only together with values.
            if (!extendedDataResponse.CustomerExtendedDataValue.Any()) return;

            var componentsToAdd = extendedDataResponse.CustExtendedDataComponent.Select(x => 
                new LocalCustomerExtendedDataComponent
                {
                    ComponentId = x.ComponentId,
                    ComponentName = x.ComponentName
                }).ToList();
                
            // Components are added before values and never removed or renamed here; only
            // ComponentIds not already in the table are inserted.
            await InsertCustomerExtendedDataComponentsThatDontExistAsync(componentsToAdd);

            var valuesToAdd = extendedDataResponse.CustomerExtendedDataValue.Select(x =>
                new LocalCustomerExtendedDataValue
                {
                    CustomerId = x.CustomerId,
                    ComponentId = x.ComponentId,
                    VisibleForCustomer = x.VisibleForCustomer,
                    Value = x.Value,
                    ModifiedFlag = x.ModifiedFlag
                }).ToList();

            // Store the new attribute as it comes from CSI.
			await connection.CreateTableAsync<LocalCustomerExtendedDataValue>();

            // The table is created first so it exists before being read; existing rows are deleted
            // by customer and component pair so the insert replaces each value instead of adding a
            // second one.
            await BatchDeleteExistingCustomerExtendedDataValuesAsync(valuesToAdd);
            await connection.InsertAllAsync(valuesToAdd);
        }

        public async Task PushCustomersChangesAsync(string authToken)
        {
            // Selects every stored customer with either flag set; the filter runs in SQLite.
            var customersWithPendingChanges = await connection.Table<LocalCustomer>()
                .Where(x => x.NumberOfTechsHasPendingChanges || x.AnnualShopSalesHasPendingChanges).ToListAsync();

            if (customersWithPendingChanges.Any())
            {
                // Customers are pushed one at a time; a failed push leaves its flags set, so the
                // next call sends it again.
                foreach (var customer in customersWithPendingChanges)
                {
                    var pushedOk = await PushCustomerAsync(authToken, customer);

                    if (pushedOk)
                    {
                        // Flags and pushed timestamps are updated only after a successful
                        // response.
                        await UpdateCustomerSyncInfoAsync(customer);
                    }
                }
            }
        }

        async Task<bool> PushCustomerAsync(string authToken, LocalCustomer customer)
        {
            var endpoint = ApiEndpoint + "/API/Customers/SaveCustomerExtendedDataVPMobile";

            // The form body always carries CustomerId and only the fields whose flags are set; for
            // example, a customer with CtsId 42 and only a technician change sends CustomerId=42
            // and NumberOfTechnicians.
            var customerChangesDictionary = new Dictionary<string, string> { { "CustomerId", customer.CtsId.ToString() } };

            if (customer.NumberOfTechsHasPendingChanges)
            {
                customerChangesDictionary.Add("NumberOfTechnicians", customer.NumberOfTechnicians.ToString());
            }
            if (customer.AnnualShopSalesHasPendingChanges)
            {
                customerChangesDictionary.Add("ShopValue", customer.AnnualShopSales.ToString());
            }

            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(endpoint, UriKind.Absolute));
            request.Content = new FormUrlEncodedContent(customerChangesDictionary.ToList());

            // Set inside the response callback from the status code; stays false if the callback
            // never runs.
            var savedOk = false;
            
            await SendAuthenticatedRequestAsync(
                request, authToken, async (response) => savedOk = response.IsSuccessStatusCode, 
                new CancellationTokenSource().Token);

            return savedOk;
        }

        /// <summary>
        /// Changes the customer object loaded by PushCustomersChangesAsync and writes it back,
        /// stamping only the fields whose flag was set.
        /// </summary>
        async Task UpdateCustomerSyncInfoAsync(LocalCustomer customer)
        {
            // Make sure to persist the "pushed at" dates and remove the pending changes flags.
            if (customer.NumberOfTechsHasPendingChanges)
            {
                customer.NumberOfTechsPushedAtUtc = DateTime.UtcNow;
                customer.NumberOfTechsHasPendingChanges = false;
            }
            if(customer.AnnualShopSalesHasPendingChanges)
            {
                customer.AnnualShopSalesPushedAtUtc = DateTime.UtcNow;
                customer.AnnualShopSalesHasPendingChanges = false;
            }

            await connection.UpdateAsync(customer);
        }

        async Task BatchDeleteCustomersAsync(IList<int> customersCtsIds)
        {
            // Loads every customer without pending changes and filters by CtsId in memory; each
            // membership test scans the id list, so cost grows with stored rows times downloaded
            // ids.
            var localCustomersWithNoPendingChanges = await connection.Table<LocalCustomer>()
                .Where(x => !x.NumberOfTechsHasPendingChanges && !x.AnnualShopSalesHasPendingChanges)
                .ToListAsync();

            var customersToDelete = localCustomersWithNoPendingChanges.Where(x => customersCtsIds.Any(id => id == x.CtsId)).ToList();

            var deleteCustomerTasks = new List<Task>();
            foreach (var customer in customersToDelete)
            {
                // Deletes are started together and awaited as a group; a failure surfaces from
                // Task.WhenAll.
                deleteCustomerTasks.Add(connection.DeleteAsync(customer));
            }

            await Task.WhenAll(deleteCustomerTasks);
        }

        async Task InsertCustomerExtendedDataComponentsThatDontExistAsync(IEnumerable<LocalCustomerExtendedDataComponent> componentsToAdd)
        {
            // Creates the table if missing so the read below also works on a first sync.
            await connection.CreateTableAsync<LocalCustomerExtendedDataComponent>();
            var existingComponents = await connection.Table<LocalCustomerExtendedDataComponent>().ToListAsync();

            var newComponentsToAdd = new List<LocalCustomerExtendedDataComponent>();

            foreach (var component in componentsToAdd)
            {
                // Incoming components are compared only with stored ones, so two entries with the
                // same ComponentId in one download would both be inserted.
                var componentAlreadyStored = existingComponents.Any(x => x.ComponentId == component.ComponentId);

                if (!componentAlreadyStored)
                {
                    newComponentsToAdd.Add(component);
                }
            }

            if (newComponentsToAdd.Any())
            {
                await connection.InsertAllAsync(newComponentsToAdd);
            }
        }

        async Task BatchDeleteExistingCustomerExtendedDataValuesAsync(IEnumerable<LocalCustomerExtendedDataValue> newValues)
        {
            // Reads the whole table and matches in memory on CustomerId and ComponentId together;
            // a value for the same component but another customer is kept.
            var allValues = await connection.Table<LocalCustomerExtendedDataValue>().ToListAsync();

            var valuesToDelete = allValues.Where(existingValue => 
                newValues.Any(newValue =>
                    newValue.CustomerId == existingValue.CustomerId && 
                    newValue.ComponentId == existingValue.ComponentId)).ToList();

            if (valuesToDelete.Any())
            {
                var deleteValueTasks = new List<Task>();
                foreach (var value in valuesToDelete)
                {
                    deleteValueTasks.Add(connection.DeleteAsync(value));
                }
                await Task.WhenAll(deleteValueTasks);
            }
        }
    }
}
