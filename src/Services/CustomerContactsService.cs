/*
 * Fetches a customer's contacts and posts new or edited contacts to the server API. Each request
 * is built here and passed with the caller's token to the inherited SendAuthenticatedRequestAsync.
 * Saving reports its outcome through a local callback that inspects the raw HTTP response.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DravaRo.Client.Models;

namespace DravaRo.Client.Services
{
    public class CustomerContactsService : BaseService, ICustomerContactsService
    {
        public async Task<IEnumerable<CustomerContact>> GetCustomerContactsAsync(string authToken, int customerId)
        {
            var url = $"{ApiEndpoint}/API/Customers/GetCustomerContactsForVPMobile?";
            // The customer id goes in as a query value, e.g. 42 gives
            // "...ForVPMobile?SelectedCustomerId=42".
            url += $"SelectedCustomerId={customerId}";

            var request = new HttpRequestMessage(HttpMethod.Get, url);

            return await SendAuthenticatedRequestAsync(request, authToken, Enumerable.Empty<CustomerContact>());
        }

        public async Task<bool> SaveCustomerContactAsync(string authToken, CustomerContact contact)
        {
            var url = $"{ApiEndpoint}/API/Customers/SaveCustomerContactsForVPMobile";

            var formContents = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("customerId", contact.CustomerId.ToString()),
                new KeyValuePair<string, string>("firstName", contact.FirstName),
                new KeyValuePair<string, string>("lastName", contact.LastName),
                new KeyValuePair<string, string>("businessPhone", contact.BusinessPhone),
                new KeyValuePair<string, string>("email", contact.Email)
            };

            // Only a positive ContactId adds the three id fields. With 0 the form carries just the
            // customer id and the four contact values.
            if (contact.ContactId > 0)
            {
                formContents.Add(new KeyValuePair<string, string>("contactId", contact.ContactId.ToString()));
                formContents.Add(new KeyValuePair<string, string>("businessPhoneID", contact.BusinessPhoneId.ToString()));
                formContents.Add(new KeyValuePair<string, string>("emailId", contact.EmailId.ToString()));
            }

            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new FormUrlEncodedContent(formContents)
            };

            var savedOk = false;

            // The local function captures savedOk, so the value returned below is whatever the
            // callback set. If the callback never runs, the method returns false.
            async Task ProcessResponseAsync(HttpResponseMessage response)
            {
                savedOk |= response.IsSuccessStatusCode;
            }

            await SendAuthenticatedRequestAsync(request, authToken, ProcessResponseAsync, new CancellationTokenSource().Token);

            return savedOk;
        }
    }
}
