/*
 * Shows one customer contact through a view model built from the passed contact, which is also the
 * page's binding context. Each time the page appears, it adds an Edit toolbar button bound to the
 * view model's edit command if the settings report a connection, and clears the toolbar otherwise.
 * Two handlers open the phone dialer or mail app using the contact's business phone and email.
 */
using DravaRo.Client.Models;
using DravaRo.Client.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewCustomerContactPage : ContentPage
    {
        private readonly ViewCustomerContactViewModel vm;

        public ViewCustomerContactPage(CustomerContact contact)
        {
            InitializeComponent();

            BindingContext = vm = new ViewCustomerContactViewModel(Navigation, contact);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (vm.Settings.IsConnected)
            {
                // This check stops repeated appearances from adding a second Edit button.
                if (!ToolbarItems.Any())
                {
                    var editContactItem = new ToolbarItem
                    {
                        Text = DravaRo.Client.UI.Localization.LocalResourcesManager.Instance.GetString("Edit"),
                        Icon = "edit.png",
                        Command = vm.EditContactCommand
                    };
                    ToolbarItems.Add(editContactItem);
                }
            }
            else
            {
                // This clears every toolbar item, not only the Edit button.
                ToolbarItems.Clear();
            }
        }

        private void OpenPhoneDialer(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(vm.Contact.BusinessPhone))
            {
                // Spaces are removed, so "0721 123 456" becomes "tel:0721123456".
                var phoneNumber = vm.Contact.BusinessPhone.Replace(" ", string.Empty);
                Device.OpenUri(new Uri(string.Format("tel:{0}", phoneNumber)));
            }
        }

        private void OpenMailApp(object sender, EventArgs e)
        {
            // If the email is empty or only whitespace, the handler does nothing.
            if (!string.IsNullOrWhiteSpace(vm.Contact.Email))
            {
                Device.OpenUri(new Uri(string.Format("mailto:{0}", vm.Contact.Email)));
            }
        }
    }
}
