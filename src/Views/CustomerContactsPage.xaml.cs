/*
 * Lists one customer's contacts: the constructor binds a view model for the given customer id,
 * contacts reload whenever the page appears, and selecting one opens its detail page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravaRo.Client.Models;
using DravaRo.Client.ViewModels;

namespace DravaRo.Client.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class CustomerContactsPage : ContentPage
	{
		readonly CustomerContactsViewModel vm;

		public CustomerContactsPage (int customerId)
		{
			InitializeComponent ();
			BindingContext = vm = new CustomerContactsViewModel(Navigation, customerId);
		}

		protected override async void OnAppearing ()
		{
			base.OnAppearing ();

			// Runs on every appearance, including a return from a pushed detail page.
			await vm.LoadContactsAsync ();
		}

		async void SelectContact(object sender, SelectedItemChangedEventArgs e)
		{
			var contact = e.SelectedItem as CustomerContact;
			// Clearing the selection below raises this handler again with null, which this return
			// ignores.
			if (contact == null) {
				return;
			}
			var vc = new ViewCustomerContactPage (contact);
			await Navigation.PushAsync (vc);
			// Custom selection behavior since we don't want things to actually *stay* selected
			((ListView)sender).SelectedItem = null;
		}
	}
}
