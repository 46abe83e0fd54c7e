/*
 * Backs the page that edits an existing sales event: the constructor fills the yes/no and shift
 * pickers from the passed event, and GetSalesEventsExtendedDataAsync downloads the extended record
 * and converts its date and time strings into typed fields. GetSalesEventStatusesAsync and the
 * extended download must both finish before InitEventStatusPicker, because the status list depends
 * on the statuses and on the end date. InitDataWasModifiedHandler and the picker setters raise
 * DataWasModified, but only while IsReady is true and nothing is busy. The update command
 * validates, turns the typed fields back into strings, saves only when connected and pops the page
 * on success. Assignees come from the service online or from SQLite offline.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Services;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using Xamarin.Forms;

namespace DravaRo.Client.ViewModels
{
    public class EditSalesEventsViewModel : ViewModelBase
    {
        /// <summary>
        /// Set in LoadAssigneesAsync's finally block even when loading fails, so assignees are
        /// fetched at most once per instance.
        /// </summary>
        bool assignessLoaded = false;

        private readonly ISalesEventCreationService salesEventCreationSvc;
        private List<SalesEventShiftPattern> shiftPatterns;
        protected readonly ISalesEventsService salesEventsSvc;
        /// <summary>
        /// Index into both shiftPatterns and AvailableShiftPatterns, which share one order; it is
        /// -1 when the downloaded pattern id has no match.
        /// </summary>
        private int selectedShiftPatternIndex;

        /// <summary>
        /// Shallow snapshots: the extended one is taken after a successful download, and both are
        /// retaken after a successful save.
        /// </summary>
        SalesEvent SalesEventWithoutModifications;
        SalesEventExtended SalesEventExtendedWithoutModifications;

        /// <summary>
        /// Kept in a field because -= only detaches the same delegate instance that was attached.
        /// </summary>
        PropertyChangedEventHandler onSalesEventPropertyChanged;

        /// <summary>
        /// Only an open event can be edited. The yes/no pickers list No before Yes, so index 0
        /// means no.
        /// </summary>
        public EditSalesEventsViewModel(INavigation navigation, SalesEvent salesEvent) : base(navigation)
        {
            salesEventsSvc = DependencyService.Get<ISalesEventsService>();
            salesEventCreationSvc = DependencyService.Get<ISalesEventCreationService>();
            UpdateSalesEventCommand = new Command(async () => await ExecuteUpdateSalesEventCommandAsync());

            SalesEvent = salesEvent;
            Title = salesEvent.ActivityTypeName;
            // EventStatus holds the status id as text, so the enum's integer value is turned into
            // a string before comparing.
            EditableEvent = salesEvent.EventStatus == ((int)SalesEventForAdding.Status.Open).ToString();

            EventStatusTypes = new ObservableRangeCollection<string>();
            AssigneesSwitches = new ObservableRangeCollection<SwitchItem>();
            SelectedAssignees = new ObservableRangeCollection<int>();
            AvailableAssignees = new List<SalesEventAssignee>();

            var yesNo = new[] { LocalResourcesManager.Instance.GetString("No"), LocalResourcesManager.Instance.GetString("Yes") };
            JobberPresentPickerOptions = new ObservableRangeCollection<string>(yesNo);
            OutlookSentPickerOptions = new ObservableRangeCollection<string>(yesNo);
            // The backing fields are set directly, which skips SetProperty and the modification
            // check. Only the exact text "Yes" gives index 1; any other value, including "1",
            // gives index 0.
            selectedJobberPresentIndex = salesEvent.JobberPresent == "Yes" ? 1 : 0;
            selectedOutlookSentIndex = salesEvent.OutlookSentFlag ? 1 : 0;

            // List order sets the picker positions, and each Id is matched against
            // SalesEventExtended.ShiftPattern after the download.
            shiftPatterns = new List<SalesEventShiftPattern>
            {
                new SalesEventShiftPattern(1, "Days"),
                new SalesEventShiftPattern(2, "Earlies"),
                new SalesEventShiftPattern(3, "Lates"),
                new SalesEventShiftPattern(4, "Nights")
            };
            // Display names come from resource keys built as "ShiftPattern" plus the name, for
            // example "ShiftPatternNights", kept in the same order as shiftPatterns.
            AvailableShiftPatterns = new ObservableRangeCollection<string>(shiftPatterns.Select(x => LocalResourcesManager.Instance.GetString("ShiftPattern" + x.Name)));
        }

        /// <summary>
        /// This class never sets it to true itself; until it is true, neither UpdateDataWasModified
        /// nor the PropertyChanged handler flags anything.
        /// </summary>
        public bool IsReady = false; // There's several concurrent events when the Ctor executes, we must ensure that everything is has loaded before we assume the user has modified the data.

        public MvvmHelpers.ObservableRangeCollection<string> AvailableShiftPatterns { get; set; }

        /// <summary>
        /// Unlike the other picker indices, setting this only stores the value and raises a change
        /// notification; it does not touch DataWasModified.
        /// </summary>
        public int SelectedShiftPatternIndex
        {
            get
            {
                return selectedShiftPatternIndex;
            }
            set
            {
                SetProperty(ref selectedShiftPatternIndex, value);
            }
        }

        public SalesEvent SalesEvent { get; set; }

        public SalesEventExtended SalesEventExtended { get; set; }

        public bool EditableEvent { get; set; }

        public ICommand UpdateSalesEventCommand
        {
            get;
            private set;
        }

        public async System.Threading.Tasks.Task GetSalesEventsExtendedDataAsync()
        {
            IsBusy = true;

            try
            {
                // Replaces the SalesEventExtended instance, so InitDataWasModifiedHandler must run
                // after this call to listen to the new object.
                SalesEventExtended = await salesEventsSvc.DownloadSalesEventsByActivityIdAsync(AuthToken, SalesEvent.ActivityId);

                // Each typed field is parsed only when its string is non-empty; otherwise it keeps
                // the value the downloaded object already had.
                SalesEventExtended.EventStartDateF = string.IsNullOrEmpty(SalesEventExtended.EventStartDate) ? SalesEventExtended.EventStartDateF : ParseStringToDate(SalesEventExtended.EventStartDate);
                SalesEventExtended.EventStartTimeF = string.IsNullOrEmpty(SalesEventExtended.EventStartTime) ? SalesEventExtended.EventStartTimeF : ParseStringToTimeSpan(SalesEventExtended.EventStartTime);
                SalesEventExtended.EventEndDateF = string.IsNullOrEmpty(SalesEventExtended.EventEndDate) ? SalesEventExtended.EventEndDateF : ParseStringToDate(SalesEventExtended.EventEndDate);
                SalesEventExtended.EventEndTimeF = string.IsNullOrEmpty(SalesEventExtended.EventEndTime) ? SalesEventExtended.EventEndTimeF : ParseStringToTimeSpan(SalesEventExtended.EventEndTime);
                // FindIndex returns -1 when no pattern id matches, which leaves the shift picker
                // with no selection.
                SelectedShiftPatternIndex = shiftPatterns.FindIndex(x => x.Id == SalesEventExtended.ShiftPattern);

                SalesEventExtendedWithoutModifications = SalesEventExtended.ShallowCopy();
            }
            catch (Exception)
            {
                // A parse failure is caught here after SalesEventExtended has already been
                // replaced, so the page can be left holding partly converted fields.
                ShowLocalizedMessage("Information", "ErrorLoadingSalesEvents");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The format is chosen by whether the text contains '/': a slash-separated value is read
        /// month first as MM/dd/yyyy, otherwise as yyyy-MM-dd. Any other shape throws
        /// FormatException. Empty input returns DateTime.MinValue.
        /// </summary>
        DateTime ParseStringToDate(string date)
        {
            if (string.IsNullOrEmpty(date)) return DateTime.MinValue;

            string format = date.Contains("/") ? "MM/dd/yyyy" : "yyyy-MM-dd";
            return DateTime.ParseExact(date, format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses with the current culture and keeps only the time of day, so "14:30" gives
        /// 14:30:00. Empty input returns TimeSpan.MinValue.
        /// </summary>
        TimeSpan ParseStringToTimeSpan(string time)
        {
            if (string.IsNullOrEmpty(time)) return TimeSpan.MinValue;

            return DateTime.Parse(time).TimeOfDay;
        }

        bool dataWasModified = false;

        public bool DataWasModified
        {
            get
            {
                return dataWasModified;
            }
            set
            {
                SetProperty(ref dataWasModified, value);
            }
        }

        /// <summary>
        /// One-way latch: once DataWasModified is true, nothing in this class clears it. Equal
        /// values, a busy state or IsReady being false leave it unchanged.
        /// </summary>
        void UpdateDataWasModified<T>(T oldValue, T newValue)
        {
            if (!DataWasModified && !oldValue.Equals(newValue) && IsNotBusy && IsReady)
                DataWasModified = true;
        }

        /// <summary>
        /// Dereferences both SalesEvent and SalesEventExtended, so call it only after the extended
        /// data has loaded. On the first call the field is null, and removing a null handler does
        /// nothing.
        /// </summary>
        public void InitDataWasModifiedHandler()
        {
            // Used to ensure we don't have several instances of this handler attached to the object. This will be cleaned up when the Instance gets destroyed.
            SalesEvent.PropertyChanged -= onSalesEventPropertyChanged;
            SalesEventExtended.PropertyChanged -= onSalesEventPropertyChanged;

            // A new lambda is made on each call; the previous one was detached above, so at most
            // one is attached to each object.
            onSalesEventPropertyChanged = (sender, e) =>
            {
                if (!DataWasModified && IsNotBusy && IsReady)
                {
                    DataWasModified = true;

                    //  No need to keep track if the user has modified the data once it's already been flagged for modifications.
                    SalesEvent.PropertyChanged -= onSalesEventPropertyChanged;
                    SalesEventExtended.PropertyChanged -= onSalesEventPropertyChanged;
                }
            };

            SalesEvent.PropertyChanged += onSalesEventPropertyChanged;
            SalesEventExtended.PropertyChanged += onSalesEventPropertyChanged;
        }

        public ObservableRangeCollection<string> JobberPresentPickerOptions { get; set; }

        int selectedJobberPresentIndex;

        public int SelectedJobberPresentIndex
        {
            get => selectedJobberPresentIndex;
            set
            {
                // Runs before SetProperty so the field still holds the old index for the
                // comparison.
                UpdateDataWasModified(selectedJobberPresentIndex, value);

                SetProperty(ref selectedJobberPresentIndex, value, nameof(SelectedJobberPresentIndex));
            }
        }

        public ObservableRangeCollection<string> OutlookSentPickerOptions { get; set; }

        int selectedOutlookSentIndex;

        public int SelectedOutlookSentIndex
        {
            get
            {
                return selectedOutlookSentIndex;
            }
            set
            {
                UpdateDataWasModified(selectedOutlookSentIndex, value);

                SetProperty(ref selectedOutlookSentIndex, value, nameof(SelectedOutlookSentIndex));
                // Derives the flag by comparing the selected option's text with the localized
                // "Yes", so index 1 gives true. The index must lie within the two options.
                SalesEvent.OutlookSentFlag = OutlookSentPickerOptions[selectedOutlookSentIndex].Equals(LocalResourcesManager.Instance.GetString("Yes"));
            }
        }

        public ObservableRangeCollection<string> EventStatusTypes { get; set; }

        int selectedStatusIndex;

        /// <summary>
        /// Maps each picker position to a pair of status id and status text; it is rebuilt by
        /// SetEventStatusPickerValues.
        /// </summary>
        Dictionary<int, System.Collections.Generic.KeyValuePair<int, string>> eventStatusTypes;

        public int SelectedStatusIndex
        {
            get
            {
                return selectedStatusIndex;
            }
            set
            {
                // -1 means the picker has no selection, for example while its items are being
                // replaced; it is ignored so the model's status is kept.
                if (value == -1) return;

                UpdateDataWasModified(selectedStatusIndex, value);

                SetProperty(ref selectedStatusIndex, value, nameof(SelectedStatusIndex));
                // Writes the chosen status id back to the model as text, in the same form
                // EditableEvent compares.
                SalesEvent.EventStatus = eventStatusTypes[selectedStatusIndex].Key.ToString();
            }
        }

        public ObservableRangeCollection<SwitchItem> AssigneesSwitches { get; set; }

        public ObservableRangeCollection<int> SelectedAssignees { get; set; }

        public System.Collections.Generic.IEnumerable<SalesEventStatus> AvailableEventStatuses;

        public List<SalesEventAssignee> AvailableAssignees;

        public void InitEventStatusPicker()
        {
            SetEventStatusPickerValues();
            // If the current status is not among the offered ones, FirstOrDefault returns a
            // default pair whose Key is 0, so position 0 (Open) is selected.
            SelectedStatusIndex = eventStatusTypes.Where(x => x.Value.Key.ToString().Equals(SalesEvent.EventStatus)).FirstOrDefault().Key;
        }

        /// <summary>
        /// Needs AvailableEventStatuses and SalesEventExtended loaded first. Open (id 1) is always
        /// offered, Cancelled (7) only if the end date is in the future, and Closed (0) only if it
        /// is in the past. An end date exactly equal to now adds neither. For an end date in the
        /// past the picker shows Open at 0 and Closed at 1. Each looked-up id is expected to exist
        /// in AvailableEventStatuses.
        /// </summary>
        public void SetEventStatusPickerValues()
        {
            var availableStatuses = new Dictionary<int, string>();

            const int openStatusId = 1;
            var openStatus = AvailableEventStatuses.FirstOrDefault(x => x.StatusID.Equals((openStatusId).ToString()));
            availableStatuses.Add(Convert.ToInt32(openStatus.StatusID), openStatus.Status);

            if (SalesEventExtended.EventEndDateF > DateTime.UtcNow)
            {
                const int cancelledStatusId = 7;
                var cancelledStatus = AvailableEventStatuses.FirstOrDefault(x => x.StatusID.Equals((cancelledStatusId).ToString()));
                availableStatuses.Add(Convert.ToInt32(cancelledStatus.StatusID),cancelledStatus.Status);
            }

            if (SalesEventExtended.EventEndDateF < DateTime.UtcNow)
            {
                const int closedStatusId = 0;
                var closedStatus = AvailableEventStatuses.FirstOrDefault(x => x.StatusID.Equals((closedStatusId).ToString()));
                availableStatuses.Add(Convert.ToInt32(closedStatus.StatusID), closedStatus.Status);
            }

            eventStatusTypes = new Dictionary<int, KeyValuePair<int, string>>();

            // Positions are numbered in the order availableStatuses enumerates its entries, which
            // is the order EventStatusTypes shows them.
            int index = 0;
            foreach (var item in availableStatuses)
            {
                eventStatusTypes.Add(index, item);
                index++;
            }

            var formattedStatuses = eventStatusTypes.Values.Select(x => x.Value);
            // Cleared first so that repeated calls replace the list rather than append to it.
            EventStatusTypes.Clear();
            EventStatusTypes.AddRange(formattedStatuses);
        }

        public async System.Threading.Tasks.Task GetSalesEventStatusesAsync()
        {
            AvailableEventStatuses = await salesEventsSvc.GetSalesEventStatusesAsync(AuthToken);
        }

        async Task<bool> ExecuteUpdateSalesEventCommandAsync()
        {
            // SalesEventDataIsValid shows its own message before returning false.
            if (IsBusy || !SalesEventDataIsValid()) return false;

            IsBusy = true;

            // Stored back as "0" or "1", not in the "Yes" form the constructor reads.
            SalesEvent.JobberPresent = selectedJobberPresentIndex.Equals(0) ? "0" : "1";
            SalesEventExtended.ExchangeAppointmentAddToOutlookFlag = SalesEvent.OutlookSentFlag.ToString();

            var dateFormat = "yyyy-MM-dd";
            var timeFormat = "hh':'mm";
            // A date still equal to DefaultDate is sent as an empty string; any other date is
            // written as yyyy-MM-dd in the invariant culture.
            SalesEventExtended.EventStartDate = SalesEventExtended.EventStartDateF.Equals(SalesEventExtended.DefaultDate) ? string.Empty : SalesEventExtended.EventStartDateF.ToString(dateFormat, CultureInfo.InvariantCulture);
            SalesEventExtended.EventEndDate = SalesEventExtended.EventEndDateF.Equals(SalesEventExtended.DefaultDate) ? string.Empty : SalesEventExtended.EventEndDateF.ToString(dateFormat, CultureInfo.InvariantCulture);
            // For a TimeSpan, hh is the hours part (0-23), so 14:05 becomes "14:05".
            SalesEventExtended.EventStartTime = SalesEventExtended.EventStartTimeF.ToString(timeFormat);
            SalesEventExtended.EventEndTime = SalesEventExtended.EventEndTimeF.ToString(timeFormat);

            try
            {
                // When offline nothing is sent and false is returned; the finally block still
                // clears IsBusy.
                if (Settings.IsConnected)
                {
                    if (await UpdateSalesEventWhenOnlineAsync())
                    {
                        // The saved state becomes the new baseline before the page is popped.
                        SalesEventWithoutModifications = SalesEvent.ShallowCopy();
                        SalesEventExtendedWithoutModifications = SalesEventExtended.ShallowCopy();

                        await Navigation.PopAsync();
                    }
                    else

                        ShowLocalizedMessage("Information", "NewSalesEventErrorSaving");
                }
                else
                    return false;
            }
            catch (Exception)
            { 
                ShowLocalizedMessage("Information", "NewSalesEventErrorSaving");
            }
            finally
            {
                IsBusy = false;
            }

            // Reached after any save attempt, whether it succeeded, the service returned false or
            // an exception was caught. Only the guard and the offline branch return false.
            return true;
        }

        async Task<bool> UpdateSalesEventWhenOnlineAsync()
        {
            // Sends both records together with the app's selected segment and the segment item id
            // from settings.
            return await salesEventsSvc.UpdateSalesEventAsync(AuthToken, SalesEvent, SalesEventExtended, App.SelectedSegment, Settings.SelectedSegmentItemId);
        }

        public async System.Threading.Tasks.Task LoadAssigneesAsync()
        {
            // A call skipped because the page is busy does not set the flag, so a later call can
            // still load.
            if (assignessLoaded || IsBusy) return;

            IsBusy = true;

            try
            {
                // Both branches use SalesEventExtended.CustomerID, so the extended data must be
                // loaded first.
                if (Settings.IsConnected)
                    AvailableAssignees = (await salesEventCreationSvc.GetSalesEventAssigneesAsync(AuthToken, SalesEventExtended.CustomerID)).ToList();
                else
                    AvailableAssignees = await LoadSalesEventsAssigneesOfflineAsync();
            }
            catch (Exception)
            {
                ShowLocalizedMessage("Information", "ErrorLoadingAssignees");
            }
            finally
            {
                assignessLoaded = true;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds the list from the local database: the owner row, when it exists, comes first,
        /// followed by the assignees linked to this event's customer through the join table.
        /// </summary>
        async Task<List<SalesEventAssignee>> LoadSalesEventsAssigneesOfflineAsync()
        {
            var cnn = Persistance.SQLiteDb.GetAsyncConnection();

            var assigneesToReturn = new List<SalesEventAssignee>();

            // Static self assign
            var owner = await cnn.Table<LocalSalesEventAssignee>().Where(x => x.Email == "-1|-1").FirstOrDefaultAsync();
            if (owner != null)
                assigneesToReturn.Add(new SalesEventAssignee { Email = owner.Email, FullName = owner.FullName });

            const string query = 
                "SELECT LocalSalesEventAssignee.* " +
                "FROM LocalSalesEventAssignee " +
                "INNER JOIN LocalCustomerSalesEventAssignee ON LocalSalesEventAssignee.Email = LocalCustomerSalesEventAssignee.AssigneeEmail " +
                "WHERE LocalCustomerSalesEventAssignee.CustomerId = ?";

            // The customer id is passed as a parameter to the ? placeholder rather than joined
            // into the SQL text.
            var assigneesForCustomer = await cnn.QueryAsync<LocalSalesEventAssignee>(query, SalesEventExtended.CustomerID);

            if (assigneesForCustomer != null && assigneesForCustomer.Any())
            {
                // Unlike the owner entry, these carry UserID as well.
                var salesEventAssignees = assigneesForCustomer.Select(x => new SalesEventAssignee { Email = x.Email, FullName = x.FullName, UserID = x.UserID});
                assigneesToReturn.AddRange(salesEventAssignees);
            }

            return assigneesToReturn;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each showing its own message. Null
        /// strings pass the length checks, because a lifted comparison with null is false.
        /// </summary>
        bool SalesEventDataIsValid()
        {
            if (SalesEvent.ActivityTypeName?.Length > 100)
            {
                ShowLocalizedMessage("ValidationErrorTitle", "ActivityTypeNameExceedsMaxLength");
                return false;
            }

            if (SalesEvent.Comments?.Length > 200)
            {
                ShowLocalizedMessage("ValidationErrorTitle", "CommentsExceedsMaxLength");
                return false;
            }

            if (SalesEvent.EventStatusDescription?.Length > 200)
            {
                ShowLocalizedMessage("ValidationErrorTitle", "EventStatusExceedsMaxLength");
                return false;
            }

            // Dates are compared first; equal dates then fall through to the time check below.
            if (SalesEventExtended.EventEndDateF < SalesEventExtended.EventStartDateF)
            {
                // The message key depends on whether EventStatus equals the text form of the
                // Closed enum member.
                var resourceKey = SalesEvent.EventStatus == SalesEventForAdding.Status.Closed.ToString() ? "NegativeDurationError" : "ZeroDurationError";
                ShowLocalizedMessage("Information", resourceKey);
                return false;
            }

            // With equal dates, an end time equal to the start time is rejected too: for example,
            // start and end both at 10:00 count as zero duration.
            if (SalesEventExtended.EventEndDateF == SalesEventExtended.EventStartDateF &&
                SalesEventExtended.EventEndTimeF <= SalesEventExtended.EventStartTimeF)
            {
                var resourceKey = SalesEvent.EventStatus == SalesEventForAdding.Status.Closed.ToString() ? "NegativeDurationError" : "ZeroDurationError";
                ShowLocalizedMessage("Information", resourceKey);
                return false;
            }

            return true;
        }
    }
}
