/*
 * Shows the contacts of one customer, loaded once from the contacts service when connected or from
 * the local SQLite table otherwise. The constructor subscribes to the CustomerContactAdded and
 * CustomerContactUpdated messages sent by CustomerContactDetailsViewModel. An added contact
 * triggers a full reload, while an updated one is swapped into the current list. ContactsLoaded
 * and IsBusy together keep LoadContactsAsync from running twice. The add handler clears
 * ContactsLoaded to allow a reload.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using SQLite;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;
using DravaRo.Client.Services;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Views;
using Xamarin.Forms;
using System.Collections.Generic;

namespace DravaRo.Client.ViewModels
{
    public class CustomerContactsViewModel : ViewModelBase
    {
        private readonly ICustomerContactsService customerContactsSvc;
        private readonly int customerId;
        /// <summary>
        /// Starts true, so the empty-state flag stays set until a load finds contacts.
        /// </summary>
        private bool noContacts = true;

        public MvvmHelpers.ObservableRangeCollection<CustomerContact> Contacts { get; set; } = new MvvmHelpers.ObservableRangeCollection<CustomerContact>();

        public CustomerContactsViewModel(
            INavigation navigation, 
            int customerId) : base(navigation)
        {
            customerContactsSvc = DependencyService.Get<ICustomerContactsService>();
            this.customerId = customerId;
            Title = LocalResourcesManager.Instance.GetString("Contacts");
            AddContactCommand = new Command(async () => await ExecuteAddContactCommandAsync());

            MessagingCenter.Subscribe<CustomerContactDetailsViewModel, CustomerContact>(this, "CustomerContactAdded", 
                async (s, c) => await OnCustomerContactAddedAsync(s, c));

            MessagingCenter.Subscribe<CustomerContactDetailsViewModel, CustomerContact>(this, "CustomerContactUpdated",
                OnCustomerContactUpdated);
        }

        public bool ContactsLoaded { get; set; }

        public bool NoContacts 
        {
            get { return noContacts; }
            set { SetProperty(ref noContacts, value); }
        }
        
        public ICommand AddContactCommand { get; private set; }
        async Task ExecuteAddContactCommandAsync() 
        {
            // The new contact carries this customer's id, which the message handlers later compare
            // against customerId.
            await Navigation.PushAsync(new UpdateCustomerContactPage(new CustomerContact(customerId)));
        }

        public async Task LoadContactsAsync()
        {
            // Once ContactsLoaded is true, later calls do nothing until
            // OnCustomerContactAddedAsync resets it.
            if (IsBusy || ContactsLoaded)
                return;

            IsBusy = true;

            // Starts empty, so a failed load falls through to the NoContacts branch with no null
            // check needed.
            IEnumerable<CustomerContact> contacts = Enumerable.Empty<CustomerContact>();

            try
            { 
                if (Settings.IsConnected)
                {
                    contacts = await customerContactsSvc.GetCustomerContactsAsync(AuthToken, customerId);
                }
                else 
                {
                    contacts = await GetLocalContactsAsync();
                }
            }
            catch (System.Exception)
            {
                // The error is shown but loading still finishes: ContactsLoaded becomes true, so
                // the list does not retry by itself.
                ShowMessage("Error", "There was an error loading this customer's contacts, please try again later.");
            }

            if (contacts.Any())
            {
                Contacts.AddRange(contacts);
                NoContacts = false;        
            }
            else 
            {
                NoContacts = true;
            }

            ContactsLoaded = true;
            IsBusy = false;
        }

        public async Task OnCustomerContactAddedAsync(CustomerContactDetailsViewModel sender, CustomerContact contactAdded)
        {
            // Lists of other customers still subscribed (pages left but not yet collected) keep
            // their contacts.
            if (contactAdded.CustomerId != customerId)
                return;
            // Clearing first and resetting ContactsLoaded lets LoadContactsAsync refetch the whole
            // list, including any id the save assigned. The call still returns early if a load is
            // already in progress.
            Contacts.Clear();
            ContactsLoaded = false;
            await LoadContactsAsync();
        }

        void OnCustomerContactUpdated(CustomerContactDetailsViewModel source, CustomerContact contact) 
        {
            // Lists of other customers still subscribed (pages left but not yet collected) have no
            // such contact.
            if (contact.CustomerId != customerId)
                return;
            // A list whose load failed, or that was loaded offline under local ids, has no such
            // contact.
            var oldContact = Contacts.SingleOrDefault(x => x.ContactId == contact.ContactId);
            if (oldContact == null)
                return;
            // The updated contact is appended, so it moves to the end of the list. Two contacts
            // with the same id would make SingleOrDefault throw.
            Contacts.Remove(oldContact);
            Contacts.Add(contact);
        }

        async Task<IEnumerable<CustomerContact>> GetLocalContactsAsync() 
        {
            var localContacts = 
                await SQLiteDb.GetAsyncConnection().Table<LocalCustomerContact>().
                    Where(x => x.CustomerId == customerId).ToListAsync();
            
            // The local row Id becomes ContactId, the id the details page passes to FindAsync when
            // saving offline. The Select is lazy and runs again each time the result is
            // enumerated.
            return localContacts.Select(x => 
                new CustomerContact(x.CustomerId) 
                {
                    ContactId = x.Id,
                    FirstName = x.FirstName,
                    LastName = x.LastName,
                    BusinessPhone = x.BusinessPhone,
                    Email = x.Email,
                    PrimaryContact = x.PrimaryContact
                });
        }
    }
}
