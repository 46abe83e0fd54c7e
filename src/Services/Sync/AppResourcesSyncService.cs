/*
 * Downloads string resources from the server and replaces the matching rows in the local SQLite
 * table. Each server entry is a dictionary read through its ResourceKey and ResourceValue entries.
 * Keys present in the download are first deleted in batches, and then the new rows are inserted.
 * Local keys absent from the download keep their old rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;
using DravaRo.Client.Services.Sync;
using SQLite;

namespace DravaRo.Client.Services.Sync
{
    public class AppResourcesSyncService : BaseService, IAppResourcesSyncService
    {
        private readonly SQLiteAsyncConnection connection;

        public AppResourcesSyncService()
        {
            connection = SQLiteDb.GetAsyncConnection();
        }

        public async Task<List<Dictionary<string, string>>> DownloadAppResourcesAsync(string authToken)
        {
            var url = ApiEndpoint + "/API/LookUpData/GetLocalAppStringResources";
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url));
            return await SendAuthenticatedRequestAsync(request, authToken, new List<Dictionary<string, string>>());
        }

        /// <summary>
        /// Creating the table first gives the delete a table to run against on first use. An entry
        /// missing either key makes the dictionary indexer throw before anything is deleted or
        /// inserted.
        /// </summary>
        public async Task SaveAppResourcesAsync(List<Dictionary<string, string>> appResources)
        {
            await connection.CreateTableAsync<LocalAppResource>();

            var resourceKeys = new List<string>();
            var resourcesToInsert = new List<LocalAppResource>();
            foreach (var resource in appResources)
            {
                resourceKeys.Add(resource["ResourceKey"]);
                resourcesToInsert.Add(new LocalAppResource()
                {
                    ResourceKey = resource["ResourceKey"],
                    ResourceValue = resource["ResourceValue"]
                });
            }

            await BatchDeleteAppResourcesAsync(resourceKeys);

            await connection.InsertAllAsync(resourcesToInsert);
        }

        private async Task BatchDeleteAppResourcesAsync(IList<string> resourceKeys)
        {
            const int MaxBatchSize = 50;
            // This is the batch count. For example, 120 keys give (120 + 50) / 50 = 3 batches of
            // 50, 50 and 20 keys.
            var numberOfDeletingBatches = (resourceKeys.Count + MaxBatchSize) / MaxBatchSize;

            foreach (var iteration in Enumerable.Range(0, numberOfDeletingBatches))
            {
                var batchKeys =
                    resourceKeys.Skip(iteration * MaxBatchSize).
                    Take(MaxBatchSize).ToList();

                // Builds one numbered placeholder per key, for example IN(@0, @1, @2) for three
                // keys. The keys array passed to ExecuteAsync supplies their values in the same
                // order, so key text never becomes part of the SQL string.
                var sql = $"DELETE FROM LocalAppResource WHERE ResourceKey IN(";
                for (int i = 0; i < batchKeys.Count; i++)
                {
                    sql += $"@{i}";
                    if (i != batchKeys.Count - 1)
                    {
                        sql += ", ";
                    }
                }
                sql += ")";

                await connection.ExecuteAsync(sql, batchKeys.ToArray());
            }
        }
    }
}
