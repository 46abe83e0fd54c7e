/*
 * Binds a view model built from the listing name and customers, re-filters it by name on every
 * text change, and opens a customer's details page when one is selected.
 */
namespace DravaRo.Client.Views
{
	using Client.ViewModels;
	using Client.Models;

	using System;
	using System.Collections.Generic;

	using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerTargetListingDetailsPage : ContentPage
	{
		private readonly CustomerTargetListingDetailsViewModel vm;

		public CustomerTargetListingDetailsPage(string targetListingName, List<Customer> customers)
		{
			InitializeComponent();
			BindingContext = vm = new CustomerTargetListingDetailsViewModel(targetListingName, customers);
		}

		private void FilterCustomers(object sender, TextChangedEventArgs e) {
			vm.FilterCustomersByName();
		}

		private async void SeeDetails(object sender, SelectedItemChangedEventArgs e) {
			var selectedCustomer = e.SelectedItem as Customer;

			// Clearing the selection after navigation raises this handler again with a null item,
			// and this return ignores that second call.
			if (e.SelectedItem == null) {
				return;
			}

			CustomerDetailsPage cdp = new CustomerDetailsPage(selectedCustomer.ID);

			await Navigation.PushAsync(cdp);

			((ListView)sender).SelectedItem = null;
		}
	}
}
