/*
 * Moves customer data both ways. It downloads customers and their extended data for a segment and
 * territory, optionally since a last download time. It saves customers, their segments and the
 * extended data locally, and pushes local customer changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DravaRo.Client.Models.Responses;

namespace DravaRo.Client.Services.Sync
{
    public interface ICustomersSyncService
    {
        Task<IEnumerable<CustomerDetailsForVPMobile>> DownloadCustomersAsync(string authToken, int selectedSegmentId, int selectedTerritoryId, DateTime? lastDownloadDateTime);
        Task<CustomerExtendedDataResponse> DownloadCustomersExtendedDataAsync(string authToken, int selectedSegmentId, int selectedTerritoryId, DateTime? lastDownloadDateTime);
        Task SaveCustomersAsync(IEnumerable<CustomerDetailsForVPMobile> customers);
        Task SaveCustomersSegmentsAsync(IEnumerable<CustomerDetailsForVPMobile> customers);
        Task SaveCustomersExtendedDataAsync(CustomerExtendedDataResponse extendedDataResponse);
        Task PushCustomersChangesAsync(string authToken);
    }
}
