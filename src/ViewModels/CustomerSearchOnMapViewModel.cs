/*
 * Searches for customers around a map centre and exposes that centre and the map-loading flags for
 * binding. The centre comes from a customer passed in, or else from the device location.
 * SearchCustomersOnUserCoordinatesAsync first resolves the centre into Lat and Lng, then copies
 * them into a coordinates request built with the shared filter ids, and hands it to the base
 * search.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Requests;
using DravaRo.Client.UI.Localization;

namespace DravaRo.Client.ViewModels
{
    public class CustomerSearchOnMapViewModel : CustomerSearchViewModelBase
    {
        private double lat;
        private double lng;
        private bool loadingMap;
        private bool notLoadingMap;

        /// <summary>
        /// Colour strings keyed by upper-case names that join a status word with a customer kind.
        /// </summary>
        public readonly Dictionary<string, string> PinColours = new Dictionary<string, string>()
        {
            { "COMPETITIVECOMMERCIAL", "FF4050" },
            { "COMPETITIVECOLLISION", "E550E5" },
            { "ACTIVECOMMERCIAL", "5959FF" },
            { "ACTIVECOLLISION", "62D962" }
        };

        public CustomerSearchOnMapViewModel(Customer selectedCustomer = null)
        {
            Title = LocalResourcesManager.Instance.GetString("MapView");
            // The field is set directly, so no change notification fires and NotLoadingMap keeps
            // its default false, which already matches.
            loadingMap = true;
            SelectedCustomer = selectedCustomer;
        }

        public double Lat { get => lat; set => SetProperty(ref lat, value); }
        public double Lng { get => lng; set => SetProperty(ref lng, value); }
        public bool LoadingMap
        {
            get { return loadingMap; }
            // The two flags stay opposite. Setting LoadingMap to false sets NotLoadingMap to true,
            // whose setter tries LoadingMap = false again; SetProperty then reports no change, so
            // the recursion stops after one round.
            set { if (SetProperty(ref loadingMap, value)) NotLoadingMap = !loadingMap; }
        }

        public bool NotLoadingMap
        {
            get { return notLoadingMap; }
            set { if (SetProperty(ref notLoadingMap, value)) LoadingMap = !notLoadingMap; }
        }

        public Customer SelectedCustomer { get; set; }

        protected override SearchCustomerRequestModel GetSearchParams()
        {
            var searchParams = new SearchCustomerByCoordinatesRequestModel();
            SetCommonParams(ref searchParams);

            return searchParams;
        }

        public async Task SearchCustomersOnUserCoordinatesAsync()
        {
            // Must run first, because the request below reads Lat and Lng.
            await LoadMapCenterCoordinatesAsync();

            var searchParams = (SearchCustomerByCoordinatesRequestModel)GetSearchParams();
            searchParams.UserLatitude = Lat;
            searchParams.UserLongitude = Lng;

            await ExecuteSearchAsync(searchParams, customerSearchSvc.SearchByMapAsync);
        }

        private async Task LoadMapCenterCoordinatesAsync()
        {
            if (SelectedCustomer != null)
            {
                Lat = SelectedCustomer.Latitude;
                Lng = SelectedCustomer.Longitude;
            }
            else
            {
                // If no position is available, Lat and Lng keep their previous values, which are 0
                // on a fresh instance, and the search uses those.
                Position position = await GetCurrentLocationAsync();
                if (position != null)
                {
                    Lat = position.Latitude;
                    Lng = position.Longitude;
                }
            }
        }
    }
}
