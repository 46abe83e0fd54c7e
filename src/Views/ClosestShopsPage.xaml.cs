/*
 * Shows shops near the user: the page creates its own view model as binding context, runs the
 * closest-shops search whenever it appears, filters customers by name as text changes, and opens a
 * customer's details page when a list item is picked.
 */
using System;
using DravaRo.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravaRo.Client.Models;
using DravaRo.Client.UI.Controls;
using DravaRo.Client.UI.MarkupExtensions;



namespace DravaRo.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClosestShopsPage : ContentPage
    {
        private readonly ClosestShopsViewModel vm;

        public ClosestShopsPage()
        {
            InitializeComponent();
            // The view model is kept in a field so the handlers can call it without casting
            // BindingContext.
            BindingContext = vm = new ClosestShopsViewModel();
        }

        /// <summary>
        /// This runs on every appearance, including the return from the details page, so the search
        /// repeats each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            await vm.SearchClosestShopsAsync();
        }

        void FilterCustomers(object sender, TextChangedEventArgs e)
        {
            vm.FilterCustomersByName();
        }

        async void SeeDetails(object sender, SelectedItemChangedEventArgs e)
        {
            var data = e.SelectedItem as Customer;
            // Setting SelectedItem to null after navigating fires this handler again with a null
            // item, and this check returns early for it.
            if (e.SelectedItem == null)
            {
                return;
            }

            CustomerDetailsPage cdp = new CustomerDetailsPage(data.ID);
            await Navigation.PushAsync(cdp);
            ((ListView)sender).SelectedItem = null;
        }
    }
}
