/*
 * Downloads lookup lists (states, customer types, collision and commercial shop types, customer
 * status types) from the web API and rebuilds their local SQLite tables. Four of the lists share
 * DownloadLookupDataAsync, which tags each result with a LookupDataType so SaveLookupDataAsync can
 * store them all in one LookupData table. Status types go to their own StatusType table through
 * SyncCustomerStatusTypesAsync. Both save paths drop and recreate their table before inserting, so
 * each sync replaces earlier data.
 */
using Newtonsoft.Json;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Models.Responses;
using DravaRo.Client.Persistance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DravaRo.Client.Services.Sync
{
	public class LookupDataSyncService : BaseService, ILookupDataSyncService
	{
		/// <summary>
		/// Async SQLite connection obtained in the constructor and used by both save paths.
		/// </summary>
		readonly SQLite.SQLiteAsyncConnection connection;

		public LookupDataSyncService()
		{
			connection = SQLiteDb.GetAsyncConnection();
		}

        public async Task<LookupDataResponse> DownloadStatesAsync(string authToken)
        {
            var endpoint = ApiEndpoint + "/API/LookUpData/GetStates";

            return await DownloadLookupDataAsync(LookupDataType.State, authToken, endpoint);
        }

        public async Task<LookupDataResponse> DownloadCustomerTypesAsync(string authToken)
        {
            var endpoint = ApiEndpoint + "/API/LookUpData/GetCustomerTypes";

            return await DownloadLookupDataAsync(LookupDataType.CustomerType, authToken, endpoint);
        }

        public async Task<List<StatusType>> DownloadCustomerStatusTypesAsync(string authToken)
        {
            var endpoint = ApiEndpoint + "/API/LookUpData/GetCustomerStatus";
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpoint, UriKind.Absolute));

            return await SendAuthenticatedRequestAsync<List<StatusType>>(request, authToken, new List<StatusType>());
        }

        public async Task<LookupDataResponse> DownloadCollisionShopTypesAsync(string authToken)
        {
            var endpoint = ApiEndpoint + "/API/LookUpData/GetShopTypes?SegmentId=1";

            return await DownloadLookupDataAsync(LookupDataType.CollisionShopType, authToken, endpoint);
        }

        public async Task<LookupDataResponse> DownloadCommercialShopTypesAsync(string authToken)
        {
            var endpoint = ApiEndpoint + "/API/LookUpData/GetShopTypes?SegmentId=2";

            return await DownloadLookupDataAsync(LookupDataType.CommercialShopType, authToken, endpoint);
        }

        public async Task SyncCustomerStatusTypesAsync(string authToken)
        {
            var data = await DownloadCustomerStatusTypesAsync(authToken);

            // The download is awaited before the drop, so an exception from it leaves the stored
            // rows unchanged; drop and recreate then discard all previous rows before the insert.
            await connection.DropTableAsync<StatusType>();
            await connection.CreateTableAsync<StatusType>();
            await connection.InsertAllAsync(data);
        }

        public async Task<IEnumerable<LookupDataResponse>> DownloadAllAsync(string authToken)
        {
            // All four requests are started before any is awaited, so they run concurrently;
            // Task.WhenAll returns results in this list order and throws if any task faults.
            var tasks = new List<Task<LookupDataResponse>>
            {
                DownloadStatesAsync(authToken),
                DownloadCustomerTypesAsync(authToken),
                DownloadCollisionShopTypesAsync(authToken),
                DownloadCommercialShopTypesAsync(authToken)
            };
			return await Task.WhenAll(tasks);
        }

        public async Task SaveLookupDataAsync(IEnumerable<LookupDataResponse> lookupDataResponses)
        {
			// The table is dropped before the responses are examined, so if no response has data
			// the table ends up empty.
			await connection.DropTableAsync<LookupData>();
			await connection.CreateTableAsync<LookupData>();

            var lookupDataToSave = new List<LookupData>();
			// Responses with null Data are skipped and the others are still saved.
			var successfulResponses = lookupDataResponses.Where(x => x.Data != null);
			foreach (var response in successfulResponses)
			{
				foreach (var dataItem in response.Data)
				{
					// Each item needs "ID" and "Name" keys, as a missing key makes the dictionary
					// indexer throw KeyNotFoundException; the row keeps its response's type so one
					// table can hold every list.
					lookupDataToSave.Add(new LookupData(response.Type)
					{
						ItemId = dataItem["ID"],
						Name = dataItem["Name"]
					});
				}
			}

            if (lookupDataToSave.Any())
            {
                // An SQLiteException during insert reaches the caller, so a table left empty is
                // not recorded as synced.
                try
                {
				    await connection.InsertAllAsync(lookupDataToSave);
                }
                catch (SQLite.SQLiteException)
                {
                    throw;
                }
            }
        }

        async Task<LookupDataResponse> DownloadLookupDataAsync(LookupDataType type, string authToken, string endpoint)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpoint, UriKind.Absolute));

            // Wraps the parsed list with the type passed in, which is how SaveLookupDataAsync
            // tells the lists apart.
            return new LookupDataResponse(type)
            {
                Data = await SendAuthenticatedRequestAsync<List<Dictionary<string, string>>>(request, authToken, new List<Dictionary<string, string>>())
            };
        }
	}
}
