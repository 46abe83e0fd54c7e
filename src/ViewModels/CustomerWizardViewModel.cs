/*
 * Runs a customer-creation wizard split into six section view models: it loads their dropdown
 * data, validates them, submits the assembled request and moves the user on according to the
 * status the server returns. GetCustomerWizardDataAsync should run first, because it fills the
 * pickers and clears the IsBusy flag that the constructor sets. GetDistributorsAsync refills the
 * distributor picker for a chosen collision territory. Six fields (customer name, customer type,
 * address, city, state, postal code) are watched. Once they all validate, any later change to them
 * broadcasts "CustomerWizardInputUpdated", so a listener can call
 * GetDuplicatedCustomersCountAsync. Service failures are shown as alerts and sent to App Center
 * Crashes with the request and response serialized as JSON.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Windows.Input;
using DravaRo.Client.Validations;
using DravaRo.Client.Validations.Rules;
using DravaRo.Client.Services;
using DravaRo.Client.UI;
using System.ComponentModel;
using DravaRo.Client.UI.Controls;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Models.Responses;
using DravaRo.Client.Models.Requests.CustomerWizard;
using DravaRo.Client.Validations.Rules.Generic;
using System.Threading;
using DravaRo.Client.UI.Controls.Validatable;
using DravaRo.Client.ViewModels.CustomerWizard;
using DravaRo.Client.Models.Responses.CustomerWizard;
using System.Net.Http;
using Newtonsoft.Json;

namespace DravaRo.Client.ViewModels
{
    public class CustomerWizardViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved from DependencyService in the constructor; every server call in this class goes
        /// through it.
        /// </summary>
        private readonly ICustomerWizardService _customerWizardService;
        /// <summary>
        /// Set to true only when the server answers PendingApproval. SendAsync returns false in
        /// that case too, so a caller reads this to tell a pending submission from a failure.
        /// </summary>
        public bool IsAutoApprovedSubmitted = false;

        /// <summary>
        /// Submit token source.
        /// </summary>
        /// <value>The submit token source.</value>
        public CancellationTokenSource _cancellationSource { get; private set; }

        /// <summary>
        /// Loading label text
        /// </summary>
        string loadingText;

        /// <summary>
        /// View-Model for data.
        /// </summary>
        #region Tabs ViewModels
        private CustomerWizard.Demographics   _demographics;
        private CustomerWizard.Addresses      _addresses;
        private CustomerWizard.ExtendedData   _extendedData;
        private CustomerWizard.Contacts       _contacts;
        private CustomerWizard.PaintLines     _paintLines;
        private CustomerWizard.Distributor    _distributor;
        #endregion

        /// <summary>
        /// Flag to determine if the client is asking for duplicated customers.
        /// </summary>
        internal bool IsAskingForDuplicates;
        /// <summary>
        /// Flag to know when all the fields are filled so the view can ask for duplicated clients automatically.
        /// </summary>
        internal bool IsReadyToCheckForDuplicates;
        /// <summary>
        /// Customer request for duplicate customers.
        /// </summary>
        private DuplicatedCustomerRequest _duplicatedCustomer;

        /// <summary>
        /// Separate from the result of Validate(). SendAsync refuses to submit unless this flag is
        /// also true, and in this class only the IsValid setter writes it.
        /// </summary>
        public bool _isValid;
        public bool IsValid
        {
            get { return _isValid; }
            set { SetProperty(ref _isValid, value); }
        }

        /// <summary>
        /// Loading label text
        /// </summary>
        public string LoadingText
        {
            get { return loadingText; }
            set
            {
                // IsLoadingTextSet has no backing field and is computed from LoadingText, so it is
                // raised here by hand or bindings to it would never refresh.
                SetProperty(ref loadingText, value);
                OnPropertyChanged("IsLoadingTextSet");
            }
        }

        /// <summary>
        /// Determines if the actual state shows the loading label or not.
        /// </summary>
        /// <value><c>true</c> if is loading text set; otherwise, <c>false</c>.</value>
        public bool IsLoadingTextSet { get { return !string.IsNullOrWhiteSpace(LoadingText); } }

        /// <summary>
        /// Enable or Disable Wizard form.
        /// </summary>
        private bool _isFormEnabled = true;
        /// <summary>
        /// SendAsync sets this false for the whole submission. It is restored after a failed VAT
        /// check or an unrecognized outcome, but stays false after AutoApproved or PendingApproval
        /// so the form cannot be sent twice.
        /// </summary>
        public bool IsFormEnabled
        {
            get { return _isFormEnabled; }
            set { SetProperty(ref _isFormEnabled, value); }
        }

        /// <summary>
        /// Holds data for Customer Wizard Response Model.
        /// </summary>
        /// <value>The customer wizard data.</value>
        public CustomerWizardDataResponse CustomerWizardData { get; set; }

        #region Localized Strings

        /// <summary>
        /// Built from two resource lookups joined by a single space, for example the "Collision"
        /// string followed by the "TerritoryLabel" string; it is looked up on every read, not
        /// cached.
        /// </summary>
        public string CollisionTerritoryLabel
        {
            get { return LocalResourcesManager.Instance.GetString("Collision") + ' ' + LocalResourcesManager.Instance.GetString("TerritoryLabel"); }
        }

        public string SecondaryTerritoryLabel
        {
            get { return LocalResourcesManager.Instance.GetString("Secondary") + ' ' + LocalResourcesManager.Instance.GetString("TerritoryLabel"); }
        }

        public string CommercialTerritoryLabel
        {
            get { return LocalResourcesManager.Instance.GetString("Commercial") + ' ' + LocalResourcesManager.Instance.GetString("TerritoryLabel"); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Replacing a section through these setters notifies bindings, but the duplicate-check
        /// handlers stay attached to the instances created in the constructor, so fields of a
        /// replacement section are not watched.
        /// </summary>
        public CustomerWizard.Demographics Demographics
        {
            get { return _demographics; }
            set { SetProperty(ref _demographics, value); }
        }

        public CustomerWizard.Addresses Addresses
        {
            get { return _addresses; }
            set { SetProperty(ref _addresses, value); }
        }

        public CustomerWizard.ExtendedData ExtendedData
        {
            get { return _extendedData; }
            set { SetProperty(ref _extendedData, value); }
        }

        public CustomerWizard.Contacts Contacts
        {
            get { return _contacts; }
            set { SetProperty(ref _contacts, value); }
        }

        public CustomerWizard.PaintLines PaintLines
        {
            get { return _paintLines; }
            set { SetProperty(ref _paintLines, value); }
        }

        public CustomerWizard.Distributor Distributor
        {
            get { return _distributor; }
            set { SetProperty(ref _distributor, value); }
        }

        #endregion

        #region Constructor

        public CustomerWizardViewModel(INavigation navigation)
            : base(navigation)
        {
            // Stays true until GetCustomerWizardDataAsync has populated the sections.
            IsBusy = true;

            // All sections must exist before HookListenEventsForDuplicatedCustomerCheck, which
            // subscribes to fields inside Demographics and Addresses.
            Demographics    = new CustomerWizard.Demographics();
            Addresses       = new CustomerWizard.Addresses();
            ExtendedData    = new CustomerWizard.ExtendedData();
            Contacts        = new CustomerWizard.Contacts();
            PaintLines      = new CustomerWizard.PaintLines();
            Distributor     = new CustomerWizard.Distributor();

            _customerWizardService = DependencyService.Get<ICustomerWizardService>();

            HookListenEventsForDuplicatedCustomerCheck();
        }
            
        /// <summary>
        /// Text fields use the string handler and the two pickers (customer type and state) use the
        /// DropdownItem handler, because each handler casts the event args to its own typed old/new
        /// value pair. PropertyChanging decides when the input is ready; PropertyChanged then does
        /// the broadcasting.
        /// </summary>
        private void HookListenEventsForDuplicatedCustomerCheck(){
            Demographics.CustomerName.PropertyChanging += EntryPropertyChanging;
            Demographics.CustomerType.PropertyChanging += PickerPropertyChanging;
            Addresses.Address.PropertyChanging += EntryPropertyChanging;
            Addresses.City.PropertyChanging += EntryPropertyChanging;
            Addresses.State.PropertyChanging += PickerPropertyChanging;
            Addresses.PostalCode.PropertyChanging += EntryPropertyChanging;

            Demographics.CustomerName.PropertyChanged += CheckForDuplicates;
            Demographics.CustomerType.PropertyChanged += CheckForDuplicates;
            Addresses.Address.PropertyChanged += CheckForDuplicates;
            Addresses.City.PropertyChanged += CheckForDuplicates;
            Addresses.State.PropertyChanged += CheckForDuplicates;
            Addresses.PostalCode.PropertyChanged += CheckForDuplicates;
        }

        /// <summary>
        /// Detaches the same twelve handlers that HookListenEventsForDuplicatedCustomerCheck
        /// attached.
        /// </summary>
        ~CustomerWizardViewModel()
        {
            Demographics.CustomerName.PropertyChanging -= EntryPropertyChanging;
            Demographics.CustomerType.PropertyChanging -= PickerPropertyChanging;
            Addresses.Address.PropertyChanging -= EntryPropertyChanging;
            Addresses.City.PropertyChanging -= EntryPropertyChanging;
            Addresses.State.PropertyChanging -= PickerPropertyChanging;
            Addresses.PostalCode.PropertyChanging -= EntryPropertyChanging;

            Demographics.CustomerName.PropertyChanged -= CheckForDuplicates;
            Demographics.CustomerType.PropertyChanged -= CheckForDuplicates;
            Addresses.Address.PropertyChanged -= CheckForDuplicates;
            Addresses.City.PropertyChanged -= CheckForDuplicates;
            Addresses.State.PropertyChanged -= CheckForDuplicates;
            Addresses.PostalCode.PropertyChanged -= CheckForDuplicates;
        }

        /// <summary>
        /// Runs for every property notification of the watched fields, not only value changes.
        /// IsReadyToCheckForDuplicates is never reset in this class, so once the six fields have
        /// validated together, every later notification sends the message.
        /// </summary>
        private void CheckForDuplicates(object sender, PropertyChangedEventArgs e)
        {
            if (IsReadyToCheckForDuplicates)
            {
                MessagingCenter.Send(this, "CustomerWizardInputUpdated");
            }
        }

        /// <summary>
        /// Example: PropertyName "Value", OriginalValue "" and NewValue "5 Main St" pass every
        /// check, so the six watched fields are validated and may set the ready flag.
        /// </summary>
        private void EntryPropertyChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {
            // The control raises changes for other properties too; only these three names can
            // affect duplicate readiness.
            if (e.PropertyName != "Value" &&
               e.PropertyName != "SelectedItem" &&
               e.PropertyName != "IsValid"
               ) return;

            // Args that carry no typed old/new string pair cannot be compared, so they are
            // ignored.
            var args = e as PropertyChangingWithOldValueArgs<string>;
            if (args == null) return;

            // Checks as there won't be any customer to search if null or empty.
            if (args.NewValue == null || string.IsNullOrWhiteSpace(args.NewValue))
                return;

            // Checks if the value has changed.
            if (args.NewValue == args.OriginalValue)
            {
                // If the value wasn't changed, don't check again. 
                return;
            }

            // The OR keeps the flag true once set, so a later edit that leaves a field invalid
            // does not turn duplicate checks off.
            IsReadyToCheckForDuplicates |= IsDuplicatedUserInfoFilled();
        }

        /// <summary>
        /// Same checks as EntryPropertyChanging, but for dropdowns, where the EmptyItem placeholder
        /// counts as no selection.
        /// </summary>
        public void PickerPropertyChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {
            if (e.PropertyName != "Value" &&
               e.PropertyName != "SelectedItem" &&
               e.PropertyName != "IsValid") return;

            var args = e as PropertyChangingWithOldValueArgs<DropdownItem>;
            if (args == null) return;

            // Only continues when a real item is selected.
            if (args.NewValue == null || args.NewValue == DropdownItem.EmptyItem) return;

            // Checks if the value has changed.
            if (args.NewValue == args.OriginalValue)
            {
                // If the value wasn't changed, don't check again. 
                return;
            }

            IsReadyToCheckForDuplicates |= IsDuplicatedUserInfoFilled();
        }
        #endregion

        #region Data Services

        /// <summary>
        /// Invokes a service to load the Customer Wizard's drop-downs Data.
        /// </summary>
        /// <returns>True on successful load, False otherwise.</returns>
        public async Task<bool> GetCustomerWizardDataAsync()
        {
            // This one response feeds four sections' Populate calls and also decides whether a
            // distributor is required.
            CustomerWizardData = await _customerWizardService.GetCustomerWizardBaseDataAsync(AuthToken);

            Demographics.Populate(CustomerWizardData);
            Addresses.Populate(CustomerWizardData);
            ExtendedData.Populate(CustomerWizardData);
            PaintLines.Populate(CustomerWizardData);
            // The distributor only gets its rules here; its items come later from
            // GetDistributorsAsync, once a collision territory is chosen.
            Distributor.SetValidations(CustomerWizardData.DistributorRequired);

            IsBusy = false;

            return true;
        }

        /// <summary>
        /// The picker is disabled during the lookup. A null response leaves it disabled and holding
        /// only EmptyItem, and the method returns false. Otherwise the picker is cleared, refilled
        /// and enabled again.
        /// </summary>
        public async Task<bool> GetDistributorsAsync(long collisionTerritoryID)
        {
            Distributor.DistributorEnabled = false;
            var response = await _customerWizardService.GetDistributorsByTerritoryAsync(AuthToken, collisionTerritoryID);
            if (response == null) { Distributor.DistributorPicker.Items.Clear(); Distributor.DistributorPicker.Items.Add(DropdownItem.EmptyItem); return false; }
            Distributor.DistributorPicker.Items.Clear();
            Distributor.Populate(response);
            Distributor.DistributorEnabled = true;
            return true;
        }

        /// <summary>
        /// Checks Commercial Warning.
        /// </summary>
        /// <param name="commercialTerritoryPicker">Commercial territory picker.</param>
        public void NeedsCommercialWarning(DravaRo.Client.UI.Controls.Validatable.Picker commercialTerritoryPicker, ScrollView formScroll)
        {
            // Only these two CountryID values go on; for any other country the commercial
            // territory keeps its current rules and is not revalidated.
            if (Demographics.CountryID != 67 && Demographics.CountryID != 72) return;
            var commercialWarningRuleMessage = LocalResourcesManager.Instance.GetString("CommercialWarning");
            var commercialWarningRule = new IsElementSelectedFromCollectionRule { ValidationMessage = commercialWarningRuleMessage };
            var commercialTerritoryValidations = Demographics.CommercialTerritory.Validations;
            // Three segment switches are looked up by fixed IDs; selecting any one of them makes a
            // commercial territory required.
            var isAsWindowProductSwitch = ExtendedData.SegmentSwitches.FirstOrDefault(x => x.ID == 375);
            var isIndustrySwitch = ExtendedData.SegmentSwitches.FirstOrDefault(x => x.ID == 376);
            var isNRSwitch = ExtendedData.SegmentSwitches.FirstOrDefault(x => x.ID == 10616);

            bool isAWS = isAsWindowProductSwitch.Selected;
            bool isIND = isIndustrySwitch.Selected;
            bool isNR = isNRSwitch.Selected;

            var switchSelected = isAWS || isIND || isNR;

            // With a switch on, an empty commercial territory fails with the localized warning and
            // the form scrolls to its picker. With none on, the field's rules are cleared so it
            // passes.
            if (switchSelected)
            {
                if (!commercialTerritoryValidations.Contains(commercialWarningRule))
                    commercialTerritoryValidations.Add(commercialWarningRule);

                if (Demographics.CommercialTerritory.SelectedItem == null ||
                    Demographics.CommercialTerritory.SelectedItem.Equals(DropdownItem.EmptyItem))
                {
                    // Not awaited, so the scroll runs while the method goes on to Validate below.
                    formScroll.ScrollToAsync(commercialTerritoryPicker.X, commercialTerritoryPicker.Y, true);
                }
            }
            // Clear removes every rule on the commercial territory, not only the warning rule.
            if (!switchSelected && commercialTerritoryValidations.Any())
                commercialTerritoryValidations.Clear();

            // Runs in both branches so the warning appears or disappears at once.
            Demographics.CommercialTerritory.Validate();
        }

        #endregion

        #region Actions
        public ICommand SendCommand
        {
            // Each read of SendCommand builds a new Command, and nothing stops a second tap from
            // calling SendAsync again before the first call finishes.
            get { return new Command(async () => await SendAsync()); }
        }

        /// <summary>
        /// The first pass validates every section so all of them show their errors; the &amp;&amp;
        /// chain alone would stop at the first failing section and leave later sections without
        /// messages.
        /// </summary>
        public bool Validate()
        {
            Demographics.Validate();
            Addresses.Validate();
            ExtendedData.Validate();
            Contacts.Validate();
            PaintLines.Validate();
            Distributor.Validate();

            return Demographics.Validate() &&
                Addresses.Validate() &&
                ExtendedData.Validate() &&
                Contacts.Validate() &&
                PaintLines.Validate() &&
                Distributor.Validate();
        }

        /// <summary>
        /// Returns true when the VAT field is hidden or empty, so the server format check runs only
        /// for a visible, filled-in VAT ID.
        /// </summary>
        private async Task<bool> VatCheckAsync()
        {
            if (ExtendedData.ValueAddedTaxID.IsHidden)
                return true;
            if (ExtendedData.ValueAddedTaxID.Value == null || string.IsNullOrEmpty(ExtendedData.ValueAddedTaxID.Value))
                return true;
            return await _customerWizardService.IsValidValueAddedTaxFormatAsync(AuthToken, ExtendedData.ValueAddedTaxID.Value);
        }

        /// <summary>
        /// Returns true only for an AutoApproved response. Every other path returns false: failed
        /// validation, bad VAT, PendingApproval, an exception or cancellation, an unknown status,
        /// or an empty navigation stack.
        /// </summary>
        public async Task<bool> SendAsync()
        {
            if (!Validate() || !IsValid) 
                return false;

            // Disables the entire wizard.
            IsFormEnabled = false;
            IsBusy = true;

            // Busy and enabled states are restored before the message, so the user can correct the
            // VAT ID.
            if (!await VatCheckAsync())
            {
                IsFormEnabled = true;
                IsBusy = false;
                ShowMessage("", LocalResourcesManager.Instance.GetString("Invalidvat"));
                return false;
            }

            // The request model is built from this whole view model, so it carries every section's
            // current values.
            var requestModel = new CustomerWizardRequestModel(this);
            var saveRequest = new SaveCustomerWizardData(AuthToken) { RequestModel = requestModel };
            // Declared here instead of inside the try block to have access to it from the catch.
            SaveCustomerWizardDataResponse saveResponse = null;
            // TaskCanceledException must be caught before Exception, since it derives from it.
            // Cancellation is silent, HTTP failures show a localized message, and other exceptions
            // show their own message.
            try
            {
                // NOTE: The body of the request does not have the `AuthToken` as a member of the object.
                saveResponse = await _customerWizardService.SubmitCustomerWizardDataAsync(saveRequest);
            }
            catch (HttpRequestException requestException)
            {
                //Display error message about the request.
                MessagingCenter.Send<object, AlertMessage>(this, "Message", new AlertMessage()
                {
                    Title = "",
                    Message = LocalResourcesManager.Instance.GetString("ErrorWhileSendingRequest")
                });
                // saveResponse is still null here because the await threw, so the attachment
                // records the request and "null" for the response.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(
                    requestException,
                    null,
                    new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] {
                        Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(
                            "SaveRequest:"
                            +"\n"+JsonConvert.SerializeObject(saveRequest)
                            +"\n\n"+"SaveResponse:"
                            +"\n"+JsonConvert.SerializeObject(saveResponse), "data.txt"
                        )
                    }
                );
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                //Don't do anything as this happens when the execution is cancelled by the token.
            }
            catch (Exception e)
            {
                // Displays the exception message sent by the response.
                MessagingCenter.Send<object, AlertMessage>(this, "Message", new AlertMessage()
                {
                    Title = "",
                    Message = e.Message
                });
                Microsoft.AppCenter.Crashes.Crashes.TrackError(
                    e,
                    null,
                    new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] {
                        Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(
                            "SaveRequest:"
                            +"\n"+JsonConvert.SerializeObject(saveRequest)
                            +"\n\n"+"SaveResponse:"
                            +"\n"+JsonConvert.SerializeObject(saveResponse), "data.txt"
                        )
                    }
                );
            }

            // A null response means an exception or cancellation; that case falls through to the
            // shared error handling at the end.
            if (saveResponse != null) // No exception thrown
            {
                // Status strings are compared exactly; any other value also falls through to the
                // shared error handling.
                if (saveResponse.WizardStatus == "AutoApproved")
                {
                    if (saveResponse.CustomerId != null)
                    {
                        // The details page is inserted under the wizard and then the wizard is
                        // popped. Example: stack [Home, Wizard] becomes [Home, Details, Wizard],
                        // then [Home, Details], so Back from the details page skips the wizard.
                        var navigationStackSize = Navigation.NavigationStack.Count;
                        // Returning here leaves the form disabled and IsBusy true.
                        if (navigationStackSize < 1) return false;
                        var topPage = Navigation.NavigationStack[navigationStackSize - 1];
                        Navigation.InsertPageBefore(new DravaRo.Client.Views.CustomerDetailsPage(saveResponse.CustomerId.Value), topPage);
                        await Navigation.PopAsync();
                    }
                    else //CustomerId null
                    {
                        MessagingCenter.Send<object, AlertMessage>(this, "Message", new AlertMessage()
                        {
                            Title = "",
                            Message = "The form was submitted, but the created client was not returned."
                        });
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(
                            new Exception("The form was submitted, but the created client was not returned."),
                            null,
                            new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] {
                                Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(
                                    "SaveRequest:"
                                    +"\n"+JsonConvert.SerializeObject(saveRequest)
                                    +"\n\n"+"SaveResponse:"
                                    +"\n"+JsonConvert.SerializeObject(saveResponse), "data.txt"
                                )
                            }
                        );
                    }
                    // True even when no CustomerId came back; IsBusy and IsFormEnabled keep the
                    // values set at the start.
                    return true; //We submited successfuly.
                }

                // The form stays disabled so the pending submission cannot be resent; the caller
                // sees false plus IsAutoApprovedSubmitted.
                if (saveResponse.WizardStatus == "PendingApproval")
                {
                    //Display submitted message.
                    ShowMessage("", LocalResourcesManager.Instance.GetString("PendingApproval"));
                    IsBusy = false;
                    IsAutoApprovedSubmitted = true;
                    return false;
                        
                }
            }

            // Reached after an exception, a cancellation or an unrecognized status. The form is
            // re-enabled and a generic error is logged with both payloads.
            IsBusy = false;
            //Re-enables the form so the user can fix the information or re-send it.
            IsFormEnabled = true;
            Microsoft.AppCenter.Crashes.Crashes.TrackError(
                new Exception("Something strange happened with the submitted form."),
                null,
                new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] {
                    Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(
                        "SaveRequest:"
                        +"\n"+JsonConvert.SerializeObject(saveRequest)
                        +"\n\n"+"SaveResponse:"
                        +"\n"+JsonConvert.SerializeObject(saveResponse), "data.txt"
                    )
                }
            );
            return false;
        }
            

        #endregion

        #region Duplicity

        /// <summary>
        /// Skips the call when the new request Equals the last one sent. Otherwise it stores the
        /// request, cancels any lookup still in flight and queries the service with a fresh token.
        /// Returns false when nothing came back and true otherwise.
        /// </summary>
        public async Task<bool> GetDuplicatedCustomersCountAsync()
        {
            var request = new DuplicatedCustomerRequest(AuthToken, Demographics, Addresses);

            if (_duplicatedCustomer != null && _duplicatedCustomer.Equals(request))
            {
                return false;
            }
            // Stored before the call, so a lookup that fails still counts as sent, and an
            // identical follow-up request returns false without retrying.
            _duplicatedCustomer = new DuplicatedCustomerRequest(AuthToken, Demographics, Addresses);

            // An earlier lookup still in flight is cancelled so only the latest input is reported.
            if (this.IsAskingForDuplicates && _cancellationSource != null) 
                _cancellationSource.Cancel();

            _cancellationSource = new CancellationTokenSource();
            this.IsAskingForDuplicates = true;
            var duplicatedCustomer = new DuplicatedCustomerRequest(AuthToken, Demographics, Addresses);
            DuplicatedCustomersResponse duplicatedResponse = null;
            try
            {
                // Any exception is logged below and leaves duplicatedResponse null.
                duplicatedResponse       = await _customerWizardService.GetDuplicatedCustomerCountAsync(duplicatedCustomer, _cancellationSource.Token);
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(
                    e,
                    null,
                    new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] {
                        Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(
                            "duplicateRequest:"
                            +"\n"+JsonConvert.SerializeObject(duplicatedCustomer)
                            +"\n\n"+"Response:"
                            +"\n"+JsonConvert.SerializeObject(duplicatedResponse), "data.txt"
                        )
                    }
                );
            }

            // On this path IsAskingForDuplicates stays true, so the next lookup cancels this
            // call's token source.
            if (duplicatedResponse == null)
                return false;
            
            if (duplicatedResponse.DuplicateCount > 0)
            {
                // Example: a count of 3 shows "3 " followed by the localized
                // PotentialDuplicateExist text; a count of 0 shows nothing.
                ShowMessage("", duplicatedResponse.DuplicateCount + " " + LocalResourcesManager.Instance.GetString("PotentialDuplicateExist"));
            }

            // Cleared only after a response arrives.
            this.IsAskingForDuplicates = false;
            return true;
        }

        /// <summary>
        /// Validates the six watched fields first so that IsValid reflects their current values.
        /// These are the same fields the duplicate request is built from.
        /// </summary>
        private bool IsDuplicatedUserInfoFilled()
        {
            Demographics.CustomerName.Validate();
            Demographics.CustomerType.Validate();
            Addresses.Address.Validate();
            Addresses.City.Validate();
            Addresses.State.Validate();
            Addresses.PostalCode.Validate();

            return Demographics.CustomerName.IsValid &&
                    Demographics.CustomerType.IsValid &&
                    Addresses.Address.IsValid &&
                    Addresses.City.IsValid &&
                    Addresses.State.IsValid &&
                    Addresses.PostalCode.IsValid;
        }
        #endregion
    }

}
