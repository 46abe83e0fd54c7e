/*
 * Coordinates offline data. It creates and drops the local SQLite tables and runs each sync step
 * by passing the download and save work to per-area sync services obtained from DependencyService.
 * After most steps save data, they stamp a SyncStatus row with the current UTC time. The customer
 * and contact steps read that stamp back and pass it to their downloads as the last download time.
 * When Settings.Current.IsSynced is true, those two steps first send local changes to their
 * services. All database work in this class goes through one async connection opened in the
 * constructor.
 */
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;
using SQLite;
using DravaRo.Client.Helpers;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using System;
using DravaRo.Client.Models.Responses;

namespace DravaRo.Client.Services.Sync
{
    public class OfflineDataSyncService : BaseService, IOfflineDataSyncService
    {
        private readonly ISalesStructureSyncService salesStructureSyncSvc;
        private readonly IAppResourcesSyncService appResourcesSyncSvc;
        private readonly ILookupDataSyncService lookupDataSyncSvc;
        private readonly ICustomersSyncService customerSyncSvc;
        private readonly ICustomersContactsSyncService customersContactsSyncSvc;
        private readonly ISalesEventsSyncService salesEventsSyncSvc;
        /// <summary>
        /// Shared by every method in this class, including the sync status helpers.
        /// </summary>
        private readonly SQLiteAsyncConnection connection;

        public OfflineDataSyncService()
        {
            // Each service must already be registered with DependencyService when this constructor
            // runs.
            connection = SQLiteDb.GetAsyncConnection();
            salesStructureSyncSvc = DependencyService.Get<ISalesStructureSyncService>();
            appResourcesSyncSvc = DependencyService.Get<IAppResourcesSyncService>();
            lookupDataSyncSvc = DependencyService.Get<ILookupDataSyncService>();
            customerSyncSvc = DependencyService.Get<ICustomersSyncService>();
            customersContactsSyncSvc = DependencyService.Get<ICustomersContactsSyncService>();
            salesEventsSyncSvc = DependencyService.Get<ISalesEventsSyncService>();
        }

        /*************************************
         *
         * Database handling
         * 
         * ***********************************/

        public async Task CreateOfflineSupportTablesAsync()
        {
            // All tables are created concurrently, since none depends on another. A
            // CreateTableAsync call on a table that already exists does not remove its rows.
            await Task.WhenAll(new List<Task<CreateTableResult>>()
            {
                connection.CreateTableAsync<LocalCustomer>(),
                connection.CreateTableAsync<LocalCustomerExtendedDataComponent>(),
                connection.CreateTableAsync<LocalCustomerExtendedDataValue>(),
                connection.CreateTableAsync<LocalCustomerContact>(),                
                connection.CreateTableAsync<LocalSalesEvent>(),
                connection.CreateTableAsync<LocalSalesEventType>(),
                connection.CreateTableAsync<LocalAction>(),
				connection.CreateTableAsync<LocalSegment>(),
                connection.CreateTableAsync<LocalSalesEventAssignee>(),
				connection.CreateTableAsync<LocalCustomerSalesEvent>(),
                connection.CreateTableAsync<SyncStatus>()
            });
        }

        public async Task DeleteOfflineSupportTablesAsync()
        {
            // Drop offline support tables
            await Task.WhenAll(new List<Task<int>>()
            {
                // Customer related tables
                connection.DropTableAsync<LocalCustomer>(),
                connection.DropTableAsync<LocalCustomerContact>(),
                connection.DropTableAsync<LocalCustomerExtendedDataComponent>(),
                connection.DropTableAsync<LocalCustomerExtendedDataValue>(),
                connection.DropTableAsync<LocalCustomerSalesEventAssignee>(),
                connection.DropTableAsync<LocalSalesEvent>(),
                connection.DropTableAsync<LocalSalesEventAssignee>(),
                connection.DropTableAsync<LocalSalesEventType>(),
                connection.DropTableAsync<LocalAction>(),
				connection.DropTableAsync<LocalSegment>(),
				connection.DropTableAsync<LocalCustomerSalesEvent>(),
                // Sync status table
                connection.DropTableAsync<SyncStatus>()
            });
        }

        /// <summary>
        /// Offline tables are dropped first, then the lookup, resource and sales structure tables
        /// as a second concurrent batch. CreateOfflineSupportTablesAsync does not recreate that
        /// second group.
        /// </summary>
        public async Task DeleteAllTablesAsync()
        {
            // Drop offline support tables
            await DeleteOfflineSupportTablesAsync();

            // Drop lookup data tables
            await Task.WhenAll(new List<Task<int>>()
            {
                connection.DropTableAsync<LocalAppResource>(),
                connection.DropTableAsync<LookupData>(),
                connection.DropTableAsync<SalesStructureItem>()
            });
        }

        /// <summary>
        /// Dropping and recreating the table empties it, so GetSyncStatusAsync then returns null
        /// for every item type. Later customer and contact downloads receive null as their last
        /// download time.
        /// </summary>
        public async Task ResetSyncStatusAsync()
        {
            await connection.DropTableAsync<SyncStatus>();
            await connection.CreateTableAsync<SyncStatus>();
        }

        /*************************************
         *
         * Sales structure
         * 
         * ***********************************/

        public async Task SyncSalesStructureAsync(string authToken)
        {
            // A null response skips both the save and the status stamp, and the existing local
            // structure is kept.
            var salesStructure = await salesStructureSyncSvc.DownloadSalesStructureAsync(authToken);
            if (salesStructure != null)
            {
                await salesStructureSyncSvc.SaveSalesStructureAsync(salesStructure);
                await UpdateSyncStatusAsync(SyncableItemType.SalesStructure);
            }
        }

        /*************************************
         *
         * App resources
         * 
         * ***********************************/

        public async Task SyncAppResourcesAsync(string authToken)
        {
            var appResources = await appResourcesSyncSvc.DownloadAppResourcesAsync(authToken);
            // An empty list leaves the stored resources and their sync stamp unchanged.
            if (appResources.Any())
            {
                await appResourcesSyncSvc.SaveAppResourcesAsync(appResources);
                await UpdateSyncStatusAsync(SyncableItemType.AppResources);
            }
        }

        /*************************************
         *
         * Lookup data
         * 
         * ***********************************/

        public async Task SyncLookupDataAsync(string authToken)
        {
            // Unlike the other steps, this one saves without checking for empty data and always
            // stamps the status. Customer status types are fetched as a separate call after the
            // save.
            var lookupData = await lookupDataSyncSvc.DownloadAllAsync(authToken);
            await lookupDataSyncSvc.SaveLookupDataAsync(lookupData);
            await lookupDataSyncSvc.SyncCustomerStatusTypesAsync(authToken);
            await UpdateSyncStatusAsync(SyncableItemType.LookupData);
        }

        /*************************************
         *
         * Customers
         * 
         * ***********************************/

        public async Task SyncCustomersAsync(string authToken, int selectedSegmentId, int selectedTerritoryId)
        {
            // Read before the push and the download, so it holds the time of the last successful
            // customer save, not a time from this run.
            var lastDownloadDateTime = await GetSyncStatusAsync(SyncableItemType.Customers);

            // Sync local changes
            if (Helpers.Settings.Current.IsSynced)
                await customerSyncSvc.PushCustomersChangesAsync(authToken);            

            // Filtered by the selected segment and territory and by the stamp read above.
            var customers = await customerSyncSvc.DownloadCustomersAsync(authToken, selectedSegmentId, selectedTerritoryId, lastDownloadDateTime);
            // When no customers are returned, extended data is not fetched and the stamp does not
            // move, so the next run asks again from the same time.
            if (customers.Any())
            {
                // Uses the same segment, territory and time filter as the customer download, so
                // both sets cover the same window.
                var customersExtendedData = await customerSyncSvc.DownloadCustomersExtendedDataAsync(authToken, selectedSegmentId, selectedTerritoryId, lastDownloadDateTime);

                // Save downloaded customers           
                await customerSyncSvc.SaveCustomersAsync(customers);
                // Segment links are saved from the same customer list that was just saved.
                await customerSyncSvc.SaveCustomersSegmentsAsync(customers);
                await customerSyncSvc.SaveCustomersExtendedDataAsync(customersExtendedData);
                // The stamp is written only after all three saves. If any earlier step throws, the
                // old stamp stays and the next run requests the same window again.
                await UpdateSyncStatusAsync(SyncableItemType.Customers);
            }
        }

        public async Task<IEnumerable<LocalCustomer>> GetSyncedCustomersAsync()
        {
            // Returns every stored customer row without filtering.
            return await connection.Table<LocalCustomer>().ToListAsync();
        }

        /*************************************
         *
         * Contacts
         * 
         * ***********************************/

        public async Task SyncCustomersContactsAsync(string authToken, int selectedSegmentId, int selectedTerritoryId)
        {
            // Here local contact changes are sent before the timestamp is read, the reverse of the
            // order used in SyncCustomersAsync.
            if (Helpers.Settings.Current.IsSynced)
                await customersContactsSyncSvc.SyncLocalCustomersContactsAsync(authToken);

            var lastDownloadDateTime = await GetSyncStatusAsync(SyncableItemType.CustomersContacts);
            // Filtered by segment, territory and the last contact stamp; a null stamp is passed
            // through unchanged.
            var customersContacts = await customersContactsSyncSvc.DownloadCustomerContactsAsync(authToken, selectedSegmentId, selectedTerritoryId, lastDownloadDateTime);
            if (customersContacts.Any())
            {
                await customersContactsSyncSvc.SaveCustomerContactsAsync(customersContacts);
                await UpdateSyncStatusAsync(SyncableItemType.CustomersContacts);
            }
        }

		/*************************************
         *
         * Sales events
         * 
         * ***********************************/

		public async Task SyncSalesEventsTypesAsync(string authToken, int selectedSegmentId, int selectedTerritoryId)
        {
            // Types are fetched by segment only, while assignees are fetched by segment and
            // territory. Both downloads finish before the check below.
            var salesEventsTypes = await salesEventsSyncSvc.DownloadSalesEventsTypesAsync(authToken, selectedSegmentId);
            var salesEventsAssignees = await salesEventsSyncSvc.DownloadSalesEventsAssigneesAsync(authToken, selectedSegmentId, selectedTerritoryId);

            // Assignees are saved only when types were returned. This step never writes a
            // SyncStatus row.
            if (salesEventsTypes.Any())
            {
                await salesEventsSyncSvc.SaveSalesEventTypesAsync(salesEventsTypes);
                await salesEventsSyncSvc.SaveSalesEventsAssigneesAsync(salesEventsAssignees);
            }
        }

        public async Task SyncSalesEventsAsync(string authToken)
        {
            // The stamp is written straight after the local sync, before cleanup runs.
            await salesEventsSyncSvc.SyncLocalSalesEventsAsync(authToken);
            await UpdateSyncStatusAsync(SyncableItemType.SalesEvents);

            try
            {
                // Any exception from cleanup is discarded, so the method still completes and the
                // SalesEvents stamp stays in place.
                await salesEventsSyncSvc.CleanLocalSyncedSalesEventsAsync();
            }
            catch (Exception )
            {
            }

        }

        /*************************************
         *
         * Shared methods for sync status
         * 
         * ***********************************/
        private async Task UpdateSyncStatusAsync(SyncableItemType type)
        {
            // Ensures the table exists, because ResetSyncStatusAsync or the delete methods may
            // have dropped it.
            await connection.CreateTableAsync<SyncStatus>();
            // One row per item type is expected; if several exist, only the first one found is
            // updated.
            var status = await connection.Table<SyncStatus>().Where(x => x.SyncableItemType == type).FirstOrDefaultAsync();
            if (status == null)
            {
                status = new SyncStatus { LastSyncAtUtc = DateTime.UtcNow, SyncableItemType = type };
                await connection.InsertAsync(status);
            }
            else
            {
                status.LastSyncAtUtc = DateTime.UtcNow;
                await connection.UpdateAsync(status);
            }
        }

        private async Task<DateTime?> GetSyncStatusAsync(SyncableItemType type)
        {
            // Also creates the table if needed, so a missing table reads as "never synced" instead
            // of failing.
            await connection.CreateTableAsync<SyncStatus>();
            var status = await connection.Table<SyncStatus>().Where(x => x.SyncableItemType == type).FirstOrDefaultAsync();
            // Null when no row exists for the type.
            return status?.LastSyncAtUtc;
        }
    }
}
