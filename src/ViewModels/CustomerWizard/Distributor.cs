using MvvmHelpers;
using DravaRo.Client.Helpers;
using DravaRo.Client.Models.Responses.CustomerWizard;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Validations;
using DravaRo.Client.Validations.Rules.Generic;
using System.Collections.Generic;

namespace DravaRo.Client.ViewModels.CustomerWizard
{
    /// <summary>
    /// View Model to manage data/payload for Customer Wizard Distributor Section.
    /// </summary>
    public class Distributor : ExtendedObservableObject
    {
        private bool _distributorEnabled;
        /// <summary>
        /// Gets or sets a value indicating whether [distributor enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [distributor enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool DistributorEnabled
        {
            get
            {
                return _distributorEnabled;
            }
            set
            {
                if (value != _distributorEnabled)
                {
                    _distributorEnabled = value;
                    OnPropertyChanged(nameof(DistributorEnabled));
                }
            }
        }

        private ValidatablePicker _distributor;
        /// <summary>
        /// Gets or sets the distributor picker.
        /// </summary>
        /// <value>
        /// The distributor picker.
        /// </value>
        public ValidatablePicker DistributorPicker
        {
            get
            {
                return _distributor;
            }

            set
            {
                SetProperty(ref _distributor, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Distributor"/> class.
        /// </summary>
        public Distributor()
        {
            DistributorPicker = new ValidatablePicker
            {
                Items = new ObservableRangeCollection<DropdownItem>(),
                Label = LocalResourcesManager.Instance.GetString("Distributor"),
                IsVisible = false
            };

        }

        /// <summary>
        /// Populates the specified response.
        /// </summary>
        /// <param name="response">The response.</param>
        public void Populate(List<DistributorsResponse> response)
        {
            // DistributorEnabled is held false while items are added and set true afterwards. It
            // ends up true even when the response is empty.
            DistributorEnabled = false;
            foreach (var distributor in response)
            {
                DistributorPicker.Items.Add(new DropdownItem()
                {
                    ID = distributor.ID,
                    Name = distributor.Name
                });
                // Visibility is set only inside the loop, so an empty response leaves the picker
                // hidden.
                DistributorPicker.IsVisible = true;
            }

            OnPropertyChanged("Distributors");
            DistributorEnabled = true;
        }

        /// <summary>
        /// Adds the validations.
        /// </summary>
        internal void SetValidations(bool distributorRequired)
        {
            // When no distributor is required, no rule is added by this method.
            if (distributorRequired)
            {
                DistributorPicker.Validations.Add(new IsDropdownItemSelected<DropdownItem> { ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseSelectACustomerForTheRelationship") });
            }
        }

       
        /// <summary>
        /// The result reflects only the rules already attached by SetValidations.
        /// </summary>
        public bool Validate()
        {
            DistributorPicker.Validate();
            return DistributorPicker.IsValid;
        }
    }
}
