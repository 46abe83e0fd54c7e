/*
 * Downloads the sales structure from the API and rebuilds the local SalesStructureItem table from
 * it. Saving runs on a blocking SQLite connection and is wrapped in a retry that repeats the whole
 * rebuild when a SQLiteException is thrown. Each rebuild drops and recreates the table, then
 * inserts segments, zones, regions and territories in that order, each tagged with its item type.
 */
using System.Net.Http;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Responses;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Collections.Generic;
using DravaRo.Client.Models.Local;
using SQLite;
using System;
using DravaRo.Client.Helpers;
using DravaRo.Client.Persistance;

namespace DravaRo.Client.Services.Sync
{
    public class SalesStructureSyncService : BaseService, ISalesStructureSyncService
    {
        private readonly SQLiteConnection connection;

        public SalesStructureSyncService()
        {
            connection = SQLiteDb.GetConnection();
        }

        /*************************************
         *
         * Download
         * 
         * ***********************************/

        public async Task<SalesStructureDataResponse> DownloadSalesStructureAsync(string authToken)
        {
            // ApiEndpoint comes from BaseService.
            var requestUri = $"{ApiEndpoint}/API/LookUpData/GetSalesStructureData";
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(requestUri, UriKind.Absolute));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return await SendAuthenticatedRequestAsync<SalesStructureDataResponse>(request, authToken, null);
        }

        /*************************************
         *
         * Save
         * 
         * ***********************************/

        public async Task SaveSalesStructureAsync(SalesStructureDataResponse salesStructure)
        {
            int numberOfRetries = 3;
            TimeSpan waitTimeBetweenRetry = TimeSpan.FromSeconds(2);
            await RetryHelperAsync.RetryOnExceptionAsync<SQLiteException>(numberOfRetries, waitTimeBetweenRetry, async () => {
                // The lambda contains no await, so ExecuteSaveSalesStructure runs synchronously on
                // the calling thread during each attempt.
                ExecuteSaveSalesStructure(salesStructure);
            });
        }

        private void ExecuteSaveSalesStructure(SalesStructureDataResponse salesStructure)
        {
            // Drop tables
            connection.DropTable<SalesStructureItem>();
            // Because the table is dropped first, a retried attempt starts from an empty table and
            // does not duplicate rows from a failed attempt.
            connection.CreateTable<SalesStructureItem>();

            // Save data               
            SaveSalesStructureItems(SalesStructureItemType.Segment, salesStructure.SegmentList);
            SaveSalesStructureItems(SalesStructureItemType.Zone, salesStructure.ZoneList);
            SaveSalesStructureItems(SalesStructureItemType.Region, salesStructure.RegionList);
            SaveSalesStructureItems(SalesStructureItemType.Territory, salesStructure.TerritoryList);
        }

        /// <summary>
        /// Every dictionary needs "ID" and "Name" keys, with an integer ID. A missing key throws
        /// KeyNotFoundException and a non-numeric ID throws FormatException; neither is a
        /// SQLiteException, so neither is retried. Example:
        /// {"ID":"12","Name":"North","ParentSalesStructureId":"3"} gives ItemId 12, Name North and
        /// parent 3.
        /// </summary>
        private void SaveSalesStructureItems(SalesStructureItemType itemsType, List<Dictionary<string, string>> items)
        {
            var salesStructureItems = new List<SalesStructureItem>();

            foreach (var data in items)
            {
                var salesStructureItem = new SalesStructureItem(itemsType)
                {
                    ItemId = int.Parse(data["ID"]),
                    Name = data["Name"]
                };

                // The parent id is optional. When the key is absent, the item keeps whatever
                // default SalesStructureItem gives it.
                if (data.ContainsKey("ParentSalesStructureId"))
                    salesStructureItem.ParentSalesStructureId = int.Parse(data["ParentSalesStructureId"]);

                salesStructureItems.Add(salesStructureItem);
            }

            // The true argument runs the insert in one transaction, so each list commits as a
            // whole. Lists saved before a failure stay committed.
            connection.InsertAll(salesStructureItems, true);
        }
    }
}
