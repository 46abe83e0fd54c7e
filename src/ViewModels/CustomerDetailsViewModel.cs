/*
 * Fills a bindable customer form, tracks whether the user has edited it, checks it and saves it
 * either through a remote service or to the local SQLite store. LoadCustomerDetailsAsync must run
 * first. Online, it fetches details, extended data and market segments in parallel and then builds
 * the selection lists from local lookup tables. Offline, it reads only local rows. After a load
 * and after each save, a shallow snapshot of Customer is kept, which the save paths compare
 * against or pass along. Edits are detected by a self-removing PropertyChanged handler on Customer
 * and by the index setters, both gated on CustomerReady.
 */
namespace DravaRo.Client.ViewModels
{
    #region Import
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using MvvmHelpers;

    using Plugin.Connectivity;
    using Plugin.Settings;

    using DravaRo.Client.Helpers;
    using DravaRo.Client.Models;
    using DravaRo.Client.Models.Local;
    using DravaRo.Client.Models.Responses;
    using DravaRo.Client.Persistance;
    using DravaRo.Client.Services;
    using DravaRo.Client.UI;
    using DravaRo.Client.UI.Localization;

    using SQLite;
    using Xamarin.Forms;
    using Action = Models.Responses.Action;
    using Xamarin.Forms.Xaml;
    #endregion

    /// <summary>
    /// Holds the customer under edit plus pairs of display-string collections and lookup lists, so
    /// that a selected index can be mapped back to an id or stored value when saving.
    /// </summary>
    public class CustomerDetailsViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Resolved once in the constructor through DependencyService and used for all remote reads
        /// and for the online save.
        /// </summary>
        protected readonly ICustomerDetailsService customerDetailsSvc;
        /// <summary>
        /// Shallow snapshot of Customer taken after a successful load and after each successful
        /// save. The offline save compares technician count and shop value against it, and the
        /// online save sends it to the service together with the edited Customer.
        /// </summary>
        private Customer CustomerWithoutModifications;

        /// <summary>
        /// The available* lists are filled by LoadLookupDataAsync in the same order as the matching
        /// string collections, so one index addresses both; index 2 of States and index 2 of
        /// availableStates are the same state.
        /// </summary>
        private List<StatusType> availableStatus;
        private List<LookupData> availableStates;
        private List<LookupData> availableCustomerTypes;
        private List<LookupData> availableCollisionShopTypes;
        private List<LookupData> availableCommercialShopTypes;
        /// <summary>
        /// Kept in a field so that the very same delegate can remove itself after the first edit
        /// and be added again after a save.
        /// </summary>
        private PropertyChangedEventHandler onCustomerPropertyChanged;
        /// <summary>
        /// Re-entry guard for LoadCustomerDetailsAsync, cleared in its finally block even when
        /// loading throws.
        /// </summary>
        private bool IsLoadingInfo;

        public const string ShowCommercialShopTypeMessage = "ShowCommercialShopType";
        #endregion

        #region Binding Properties

        private bool dataWasModified;

        private int selectedStateIndex;
        private int selectedCustomerTypeIndex;
        /// <summary>
        /// Starts at -1 so that, when no status list has been loaded, the status guards in
        /// UpdateCustomerWhenOnlineAsync skip the status fields.
        /// </summary>
        private int selectedCustomerStatusTypeIndex = -1;
        private int selectedCollisionShopTypeIndex;
        private int selectedCommercialShopTypeIndex;

        /// <summary>
        /// Only prepares empty state: the Customer, the edit handler, the service, the save command
        /// and empty collections. No data is loaded until LoadCustomerDetailsAsync is called.
        /// </summary>
        public CustomerDetailsViewModel(int customerID) : base(null)
        {
            IsBusy = true;
            Title = LocalResourcesManager.Instance.GetString("CustomerDetails");
            CustomerID = customerID;

            Customer = new Customer();
            this.onCustomerPropertyChanged = (sender, e) =>
            {
                // The loaders fill Customer before CustomerReady is set, so the property changes
                // they raise are ignored instead of being counted as user edits.
                if (!CustomerReady)
                    return;
                DataWasModified = true;
                // The handler unsubscribes after the first real edit, so later changes do nothing
                // here. ExecuteUpdateCustomerCommandAsync adds it again after a successful save so
                // that the next edit is detected.
                Customer.PropertyChanged -= onCustomerPropertyChanged;
            };
            Customer.PropertyChanged += onCustomerPropertyChanged;


            customerDetailsSvc = DependencyService.Get<ICustomerDetailsService>();

            // Taps made while a save is running are ignored, because
            // ExecuteUpdateCustomerCommandAsync returns early while IsBusy is set.
            this.UpdateCustomerCommand = new Command(async () =>
                       await this.ExecuteUpdateCustomerCommandAsync());

            States = new ObservableRangeCollection<string>();

            CustomerTypes = new ObservableRangeCollection<string>();

            CollisionShopTypes = new ObservableRangeCollection<string>();

            CommercialShopTypes = new ObservableRangeCollection<string>();

            CustomerStatusTypes = new ObservableRangeCollection<string>();
        }
        #endregion

        #region Binding Properties

        public int CustomerID { get; set; }

        public Customer Customer { get; set; }
        /// <summary>
        /// Set to true only at the end of a successful LoadCustomerDetailsAsync. Until then,
        /// neither the Customer handler nor the index setters mark the form as modified.
        /// </summary>
        public bool CustomerReady { get; set; }

        public bool DataWasModified
        {
            get { return dataWasModified; }
            set { SetProperty(ref dataWasModified, value); }
        }

        /// <summary>
        /// Raises DataWasModified only for a real user change: the flag is not yet set, the value
        /// differs, IsNotBusy holds and loading has finished. LoadLookupDataAsync assigns indexes
        /// either before CustomerReady is set or while IsBusy is set, so those assignments are not
        /// counted as edits.
        /// </summary>
        private void UpdateDataWasModified<T>(T oldValue, T newValue)
        {
            if (!DataWasModified && !oldValue.Equals(newValue) && IsNotBusy && CustomerReady)
            {
                DataWasModified = true;
            }
        }

        /// <summary>
        /// Provides a list of possible States
        /// </summary>
        public ObservableRangeCollection<string> States { get; set; }

        public int SelectedState
        {
            get
            {
                return selectedStateIndex;
            }
            set
            {
                // The check must read the field before SetProperty replaces it; swapping these two
                // lines would compare the new value with itself. For example, a change from 3 to 5
                // marks the form modified, while 3 to 3 does not.
                UpdateDataWasModified<int>(this.selectedStateIndex, value);
                SetProperty(ref this.selectedStateIndex, value);
            }
        }



        public ObservableRangeCollection<string> CustomerTypes { get; set; }

        public int SelectedCustomerTypeIndex
        {
            get { return this.selectedCustomerTypeIndex; }
            set
            {
                UpdateDataWasModified<int>(this.selectedCustomerTypeIndex, value);
                SetProperty(ref this.selectedCustomerTypeIndex, value);
            }
        }

        public ObservableRangeCollection<string> CustomerStatusTypes { get; set; }


        public int SelectedCustomerStatusTypeIndex
        {
            get
            {
                return this.selectedCustomerStatusTypeIndex;
            }
            set
            {
                UpdateDataWasModified(this.selectedCustomerStatusTypeIndex, value);
                SetProperty(ref this.selectedCustomerStatusTypeIndex, value);
            }
        }

        public ObservableRangeCollection<string> CollisionShopTypes { get; set; }

        public int SelectedCollisionShopTypeIndex
        {
            get { return this.selectedCollisionShopTypeIndex; }
            set
            {
                UpdateDataWasModified(this.selectedCollisionShopTypeIndex, value);
                SetProperty(ref this.selectedCollisionShopTypeIndex, value);
            }
        }

        public ObservableRangeCollection<string> CommercialShopTypes { get; set; }

        public int SelectedCommercialShopTypeIndex
        {
            get { return this.selectedCommercialShopTypeIndex; }
            set
            {
                UpdateDataWasModified(this.selectedCommercialShopTypeIndex, value);
                SetProperty(ref this.selectedCommercialShopTypeIndex, value);
            }
        }

        public ICommand UpdateCustomerCommand { get; private set; }






        /// <summary>
        /// Stays null when the form was loaded offline. ExecuteUpdateCustomerCommandAsync uses that
        /// null to choose the offline save.
        /// </summary>
        public SelectableCollection SelectableMarketSegments { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Load all data for UI when page appears.
        /// </summary>
        /// <returns></returns>
        public async Task LoadCustomerDetailsAsync()
        {
            // A second call made while a load is running returns at once instead of loading twice.
            if (this.IsLoadingInfo) return;

            this.IsLoadingInfo = true;

            IsBusy = true;

            try
            {
                if (Settings.IsConnected)
                {
                    // The three remote reads run in parallel. If any of them throws, the exception
                    // leaves this method after IsLoadingInfo is cleared, with no snapshot taken
                    // and CustomerReady unchanged.
                    await Task.WhenAll(new List<Task>
                    {
                        LoadDetailsAsync(),
                        LoadExtendedDataAsync(),
                        LoadCustomerMarketSegmentsAsync()
                    });
                    // Runs only after the parallel reads because it reads StatusValue, State,
                    // CustomerTypeName, CollisionShopType and the extended-data flag
                    // ShowCollisionShopType to preselect the list indexes.
                    await LoadLookupDataAsync();
                }
                else
                {
                    // Offline, only SQLite rows are read: no lookup lists are built and
                    // SelectableMarketSegments is not assigned.
                    var extendedDataTask = this.LoadExtendedDataOfflineAsync();
                    var detailsTask = this.LoadDetailsOfflineAsync();
                    await Task.WhenAll(extendedDataTask, detailsTask);


                }
                // The snapshot holds the loaded values before any user edit and is the baseline
                // for both save paths.
                this.CustomerWithoutModifications = this.Customer.ShallowCopy();
                CustomerReady = true;
            }
            finally
            {
                this.IsLoadingInfo = false;
            }
        }

        /// <summary>
        /// Retrieve map application and go to a given customer address.
        /// </summary>
        public void GetCustomerDirection()
        {
            // Formats the coordinates with the invariant culture, so the decimal separator is
            // always a point and cannot clash with the comma between them. A customer at 45.5 and
            // -122.6 gives "45.5,-122.6", latitude first.
            string lonlatValues = $"{WebUtility.UrlEncode(this.Customer.Latitude.ToString(CultureInfo.InvariantCulture))},{ WebUtility.UrlEncode(this.Customer.Longitude.ToString(CultureInfo.InvariantCulture))}";
            string locationUri = string.Empty;

            // Android opens a geo: URI centred on the point at zoom 17, labelled with the customer
            // name. Every other platform gets an Apple Maps web URL with the name as the query and
            // the point as ll.
            if (Device.RuntimePlatform == Device.Android)
            {
                locationUri = $"geo:{lonlatValues}?z=17&q={lonlatValues}({this.Customer.CustomerName})";
            }
            else
            {
                locationUri = $"http://maps.apple.com/?q={WebUtility.UrlEncode(this.Customer.CustomerName)}&ll={lonlatValues}";
            }

            Device.OpenUri(new Uri(locationUri));
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Saves the form. A failed check or a save already in progress stops it early. Success
        /// resets change tracking, and any exception is reported with a generic localized message.
        /// </summary>
        private async Task ExecuteUpdateCustomerCommandAsync()
        {
            // CustomerInfoIsValid shows its own message on failure. On success, it may have filled
            // blank numeric fields with "0" before the save runs.
            if (this.IsBusy || !this.CustomerInfoIsValid())
                return;
            IsBusy = true;
            try
            {
                // A form loaded offline has no lookup lists or market segments, so it is saved the
                // offline way even when the device is back online.
                if (Settings.IsConnected && this.SelectableMarketSegments != null)
                {
                    await this.UpdateCustomerWhenOnlineAsync();
                    // Reloads extended data and lookups after the server accepted the update, so
                    // the shown lists and selected indexes follow the saved values. IsBusy is
                    // still set here, so these index changes are not counted as edits.
                    await this.LoadExtendedDataAsync();
                    await this.LoadLookupDataAsync();
                }
                else
                {
                    await this.UpdateCustomerWhenOfflineAsync();
                }
                // The new baseline is taken only on success. After a failure, the old snapshot and
                // DataWasModified remain, so a retry compares against the same values.
                this.CustomerWithoutModifications = this.Customer.ShallowCopy();
                this.DataWasModified = false;
                // Re-arms the edit handler, which removes itself on the first edit after a load or
                // save.
                this.Customer.PropertyChanged += this.onCustomerPropertyChanged;
                ShowLocalizedMessage("Information", "CustomerUpdateSuccessfull");
            }
            catch (Exception)
            {
                ShowLocalizedMessage("Information", "ErrorUpdatingCustomer");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches details for the current customer and the selected segment item, then copies them
        /// into Customer. A null response leaves Customer as it was.
        /// </summary>
        private async Task LoadDetailsAsync()
        {
            CustomerDetailsResponse details = await customerDetailsSvc.GetCustomerDetailsAsync(AuthToken, CustomerID, Helpers.Settings.Current.SelectedSegmentItemId);

            if (details == null)
                return;
            // The Select is deferred and runs inside AddRange. long.Parse throws on an ID that is
            // not a whole number, and that exception fails the whole parallel load.
            var actions = details.Actions.Select(a => new SwitchItem
            {
                ID = long.Parse(a.ID),
                Selected = a.Selected,
                Name = a.Name,
                IsVisible = true
            });

            var segments = details.Segments.Select(a => new SwitchItem
            {
                ID = long.Parse(a.ID),
                Selected = a.Selected,
                Name = a.Name,
                IsVisible = true
            });

            Customer.Actions = new ObservableRangeCollection<SwitchItem>();
            Customer.Actions.AddRange(actions);
            Customer.Segments = new ObservableRangeCollection<SwitchItem>();
            Customer.Segments.AddRange(segments);

            Customer.Address = details.Address;
            Customer.AddressId = details.AddressId;
            Customer.PrimaryContactId = details.ContactId;
            // Name, CustomerName and CustomerFirstName are all taken from CustomerFirstName.
            Customer.CustomerName = details.CustomerFirstName;
            Customer.Name = details.CustomerFirstName;
            Customer.CustomerFirstName = details.CustomerFirstName;
            Customer.CustomerCountry = details.CustomerCountry;
            Customer.CustomerCountryID = details.Country;
            Customer.CustomerTypeName = details.CustomerTypeName;
            Customer.CustomerTypeId = details.CustomerTypeId;
            Customer.Status = details.Status;
            Customer.StatusValue = details.StatusValue;
            Customer.StatusId = details.StatusId;
            Customer.Distributor = details.Distributors;
            Customer.PaintLines = details.PaintLines;
            Customer.AppType = details.AppType;
            Customer.ApprovedCollisionTarget = details.ApprovedCollisionTarget;
            Customer.ApprovedCommercialTarget = details.ApprovedCommercialTarget;
            Customer.UnapprovedCollisionTarget = details.UnapprovedCollisionTarget;
            Customer.UnapprovedCommercialTarget = details.UnapprovedCommercialTarget;
            Customer.City = details.City;
            Customer.Zip = details.Zip;
            Customer.ZipExt = details.ZipExt;
            Customer.State = details.State;
            Customer.Latitude = details.Latitude;
            Customer.Longitude = details.Longitude;
            Customer.WinLossAction = details.WinLossAction;
        }

        /// <summary>
        /// Offline counterpart of LoadDetailsAsync that reads the LocalCustomer row whose CtsId
        /// equals CustomerID; if there is no such row, Customer stays empty. It sets Target, which
        /// the online path does not, but it leaves AddressId, PrimaryContactId, CustomerCountryID
        /// and WinLossAction unset.
        /// </summary>
        private async Task LoadDetailsOfflineAsync()
        {
            var cnn = SQLiteDb.GetAsyncConnection();

            var customer = await cnn.Table<LocalCustomer>().Where(c => c.CtsId == this.CustomerID).FirstOrDefaultAsync();
            if (customer == null)
                return;

            var segments = new ObservableRangeCollection<SwitchItem>();
            // Segments and actions come from their own tables by customer id. Unlike the online
            // path, these items leave IsVisible at its default.
            foreach (var segment in await cnn.Table<LocalSegment>().Where(s => s.CustomerID == customer.CtsId)?.ToListAsync() ?? new List<LocalSegment>())
            {
                segments.Add(new SwitchItem
                {
                    ID = segment.SegmentID,
                    Name = segment.SegmentName,
                    Selected = segment.Selected
                });
            }

            var actions = new ObservableRangeCollection<SwitchItem>();
            foreach (var localAction in await cnn.Table<LocalAction>().Where(a => a.CustomerID == customer.CtsId)?.ToListAsync() ?? new List<LocalAction>())
            {
                actions.Add(new SwitchItem
                {
                    ID = localAction.ActionID,
                    Name = localAction.ActionName,
                    Selected = localAction.Selected
                });
            }

            this.Customer.Actions = actions;
            this.Customer.Segments = segments;

            this.Customer.Name = customer.CustomerFirstName;
            this.Customer.CustomerName = customer.CustomerFirstName;
            this.Customer.Address = customer.Address;
            this.Customer.CustomerFirstName = customer.CustomerFirstName;
            this.Customer.CustomerCountry = customer.CustomerCountry;
            this.Customer.CustomerTypeName = customer.CustomerTypeName;
            this.Customer.CustomerTypeId = customer.CustomerTypeId;
            this.Customer.Status = customer.Status;
            this.Customer.StatusValue = customer.StatusValue;
            this.Customer.StatusId = customer.StatusId;
            this.Customer.Distributor = customer.Distributors;
            this.Customer.PaintLines = customer.PaintLines;
            this.Customer.AppType = customer.AppType;
            this.Customer.ApprovedCollisionTarget = customer.ApprovedCollisionTarget;
            this.Customer.ApprovedCommercialTarget = customer.ApprovedCommercialTarget;
            this.Customer.UnapprovedCollisionTarget = customer.UnapprovedCollisionTarget;
            this.Customer.UnapprovedCommercialTarget = customer.UnapprovedCommercialTarget;
            this.Customer.City = customer.City;
            this.Customer.Zip = customer.Zip;
            this.Customer.ZipExt = customer.ZipExt;
            this.Customer.State = customer.State;
            this.Customer.Latitude = customer.Latitude;
            this.Customer.Longitude = customer.Longitude;
            this.Customer.Target = customer.Target;

            // Technician count and shop sales are copied only when an offline save left them
            // pending. A form loaded offline therefore shows the locally edited values; otherwise
            // these fields keep Customer's defaults.
            if (customer.NumberOfTechsHasPendingChanges)
            {
                this.Customer.NumberOfTechnicians = customer.NumberOfTechnicians.ToString();
            }

            if (customer.AnnualShopSalesHasPendingChanges)
            {
                this.Customer.ShopValue = customer.AnnualShopSales.ToString();
            }
        }

        /// <summary>
        /// Builds the market segment list under a localized title, then stores the ids of the
        /// selected items in SelectedCategories as a comma-joined string. For example, ids 3 and 7
        /// give "3,7"; with nothing selected, the value is "-1".
        /// </summary>
        private async Task LoadCustomerMarketSegmentsAsync()
        {
            var response = await this.customerDetailsSvc.GetCustomerSegmentMarketsAsync(AuthToken, this.CustomerID);
            this.SelectableMarketSegments = new SelectableCollection(LocalResourcesManager.Instance.GetString("MarketSegments"))
            {
                Items = response.Select(x => new SelectableItem
                {
                    Id = x.SubCategoryId,
                    Text = x.Name,
                    IsSelected = x.IsSelected
                }).ToList()
            };
            if (this.SelectableMarketSegments.Items.Any(x => x.IsSelected))
            {
                var selectedItems = this.SelectableMarketSegments.Items.Where(x => x.IsSelected).Select(x => x.Id);
                this.Customer.SelectedCategories = string.Join(",", selectedItems);
            }
            else
            {
                this.Customer.SelectedCategories = "-1";
            }
        }

        /// <summary>
        /// Copies visible extended values into Customer by reflection: a component named X sets
        /// property X and sets ShowX to true. For example, a CollisionShopType component fills
        /// CollisionShopType and turns on ShowCollisionShopType, which LoadLookupDataAsync then
        /// reads.
        /// </summary>
        private async Task LoadExtendedDataAsync()
        {
            var resp = await this.customerDetailsSvc.GetCustomerExtendedDataAsync(AuthToken, this.CustomerID);
            var typeInfo = this.Customer.GetType().GetTypeInfo();

            foreach (var extendedDataValue in resp.CustomerExtendedDataValue.Where(x => x.VisibleForCustomer))
            {
                var matchingComponent = resp.CustExtendedDataComponent.FirstOrDefault(x => x.ComponentId == extendedDataValue.ComponentId);
                if (matchingComponent != null)
                {
                    // GetDeclaredProperty finds only properties declared on Customer's own runtime
                    // type, not inherited ones. A component without both the value property and
                    // its Show property is skipped silently.
                    var propertyInfo = typeInfo.GetDeclaredProperty(matchingComponent.ComponentName);
                    var propertyShowInfo = typeInfo.GetDeclaredProperty("Show" + matchingComponent.ComponentName);
                    // This method only ever sets Show flags to true, never back to false.
                    if (null != propertyInfo && null != propertyShowInfo)
                    {
                        propertyInfo.SetValue(this.Customer, extendedDataValue.Value);
                        propertyShowInfo.SetValue(this.Customer, true);
                    }
                }
            }
        }

        /// <summary>
        /// Same mapping as LoadExtendedDataAsync, but it reads all components and this customer's
        /// visible values from SQLite instead of the service.
        /// </summary>
        private async Task LoadExtendedDataOfflineAsync()
        {
            var cnn = SQLiteDb.GetAsyncConnection();
            
            var extendedDataComponents = await cnn.Table<LocalCustomerExtendedDataComponent>().ToListAsync();
            var extendedDataValues = await cnn.Table<LocalCustomerExtendedDataValue>()
                                .Where(x => x.CustomerId == this.CustomerID && x.VisibleForCustomer == true)
                                .ToListAsync();

            var typeInfo = this.Customer.GetType().GetTypeInfo();

            foreach (var extendedDataValue in extendedDataValues)
            {
                var matchingComponent = extendedDataComponents.FirstOrDefault(x => x.ComponentId == extendedDataValue.ComponentId);
                if (matchingComponent != null)
                {
                    var propertyInfo = typeInfo.GetDeclaredProperty(matchingComponent.ComponentName);
                    var propertyShowInfo = typeInfo.GetDeclaredProperty("Show" + matchingComponent.ComponentName);
                    if (null != propertyInfo && null != propertyShowInfo)
                    {
                        propertyInfo.SetValue(this.Customer, extendedDataValue.Value);
                        propertyShowInfo.SetValue(this.Customer, true);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the status, state, shop type and customer type lists from local tables and
        /// preselects each one by a case-insensitive name match with Customer. FindIndex returns -1
        /// when nothing matches, and the save copies a selection back only when its index is not
        /// negative.
        /// </summary>
        private async Task LoadLookupDataAsync()
        {
            var connection = SQLiteDb.GetAsyncConnection();
  
            CustomerStatusTypes.Clear();
            if (!string.IsNullOrEmpty(Customer.StatusValue) && !Customer.StatusValue.Equals("Active"))//We don't want to give the user the option to switch back
            {
                availableStatus = await connection.Table<StatusType>().ToListAsync();
                this.CustomerStatusTypes.AddRange(this.availableStatus.Select(x => x.DisplayText).AsEnumerable());
                // The list shows DisplayText, but the match is made on Value. When a match is
                // found, StatusValue is rewritten with the table's exact spelling, so "inactive"
                // becomes "Inactive" if that is how the Value is stored.
                this.SelectedCustomerStatusTypeIndex = this.availableStatus.FindIndex(x => x.Value.Equals(Customer.StatusValue, StringComparison.CurrentCultureIgnoreCase));
                if (this.SelectedCustomerStatusTypeIndex >= 0)
                {
                    Customer.StatusValue = this.availableStatus[this.SelectedCustomerStatusTypeIndex].Value;
                }
            }

            States.Clear();
            // All lookup rows are read once and then split by Type for the remaining lists.
            var lookupData = await connection.Table<LookupData>().ToListAsync();
            availableStates = lookupData.Where(x => x.Type == LookupDataType.State).ToList();
            States.AddRange(availableStates.Select(x => x.Name).AsEnumerable());
            // StateId is updated only when the state name matched; otherwise the previous StateId
            // stays.
            SelectedState = availableStates.FindIndex(x => x.Name.Equals(Customer.State, StringComparison.CurrentCultureIgnoreCase));

            if (SelectedState >= 0)
            {
                Customer.StateId = availableStates[SelectedState].ItemId;
            }

            CollisionShopTypes.Clear();
            // The collision shop type list is filled only when extended data turned on
            // ShowCollisionShopType. Otherwise it stays empty and its index keeps its previous
            // value.
            if (Customer.ShowCollisionShopType)
            {
                availableCollisionShopTypes = lookupData.Where(x => x.Type == LookupDataType.CollisionShopType).ToList();
                CollisionShopTypes.AddRange(availableCollisionShopTypes.Select(item => item.Name).AsEnumerable());
                SelectedCollisionShopTypeIndex = availableCollisionShopTypes.FindIndex(x => x.Name.Equals(Customer.CollisionShopType, StringComparison.CurrentCultureIgnoreCase));
            }

            CommercialShopTypes.Clear();
            availableCommercialShopTypes = lookupData.Where(x => x.Type == LookupDataType.CommercialShopType).ToList();
            CommercialShopTypes.AddRange(availableCommercialShopTypes.Select(item => item.Name).AsEnumerable());
            SelectedCommercialShopTypeIndex = availableCommercialShopTypes.FindIndex(x => x.Name.Equals(Customer.CommercialShopType, StringComparison.CurrentCultureIgnoreCase));





            CustomerTypes.Clear();
            availableCustomerTypes = lookupData.Where(x => x.Type == LookupDataType.CustomerType).ToList();
            CustomerTypes.AddRange(availableCustomerTypes.Select(x => x.Name).AsEnumerable());
            SelectedCustomerTypeIndex = availableCustomerTypes.FindIndex(x => x.Name.Equals(Customer.CustomerTypeName, StringComparison.CurrentCultureIgnoreCase));
            // CustomerTypeId becomes null when no customer type has the loaded name.
            this.Customer.CustomerTypeId = availableCustomerTypes.FirstOrDefault(x => x.Name.Equals(Customer.CustomerTypeName, StringComparison.CurrentCultureIgnoreCase))?.ItemId;
        }

        /// <summary>
        /// Copies the selected indexes back into Customer fields and recomputes SelectedCategories
        /// from the current market segment choices. It then sends both the snapshot and the edited
        /// Customer to the service. It is called only when SelectableMarketSegments is not null.
        /// </summary>
        private async Task UpdateCustomerWhenOnlineAsync()
        {

            // Status is written as display text, and StatusValue as the stored value from the
            // matching availableStatus entry. With no status list, or an index of -1, both keep
            // their loaded values.
            if (CustomerStatusTypes != null && CustomerStatusTypes.Any() && SelectedCustomerStatusTypeIndex >= 0)
                Customer.Status = CustomerStatusTypes[SelectedCustomerStatusTypeIndex];
            if (availableStatus != null && availableStatus.Any() && SelectedCustomerStatusTypeIndex >= 0)
                Customer.StatusValue = availableStatus[SelectedCustomerStatusTypeIndex].Value;

            // The selected indexes read CustomerTypes, States and availableStates, the lists
            // filled by LoadLookupDataAsync; a type or state that matched no entry (-1) keeps its
            // loaded value.
            if (selectedCustomerTypeIndex >= 0)
                Customer.CustomerTypeName = CustomerTypes[selectedCustomerTypeIndex];
            // Recomputed from the possibly changed type name. It is null when no name matches or
            // when the lookup list was never built.
            Customer.CustomerTypeId = availableCustomerTypes?.FirstOrDefault(x => x.Name.Equals(Customer.CustomerTypeName, StringComparison.CurrentCultureIgnoreCase))?.ItemId;

            // States and availableStates share indexes, so one index yields both the state name
            // and its id.
            if (SelectedState >= 0)
            {
                Customer.State = States[SelectedState];
                Customer.StateId = availableStates[SelectedState].ItemId;
            }

            // The shop type lists may be empty, for example when ShowCollisionShopType was off, so
            // the Any check keeps the loaded value.
            if (CollisionShopTypes.Any() && SelectedCollisionShopTypeIndex >= 0)
                Customer.CollisionShopType = CollisionShopTypes[SelectedCollisionShopTypeIndex];
            if (CommercialShopTypes.Any() && SelectedCommercialShopTypeIndex >= 0)
                Customer.CommercialShopType = CommercialShopTypes[SelectedCommercialShopTypeIndex];
            // Uses the same encoding as LoadCustomerMarketSegmentsAsync, rebuilt here because the
            // user may have changed the selection.
            if (this.SelectableMarketSegments.Items.Any(x => x.IsSelected))
            {
                var selectedItems = this.SelectableMarketSegments.Items.Where(x => x.IsSelected).Select(x => x.Id);
                this.Customer.SelectedCategories = string.Join(",", selectedItems);
            }
            else
            {
                this.Customer.SelectedCategories = "-1";
            }
            await customerDetailsSvc.UpdateCustomerAsync(AuthToken, this.CustomerWithoutModifications, Customer);
        }

        /// <summary>
        /// The offline save writes only technician count and annual shop sales to the LocalCustomer
        /// row. Each changed field is marked pending with a UTC time, and LoadDetailsOfflineAsync
        /// reads these back later.
        /// </summary>
        private async Task UpdateCustomerWhenOfflineAsync()
        {
            var cnn = SQLiteDb.GetAsyncConnection();
            // FirstAsync, unlike FirstOrDefaultAsync, throws when no row matches. The command's
            // catch then shows the update error message.
            var localCustomer = await cnn.Table<LocalCustomer>().Where(x => x.CtsId == CustomerID).FirstAsync();

            bool shouldUpdate = false;

            // Values are compared as strings against the snapshot: a change from "4" to "6" stores
            // 6 and sets the pending flag. Because CustomerInfoIsValid turns a blank value into
            // "0", a snapshot holding null or empty text counts as changed and stores 0.
            if (this.Customer.NumberOfTechnicians != this.CustomerWithoutModifications.NumberOfTechnicians)
            {
                localCustomer.NumberOfTechnicians = int.Parse(this.Customer.NumberOfTechnicians);
                localCustomer.NumberOfTechsHasPendingChanges = true;
                localCustomer.NumberOfTechsUpdatedAtUtc = DateTime.UtcNow;
                shouldUpdate = true;
            }

            if (this.Customer.ShopValue != this.CustomerWithoutModifications.ShopValue)
            {
                // int.Parse and float.Parse use the current culture and throw on text that does
                // not parse, which ends in the generic error message.
                localCustomer.AnnualShopSales = float.Parse(this.Customer.ShopValue);
                localCustomer.AnnualShopSalesHasPendingChanges = true;
                localCustomer.AnnualShopSalesUpdatedAtUtc = DateTime.UtcNow;
                shouldUpdate = true;
            }

            // A single update is written only when at least one field changed.
            if (shouldUpdate)
                await cnn.UpdateAsync(localCustomer);
        }

        /// <summary>
        /// Checks the fields in order, stops at the first failure, shows a localized validation
        /// message and returns false. A pass also has a side effect: a blank shop value,
        /// distributor yearly sales or technician count is set to "0".
        /// </summary>
        private bool CustomerInfoIsValid()
        {
            if (string.IsNullOrWhiteSpace(this.Customer.Name))
            {
                ShowLocalizedMessage("ValidationErrorTitle", "CustomerNameEmpty");
                return false;
            }

            if (this.Customer.Name.Length > 100)
            {
                ShowLocalizedMessage("ValidationErrorTitle", "CustomerNameExceedsMaxLength");
                return false;
            }

            // The null-conditional lets a null Address, City or Zip pass, because null > 100 is
            // false.
            if (this.Customer.Address?.Length > 100)
            {
                ShowLocalizedMessage("ValidationErrorTitle", "CustomerAddressExceedsMaxLength");
                return false;
            }

            if (this.Customer.City?.Length > 50)
            {
                ShowLocalizedMessage("ValidationErrorTitle", "CustomerCityExceedsMaxLength");
                return false;
            }

            if (this.Customer.Zip?.Length > 15)
            {
                ShowLocalizedMessage("ValidationErrorTitle", "CustomerPostalCodeExceedsMaxLength");
                return false;
            }

            // These numeric text fields are rejected only when they begin with "-"; other
            // non-numeric text is not checked here.
            if (!string.IsNullOrWhiteSpace(this.Customer.MonthlyCarsPerShop) && this.Customer.MonthlyCarsPerShop.StartsWith("-"))
            {
                ShowLocalizedMessage("ValidationErrorTitle", "CarsPerMonthMustBeNumeric");
                return false;
            }

            if (!string.IsNullOrWhiteSpace(this.Customer.PricePerLiter) && this.Customer.PricePerLiter.StartsWith("-"))
            {
                ShowLocalizedMessage("ValidationErrorTitle", "CustomerPricePerLiterNegative");
                return false;
            }

            if (!string.IsNullOrWhiteSpace(this.Customer.VolumePerCar) && this.Customer.VolumePerCar.StartsWith("-"))
            {
                ShowLocalizedMessage("ValidationErrorTitle", "VolumePerCarMustBeNumeric");
                return false;
            }

            if (!string.IsNullOrWhiteSpace(this.Customer.PiecesPerCar) && this.Customer.PiecesPerCar.StartsWith("-"))
            {
                ShowLocalizedMessage("ValidationErrorTitle", "PiecesPerCarMustBeNumeric");
                return false;
            }

            if (!string.IsNullOrWhiteSpace(this.Customer.PricePerPiece) && this.Customer.PricePerPiece.StartsWith("-"))
            {
                ShowLocalizedMessage("ValidationErrorTitle", "PricePerPieceMustBeNumeric");
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.Customer.ShopValue))
            {
                this.Customer.ShopValue = "0";
            }

            if (string.IsNullOrWhiteSpace(this.Customer.DistributorEstimatedYearlySales))
            {
                this.Customer.DistributorEstimatedYearlySales = "0";
            }

            if (string.IsNullOrWhiteSpace(this.Customer.NumberOfTechnicians))
            {
                this.Customer.NumberOfTechnicians = "0";
            }

            return true;
        }
        #endregion
    }
}
