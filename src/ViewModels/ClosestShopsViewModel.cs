/*
 * Finds shops near the device's current location and fills the inherited Customers list with them.
 * SearchClosestShopsAsync reads the location into Lat and Lng. When connected, it then sends a
 * coordinates request built by GetSearchParams to the customer search service. Offline, it filters
 * the locally stored customers by distance itself. Lat and Lng are the shared state:
 * GetSearchParams and the offline search both read them, so they must be set before either runs.
 * The offline path sorts matches nearest first and stores them both in Customers and in
 * originalCustomersResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Geolocator.Abstractions;
using DravaRo.Client.Geolocation;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Models.Requests;
using DravaRo.Client.Persistance;
using DravaRo.Client.Services;
using DravaRo.Client.Views;
using Xamarin.Forms;
using DravaRo.Client.UI.Localization;

namespace DravaRo.Client.ViewModels
{
    public class ClosestShopsViewModel : CustomerSearchViewModelBase
    {
        List<Customer> OriginalResponseCustomers = new List<Customer>();

        public ClosestShopsViewModel() 
        {
            Title = LocalResourcesManager.Instance.GetString("ClosestShops");
        }

        public double Lat { get; set; }
        public double Lng { get; set; }

        public async Task SearchClosestShopsAsync()
        {
            //Clear the list of result
            Customers.Clear();

            // IsBusy covers only the location lookup here. It is cleared again before searching
            // because ExecuteOfflineSearchAsync returns at once while IsBusy is true.
            IsBusy = true;

            // If no location comes back, the method clears IsBusy and returns here.
            var location = await GetCurrentLocationAsync();

            if (location == null)
            {
                IsBusy = false;
                return;
            }

            Lat = location.Latitude;
            Lng = location.Longitude;

            IsBusy = false;

            if (Settings.IsConnected)
            {
                // The cast holds because the GetSearchParams override below always builds a
                // SearchCustomerByCoordinatesRequestModel.
                var searchParams = (SearchCustomerByCoordinatesRequestModel)GetSearchParams();

                await ExecuteSearchAsync(searchParams, customerSearchSvc.SearchClosestShopsAsync);
            }
            else
            {
                await ExecuteOfflineSearchAsync();
            }
        }

        /// <summary>
        /// Fills the shared fields through SetCommonParams, then adds the coordinates stored by the
        /// last SearchClosestShopsAsync call. Before any such call, Lat and Lng are both zero.
        /// </summary>
        protected override SearchCustomerRequestModel GetSearchParams()
        {
            var searchParams = new SearchCustomerByCoordinatesRequestModel();

            SetCommonParams(ref searchParams);

            searchParams.UserLatitude = Lat;
            searchParams.UserLongitude = Lng;

            return searchParams;
        }

        async Task ExecuteOfflineSearchAsync()
        {
            // Returns without touching the list when a search is already running.
            if (IsBusy)
                return;

           Customers.Clear();
           IsBusy = true;

            try
            {
                // Reads every locally stored customer and filters them in memory, since the
                // distance is computed here rather than in the query.
                var localCustomers = await SQLiteDb.GetAsyncConnection().Table<LocalCustomer>().ToListAsync();
                var customers = new List<Customer>();
                
                if(localCustomers.Any())
                {
                    Coordinates coordinates = new Coordinates(Lat, Lng);
                    // The country match ignores case, so "usa" also switches the search to miles.
                    var isUsa = Settings.LoggedUserCountryName.Equals("USA", StringComparison.InvariantCultureIgnoreCase);

                    foreach(var localCustomer in localCustomers)
                    {
                        //Calculate distance from our current location
                        Coordinates customerCoordinates = new Coordinates(localCustomer.Latitude, localCustomer.Longitude);
                        double meters = GeolocationUtils.DistanceBetweenPointsInMeters(coordinates, customerCoordinates);
                        var kilometers = meters / 1000;
                        // Miles use a divisor of 1600 meters, so 7000 m gives 7 km and 4.375
                        // miles.
                        var miles = meters / 1600;

                        //For US we always work in miles so for US we try to get all the stores in 5 miles 
                        if (isUsa && miles > 5)
                            continue;
                        
                        // Other users keep the 5 km limit, which is strict: a shop at exactly 5000 m is left out.
                        if (isUsa || kilometers < 5) // maximum distance 5 km
                        {
                            // Distance is stored in the unit the filter used. A US shop at 7000 m
                            // gets 4.375 and is kept, because only more than 5 miles is skipped.
                            // Elsewhere the same shop, at 7 km, is dropped.
                            var customer = new Customer()
                            {
                                ID = localCustomer.CtsId,
                                Name = localCustomer.CustomerFirstName,
                                CustomerName = localCustomer.CustomerFirstName,
                                Address = localCustomer.Address,
                                City = localCustomer.City,
                                State = localCustomer.State,
                                Zip = localCustomer.Zip,
                                ZipExt = localCustomer.ZipExt,
                                CustomerTypeName = localCustomer.CustomerTypeName,
                                CustomerCountry = localCustomer.CustomerCountry,
                                Status = localCustomer.Status,
                                ApprovedCollisionTarget = localCustomer.ApprovedCollisionTarget,
                                ApprovedCommercialTarget = localCustomer.ApprovedCommercialTarget,
                                UnapprovedCollisionTarget = localCustomer.UnapprovedCollisionTarget,
                                UnapprovedCommercialTarget = localCustomer.UnapprovedCommercialTarget,
                                Distributor = localCustomer.Distributors,
                                PaintLines = localCustomer.PaintLines,
                                AppType = localCustomer.AppType,
                                ShopValue = localCustomer.AnnualShopSales.ToString(),
                                NumberOfTechnicians = localCustomer.NumberOfTechnicians.ToString(),
                                Target = localCustomer.Target,
                                Distance = Convert.ToSingle(isUsa ? miles : kilometers)
                            };

                            customers.Add(customer);
                        }
                    }
                }

                if (customers.Any())
                {
                    // Sorting by Distance puts the nearest shop first, and all values in one
                    // result share the same unit.
                    customers = customers.OrderBy(x => x.Distance).ToList();
                    originalCustomersResponse = customers;
                    Customers.AddRange(customers);
                    NoSearchResults = false;
                }
                else
                {
                    // An empty result also resets originalCustomersResponse, so an earlier result
                    // list is not kept.
                    originalCustomersResponse = new List<Customer>();
                    NoSearchResults = true;
                }
            }
            catch (Exception)
            {
                // On failure, NoSearchResults keeps its previous value and Customers stays
                // cleared.
                ShowLocalizedMessage("Information", "CustomerSearchError");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
