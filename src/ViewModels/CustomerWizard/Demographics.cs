using MvvmHelpers;
using DravaRo.Client.Models.Responses.CustomerWizard;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Validations;
using DravaRo.Client.Validations.Rules.Generic;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DravaRo.Client.ViewModels.CustomerWizard
{
    /// <summary>
    /// View Model to manage data/payload for Customer Wizard Demographics Section.
    /// </summary>
    public class Demographics : ObservableObject
    {
        private ValidatablePicker customerType;
        private ValidatablePicker collisionTerritory;
        private ValidatablePicker secondaryTerritory;
        private ValidatablePicker commercialTerritory;


        /// <summary>
        /// Gets or sets the name of the customer.
        /// </summary>
        /// <value>
        /// The name of the customer.
        /// </value>
        public ValidatableObject<string> CustomerName { get; set; } = new ValidatableObject<string>();


        private string _customerStatus;

        /// <summary>
        /// Gets or sets the type of the customer.
        /// </summary>
        /// <value>
        /// The type of the customer.
        /// </value>
        public ValidatablePicker CustomerType
        {
            get
            {
                return customerType;
            }
            set
            {
                SetProperty(ref customerType, value);
            }
        }
        /// <summary>
        /// Gets or sets the collision territory.
        /// </summary>
        /// <value>
        /// The collision territory.
        /// </value>
        public ValidatablePicker CollisionTerritory
        {
            get
            {
                return collisionTerritory;
            }
            set
            {
                SetProperty(ref collisionTerritory, value);
            }
        }

        /// <summary>
        /// Gets or sets the secondary territory.
        /// </summary>
        /// <value>
        /// The secondary territory.
        /// </value>
        public ValidatablePicker SecondaryTerritory
        {
            get
            {
                return secondaryTerritory;
            }
            set
            {
                SetProperty(ref secondaryTerritory, value);
            }
        }
        /// <summary>
        /// Gets or sets the commercial territory.
        /// </summary>
        /// <value>
        /// The commercial territory.
        /// </value>
        public ValidatablePicker CommercialTerritory
        {
            get
            {
                return commercialTerritory;
            }
            set
            {
                SetProperty(ref commercialTerritory, value);
            }
        }

        /// <summary>
        /// The customer type picker is always visible. The three territory pickers start hidden and
        /// become visible only when Populate finds their segment in the sales structure.
        /// </summary>
        public Demographics()
        {
            CustomerType = new ValidatablePicker()
            {
                Items = new ObservableRangeCollection<DropdownItem>(),
                Label = LocalResourcesManager.Instance.GetString("CustomerType"),
                IsVisible = true
            };

            //Sales Structure
            CollisionTerritory = new ValidatablePicker()
            {
                Items = new ObservableRangeCollection<DropdownItem>(),
                Label = CollisionTerritoryLabel,
                IsVisible = false
            };

            SecondaryTerritory = new ValidatablePicker()
            {
                Items = new ObservableRangeCollection<DropdownItem>(),
                Label = SecondaryTerritoryLabel,
                IsVisible = false
            };

            CommercialTerritory = new ValidatablePicker()
            {
                Items = new ObservableRangeCollection<DropdownItem>(),
                Label = CommercialTerritoryLabel,
                IsVisible = false
            };

            // Listens to PropertyChanging rather than PropertyChanged so that both the old and the
            // new selection are available. Only Value and SelectedItem changes are handled.
            CollisionTerritory.PropertyChanging += (sender, e) =>
            {
                if ((e.PropertyName != "Value") && (e.PropertyName != "SelectedItem"))
                    return;

                // For these two property names the args must be
                // PropertyChangingWithOldValueArgs<DropdownItem>; otherwise arg is null and the
                // next line throws.
                PropertyChangingWithOldValueArgs<DropdownItem> arg = e as PropertyChangingWithOldValueArgs<DropdownItem>;

                // Clearing the picker, or picking the item already selected, sends nothing. Only a
                // real new choice is broadcast.
                if ((arg.NewValue == null) || (arg.OriginalValue == arg.NewValue))
                    return;

                // The selected DropdownItem is the sender of the "CollisionTerritorySelected"
                // message, so subscribers must register for the DropdownItem sender type.
                MessagingCenter.Send(arg.NewValue, "CollisionTerritorySelected");
            };
        }

        public void Populate(CustomerWizardDataResponse response)
        {
            foreach (var action in response.CustomerTypes)
            {
                CustomerType.Items.Add(new DropdownItem()
                {
                    Name = action.Name,
                    ID = action.Id,
                });
            }

            // Each segment gets the territories whose ParentSalesStructureId equals the segment
            // Id. For example, with segment 1 and territories whose parents are 1, 1 and 2,
            // segment 1 receives two items.
            foreach (var segment in response.SalesStructure.SegmentList)
            {
                //Add territories to segment
                var territories = new List<DropdownItem>();
                foreach(var territory in response.SalesStructure.TerritoryList)
                {
                    if (segment.Id == territory.ParentSalesStructureId)
                        territories.Add(new DropdownItem()
                        {
                            ID = territory.Id,
                            Name = territory.Name
                        });
                }
                //1 - collision, 2- commercial, 6-secondary
                //1
                if (segment.Id == 1)
                {
                    // The empty item goes first, so index 0 is a blank choice ahead of the real
                    // territories.
                    CollisionTerritory.Items.Add(DropdownItem.EmptyItem);
                    CollisionTerritory.Items.AddRange(territories);
                    // The required rule is added only when the server flags the segment as
                    // required. Otherwise this picker carries no rule from this method.
                    if (segment.SegmentListRequired)
                        CollisionTerritory.Validations.Add(new IsElementSelectedFromCollectionRule
                        {
                            ValidationMessage = $"{LocalResourcesManager.Instance.GetString("Collision")} {LocalResourcesManager.Instance.GetString("TerritoryIsRequired")}"
                        });

                    // DefaultId is matched against the string form of each ID, so "42" selects the
                    // item whose ID is 42. If nothing matches, FirstOrDefault returns null,
                    // IndexOf gives -1, and the picker is left with no selection.
                    if (!string.IsNullOrWhiteSpace(segment.DefaultId))
                        CollisionTerritory.SelectedIndex = CollisionTerritory.Items.IndexOf(CollisionTerritory.Items.FirstOrDefault(t => t.ID.ToString() == segment.DefaultId));

                    // Segments with IDs other than 1, 2 and 6 are ignored, and the picker of any
                    // segment missing from the response stays hidden.
                    CollisionTerritory.IsVisible = true;
                }
                //2
                else if (segment.Id == 2)
                {
                    CommercialTerritory.Items.Add(DropdownItem.EmptyItem);
                    CommercialTerritory.Items.AddRange(territories);
                    if (segment.SegmentListRequired)
                        CommercialTerritory.Validations.Add(new IsElementSelectedFromCollectionRule
                        {
                            ValidationMessage = $"{LocalResourcesManager.Instance.GetString("Commercial")} {LocalResourcesManager.Instance.GetString("TerritoryIsRequired")}"
                        });

                    if(!string.IsNullOrWhiteSpace(segment.DefaultId))
                        CommercialTerritory.SelectedIndex = CommercialTerritory.Items.IndexOf(CommercialTerritory.Items.FirstOrDefault(t => t.ID.ToString() == segment.DefaultId));

                    CommercialTerritory.IsVisible = true;
                }
                //6
                else if (segment.Id == 6)
                {
                    SecondaryTerritory.Items.Add(DropdownItem.EmptyItem);
                    SecondaryTerritory.Items.AddRange(territories);
                    if (segment.SegmentListRequired)
                        SecondaryTerritory.Validations.Add(new IsElementSelectedFromCollectionRule
                        {
                            ValidationMessage = $"{LocalResourcesManager.Instance.GetString("Secondary")} {LocalResourcesManager.Instance.GetString("TerritoryIsRequired")}"
                        });

                    if(!string.IsNullOrWhiteSpace(segment.DefaultId))
                        SecondaryTerritory.SelectedIndex = SecondaryTerritory.Items.IndexOf(SecondaryTerritory.Items.FirstOrDefault(t => t.ID.ToString() == segment.DefaultId));

                    SecondaryTerritory.IsVisible = true;
                }

            }

            CustomerStatus = response.CustomerStatus;
            CustomerStatusID = response.CustomerStatusId;
            CountryID = response.CountryId;

            // The name and type rules are attached only after the lists are filled, so they exist
            // only once Populate has run.
            AddValidations();

            OnPropertyChanged("CustomerTypes");
        }

        /// <summary>
        /// Gets the collision territory label.
        /// </summary>
        /// <value>
        /// The collision territory label.
        /// </value>
        public string CollisionTerritoryLabel
        {
            get
            {
                return LocalResourcesManager.Instance.GetString("Collision") + " " + LocalResourcesManager.Instance.GetString("TerritoryLabel");
            }
        }

        /// <summary>
        /// Gets the secondary territory label.
        /// </summary>
        /// <value>
        /// The secondary territory label.
        /// </value>
        public string SecondaryTerritoryLabel
        {
            get
            {
                return LocalResourcesManager.Instance.GetString("Secondary") + " " + LocalResourcesManager.Instance.GetString("TerritoryLabel");
            }
        }

        /// <summary>
        /// Gets the commercial territory label.
        /// </summary>
        /// <value>
        /// The commercial territory label.
        /// </value>
        public string CommercialTerritoryLabel
        {
            get
            {
                return LocalResourcesManager.Instance.GetString("Commercial") + " " + LocalResourcesManager.Instance.GetString("TerritoryLabel");
            }
        }

        /// <summary>
        /// Adds the validations.
        /// </summary>
        private void AddValidations()
        {
            CustomerName.Validations.Add(new IsNotNullOrEmptyRule<string>
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("CustomerWizardCustomerName")
            });

            CustomerType.Validations.Add(new IsElementSelectedFromCollectionRule
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("CustomerWizardCustomerType")
            });
        }

        /// <summary>
        /// Every field, including hidden territory pickers, is validated before the results are
        /// combined, so each invalid field shows its message.
        /// </summary>
        public bool Validate()
        {
            CustomerName.Validate();
            CustomerType.Validate();

            CollisionTerritory.Validate();
            SecondaryTerritory.Validate();
            CommercialTerritory.Validate();

            return
                CustomerName.IsValid
                && CustomerType.IsValid
                && CollisionTerritory.IsValid
                && SecondaryTerritory.IsValid
                && CommercialTerritory.IsValid;
                
        }


        /// <summary>
        /// Gets or sets the customer status identifier.
        /// </summary>
        /// <value>
        /// The customer status identifier.
        /// </value>
        public string CustomerStatusID { get; set; }

        /// <summary>
        /// Gets or sets the customer status.
        /// </summary>
        /// <value>
        /// The customer status.
        /// </value>
        public string CustomerStatus
        {
            get
            {
                return _customerStatus;
            }
            set
            {
                SetProperty(ref _customerStatus, value);
            }
        }

        /// <summary>
        /// Gets or sets the customer type identifier.
        /// </summary>
        /// <value>
        /// The customer type identifier.
        /// </value>
        public long CustomerTypeID { get; set; }

        /// <summary>
        /// Gets or sets the collision territory identifier.
        /// </summary>
        /// <value>
        /// The collision territory identifier.
        /// </value>
        public string CollisionTerritoryID { get; set; }

        /// <summary>
        /// Gets or sets the secondary territory identifier.
        /// </summary>
        /// <value>
        /// The secondary territory identifier.
        /// </value>
        public string SecondaryTerritoryID { get; set; }

        /// <summary>
        /// Gets or sets the commercial territory identifier.
        /// </summary>
        /// <value>
        /// The commercial territory identifier.
        /// </value>
        public string CommercialTerritoryID { get; set; }

        public long CountryID { get; set; }
    }
}
