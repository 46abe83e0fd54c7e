/*
 * Lists the users a sales event can be assigned to for a customer, and creates new sales events by
 * handing them to the inherited ExecuteSaveSalesEventAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DravaRo.Client.Helpers;
using DravaRo.Client.Models;

namespace DravaRo.Client.Services
{
    public class SalesEventCreationService : SalesEventsCreator, ISalesEventCreationService
    {
        public async Task<IEnumerable<SalesEventAssignee>> GetSalesEventAssigneesAsync(string authToken, int customerId)
        {
            var url = $"{ApiEndpoint}/API/SalesEvent/GetSalesEventAssignees?";
            url += $"SelectedCustomerID={customerId}";

            var request = new HttpRequestMessage(HttpMethod.Get, url);

            return await SendAuthenticatedRequestAsync(request, authToken, Enumerable.Empty<SalesEventAssignee>());
        }

        public async Task CreateSalesEventAsync(string authToken, SalesEventForAdding newSalesEvent)
        {
            // The segment values come from the app-wide App.SelectedSegment and the stored
            // settings, not from the caller.
            await ExecuteSaveSalesEventAsync(authToken, newSalesEvent, App.SelectedSegment, Settings.Current.SelectedSegmentItemId, null);
        }
    }
}
