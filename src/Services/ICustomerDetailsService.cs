/*
 * Server calls for one customer by id: its extended data, its details as seen from a selected
 * segment, and its market segments. UpdateCustomerAsync takes the customer both before and after
 * editing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Responses;

namespace DravaRo.Client.Services
{
    public interface ICustomerDetailsService
    {
        Task<CustomerExtendedDataResponse> GetCustomerExtendedDataAsync(string authToken, int customerId);
        Task<CustomerDetailsResponse> GetCustomerDetailsAsync(string authToken, int customerId, int selectedSegmentId);
        Task<IEnumerable<CustomerMarketSegmentResponseItem>> GetCustomerSegmentMarketsAsync(string authToken, int customerId);
        Task UpdateCustomerAsync(string authToken, Customer originalCustomer, Customer updatedCustomer);
    }
}
