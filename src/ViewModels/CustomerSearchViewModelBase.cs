/*
 * Holds the search state shared by the customer search screens: the bound Customers list, the
 * unfiltered copy in originalCustomersResponse, and the no-results flags. Subclasses build a
 * request through GetSearchParams and SetCommonParams, then pass it with a service method to
 * ExecuteSearchAsync. FilterCustomersByName then narrows the stored results locally without
 * another search. GetCurrentLocationAsync gives subclasses a device position or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmHelpers;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Requests;
using DravaRo.Client.Services;
using DravaRo.Client.UI;
using Xamarin.Forms;

namespace DravaRo.Client.ViewModels
{
    public abstract class CustomerSearchViewModelBase : ViewModelBase
    {
        protected readonly ICustomerSearchService customerSearchSvc;
        private bool noSearchResults;
        private bool hasResults;
        private bool noFilterResults;
        /// <summary>
        /// The last full result set. Filtering always starts from this list, never from Customers,
        /// so clearing the filter can restore everything.
        /// </summary>
        protected List<Customer> originalCustomersResponse = new List<Customer>();

        public ObservableRangeCollection<Customer> Customers { get; set; } = new ObservableRangeCollection<Customer>();

        public CustomerSearchViewModelBase() : base()
        {
            // The service is resolved once per instance through the Xamarin.Forms
            // DependencyService.
            customerSearchSvc = DependencyService.Get<ICustomerSearchService>();
        }

        public bool NoSearchResults
        {
            get { return noSearchResults; }
            // HasResults is always set to the opposite value, so bindings can use either flag.
            set { SetProperty(ref noSearchResults, value); HasResults = !NoSearchResults; }
        }

        public bool HasResults
        {
            get { return hasResults; }
            set { SetProperty(ref hasResults, value); }
        }

        public string FilterText { get; set; }
        public bool NoFilterResults
        {
            get { return noFilterResults; }
            set { SetProperty(ref noFilterResults, value); }
        }

        public void FilterCustomersByName()
        {
            // Filtering is skipped while a search is running, since the stored results are about
            // to be replaced.
            if (IsBusy)
            {
                return;
            }

            // An empty or blank filter restores the full stored list.
            if (string.IsNullOrWhiteSpace(FilterText))
            {
                Customers.ReplaceRange(originalCustomersResponse);
                NoFilterResults = false;
                return;
            }

            // Case-insensitive substring match on CustomerName, so the filter "AUTO" keeps "Main
            // Street Auto Body".
            var filteredCustomers = originalCustomersResponse.Where(x => x.CustomerName.IndexOf(FilterText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (filteredCustomers.Any())
            {
                Customers.ReplaceRange(filteredCustomers);
                NoFilterResults = false;
            }
            else
            {
                Customers.Clear();
                NoFilterResults = true;
            }
        }

        /// <summary>
        /// Runs a search with a given service call and fills Customers. Any failure shows the
        /// search error and clears IsBusy.
        /// </summary>
        protected async Task ExecuteSearchAsync<T>(T searchParams, Func<T, Task<IEnumerable<Customer>>> searchFn) where T : SearchCustomerRequestModel
        {
            // A call made while another search runs is dropped, not queued.
            if (IsBusy)
                return;

            // The list is cleared before the call, so on failure the screen shows no results while
            // originalCustomersResponse keeps the previous set.
            Customers.Clear();
            IsBusy = true;

            try
            {
                IEnumerable<Customer> searchResults = await searchFn(searchParams);
                if (searchResults.Any())
                {
                    originalCustomersResponse = searchResults.ToList();
                    Customers.AddRange(searchResults);
                    NoSearchResults = false;
                }
                else
                {
                    // An empty result also resets the stored list, so a later filter cannot bring
                    // back old customers.
                    originalCustomersResponse = new List<Customer>();
                    NoSearchResults = true;
                }
            }
            catch (Exception)
            {
                ShowLocalizedMessage("Information", "CustomerSearchError");
            }
            IsBusy = false;
        }

        protected void SetCommonParams<T>(ref T searchParams) where T : SearchCustomerRequestModel
        {
            // The token comes from Settings, while the segment, zone, region and territory ids
            // come from Helpers.Settings.Current; every request built here carries all five.
            searchParams.AuthToken = Settings.AccessToken;
            searchParams.SelectedSegmentItemId = Helpers.Settings.Current.SelectedSegmentItemId;
            searchParams.SelectedZoneItemId = Helpers.Settings.Current.SelectedZoneItemId;
            searchParams.SelectedRegionItemId = Helpers.Settings.Current.SelectedRegionItemId;
            searchParams.SelectedTerritoryItemId = Helpers.Settings.Current.SelectedTerritoryItemId;
        }

        protected virtual SearchCustomerRequestModel GetSearchParams()
        {
            var searchParams = new SearchCustomerRequestModel();
            SetCommonParams(ref searchParams);

            return searchParams;
        }

        protected async Task<Position> GetCurrentLocationAsync()
        {
            Position position = null;
            try
            {
                var locator = CrossGeolocator.Current;

                // The accuracy is set on the shared locator before every request.
                locator.DesiredAccuracy = 100;

                // Returns null when the device has no geolocation or it is turned off, so callers
                // must handle null.
                if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                    return position;

                // Waits up to 20 seconds for a fresh fix with no cancellation token; the third
                // argument asks for heading as well.
                position = await locator.GetPositionAsync(TimeSpan.FromSeconds(20), null, true);

                if (position != null)
                    return position;

                // Falls back to the last cached position, which may itself be null.
                position = await locator.GetLastKnownLocationAsync();
            }
            catch (Exception)
            {
                // Errors are reported through MessagingCenter under "Message" rather than thrown,
                // and the method then returns whatever position it had, usually null.
                MessagingCenter.Send<object, AlertMessage>(this, "Message", new AlertMessage()
                {
                    Title = "LocationError",
                    Message = "LocationNotFound"
                });
            }

            return position;
        }
    }
}
