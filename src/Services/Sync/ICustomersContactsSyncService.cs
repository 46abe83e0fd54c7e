/*
 * Downloads contacts for a segment and territory, optionally since a last download time, saves
 * them locally, and pushes locally made contact changes with the auth token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DravaRo.Client.Models;

namespace DravaRo.Client.Services.Sync
{
    public interface ICustomersContactsSyncService
    {
        Task<IEnumerable<CustomerContact>> DownloadCustomerContactsAsync(string authToken, int selectedSegmentId, int selectedTerritoryId, DateTime? lastDownloadDateTime);
        Task SaveCustomerContactsAsync(IEnumerable<CustomerContact> contacts);
        Task SyncLocalCustomersContactsAsync(string authToken);
    }
}
