/*
 * Reads the contacts of one customer by id and saves a single contact; both calls take the auth
 * token first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DravaRo.Client.Models;

namespace DravaRo.Client.Services
{
    public interface ICustomerContactsService
    {
        Task<IEnumerable<CustomerContact>> GetCustomerContactsAsync(string authToken, int customerId);
        Task<bool> SaveCustomerContactAsync(string authToken, CustomerContact contact);
    }
}
