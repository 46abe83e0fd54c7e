/*
 * Loads a customer's details, extended data and market categories, and writes edited customer data
 * back to the server. An update compares an original and an edited Customer. GetUpdatedFields
 * collects only the extended fields that FieldIsUpdated judges changed, while the address is
 * posted in full each time. Both update requests run concurrently. Each is built here and sent
 * through the inherited SendAuthenticatedRequestAsync.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Responses;

namespace DravaRo.Client.Services
{
    public class CustomerDetailsService : BaseService, ICustomerDetailsService
    {
        public async Task<CustomerExtendedDataResponse> GetCustomerExtendedDataAsync(string authToken, int customerId)
        {
            var url = $"{ApiEndpoint}/API/Customers/GetCustomerExtendedDataForVPMobile?";
            url += $"SelectedCustomerID={customerId}";

            var request = new HttpRequestMessage(HttpMethod.Get, url);

            // Unlike the other reads, the third argument here is a single new response object
            // rather than an empty sequence, matching the single-object return type.
            return await SendAuthenticatedRequestAsync(request, authToken, new CustomerExtendedDataResponse());
        }

        public async Task<CustomerDetailsResponse> GetCustomerDetailsAsync(string authToken, int customerId, int selectedSegmentId)
        {
            var url = $"{ApiEndpoint}/API/Customers/GetCustomerDetailsForVPMobile?";
            // The trailing & joins the segment id, giving e.g.
            // SelectedCustomerID=7&SelectedSegmentID=3.
            url += $"SelectedCustomerID={customerId}&";
            url += $"SelectedSegmentID={selectedSegmentId}";

            var request = new HttpRequestMessage(HttpMethod.Get, url);

            // The server answers with a list. Only its first item is used, and an empty list
            // yields null.
            var serverResponse = await SendAuthenticatedRequestAsync(request, authToken, Enumerable.Empty<CustomerDetailsResponse>());

            return serverResponse.FirstOrDefault();
        }

        public async Task<IEnumerable<CustomerMarketSegmentResponseItem>> GetCustomerSegmentMarketsAsync(string authToken, int customerId)
        {
            // Categories come from the lookup endpoint, with the id sent under the name CustomerID
            // instead of SelectedCustomerID.
            var url = $"{ApiEndpoint}/API/LookUpData/GetCustomerCategories?";
            url += $"CustomerID={customerId}";

            var request = new HttpRequestMessage(HttpMethod.Get, url);

            return await SendAuthenticatedRequestAsync(request, authToken, Enumerable.Empty<CustomerMarketSegmentResponseItem>());
        }

        public async Task UpdateCustomerAsync(string authToken, Customer originalCustomer, Customer updatedCustomer)
        {
            // Both posts start before either is awaited, so they run concurrently and their order
            // on the server is not fixed. Task.WhenAll completes when both finish and surfaces any
            // exception either throws.
            await Task.WhenAll(new List<Task>
            {
                UpdateCustomerExtendedDataAsync(authToken, originalCustomer, updatedCustomer),
                UpdateCustomerAddressAsync(authToken, originalCustomer, updatedCustomer)
            });
        }

        private async Task UpdateCustomerExtendedDataAsync(string authToken, Customer originalCustomer, Customer updatedCustomer)
        {
            var url = $"{ApiEndpoint}/API/Customers/SaveCustomerExtendedDataVPMobile";

            var parameters = GetUpdatedFields(originalCustomer, updatedCustomer);

            // When no extended field changed, no request is sent at all. The customer id is added
            // only after this check, so it alone can't trigger a post.
            if (!parameters.Any())
            {
                return;
            }

            parameters.Add("CustomerId", updatedCustomer.ID.ToString());

            var request = new HttpRequestMessage(HttpMethod.Post, url);
            // ToList turns the dictionary into key/value pairs for the form. Keys are unique
            // because each field is added at most once.
            request.Content = new FormUrlEncodedContent(parameters.ToList());

            await SendAuthenticatedRequestAsync(request, authToken);
        }

        private async Task UpdateCustomerAddressAsync(string authToken, Customer originalCustomer, Customer updatedCustomer)
        {
            var url = $"{ApiEndpoint}/API/Customers/SaveCustomerAddress";

            // Unlike the extended data, the address is sent whole, changed or not, and is taken
            // from the updated customer only.
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new FormUrlEncodedContent(
                    new KeyValuePair<string, string>[]
                    {
                        new KeyValuePair<string, string>("CustomerId", updatedCustomer.ID.ToString()),
                        new KeyValuePair<string, string>("AddressId", updatedCustomer.AddressId.ToString()),
                        new KeyValuePair<string, string>("Line1", updatedCustomer.Address),
                        new KeyValuePair<string, string>("City", updatedCustomer.City),
                        new KeyValuePair<string, string>("State", updatedCustomer.State),
                        new KeyValuePair<string, string>("StateId", updatedCustomer.StateId),
                        new KeyValuePair<string, string>("PostalCode", updatedCustomer.Zip),
                    })
            };

            await SendAuthenticatedRequestAsync(request, authToken);
        }

        /// <summary>
        /// Checks each extended field in turn and maps changed ones to the form names the server
        /// expects, e.g. Name to CustomerName and StatusValue to CustomerStatus. The result holds
        /// only changed fields, so an untouched customer gives an empty dictionary.
        /// </summary>
        private Dictionary<string, string> GetUpdatedFields(Customer originalCustomer, Customer updatedCustomer)
        {
            var parameters = new Dictionary<string, string>();

            if (FieldIsUpdated(originalCustomer.StatusValue, updatedCustomer.StatusValue))
            {
                parameters.Add("CustomerStatus", updatedCustomer.StatusValue);
            }

            if (FieldIsUpdated(originalCustomer.CollisionShopType, updatedCustomer.CollisionShopType))
            {
                parameters.Add("CollisionShopType", updatedCustomer.CollisionShopType);
            }

            if (FieldIsUpdated(originalCustomer.CommercialShopType, updatedCustomer.CommercialShopType))
            {
                parameters.Add("CommercialShopType", updatedCustomer.CommercialShopType);
            }

            if (FieldIsUpdated(originalCustomer.Name, updatedCustomer.Name))
            {
                parameters.Add("CustomerName", updatedCustomer.Name);
            }

            // CustomerTypeId is compared as text, so it passes through the same blank and case
            // rules as the string fields.
            if (FieldIsUpdated(originalCustomer.CustomerTypeId.ToString(), updatedCustomer.CustomerTypeId.ToString()))
            {
                parameters.Add("CustomerTypeID", updatedCustomer.CustomerTypeId.ToString());
            }

            if (FieldIsUpdated(originalCustomer.EstimatedYearlyPurchasesAtDistributor, updatedCustomer.EstimatedYearlyPurchasesAtDistributor))
            {
                parameters.Add("EstimatedYearlyPurchasesAtDistributor", updatedCustomer.EstimatedYearlyPurchasesAtDistributor);
            }

            if (FieldIsUpdated(originalCustomer.NumberOfTechnicians, updatedCustomer.NumberOfTechnicians))
            {
                parameters.Add("NumberOfTechnicians", updatedCustomer.NumberOfTechnicians);
            }

            if (FieldIsUpdated(originalCustomer.ShopValue, updatedCustomer.ShopValue))
            {
                parameters.Add("ShopValue", updatedCustomer.ShopValue);
            }

            if (FieldIsUpdated(originalCustomer.MonthlyCarsPerShop, updatedCustomer.MonthlyCarsPerShop))
            {
                parameters.Add("MonthlyCarsPerShop", updatedCustomer.MonthlyCarsPerShop);
            }

            if (FieldIsUpdated(originalCustomer.PiecesPerCar, updatedCustomer.PiecesPerCar))
            {
                parameters.Add("PiecesPerCar", updatedCustomer.PiecesPerCar);
            }

            if (FieldIsUpdated(originalCustomer.PricePerPiece, updatedCustomer.PricePerPiece))
            {
                parameters.Add("PricePerPiece", updatedCustomer.PricePerPiece);
            }

            if (FieldIsUpdated(originalCustomer.PricePerLiter, updatedCustomer.PricePerLiter))
            {
                parameters.Add("PricePerLiter", updatedCustomer.PricePerLiter);
            }

            if (FieldIsUpdated(originalCustomer.VolumePerCar, updatedCustomer.VolumePerCar))
            {
                parameters.Add("VolumePerCar", updatedCustomer.VolumePerCar);
            }

            if (FieldIsUpdated(originalCustomer.DistributorEstimatedYearlySales, updatedCustomer.DistributorEstimatedYearlySales))
            {
                parameters.Add("DistributorEstimatedYearlySales", updatedCustomer.DistributorEstimatedYearlySales);
            }

            if (FieldIsUpdated(originalCustomer.SelectedCategories, updatedCustomer.SelectedCategories))
            {
                parameters.Add("SelectedCategories", updatedCustomer.SelectedCategories);
            }

            return parameters;
        }

        /// <summary>
        /// Returns true when a blank value becomes non-blank, or when two non-blank values differ
        /// ignoring case. Clearing a value, leaving both blank, or changing only case returns
        /// false: "abc" to "ABC" is false, "" to "5" is true, and "5" to "" is false, so a cleared
        /// field is never sent.
        /// </summary>
        private bool FieldIsUpdated(string originalValue, string updatedValue)
        {
            if (string.IsNullOrWhiteSpace(originalValue) && !string.IsNullOrWhiteSpace(updatedValue))
            {
                return true;
            }

            return !string.IsNullOrWhiteSpace(originalValue) && !string.IsNullOrWhiteSpace(updatedValue) &&
                   !originalValue.Equals(updatedValue, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
