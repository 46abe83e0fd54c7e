/*
 * Drives the screen for recording a customer's win or loss. It loads wizard data and distributors
 * from the customer wizard service, then turns them into dropdown pickers, relationship switches
 * and a paint lines table, validates the form and submits it. Choosing a manufacturer refills the
 * brand picker, and choosing a brand refills the line picker, through PropertyChanged handlers
 * attached in SetData. On a loss form, changing the line also edits the paint lines table, and one
 * brand snapshot is kept so the last addition can be undone. GetDataAsync must finish first,
 * because the pickers and handlers that the later steps use are created inside it.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmHelpers;
using DravaRo.Client.Models.Requests.WonLossCustomerWizard;
using DravaRo.Client.Models.Responses.CustomerWizard;
using DravaRo.Client.Models.UI;
using DravaRo.Client.Services;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Validations;
using DravaRo.Client.Validations.Rules;
using DravaRo.Client.Validations.Rules.Generic;
using DravaRo.Client.ViewModels.CustomerWizard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DravaRo.Client.ViewModels
{
    /// <summary>
    /// Screen model for recording that a customer was won from, or lost to, a competitor. GetDataAsync
    /// must finish before the pickers, the paint lines table or SendAsync are used, because they are all
    /// built from the loaded data.
    /// </summary>
    public class WinLossWizardViewModel : ViewModelBase
    {
        #region Public Properties

        /// <summary>
        /// Set in GetDataAsync from data.WinLossType: 1 picks the win form and any other value the
        /// loss form. It raises no change notification of its own, which is why SetData raises the
        /// label notifications by hand. It also decides whether single options are auto-selected
        /// and whether line changes edit the paint lines table.
        /// </summary>
        public bool IsWinForm { get; set; }

        /// <summary>
        /// Caption for the manufacturer picker. SetData copies it into ManufacturersPicker.Label
        /// once, so the picker keeps the caption that matched IsWinForm at that moment.
        /// </summary>
        public string WinToLostFromLabel => IsWinForm
            ? LocalResourcesManager.Instance.GetString("WonFrom")
            : LocalResourcesManager.Instance.GetString("LostTo");

        public string WinLossDateLabel => IsWinForm
            ? LocalResourcesManager.Instance.GetString("WinDate")
            : LocalResourcesManager.Instance.GetString("LossDate");

        /// <summary>
        /// Segment ID 1 gives the automotive name; any other ID, including 0, gives the fleet and
        /// LIC resource strings joined by a slash.
        /// </summary>
        public string SegmentText => SelectedSegmentID == 1
            ? LocalResourcesManager.Instance.GetString("SegmentAutomotive")
            : (LocalResourcesManager.Instance.GetString("SegmentFleet") + "/" +
                LocalResourcesManager.Instance.GetString("SegmentLIC"));

        private DateTime _preSelectedDate;
        /// <summary>
        /// Date the view shows as preselected. SetData takes the stored data.WinLossDate or, when
        /// that is null, the day before today.
        /// </summary>
        public DateTime PreSelectedDate
        {
            get => _preSelectedDate;
            set => SetProperty(ref _preSelectedDate, value);
        }

        /// <summary>
        /// Filled once in SetData and handed to ManufacturersPicker as its item list, so both refer
        /// to the same collection. Brands is also filled there, but the brand picker gets its own
        /// collection, which UpdateBrands refills for each manufacturer.
        /// </summary>
        public ObservableRangeCollection<DropdownItem> Manufacturers { get; set; }
            = new ObservableRangeCollection<DropdownItem>();

        public ObservableRangeCollection<DropdownItem> Brands { get; set; }
            = new ObservableRangeCollection<DropdownItem>();

        public ObservableRangeCollection<DropdownItem> Lines { get; set; }
            = new ObservableRangeCollection<DropdownItem>();

        public ObservableRangeCollection<DropdownItem> Managers { get; set; }
            = new ObservableRangeCollection<DropdownItem>();

        public ObservableRangeCollection<DropdownItem> Reasons { get; set; }
            = new ObservableRangeCollection<DropdownItem>();

        /// <summary>
        /// Gets an empty item first and then one entry per distributor. It is shared with
        /// DistributorPicker as that picker's item list.
        /// </summary>
        public ObservableRangeCollection<DropdownItem> Distributors { get; set; } =
            new ObservableRangeCollection<DropdownItem>();

        /// <summary>
        /// One switch per related customer. SetData replaces the collection and
        /// SetRelationshipsTable turns its items into grid rows.
        /// </summary>
        public ObservableRangeCollection<SwitchItem> Relationships { get; set; }
            = new ObservableRangeCollection<SwitchItem>();

        private ValidatablePicker _manufacturersPicker;
        public ValidatablePicker ManufacturersPicker
        {
            get => _manufacturersPicker;
            set => SetProperty(ref _manufacturersPicker, value);
        }

        private ValidatablePicker _brandsPicker;
        public ValidatablePicker BrandsPicker
        {
            get => _brandsPicker;
            set => SetProperty(ref _brandsPicker, value);
        }

        private ValidatablePicker _linesPicker;
        public ValidatablePicker LinesPicker
        {
            get => _linesPicker;
            set => SetProperty(ref _linesPicker, value);
        }

        private ValidatablePicker _territoryManagerPicker;
        public ValidatablePicker TerritoryManagerPicker
        {
            get => _territoryManagerPicker;
            set => SetProperty(ref _territoryManagerPicker, value);
        }

        private ValidatablePicker _reasonPicker;
        public ValidatablePicker ReasonPicker
        {
            get => _reasonPicker;
            set => SetProperty(ref _reasonPicker, value);
        }

        private ValidatablePicker _recordStatusPicker;
        public ValidatablePicker RecordStatusPicker
        {
            get => _recordStatusPicker;
            set => SetProperty(ref _recordStatusPicker, value);
        }

        private ValidatablePicker _distributorPicker;
        public ValidatablePicker DistributorPicker
        {
            get => _distributorPicker;
            set => SetProperty(ref _distributorPicker, value);
        }

        /// <summary>
        /// Free-text reason that is shown only when the chosen reason ID is in OtherReasonIDs.
        /// UpdateOtherReasonTextBox toggles its visibility and its required rule.
        /// </summary>
        private ValidatableObject<string> _otherReason = new ValidatableObject<string>();
        public ValidatableObject<string> OtherReason
        {
            get => _otherReason;
            set => SetProperty(ref _otherReason, value);
        }

        /// <summary>
        /// Starts with no value. The constructor then sets it to today, and AddValidations gives it
        /// a not-empty rule and a rule compared against data.WinLossDate.
        /// </summary>
        private ValidatableDateTime _wonLossDate = new ValidatableDateTime
        {
            Value = null
        };
        public ValidatableDateTime WonLossDate
        {
            get => _wonLossDate;
            set => SetProperty(ref _wonLossDate, value);
        }

        /// <summary>
        /// Replaced with a fresh instance at the start of each GetDataAsync call and checked as
        /// part of Validate.
        /// </summary>
        private CustomerWizard.ExtendedData _extendedData;
        public CustomerWizard.ExtendedData ExtendedData
        {
            get => _extendedData;
            set => SetProperty(ref _extendedData, value);
        }

        /// <summary>
        /// Placeholder until SetData replaces it with a table built from the loaded data. The
        /// loss-form line handler edits the Brands of the current instance.
        /// </summary>
        private PaintLinesTable _paintLinesTable = new PaintLinesTable();
        public PaintLinesTable PaintLinesTable
        {
            get => _paintLinesTable;
            set => SetProperty(ref _paintLinesTable, value);
        }

        /// <summary>
        /// Each read builds a new Command. Executing it awaits SendAsync and discards the boolean
        /// result.
        /// </summary>
        public ICommand SendCommand => new Xamarin.Forms.Command(async () => await SendAsync());

        /// <summary>
        /// Reason IDs that call for a written comment. The list is rebuilt on each read and checked
        /// with Contains in UpdateOtherReasonTextBox.
        /// </summary>
        private List<long> OtherReasonIDs => new List<long>
        {
            601,
            620,
            5610,
            5573,
        };

        /// <summary>
        /// SendAsync submits only when this is true and Validate also passes.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// SendAsync sets this to false while it sends, so the bound form can be disabled.
        /// </summary>
        private bool _isFormEnabled;
        public bool IsFormEnabled
        {
            get => _isFormEnabled;
            set => SetProperty(ref _isFormEnabled, value);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Line entry taken out of the paint lines table when AddLineToTable replaces an entry that
        /// has the same ID.
        /// </summary>
        private PaintLinesLine _tableLineOnHold { get; set; }
        /// <summary>
        /// Single brand snapshot used to undo table edits on a loss form. AddLineToTable stores a
        /// brand object here before it adds a line to an existing brand. RemoveLineFromTable stores
        /// a brand here when it removes that brand because its last line went. RemoveLineFromTable
        /// puts the held object back in place of the brand with the same ID while that brand is
        /// still in the table.
        /// </summary>
        private PaintLinesBrand _tableBrandOnHold { get; set; }

        #endregion

        /// <summary>
        /// Customer and segment passed to both service calls in GetDataAsync. SelectedSegmentID
        /// also chooses SegmentText.
        /// </summary>
        public readonly int CustomerID;
        public readonly int SelectedSegmentID;

        private readonly ICustomerWizardService _customerWizardService;
        /// <summary>
        /// Set by GetDataAsync. Every picker, the paint lines table and the date rule are built
        /// from it, so none of them can exist before it loads.
        /// </summary>
        public CustomerWinLossWizardDataResponse data;
        /// <summary>
        /// May be null; SetData then adds only the empty distributor item.
        /// </summary>
        public List<DistributorsResponse> distributorsData;
        public int CustomerCountryID;

        /// <summary>
        /// Only stores the IDs, resolves the service and sets the title and today's date. No data
        /// is loaded until GetDataAsync is awaited.
        /// </summary>
        public WinLossWizardViewModel(INavigation navigation, int customerID, int selectedSegmentID) : base(navigation)
        {
            CustomerID = customerID;
            SelectedSegmentID = selectedSegmentID;
            _customerWizardService = DependencyService.Get<ICustomerWizardService>();

            Title = LocalResourcesManager.Instance.GetString("WinLoss");
            WonLossDate.Value = DateTime.Today;
        }

        /// <summary>
        /// Loads and builds the whole form. The two service calls run one after the other. Then
        /// SetData creates the pickers and handlers, SetDefaults makes selections that flow through
        /// those handlers, AddValidations attaches rules and Validate shows the first messages.
        /// Exceptions from the service calls reach the caller; otherwise the result is true.
        /// </summary>
        public async Task<bool> GetDataAsync()
        {
            ExtendedData = new CustomerWizard.ExtendedData();
            data = await _customerWizardService.GetCustomerWinLossWizardDataAsync(AuthToken, CustomerID, SelectedSegmentID);
            distributorsData = await _customerWizardService.GetDistributorsByCustomerAsync(AuthToken, CustomerID);
            IsWinForm = data.WinLossType == 1;
            // Order matters: SetDefaults selects items on pickers created here and relies on the
            // handlers attached here, and AddValidations adds rules to those same pickers.
            SetData();
            SetDefaults();
            AddValidations();
            Validate();

            return true;
        }

        /// <summary>
        /// Turns data into the screen's pickers and collections and wires the cascade between them.
        /// The Manufacturers, Brands and Distributors collections are added to without being
        /// cleared, so a second call would list their items twice.
        /// </summary>
        private void SetData()
        {
            OnPropertyChanged(nameof(WinToLostFromLabel)); // We need to re invoke all these to get them to update on screen
            OnPropertyChanged(nameof(WinLossDateLabel)); // We need to re invoke all these to get them to update on screen

            // Example: with no stored date, a form opened today preselects the previous day.
            PreSelectedDate = data.WinLossDate ?? DateTime.Today.AddDays(-1);

            foreach (var manufacturer in data.WonFromLossToPaintLines.Manufacturers)
            {
                Manufacturers.Add(new DropdownItem()
                {
                    ID = manufacturer.Id,
                    Name = manufacturer.Name
                });
            }

            foreach (var brand in data.WonFromLossToPaintLines.Brands)
            {
                Brands.Add(new DropdownItem()
                {
                    ID = brand.Id,
                    Name = brand.Name
                });
            }

            // The manufacturer list is the shared Manufacturers collection. The brand and line
            // pickers start with empty collections of their own and are filled only after a
            // selection upstream. Their visibility depends on whether a selection exists at this
            // point.
            ManufacturersPicker = new ValidatablePicker()
            {
                Items = Manufacturers,
                Label = WinToLostFromLabel
            };

            BrandsPicker = new ValidatablePicker()
            {
                Items = new ObservableRangeCollection<DropdownItem>(),
                Label = LocalResourcesManager.Instance.GetString("Brand"),
                IsVisible = ManufacturersPicker.SelectedItem != null
            };

            LinesPicker = new ValidatablePicker()
            {
                Items = new ObservableRangeCollection<DropdownItem>(),
                Label = LocalResourcesManager.Instance.GetString("Line"),
                IsVisible = BrandsPicker.SelectedItem != null
            };

            TerritoryManagerPicker = new ValidatablePicker()
            {
                Label = LocalResourcesManager.Instance.GetString("TerritoryManager"),
                IsVisible = true
            };

            // The territory manager, reason and record status pickers use the Items collection
            // each picker already holds, filled straight from data.
            foreach (var manager in data.TerritoryManagers)
            {
                TerritoryManagerPicker.Items.Add(new DropdownItem()
                {
                    ID = manager.Id,
                    Name = manager.Name
                });
            }

            ReasonPicker = new ValidatablePicker()
            {
                Label = LocalResourcesManager.Instance.GetString("Reason"),
                IsVisible = true
            };

            foreach (var reason in data.Reasons)
            {
                ReasonPicker.Items.Add(new DropdownItem()
                {
                    ID = reason.Id,
                    Name = reason.Name
                });
            }

            RecordStatusPicker = new ValidatablePicker()
            {
                Label = LocalResourcesManager.Instance.GetString("RecordStatus"),
                IsVisible = true
            };

            foreach (var recordStatus in data.CustomerStatuses)
            {
                RecordStatusPicker.Items.Add(new DropdownItem()
                {
                    ID = recordStatus.Id,
                    Name = recordStatus.Name
                });
            }

            // A new manufacturer selection refills the brands and clears the lines through
            // UpdateBrands. Other property changes are ignored. UpdateBrands can select a lone
            // brand on a win form, so one manufacturer change can also run the brand handler
            // below.
            ManufacturersPicker.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName != "SelectedItem")
                    return;
                UpdateBrands();
                OnPropertyChanged(nameof(BrandsPicker));
            };

            BrandsPicker.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName != "SelectedItem")
                    return;
                UpdateLines();
                OnPropertyChanged(nameof(LinesPicker));
            };

            // Runs before the line picker's value changes, so both the old line and the new line
            // are known. On a loss form, each change undoes the old line in the paint lines table
            // and adds the new one, then refreshes and revalidates the table.
            LinesPicker.PropertyChanging += (sender, e) =>
            {
                if (IsWinForm)
                    return; //false = Loss, we only care about Loss Event

                if (e.PropertyName != "Value")
                    return;

                // The as cast yields null for any other argument type, and reading from that null
                // would throw. The picker must therefore raise Value changes with these arguments.
                var originalValue = (e as PropertyChangingWithOldValueArgs<DropdownItem>).OriginalValue;
                var newValue = (e as PropertyChangingWithOldValueArgs<DropdownItem>).NewValue;

                // Nothing happens when both values are null or both are equal. For example, going
                // from line A to line B removes A and adds B, while picking A again changes
                // nothing.
                if (newValue == null && originalValue == null)
                    return;

                if (newValue != null && originalValue != null)
                    if (originalValue.Equals(newValue))
                        return;

                // The empty item stands for no line, so it is neither removed from the table nor
                // added to it.
                if (originalValue != null)
                    if (!originalValue.Equals(DropdownItem.EmptyItem))
                        RemoveLineFromTable(originalValue);
                if (newValue != null)
                    if (!newValue.Equals(DropdownItem.EmptyItem))
                        AddLineToTable(newValue);

                // The message tells listeners the table changed, the property notice rebinds it,
                // and Validate refreshes its messages.
                MessagingCenter.Send(PaintLinesTable, "PaintLinesTableNeedsUpdate");
                OnPropertyChanged(nameof(PaintLinesTable));
                PaintLinesTable.Validate();
            };

            // Each new reason selection recomputes whether the free-text box and its rule apply.
            ReasonPicker.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "SelectedItem")
                    UpdateOtherReasonTextBox();
            };

            // Replaces the placeholder table. The line handler reads PaintLinesTable each time it
            // runs, so it edits this new instance.
            PaintLinesTable = new PaintLinesTable(Navigation, data);

            Relationships = new ObservableRangeCollection<SwitchItem>();
            foreach (var relationship in data.Relationships)
            {
                // Each related customer becomes an enabled, visible and selected switch, named
                // with the customer name and ID in brackets. A null relationship ID is stored as
                // -1.
                Relationships.Add(new SwitchItem()
                {
                    ID = relationship.CustomerRelationshipId ?? -1,
                    Name = $"{relationship.RelationshipCustomer.CustomerName} ({relationship.RelationshipCustomer.CustomerId})",
                    Enabled = true,
                    IsVisible = true,
                    Selected = true
                });
            }

            // The empty item comes first so that no distributor has to be chosen. When it is the
            // only item, because distributorsData is null or empty, the picker is disabled.
            Distributors.Add(DropdownItem.EmptyItem);

            if (distributorsData != null)
            {
                foreach (var distributor in distributorsData)
                {
                    Distributors.Add(new DropdownItem()
                    {
                        ID = distributor.ID,
                        Name = distributor.Name
                    });
                }
            }

            DistributorPicker = new ValidatablePicker()
            {
                Items = Distributors,
                Label = LocalResourcesManager.Instance.GetString("Distributor"),
                IsVisible = true
            };

            if (DistributorPicker.Items.Count == 1) { DistributorPicker.IsEnabled = false; }

            // Needs ExtendedData, which is set at the start of GetDataAsync, and every picker
            // built above.
            Validate();
        }

        /// <summary>
        /// Builds a two-column grid with one row per relationship: the name on the left and a
        /// switch on the right. The switch is bound two-way to Selected, so toggling it changes the
        /// SwitchItem that SendAsync reads.
        /// </summary>
        internal void SetRelationshipsTable(Grid relationshipCustomers)
        {
            // A relationship's label and switch share one row. The counter moves on only after the
            // switch is placed, so the next relationship starts a new row.
            var rowIndex = 0;

            foreach (var relationship in Relationships)
            {
                var lblRelationship = new Label
                {
                    Text = relationship.Name,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                lblRelationship.HorizontalOptions = LayoutOptions.StartAndExpand;
                lblRelationship.FontSize = 16;
                lblRelationship.Margin = new Thickness(0, 0, 0, 0);
                Grid.SetColumn(lblRelationship, 0);
                Grid.SetRow(lblRelationship, rowIndex);

                // Disabled when the relationship is not Enabled; SetData creates every
                // relationship enabled.
                var relationshipSwitch = new Xamarin.Forms.Switch
                {
                    BindingContext = relationship,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 20, 0),
                    IsEnabled = relationship.Enabled
                };
                Grid.SetColumn(relationshipSwitch, 1);
                Grid.SetRow(relationshipSwitch, rowIndex++);

                relationshipSwitch.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "Selected", BindingMode.TwoWay);

                relationshipCustomers.Children.Add(lblRelationship);
                relationshipCustomers.Children.Add(relationshipSwitch);
            }
        }

        /// <summary>
        /// Undoes a line on a loss form. The line is looked up in data.PaintLines, not in the
        /// picker's list, to find its brand in the table. If a snapshot is held and a brand with
        /// that ID is still in the table, the snapshot replaces it and is cleared, which reverts
        /// the last AddLineToTable on that brand. Otherwise a brand with only this line is removed
        /// and held, and a brand with more lines loses this line and has its switch unlocked.
        /// </summary>
        private void RemoveLineFromTable(DropdownItem selectedItem)
        {
            var line = data.PaintLines.Lines.FirstOrDefault(x => x.Id == selectedItem.ID);
            var brand = PaintLinesTable.Brands.FirstOrDefault(x => x.ID == line.BrandId);

            if (_tableBrandOnHold != null)
            {
                var brandToBeEdited = PaintLinesTable.Brands.FirstOrDefault(b => b.ID == _tableBrandOnHold.ID);
                var index = PaintLinesTable.Brands.IndexOf(brandToBeEdited);

                if (index != -1)
                {
                    PaintLinesTable.Brands[index] = _tableBrandOnHold;
                    _tableBrandOnHold = null;
                    return;
                }
            }

            if (brand != null && brand.Lines.Count == 1)
            {
                _tableBrandOnHold = brand;
                PaintLinesTable.Brands.Remove(brand);
            }
            else if (brand != null)
            {
                brand.Lines.Remove(brand.Lines.First(l => l.ID == line.Id));
                brand.Enabled.Enabled = true;
            }
        }

        /// <summary>
        /// Puts a chosen line into the table under its brand. A brand not yet in the table is added
        /// with a name in the form brand (manufacturer) and a switch locked on. An existing brand
        /// is first stored in _tableBrandOnHold, so RemoveLineFromTable can put it back, and is
        /// then locked on. A line already listed is taken out and stored before the new locked-on
        /// entry is added, so the brand holds that line once.
        /// </summary>
        private void AddLineToTable(DropdownItem selectedItem)
        {
            // Line, brand and manufacturer all come from data.PaintLines, and each lookup expects
            // the previous one to have found a match.
            var line = data.PaintLines.Lines.FirstOrDefault(x => x.Id == selectedItem.ID);
            var brand = data.PaintLines.Brands.FirstOrDefault(x => x.Id == line.BrandId);
            var manufacturer = data.PaintLines.Manufacturers.FirstOrDefault(x => x.Id == brand.ManufactureId);
            
            if (!PaintLinesTable.Brands.Any(b => b.ID == brand.Id))
            {
                PaintLinesTable.Brands.Add(new PaintLinesBrand()
                {
                    Name = $"{brand.Name} ({manufacturer.Name})",
                    ID = (int)brand.Id,
                    Enabled = new SwitchItem()
                    {
                        Selected = true,
                        Enabled = false
                    },
                    ManufactureId = (int)brand.ManufactureId,
                    Lines = new ObservableRangeCollection<PaintLinesLine>(),
                });
            }
            else
            {
                var brandToEdit = PaintLinesTable.Brands.First(b => b.ID == brand.Id);
                // Built from brandToEdit before its switch is changed below. RemoveLineFromTable
                // puts this object back in the brand's place.
                _tableBrandOnHold = new PaintLinesBrand(brandToEdit);
                brandToEdit.Enabled.Enabled = false;
                brandToEdit.Enabled.Selected = true;
            }

            //if we are here it means that brand exists in table (it was added in previous if)
            var brandToBeAddedTo = PaintLinesTable.Brands.First(b => b.ID == brand.Id);
            if (brandToBeAddedTo.Lines.Any(l => l.ID == line.Id))
            {
                var existingLine = brandToBeAddedTo.Lines.First(l => l.ID == line.Id);
                _tableLineOnHold = existingLine;
                brandToBeAddedTo.Lines.Remove(existingLine);
            }

            brandToBeAddedTo.Lines.Add(new PaintLinesLine()
            {
                Name = line.Name,
                ID = (int)line.Id,
                Enabled = new SwitchItem()
                {
                    Enabled = false,
                    IsVisible = true,
                    Selected = true
                }
            });
        }

        /// <summary>
        /// Shows the free-text box and adds a not-empty rule when the selected reason ID is in
        /// OtherReasonIDs. Any other reason hides the box and clears every rule on it. A reason
        /// must be selected, since its ID is read directly.
        /// </summary>
        private void UpdateOtherReasonTextBox()
        {
            if (OtherReasonIDs.Contains(ReasonPicker.SelectedItem.ID))
            {
                OtherReason.IsVisible = true;
                OtherReason.Validations.Add(new IsNotNullOrEmptyRule<string>()
                {
                    ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseEnterCommentsForOtherReason")
                });
            }
            else
            {
                OtherReason.IsVisible = false;
                OtherReason.Validations.Clear();
            }
        }

        /// <summary>
        /// Refills the brand picker for the selected manufacturer. The lines are cleared,
        /// deselected and hidden first, so no line from the previous manufacturer survives. No
        /// manufacturer, or the empty item, leaves the brand list empty. On a win form a lone brand
        /// is selected at once, which fills the lines through the brand handler.
        /// </summary>
        private void UpdateBrands()
        {
            BrandsPicker.Items.Clear();
            LinesPicker.Items.Clear();
            LinesPicker.SelectedItem = null;
            LinesPicker.IsVisible = false;

            if (ManufacturersPicker.SelectedItem == null || ManufacturersPicker.SelectedItem.Equals(DropdownItem.EmptyItem)) return;

            // Example: with manufacturer 5 selected, only brands whose ManufactureId is 5 are
            // offered.
            foreach (var brand in data.WonFromLossToPaintLines.Brands)
            {
                if (ManufacturersPicker.SelectedItem.ID == brand.ManufactureId)
                {
                    BrandsPicker.Items.Add(new DropdownItem()
                    {
                        ID = brand.Id,
                        Name = brand.Name
                    });
                }
            }

            if (BrandsPicker.Items.Any())
            {
                BrandsPicker.IsVisible = true;
            }

            if (IsWinForm && BrandsPicker.Items.Count == 1)
            {
                BrandsPicker.SelectedItem = BrandsPicker.Items.First();
            }
        }

        /// <summary>
        /// Refills the line picker for the selected brand in the same way as UpdateBrands. It
        /// clears the items but leaves the current line selection as it is.
        /// </summary>
        private void UpdateLines()
        {
            LinesPicker.Items.Clear();

            if (BrandsPicker.SelectedItem == null || BrandsPicker.SelectedItem.Equals(DropdownItem.EmptyItem)) return;

            foreach (var line in data.WonFromLossToPaintLines.Lines)
            {
                if (BrandsPicker.SelectedItem.ID == line.BrandId)
                {
                    LinesPicker.Items.Add(new DropdownItem()
                    {
                        ID = line.Id,
                        Name = line.Name
                    });
                }
            }

            if (LinesPicker.Items.Any())
            {
                LinesPicker.IsVisible = true;
            }

            // On a win form a lone line is selected at once. The line handler returns early on win
            // forms, so this selection does not touch the paint lines table.
            if (IsWinForm && LinesPicker.Items.Count == 1)
            {
                LinesPicker.SelectedItem = LinesPicker.Items.First();
            }
        }

        /// <summary>
        /// Fills in obvious choices after SetData. On a win form with exactly one manufacturer,
        /// that manufacturer is selected, and then the first brand and first line are selected when
        /// any exist. A single record status is selected on both forms. Each later step returns
        /// early when the step before it left nothing selected.
        /// </summary>
        private void SetDefaults()
        {
            if (IsWinForm && data.WonFromLossToPaintLines.Manufacturers.Count == 1 &&
                ManufacturersPicker.Items.Count == 1)
            {
                ManufacturersPicker.SelectedItem = ManufacturersPicker.Items.First();
            }

            if (RecordStatusPicker.Items.Count == 1)
            {
                RecordStatusPicker.SelectedItem = RecordStatusPicker.Items.First();
            }

            if (ManufacturersPicker.SelectedItem == null) return;
            
            var brand = data.WonFromLossToPaintLines.Brands
                .FirstOrDefault(b => b.ManufactureId == ManufacturersPicker.SelectedItem.ID);

            // Reading Items.First here relies on the manufacturer handler having already filled
            // BrandsPicker from the same brand list that the lookup above searched.
            if (IsWinForm && brand != null)
            {
                BrandsPicker.SelectedItem = BrandsPicker.Items.First();
            }

            if (BrandsPicker.SelectedItem == null) return;

            var line = data.WonFromLossToPaintLines.Lines
                .FirstOrDefault(b => b.BrandId == BrandsPicker.SelectedItem.ID);

            if (IsWinForm && line != null)
            {
                LinesPicker.SelectedIndex = 1;
                LinesPicker.SelectedItem = LinesPicker.Items.First();
            }
        }

        /// <summary>
        /// Runs once, after SetDefaults. Each required picker gets a selection rule with its own
        /// localized message. The date gets a not-empty rule and a rule compared with the stored
        /// data.WinLossDate.
        /// </summary>
        private void AddValidations()
        {
            ManufacturersPicker.Validations.Add(new IsElementSelectedFromCollectionRule()
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseSelectAManufacturer")
            });

            BrandsPicker.Validations.Add(new IsElementSelectedFromCollectionRule()
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseSelectABrand")
            });

            LinesPicker.Validations.Add(new IsElementSelectedFromCollectionRule()
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseSelectALine")
            });

            TerritoryManagerPicker.Validations.Add(new IsElementSelectedFromCollectionRule()
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseSelectATmForTheWinOrLoss")
            });

            ReasonPicker.Validations.Add(new IsElementSelectedFromCollectionRule()
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseSelectReason")
            });

            RecordStatusPicker.Validations.Add(new IsElementSelectedFromCollectionRule()
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseSelectStatus")
            });

            WonLossDate.Validations.Add(new NullableDateIsNotEmpty()
            {
                ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseEnterDate")
            });

            WonLossDate.Validations.Add(new MoreThanOneDayHasPassed()
            {
                Compare = data.WinLossDate,
                ValidationMessage = LocalResourcesManager.Instance.GetString("WinLossDataViolation")
            });
        }

        public bool ValidateActionsAndSegments()
        {
            ExtendedData.ActionSwitches.Any(s => s.Enabled);
            ExtendedData.SegmentSwitches.Any(s => s.Enabled);

            return true;
        }

        /// <summary>
        /// Submits the form; nothing is sent when validation fails. While sending, IsBusy is set
        /// and the form is disabled. The request model is built from this view model, so it reads
        /// the current selections, switches and table. An HTTP failure is reported through a
        /// Message alert and any other exception through a dialog; both are tracked as crashes and
        /// return false. The finally block clears IsBusy on every path.
        /// </summary>
        public async Task<bool> SendAsync()
        {

            Validate();
            if (!Validate() || !IsValid)
            {
                return false;
            }

            IsBusy = true;
            IsFormEnabled = false;

            var saveResponse = new SaveCustomerWizardDataResponse();
            var request = new SaveCustomerWonLossWizardData(AuthToken)
            {
                RequestModel = new SaveCustomerWonLossRequestModel(this),
            };

            try
            {
                saveResponse = await _customerWizardService.SubmitCustomerWinLossWizardDataAsync(request);
            }
            catch (HttpRequestException hre)
            {
                MessagingCenter.Send<object, AlertMessage>(this, "Message", new AlertMessage
                {
                    Title = "",
                    Message = $"{LocalResourcesManager.Instance.GetString("ErrorWhileSendingRequest")}\n{hre.Message}"
                });
                Crashes.TrackError(hre);
                IsBusy = false;

                return false;
            }
            catch (Exception e)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert($"ERROR: {e.Message}");
                Crashes.TrackError(e);
                IsBusy = false;

                return false;
            }
            finally
            {
                IsBusy = false;
            }

            // Only the status Completed counts as success and closes the page. Any other status is
            // shown and tracked as an error and returns false.
            if (saveResponse.WizardStatus == "Completed")
            {
                await Navigation.PopAsync();

                return true;
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert($"Unknown response by API: {saveResponse.WizardStatus}");
                Crashes.TrackError(new Exception($"Unknown response by API: {saveResponse.WizardStatus}"));
                IsBusy = false;

                return false;
            }
        }

        /// <summary>
        /// First runs every check without stopping, so each one shows its message. Then it runs the
        /// checks again in a chain that stops at the first failure, and that chain gives the
        /// result.
        /// </summary>
        private bool Validate()
        {
            ManufacturersPicker.Validate();
            BrandsPicker.Validate();
            LinesPicker.Validate();
            TerritoryManagerPicker.Validate();
            ReasonPicker.Validate();
            RecordStatusPicker.Validate();
            WonLossDate.Validate();
            ExtendedData.Validate();
            ValidateActionsAndSegments();
            PaintLinesTable.Validate();

            return ManufacturersPicker.Validate() &&
                   BrandsPicker.Validate() &&
                   LinesPicker.Validate() &&
                   TerritoryManagerPicker.Validate() &&
                   ReasonPicker.Validate() &&
                   RecordStatusPicker.Validate() &&
                   WonLossDate.Validate() &&
                   ExtendedData.Validate() &&
                   ValidateActionsAndSegments() &&
                   PaintLinesTable.Validate();
        }
    }
}
