/*
 * Builds GET queries for customer searches by name or CTS id, by map position, by nearest shops
 * and for target listings, plus a lookup of a sales area's coordinates. Each search starts its URL
 * with one first query value and then calls SetCommonParameters, which appends the segment, zone,
 * region and territory filters with a leading &. The two coordinate searches share
 * SearchCustomersByCoordinatesAsync and differ only in endpoint. Every request goes through the
 * inherited SendAuthenticatedRequestAsync with the token from the request model or argument.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Requests;

namespace DravaRo.Client.Services
{
    public class CustomerSearchService : BaseService, ICustomerSearchService
    {
        public async Task<IEnumerable<Customer>> SearchByNameOrCtsIdAsync(SearchCustomerByNameOrCtsIdRequestModel requestParams)
        {
            var url = $"{ApiEndpoint}/API/Customers/GetCustomerForVPMobile?";
            // The name is escaped for use in a query and null becomes empty. This value is
            // therefore always present, and the & filters that follow attach to it.
            url += $"CurrentCustomerSearchCriteria.selectedCustomerName={Uri.EscapeDataString(requestParams.NameOrCtsId ?? string.Empty)}";
            SetCommonParameters(ref url, requestParams);
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            return await SendAuthenticatedRequestAsync(request, requestParams.AuthToken, Enumerable.Empty<Customer>());
        }

        public async Task<Tuple<double,double>> GetSalesAreaCoordinatesAsync(string authToken, int selectedSegmentId, int selectedTerritoryId)
        {
            var url = $"{ApiEndpoint}/API/Customers/GetSalesAreaCoordinates?";
            url += $"CurrentCustomerSearchCriteria.selectedSegment={selectedSegmentId}&";
            url += $"CurrentCustomerSearchCriteria.selectedTerritory={selectedTerritoryId}";
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            Tuple<double, double> coordinates = null;
            // Throws HttpRequestException on any non-success status. Blank content returns early,
            // leaving coordinates null, which the method then returns.
            async Task ProcessResponseAsync (HttpResponseMessage response)
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException();
                }
                var content = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrWhiteSpace(content))
                {
                    return;
                }

                // Only the first object's Latitude and Longitude are read. Commas are turned into
                // dots before an invariant parse, so "45,75" and "45.75" both give 45.75.
                var returnedObjects = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(content);

                var lat = double.Parse(returnedObjects[0]["Latitude"].Replace(',', '.'),
                    CultureInfo.InvariantCulture);

                var lon = double.Parse(returnedObjects[0]["Longitude"].Replace(',', '.'),
                    CultureInfo.InvariantCulture);

                coordinates = new Tuple<double, double>(lat, lon);
            }

            await SendAuthenticatedRequestAsync(request, authToken, ProcessResponseAsync, new CancellationTokenSource().Token);

            return coordinates;
        }

        public async Task<IEnumerable<Customer>> SearchByMapAsync(SearchCustomerByCoordinatesRequestModel requestParams)
        {
            var url = $"{ApiEndpoint}/API/Customers/GetCustomerDetailsByGeoForVPMobile?";

            return await SearchCustomersByCoordinatesAsync(requestParams, url);
        }

        public async Task<IEnumerable<Customer>> GetTargetListingsAsync(SearchCustomerRequestModel requestParams)
        {
            var url = $"{ApiEndpoint}/API/Customers/GetCustomerForVPMobile?";
            // TargetsOnly=True is the first query value here, so the filters appended next follow
            // it with &.
            url += "TargetsOnly=True";
            SetCommonParameters(ref url, requestParams);
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            return await SendAuthenticatedRequestAsync(request, requestParams.AuthToken, Enumerable.Empty<Customer>());
        }

        public async Task<IEnumerable<Customer>> SearchClosestShopsAsync(SearchCustomerByCoordinatesRequestModel requestParams)
        {
            var url = $"{ApiEndpoint}/API/Customers/GetCustomerForVPMobile?";

            return await SearchCustomersByCoordinatesAsync(requestParams, url);
        }

        private async Task<IEnumerable<Customer>> SearchCustomersByCoordinatesAsync(SearchCustomerByCoordinatesRequestModel requestParams, string endpoint)
        {
            // Coordinates are printed with the invariant culture, so the decimal separator is
            // always a dot: 44.43 stays "44.43" even under a device locale that writes "44,43".
            var coordinates = GetSanitisedCoordinates(requestParams);
            endpoint += $"CurrentCustomerSearchCriteria.userLatitude={coordinates.Item1}";
            endpoint += $"&CurrentCustomerSearchCriteria.userLongitude={coordinates.Item2}";
            SetCommonParameters(ref endpoint, requestParams);

            var request = new HttpRequestMessage(HttpMethod.Get, endpoint);

            return await SendAuthenticatedRequestAsync(request, requestParams.AuthToken, Enumerable.Empty<Customer>());
        }

        private Tuple<string, string> GetSanitisedCoordinates(SearchCustomerByCoordinatesRequestModel requestParams)
        {
            var lat = requestParams.UserLatitude.ToString(CultureInfo.InvariantCulture);
            var lon = requestParams.UserLongitude.ToString(CultureInfo.InvariantCulture);

            return new Tuple<string, string>(lat, lon);
        }

        /// <summary>
        /// Each filter is appended only when its id is positive, so 0 means no filter. For example,
        /// segment 3 and territory 12 add "&amp;...selectedSegment=3&amp;...selectedTerritory=12".
        /// The leading &amp; needs a query value already after the "?", which every caller writes
        /// first.
        /// </summary>
        private void SetCommonParameters(ref string urlWithParams, SearchCustomerRequestModel requestParams)
        {
            if (requestParams.SelectedSegmentItemId > 0)
            {
                urlWithParams += $"&CurrentCustomerSearchCriteria.selectedSegment={requestParams.SelectedSegmentItemId}";
            }

            if (requestParams.SelectedZoneItemId > 0)
            {
                urlWithParams += $"&CurrentCustomerSearchCriteria.selectedZone={requestParams.SelectedZoneItemId}";
            }

            if (requestParams.SelectedRegionItemId > 0)
            {
                urlWithParams += $"&CurrentCustomerSearchCriteria.selectedRegion={requestParams.SelectedRegionItemId}";
            }

            if (requestParams.SelectedTerritoryItemId > 0)
            {
                urlWithParams += $"&CurrentCustomerSearchCriteria.selectedTerritory={requestParams.SelectedTerritoryItemId}";
            }
        }
    }
}
