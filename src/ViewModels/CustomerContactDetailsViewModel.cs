/*
 * Edits a single customer contact and saves it either through the contacts service or, offline,
 * into the local SQLite table. The constructor records whether the contact is new (a ContactId of
 * zero) and watches the contact for its first property change to raise DataWasModified.
 * ExecuteSaveContactCommandAsync validates the names, saves, announces the result through
 * MessagingCenter as CustomerContactAdded or CustomerContactUpdated, and closes the page.
 * CustomerContactsViewModel listens for those two messages to refresh its list.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;
using DravaRo.Client.Services;
using DravaRo.Client.UI.Localization;
using Xamarin.Forms;

namespace DravaRo.Client.ViewModels
{
    public class CustomerContactDetailsViewModel : ViewModelBase
    {
        private readonly ICustomerContactsService customerContactsSvc;

        private PropertyChangedEventHandler onContactPropertyChanged;
        private bool dataWasModified;

        public CustomerContactDetailsViewModel(
            INavigation navigation, 
            CustomerContact contact) : base(navigation)
        {
            customerContactsSvc = DependencyService.Get<ICustomerContactsService>();

            SaveContactCommand = new Command(async () => await ExecuteSaveContactCommandAsync());

            Contact = contact;

            // The handler removes itself after the first change, so DataWasModified is set once
            // and later edits raise nothing here.
            onContactPropertyChanged = (sender, e) =>
            {
                DataWasModified = true;
                Contact.PropertyChanged -= onContactPropertyChanged;
            };

            Contact.PropertyChanged += onContactPropertyChanged;

            // This value is fixed here, so the message chosen after saving depends on it rather
            // than on any id the save may assign.
            IsNewContact = contact.ContactId == 0;
            Title = IsNewContact ? LocalResourcesManager.Instance.GetString("NewContact") : contact.FullName;
        }
        public bool DataWasModified
        {
            get { return dataWasModified; }
            set { SetProperty(ref dataWasModified, value); }
        }
        public bool IsNewContact { get; set; }
        public CustomerContact Contact { get; set; }
        public ICommand SaveContactCommand { get; private set; }

        public async Task ExecuteSaveContactCommandAsync()
        {
            if (IsBusy)
                return;

            if (!ContactInfoIsValid())
                return;

            IsBusy = true;

            try
            {
                if (Settings.IsConnected)
                {
                    await customerContactsSvc.SaveCustomerContactAsync(AuthToken, Contact);
                }
                else 
                {
                    await SaveContactOfflineAsync();
                }

                if (IsNewContact) 
                {
                    // Sent only after the save succeeded; a save that throws skips both messages
                    // and the navigation.
                    MessagingCenter.Send(this, "CustomerContactAdded", Contact);
                }
                else 
                {
                    MessagingCenter.Send(this, "CustomerContactUpdated", Contact);
                }

                // The page closes only on success; on error it stays open with the user's input.
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
                 ShowLocalizedMessage("Information", "SaveError");
            }
            finally
            {
                IsBusy = false;
            }
        }

        bool ContactInfoIsValid() 
        {
            // The first name needs at least one non-space character, while the last name only has
            // to be non-empty, so a last name of spaces passes.
            if (string.IsNullOrWhiteSpace(Contact.FirstName))
            {
                this.ShowLocalizedMessage("Information", "FirstNameIsRequiredIfYouDoNotKnowTheCon");
                return false;
            }

            if (String.IsNullOrEmpty(Contact.LastName))
            {
                this.ShowLocalizedMessage("Information", "LastNameIsRequiredIfYouDoNotKnowTheCont");
                return false;
            }

            return true;
        }

        async Task SaveContactOfflineAsync() 
        {
            DateTime utcNow = DateTime.UtcNow;
            var cnn = SQLiteDb.GetAsyncConnection();

            // A positive id means the row already exists locally and is updated in place, while
            // zero (a new contact) inserts a row.
            if (Contact.ContactId > 0)
            {
                var localContact = await cnn.FindAsync<LocalCustomerContact>(Contact.ContactId);
                localContact.FirstName = Contact.FirstName;
                localContact.LastName = Contact.LastName;
                localContact.BusinessPhone = Contact.BusinessPhone;
                localContact.Email = Contact.Email;
                localContact.UpdatedAtUtc = utcNow ;
                await cnn.UpdateAsync(localContact);
            }
            else 
            {
                // A SyncedAtUtc of DateTime.MinValue with HasToBeSync true marks the row as never
                // sent to the server.
                var localContact = new LocalCustomerContact()
                {
                    CustomerId = Contact.CustomerId,
                    FirstName = Contact.FirstName,
                    LastName = Contact.LastName,
                    BusinessPhone = Contact.BusinessPhone,
                    Email = Contact.Email,
                    CreatedAtUtc = utcNow,
                    UpdatedAtUtc = utcNow,
                    SyncedAtUtc = DateTime.MinValue,
                    HasToBeSync = true
                };

                await cnn.InsertAsync(localContact);
            }
        }
    }
}
