/*
 * Shows customers near the user as pins on a Google map and opens a customer's details page when a
 * pin's info window is tapped. On its first appearance the page asks the view model to search
 * around the user's coordinates, adds a pin for each customer that has a map category, centres the
 * map on the view model's position and then clears the loading flag. The customer passed to the
 * constructor gets a star icon, and all other pins are coloured by category. The tap handler is
 * attached on appearing and detached on disappearing, so only one subscription is active at a
 * time.
 */
using DravaRo.Client.Models;
using DravaRo.Client.UI.Controls;
using DravaRo.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using System.Linq;
using Color = Xamarin.Forms.Color;
using Device = Xamarin.Forms.Device;

namespace DravaRo.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerSearchOnMapPage : ContentPage
    {
        private readonly CustomerSearchOnMapViewModel vm;

        public CustomerSearchOnMapPage(Customer selectedCustomer = null)
        {
            InitializeComponent();

            BindingContext = vm = new CustomerSearchOnMapViewModel(selectedCustomer);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            customersMap.InfoWindowClicked += CustomerPinSelected;

            // if we have some customers, no need to keep getting this info.
            if (vm.Customers.Any())
            {
                // Pins from an earlier appearance stay on the map, so the search and pin setup run
                // only while the customer list is still empty.
                return;
            }

            await vm.SearchCustomersOnUserCoordinatesAsync();

            // Customers with a blank category are skipped because both icon paths call ToUpper on
            // it.
            foreach (
                var customer in
                    vm.Customers.Where(customer => !string.IsNullOrWhiteSpace(customer.CustomerCategoryForGeoMap)))
            {
                var mapPin = GetCustomerPin(customer);
                customersMap.Pins.Add(mapPin);
            }

            var position = new Position(vm.Lat, vm.Lng);
            // Animates to a 5-mile radius around the view model's Lat and Lng.
            customersMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(5)), true);

            vm.LoadingMap = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            customersMap.InfoWindowClicked -= CustomerPinSelected;
        }

        private async void CustomerPinSelected(object sender, InfoWindowClickedEventArgs e)
        {
            // The pin's Tag holds the customer ID set in GetCustomerPin. First throws if no
            // customer with that ID is in the list.
            var selected = new CustomerDetailsPage(vm.Customers.First(x => x.ID == (int) e.Pin.Tag).ID);

            await Navigation.PushAsync(selected);
        }

        private Pin GetCustomerPin(Customer customer)
        {
            var pin = new Pin
            {
                Type = PinType.Place,
                Position = new Position(customer.Latitude, customer.Longitude),
                Label = customer.Title,
                Address = customer.Address,
                Tag = customer.ID
            };

            if (vm.SelectedCustomer != null && vm.SelectedCustomer.ID == customer.ID)
            {
                var starIcon = GetStarIcon(customer.CustomerCategoryForGeoMap);
                pin.Icon = BitmapDescriptorFactory.FromBundle(starIcon);
                // Draws the star above the default markers where pins overlap.
                pin.ZIndex = 100;
            }
            else
            {
                // The hex colour is looked up by the upper-cased category.
                var color = Color.FromHex(vm.PinColours[customer.CustomerCategoryForGeoMap.ToUpper()]);
                pin.Icon = BitmapDescriptorFactory.DefaultMarker(color);
            }

            return pin;
        }

        private string GetStarIcon(string customerCategory)
        {
            var category = customerCategory.ToUpper();
            // Any platform other than Android gets the 72 size. For example, "ActiveCollision" on
            // Android gives "star_green_256.png", and an unlisted category on iOS gives
            // "star_72.png".
            var os = Device.RuntimePlatform == "Android" ? "_256" : "_72";

            var color = string.Empty;

            switch (category)
            {
                case "COMPETITIVECOMMERCIAL":
                    color = "_red";
                    break;
                case "COMPETITIVECOLLISION":
                    color = "_purple";
                    break;
                case "ACTIVECOMMERCIAL":
                    color = "_blue";
                    break;
                case "ACTIVECOLLISION":
                    color = "_green";
                    break;
                default:
                    color = string.Empty;
                    break;
            }

            return "star" + color + os + ".png";
        }
    }
}
