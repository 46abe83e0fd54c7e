using Acr.UserDialogs;
using MvvmHelpers;
using DravaRo.Client.Helpers;
using DravaRo.Client.Models.Responses.CustomerWizard;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Validations;
using DravaRo.Client.Validations.Rules.Generic;
using Xamarin.Forms;

namespace DravaRo.Client.ViewModels.CustomerWizard
{
    /// <summary>
    /// View Model to manage data/payload for Customer Wizard Addresses Section.
    /// </summary>
    public class Addresses : ExtendedObservableObject
    {
        private string _countryName;
        private long _countryID;
        private ValidatablePicker state;


        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public ValidatableObject<string> Address { get; set; } = new ValidatableObject<string>();

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>
        /// The city.
        /// </value>
        public ValidatableObject<string> City { get; set; } = new ValidatableObject<string>();

        /// <summary>
        /// Gets or sets the postal code.
        /// </summary>
        /// <value>
        /// The postal code.
        /// </value>
        public ValidatableObject<string> PostalCode { get; set; } = new ValidatableObject<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Addresses"/> class.
        /// </summary>
        public Addresses()
        {
            // The state picker starts visible with an empty list. Populate fills it from the
            // server states.
            State = new ValidatablePicker()
            {
                Items = new ObservableRangeCollection<DropdownItem>(),
                Label = LocalResourcesManager.Instance.GetString("State"),
                IsVisible = true
            };
        }

        /// <summary>
        /// Fills the country fields and the state list from the server response, then attaches the
        /// required-field rules. The rules are added here rather than in the constructor, so they
        /// exist only after Populate has run.
        /// </summary>
        public void Populate(CustomerWizardDataResponse response)
        {
            CountryName = response.CountryName;
            CountryID = response.CountryId;

            foreach (var action in response.States)
            {
                State.Items.Add(new DropdownItem()
                {
                    ID = action.Id,
                    Name = action.Name
                });
            }
            AddValidations();
        }

        /// <summary>
        /// Adds the validations.
        /// </summary>
        private void AddValidations()
        {
            Address.Validations.Add(new IsNotNullOrEmptyRule<string>
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseEnterAnAddressLine")
            });
            City.Validations.Add(new IsNotNullOrEmptyRule<string>
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseEnterACity")
            });
            PostalCode.Validations.Add(new IsNotNullOrEmptyRule<string>
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("ValidatePostalCode")
            });
            // State is checked with IsDropdownItemSelected because it is a picker, while the three
            // text fields use IsNotNullOrEmptyRule.
            State.Validations.Add(new IsDropdownItemSelected<DropdownItem>
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseSelectEnterAState")
            });
        }


        /// <summary>
        /// All four fields are validated before their results are combined, so each one shows its
        /// own message. Chaining the Validate calls with &amp;&amp; would stop at the first failure
        /// and leave later fields unmarked.
        /// </summary>
        public bool Validate()
        {
            Address.Validate();
            City.Validate();
            PostalCode.Validate();
            State.Validate();

            return Address.IsValid
                && City.IsValid
                && PostalCode.IsValid
                && State.IsValid; 
        }

        /// <summary>
        /// Gets or sets the name of the country.
        /// </summary>
        /// <value>
        /// The name of the country.
        /// </value>
        public string CountryName
        {
            get
            {
                return _countryName;
            }
            set
            {
                _countryName = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged(nameof(CountryName));
            }
        }

        /// <summary>
        /// Gets or sets the country identifier.
        /// </summary>
        /// <value>
        /// The country identifier.
        /// </value>
        public long CountryID
        {
            get
            {
                return _countryID;
            }
            set
            {
                _countryID = value;
                OnPropertyChanged(nameof(CountryID));
            }
        }
     
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public ValidatablePicker State
        {
            get
            {
                return state;
            }
            set
            {
                SetProperty(ref state, value);
            }
        }
    }
}
