/*
 * Lists who a new sales event for a customer can be assigned to, and creates the event from a
 * SalesEventForAdding.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DravaRo.Client.Models;

namespace DravaRo.Client.Services
{
    public interface ISalesEventCreationService
    {
        Task<IEnumerable<SalesEventAssignee>> GetSalesEventAssigneesAsync(string authToken, int customerId);
        Task CreateSalesEventAsync(string authToken, SalesEventForAdding newSalesEvent);
    }
}
