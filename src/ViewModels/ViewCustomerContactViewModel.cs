using DravaRo.Client.Models;
using DravaRo.Client.Views;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DravaRo.Client.ViewModels
{
    /// <summary>
    /// The View Customer Contact View Model
    /// </summary>
    public class ViewCustomerContactViewModel : ViewModelBase
    {
        public ViewCustomerContactViewModel(INavigation navigation, CustomerContact contact)
            : base(navigation)
        {
            EditContactCommand = new Command(async () =>
            {
                await ExecuteEditContactCommandAsync();
            });

            Contact = contact;

            // Contact must not be null; FullName is read here without a check.
            Title = contact.FullName;
            // Subscribing here with this instance as subscriber keeps the shown details in step
            // when the contact is saved on the details page; views of other contacts, still
            // subscribed until collected, ignore it.
            MessagingCenter.Subscribe<CustomerContactDetailsViewModel, CustomerContact>(
                this,
                "CustomerContactUpdated",
                OnCustomerContactUpdated);
        }

        /// <summary>
        /// Gets the selected Customer Contact
        /// </summary>
        public CustomerContact Contact { get; set; }

        /// <summary>
        /// The command to edit the selected Customer Contact
        /// </summary>
        public ICommand EditContactCommand { get; private set; }

        /// <summary>
        /// Executes the command to edit the selected customer contact
        /// </summary>
        /// <returns>Async Task</returns>
        private async Task ExecuteEditContactCommandAsync()
        {
            // The edit page receives the same Contact instance this view model shows.
            await Navigation.PushAsync(new UpdateCustomerContactPage(Contact));
        }

        private void OnCustomerContactUpdated(CustomerContactDetailsViewModel source, CustomerContact contact)
        {
            if (contact.ContactId != Contact.ContactId)
                return;
            // Only the name, business phone and email are copied onto the existing Contact object,
            // so any other field changed elsewhere stays as it was here.
            Contact.FirstName = contact.FirstName;
            Contact.LastName = contact.LastName;
            Contact.BusinessPhone = contact.BusinessPhone;
            Contact.Email = contact.Email;
            // The title is reset because it was set once from FullName in the constructor and does
            // not follow later name changes.
            Title = contact.FullName;
        }
    }
}
