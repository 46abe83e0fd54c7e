/*
 * Builds the contact details form once, on the page's first appearance: editable cells when
 * connected or when the contact is new, otherwise read-only cells with the save button hidden.
 * Both paths add one table section to contactDetailsForm, reading from the view model that is also
 * the BindingContext.
 */
using DravaRo.Client.ViewModels;
using Xamarin.Forms;
using DravaRo.Client.UI;
using DravaRo.Client.Models;
using DravaRo.Client.Services;

namespace DravaRo.Client.Views
{
    public partial class UpdateCustomerContactPage : ContentPage
    {
        private readonly CustomerContactDetailsViewModel vm;
        /// <summary>
        /// Set after the first build, because OnAppearing runs again each time the page reappears,
        /// and without this guard a second section would be appended.
        /// </summary>
        private bool formLoaded;

        public UpdateCustomerContactPage()
        {
            ;
        }

        public UpdateCustomerContactPage(CustomerContact contact)
        {
            InitializeComponent();

            BindingContext = this.vm = new CustomerContactDetailsViewModel(this.Navigation, contact);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AddFormItems();
        }

        private void AddFormItems()
        {
            //Run once
            if (formLoaded)
            {
                return;
            }

            if (this.vm.Settings.IsConnected || vm.IsNewContact)
            {
                AddFormItemsWhenOnline();
            }
            else
            {
                AddFormItemsWhenUpdatingOffline();

                // Existing contacts shown while offline are read-only, so saving is withheld.
                this.saveButton.IsVisible = false;
            }

            formLoaded = true;
        }

        private void AddFormItemsWhenOnline()
        {
            // Paths like "Contact.FirstName" come from nameof, so they follow property renames and
            // resolve against the BindingContext.
            var section = new TableSection()
            {
                CellFactory.GetLocalizedTextBoxCell("ContactFirstName", nameof(vm.Contact) + "." + nameof(vm.Contact.FirstName)),
                CellFactory.GetLocalizedTextBoxCell("ContactLastName", nameof(vm.Contact) + "." + nameof(vm.Contact.LastName)),
                CellFactory.GetLocalizedTextBoxCell("BusinessPhone", nameof(vm.Contact) + "." + nameof(vm.Contact.BusinessPhone), keyboard: Keyboard.Telephone),
                CellFactory.GetLocalizedTextBoxCell("Email", nameof(vm.Contact) + "." + nameof(vm.Contact.Email), keyboard: Keyboard.Email)
            };

            this.contactDetailsForm.Root.Add(section);
        }

        private void AddFormItemsWhenUpdatingOffline()
        {
            // These cells receive the contact's current string values rather than binding paths.
            var section = new TableSection()
            {
                CellFactory.GetLocalizedReadOnlyCell("ContactFirstName", vm.Contact.FirstName),
                CellFactory.GetLocalizedReadOnlyCell("ContactLastName", vm.Contact.LastName),
                CellFactory.GetLocalizedReadOnlyCell("BusinessPhone", vm.Contact.BusinessPhone),
                CellFactory.GetLocalizedReadOnlyCell("Email", vm.Contact.Email)
            };

            this.contactDetailsForm.Root.Add(section);
        }
    }
}
