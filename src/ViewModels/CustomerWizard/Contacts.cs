using MvvmHelpers;
using DravaRo.Client.Validations;

namespace DravaRo.Client.ViewModels.CustomerWizard
{
    /// <summary>
    /// View Model to manage data/payload for Customer Wizard Contacts Section: the one contact sent
    /// with a new customer.
    /// </summary>
    public class Contacts : ObservableObject
    {
        public ValidatableObject<string> FirstName { get; } = new ValidatableObject<string>();

        public ValidatableObject<string> LastName { get; } = new ValidatableObject<string>();

        public ValidatableObject<string> BusinessPhone { get; } = new ValidatableObject<string>();

        public ValidatableObject<string> Email { get; } = new ValidatableObject<string>();

        /// <summary>
        /// Every field is validated, so each shows its own message.
        /// </summary>
        public bool Validate()
        {
            var firstName = FirstName.Validate();
            var lastName = LastName.Validate();
            var businessPhone = BusinessPhone.Validate();
            var email = Email.Validate();

            return firstName && lastName && businessPhone && email;
        }
    }
}
