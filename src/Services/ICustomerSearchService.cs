/*
 * Four customer searches, each returning customers: by name or CtsId, on the map, from target
 * listings, and among the closest shops. The map and closest-shop searches share one coordinates
 * request model.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Requests;

namespace DravaRo.Client.Services
{
    public interface ICustomerSearchService
    {
        Task<IEnumerable<Customer>> SearchByNameOrCtsIdAsync(SearchCustomerByNameOrCtsIdRequestModel requestParams);
        Task<IEnumerable<Customer>> SearchByMapAsync(SearchCustomerByCoordinatesRequestModel requestParams);
        Task<IEnumerable<Customer>> GetTargetListingsAsync(SearchCustomerRequestModel requestParams);
        Task<IEnumerable<Customer>> SearchClosestShopsAsync(SearchCustomerByCoordinatesRequestModel requestParams);
    }
}
