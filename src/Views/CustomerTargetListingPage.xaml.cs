/*
 * Page code-behind that binds a new view model, reloads customers whenever the page appears, and
 * hands a selected list entry its own navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using DravaRo.Client.ViewModels;

namespace DravaRo.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerTargetListingPage : ContentPage
    {
        readonly CustomerTargetListingViewModel vm;

        public CustomerTargetListingPage()
        {
            InitializeComponent();

            this.BindingContext = vm = new CustomerTargetListingViewModel();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            await vm.SearchCustomersAsync();
        }

        async void SeeTargetListingDetails(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as UI.DrarebexMenuItem;

            if (item == null)
                return;

            // Resetting the selection lets the same entry open again; that reset re-fires this
            // handler, which the null check returns from.
            await item.NavigateAsync(Navigation);
            ((ListView)sender).SelectedItem = null;
        }
    }
}
