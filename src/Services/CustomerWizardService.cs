/*
 * Client calls to the customer wizard endpoints, each returning a task for the typed server
 * response. Every method follows the same path: it builds a URL from ApiEndpoint, wraps it in an
 * HttpRequestMessage, and hands that to SendAuthenticatedRequestAsync along with an auth token and
 * a fallback value. Read methods use GET and put their ids in the query string. Save and duplicate
 * checks use POST and send a UTF-8 JSON body built with Newtonsoft.Json. Only the VAT check awaits
 * the call, so that it can turn the answer into a bool.
 */
using DravaRo.Client.Models;
using DravaRo.Client.Models.Requests.CustomerWizard;
using DravaRo.Client.Models.Requests.WonLossCustomerWizard;
using DravaRo.Client.Models.Responses.CustomerWizard;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DravaRo.Client.Services
{
    public class CustomerWizardService : BaseService, ICustomerWizardService 
    {
        public Task<CustomerWizardDataResponse> GetCustomerWizardBaseDataAsync(string authToken)
        {
            var endpointUrl = $"{ApiEndpoint}/API/CustomerWizard/GetCustomerWizardData";

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpointUrl));

            // A bare null has no type, so the cast lets the compiler infer the generic response
            // type; null is also the fallback value.
            return SendAuthenticatedRequestAsync(request, authToken, (CustomerWizardDataResponse)null);
        }

        /// <summary>
        /// This calls the same GetDistributors action as the customer overload and differs only in
        /// the query key, SelectedTerritoryID. For example, territory 42 gives
        /// "?SelectedTerritoryID=42".
        /// </summary>
        public Task<List<DistributorsResponse>> GetDistributorsByTerritoryAsync(string authToken, long territoryID)
        {
            var endpointUrl = $"{ApiEndpoint}/API/CustomerWizard/GetDistributors";

            endpointUrl += $"?SelectedTerritoryID={territoryID.ToString()}";

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpointUrl));

            return SendAuthenticatedRequestAsync(request, authToken, (List<DistributorsResponse>)null);
        }

        /// <summary>
        /// This shares its endpoint with the territory overload but filters with SelectedCustomerID
        /// instead.
        /// </summary>
        public Task<List<DistributorsResponse>> GetDistributorsByCustomerAsync(string authToken, long customerID)
        {
            var endpointUrl = $"{ApiEndpoint}/API/CustomerWizard/GetDistributors";

            endpointUrl += $"?SelectedCustomerID={customerID.ToString()}";

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpointUrl));

            return SendAuthenticatedRequestAsync(request, authToken, (List<DistributorsResponse>)null);
        }

        /// <summary>
        /// The whole requestData object is serialized as the body, while its AuthToken is also
        /// passed on its own for authentication. This is the only method here that accepts a
        /// CancellationToken.
        /// </summary>
        public Task<DuplicatedCustomersResponse> GetDuplicatedCustomerCountAsync(DuplicatedCustomerRequest requestData, CancellationToken cancellationToken)
        {
            var endpointUrl = $"{ApiEndpoint}/API/CustomerWizard/GetDuplicateCustomers";

            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(endpointUrl));
            // Unlike the save methods, this serializes requestData itself rather than a
            // RequestModel property.
            var contentRequest = new StringContent(JsonConvert.SerializeObject(requestData), Encoding.UTF8, "application/json");
            request.Content = contentRequest;

            return SendAuthenticatedRequestAsync(request, requestData.AuthToken, (DuplicatedCustomersResponse)null, cancellationToken);
        }

        /// <summary>
        /// Only RequestModel goes into the body. The auth token travels separately through
        /// SendAuthenticatedRequestAsync.
        /// </summary>
        public Task<SaveCustomerWizardDataResponse> SubmitCustomerWizardDataAsync(SaveCustomerWizardData requestData)
        {
            var endpointUrl = $"{ApiEndpoint}/API/CustomerWizard/SaveCustomerWizardData";

            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(endpointUrl));
            var contentRequest = new StringContent(JsonConvert.SerializeObject(requestData.RequestModel), Encoding.UTF8, "application/json");
            request.Content = contentRequest;

            return SendAuthenticatedRequestAsync(request, requestData.AuthToken, (SaveCustomerWizardDataResponse)null);
        }

        /// <summary>
        /// This posts to the same SaveCustomerWizardData action as SubmitCustomerWizardDataAsync
        /// and returns the same response type. Only the wrapper type of the request differs.
        /// </summary>
        public Task<SaveCustomerWizardDataResponse> SubmitCustomerWinLossWizardDataAsync(SaveCustomerWonLossWizardData requestData)
        {
            var endpointUrl = $"{ApiEndpoint}/API/CustomerWizard/SaveCustomerWizardData";

            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(endpointUrl));
            var contentRequest = new StringContent(JsonConvert.SerializeObject(requestData.RequestModel), Encoding.UTF8, "application/json");
            request.Content = contentRequest;

            return SendAuthenticatedRequestAsync(request, requestData.AuthToken, (SaveCustomerWizardDataResponse)null);
        }

        public Task<CustomerWinLossWizardDataResponse> GetCustomerWinLossWizardDataAsync(string authToken, int customerID, int segmentID)
        {
            var endpointUrl = $"{ApiEndpoint}/API/CustomerWizard/GetCustomerWinLossWizardData";

            // Both ids are ints, so they go into the query without escaping. For example, customer
            // 7 in segment 3 gives "?SelectedCustomerID=7&SelectedSegmentID=3".
            endpointUrl += $"?SelectedCustomerID={customerID}&SelectedSegmentID={segmentID}";

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpointUrl));

            return SendAuthenticatedRequestAsync(request, authToken, (CustomerWinLossWizardDataResponse)null);
        }

        /// <summary>
        /// This is async, unlike the other methods, because it must await the response before
        /// reducing it to a bool.
        /// </summary>
        public async Task<bool> IsValidValueAddedTaxFormatAsync(string authToken, string vatID)
        {
            // vatID is escaped, so characters such as '&' or '#' stay part of the value.
            var endpointUrl = $"{ApiEndpoint}/API/CustomerWizard/IsValidValueAddedTaxFormat?VatID={Uri.EscapeDataString(vatID)}";

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpointUrl));

            var response = await SendAuthenticatedRequestAsync(request, authToken, (IsValidValueAddedTaxFormat)null);

            // The fallback null (offline, logged out, empty answer) counts as not valid.
            return response != null && response.Success;
        }
    }
}
