/*
 * Shows a customer's sales events for one category: the view model loads them whenever the page
 * appears, and tapping an item opens its details page while connected.
 */
namespace DravaRo.Client.Views.SalesEvents
{
    using System;
    using SalesEvents;
    using Models;
    using ViewModels;
    using UI.Controls;
    using Helpers;

    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SalesEventsPage
    {
        private readonly SalesEventsViewModel vm;
        private Customer _customer;

        public SalesEventsPage(Customer customer, SalesEventsCategory category)
        {
            InitializeComponent();
            _customer = customer;
            // The view model receives this page's Navigation and is kept in vm so OnAppearing can
            // reload through it.
            BindingContext = vm = new SalesEventsViewModel(Navigation, customer, category);
            SalesEventsList.ItemTapped += OnSalesEventTappedAsync;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning from a details page reloads the list.
            await vm.LoadSalesEventsAsync();
        }

        private async void OnSalesEventTappedAsync(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Taps on a null item or while offline do nothing.
            if (e.Item == null || !Settings.Current.IsConnected) return;

            var item = e.Item as Models.SalesEvent;
            await Navigation.PushAsync(new SalesEventDetailsPage(item, _customer));
        }
    }
}
