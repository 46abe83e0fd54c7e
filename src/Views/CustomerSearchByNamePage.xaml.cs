/*
 * Shows a customer list bound to a search view model and, when a customer is tapped, opens that
 * customer's details page by ID, then clears the selection so the row can be tapped again.
 */
using DravaRo.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravaRo.Client.Models;

namespace DravaRo.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerSearchByNamePage : ContentPage
    {
        public CustomerSearchByNamePage()
        {
            InitializeComponent();
            BindingContext = new CustomerSearchByNameOrCtsIdViewModel();

            customersList.ItemSelected += CustomersList_ItemSelected;
        }


        public async void CustomersList_ItemSelected(object sender,
        SelectedItemChangedEventArgs e)
        {
            var item = customersList.SelectedItem as Customer;

            // Setting SelectedItem back to null after navigation raises this event again with no
            // item, so that second call ends here.
            if (item == null)
                return;

            await Navigation.PushAsync(new CustomerDetailsPage(item.ID));
            // deselect
            customersList.SelectedItem = null;
        }

    }
}
