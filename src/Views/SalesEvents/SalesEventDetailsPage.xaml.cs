/*
 * Shows one sales event as a form that can be edited when the device is online and the event is
 * editable, and as a read-only form otherwise. The constructor wraps the event in
 * EditSalesEventsViewModel, which holds all state. On each appearance, OnAppearing loads data and
 * then rebuilds every form row and the assignee rows from it. Tapping an assignee row while the
 * event is open pushes a multiple-selection page over the view model's switches, and the next
 * appearance copies the switched-on entries into the event's assignee list. Customers whose
 * country is UK & Ireland get extra time and shift fields.
 */
using DravaRo.Client.Models;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Cells;
using DravaRo.Client.UI.Controls;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.ViewModels;
using DravaRo.Client.Views.Modal;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.Views.SalesEvents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesEventDetailsPage : ContentPage
    {
        /// <summary>
        /// Set only by the two-argument constructor and read by every other method.
        /// </summary>
        private readonly EditSalesEventsViewModel vm;
        /// <summary>
        /// Its country decides whether AddFormItems adds the UK &amp; Ireland fields.
        /// </summary>
        private Customer _customer;
        /// <summary>
        /// AddFormItems builds this before choosing a layout, so the editable and the read-only
        /// sections both place this same status cell after the comments.
        /// </summary>
        private Cell EventStatusCell;

        public SalesEventDetailsPage()
        {
            InitializeComponent();
        }

        public SalesEventDetailsPage(SalesEvent salesEvent, Customer customer)
        {
            InitializeComponent();
            _customer = customer;
            // The country match ignores case, so "uk & ireland" also sets the flag; AddFormItems
            // repeats the same test on _customer.
            salesEvent.IsUkOrIreland = customer.CustomerCountry.Equals("UK & IRELAND", StringComparison.InvariantCultureIgnoreCase);
            BindingContext = vm = new EditSalesEventsViewModel(Navigation, salesEvent);
        }

        /// <summary>
        /// This runs on every appearance, including the return from the assignee picker. The event's
        /// data and the status list load on the first one only, so edits made before such a return
        /// are kept, and the picker is initialised from that list before any cells that bind to it
        /// are built.
        /// </summary>
        protected override async void OnAppearing()
        {
            vm.IsBusy = true;
            vm.IsReady = false;
            base.OnAppearing();

            if (vm.SalesEventExtended == null)
            {
                await vm.GetSalesEventsExtendedDataAsync();
                // The download failed: there is no event to show.
                if (vm.SalesEventExtended == null)
                    return;
            }
            // Assignees are reloaded on every appearance, unlike the event data and the statuses.
            await vm.LoadAssigneesAsync();
            if (vm.AvailableEventStatuses == null)
                await vm.GetSalesEventStatusesAsync();
            vm.InitEventStatusPicker();
            vm.InitDataWasModifiedHandler();
            // Form rows go in before the assignee rows, and both are cleared and rebuilt each
            // time, so no rows pile up across appearances.
            AddFormItems();
            ShowAsignees();

            // These clear the busy state that OnAssigneeTextCellTapped sets just after pushing the
            // picker.
            vm.IsReady = true;
            vm.IsBusy = false;
        }

        #region AssigneesStuff
        /// <summary>
        /// Rebuilds the assignee rows from the event's assignee list, first folding in the picker's
        /// switches if the picker has ever been opened.
        /// </summary>
        void ShowAsignees()
        {
            AssigneesTableSection.Clear();
            // EventStatus is a numeric string, and int.Parse throws on anything else; only an Open
            // event gets tappable assignee rows.
            var isOpen = int.Parse(vm.SalesEvent.EventStatus) == (int)SalesEventForAdding.Status.Open;

            if (vm.AssigneesSwitches.Any())
            {
                // A fresh collection each time, so it holds only the switches that are on now, in
                // the order of AssigneesSwitches.
                vm.SelectedAssignees = new MvvmHelpers.ObservableRangeCollection<int>();
                
                foreach (var assignee in vm.AssigneesSwitches)
                {
                    if (assignee.Selected)
                    {
                        vm.SelectedAssignees.Add((int)assignee.ID);
                    }
                }
            }

            // Once the switches exist they replace the loaded assignee list, so an empty selection
            // clears it.
            if (vm.AssigneesSwitches.Any())
            {
                vm.SalesEventExtended.ExchangeAppointmentAssigneeList.Clear();
                // This enables Submit whenever the switches exist, even for a selection that
                // matches the loaded list. It runs on every appearance once the switches exist.
                vm.DataWasModified = true;

                // Each selected ID is looked up in AvailableAssignees, and First throws if an ID
                // has no match there.
                foreach (var assignee in vm.SelectedAssignees)
                {
                    vm.SalesEventExtended.ExchangeAppointmentAssigneeList.Add(new ExchangeAppointmentAssigneeList
                    {
                        Assignee = vm.AvailableAssignees.First(x => x.UserID == assignee),
                    });
                }

            }

            // Example: with no assignees there is one "Assignees" row showing the localized
            // none-selected text; with three, the first row has the "Assignees" title and the next
            // two show only a name.
            if (vm.SalesEventExtended.ExchangeAppointmentAssigneeList == null || !vm.SalesEventExtended.ExchangeAppointmentAssigneeList.Any())
            {
                AssigneesTableSection.Clear();
                var cell = CellFactory.GetLocalizedReadOnlyCell("Assignees", LocalResourcesManager.Instance.GetString("NoneSelectedAssignee"), null, isOpen);
                if (isOpen)
                {
                    cell.Tapped += OnAssigneeTextCellTapped;
                }
                
                AssigneesTableSection.Add(cell);
            }
            else
            {
                AssigneesTableSection.Clear();
                var first = true;
                foreach (var assignee in vm.SalesEventExtended.ExchangeAppointmentAssigneeList)
                {
                    Cell cell;
                    if (first)
                    {
                        cell = CellFactory.GetLocalizedReadOnlyCell("Assignees", assignee.Assignee.FullName, null, isOpen);
                        first = false;
                    }
                    else
                    {
                        cell = CellFactory.GetLocalizedReadOnlyCellWithoutTitle(assignee.Assignee.FullName, isOpen);
                    }
                    if (isOpen)
                    {
                        cell.Tapped += OnAssigneeTextCellTapped;
                    }

                    AssigneesTableSection.Add(cell);
                }
            }

        }

        internal void OnAssigneeTextCellTapped(object sender, EventArgs e)
        {
            // With nothing to choose from, the picker is not opened.
            if (!vm.AvailableAssignees.Any())
            {
                return;
            }

            // The switches are built on the first tap only and reused after, so choices made in
            // the picker carry over to later taps and appearances.
            if (!vm.AssigneesSwitches.Any())
            {
                foreach (var assignee in vm.AvailableAssignees)
                {
                    // Assignees without a UserID get no switch and so can never be selected.
                    if (assignee.UserID != null)
                    {
                        // A switch starts on when that user is already in the event's assignee
                        // list.
                        vm.AssigneesSwitches.Add(new SwitchItem
                        {
                            ID = assignee.UserID.Value,
                            Name = assignee.FullName,
                            Selected = vm.SalesEventExtended.ExchangeAppointmentAssigneeList.Any(x => x.Assignee.UserID == assignee.UserID),
                        });
                    }


                }
            }

            // The switches go to the picker; on the next appearance ShowAsignees takes the
            // selected ones from AssigneesSwitches.
            var multipleSelection = new MultipleSelectionView(vm.AssigneesSwitches)
            {
                Title = LocalResourcesManager.Instance.GetString("Assignees")
            };
            // The push is not awaited: the page is marked busy right after it, and OnAppearing
            // clears that on return.
            Navigation.PushAsync(multipleSelection);
            vm.IsBusy = true;
            vm.IsReady = false;
        }
        #endregion

        /// <summary>
        /// Empties the form, then fills it: the status cell first, then one of two layouts, then
        /// the UK &amp; Ireland fields.
        /// </summary>
        private void AddFormItems()
        {
            // Rows are removed from the end until none remain, so each call starts from an empty
            // form.
            while (editSalesEventForm.Count > 0)
            {
                editSalesEventForm.RemoveAt(editSalesEventForm.Count - 1);
            }

            // Online, the status is a picker bound to SelectedStatusIndex; offline, it shows the
            // stored description and cannot be changed.
            if (vm.Settings.IsConnected)
            {
                EventStatusCell = CellFactory.GetLocalizedPickerCell("EventStatus", vm.EventStatusTypes, "SelectedStatusIndex", true);
            }
            else
            {
                EventStatusCell = CellFactory.GetLocalizedReadOnlyCell("EventStatus", vm.SalesEvent.EventStatusDescription, null, false);
            }
            // An editable event still gets the read-only layout while offline.
            if (vm.EditableEvent && vm.Settings.IsConnected)
            {
                AddEditableFormItems();
            }
            else
            {
                AddReadOnlyFormItems();
            }


            // Tested again here against the customer; AddUkAndIrelandFields adds nothing while
            // offline.
            if (_customer.CustomerCountry.Equals("UK & IRELAND", StringComparison.InvariantCultureIgnoreCase))
            {
                AddUkAndIrelandFields();
            }
        }

        private void AddUkAndIrelandFields()
        {
            if (!vm.Settings.IsConnected)
                return;

            // The travel and onsite times bind to SalesEventExtended, and the shift pattern picker
            // binds to SelectedShiftPatternIndex.
            var ukAndIrelandFields = new List<Cell>
            {
                CellFactory.GetLocalizedTimeEntryCell("TravelTime", "SalesEventExtended.TravelTime", false),
                CellFactory.GetLocalizedTimeEntryCell("TimeOnsite", "SalesEventExtended.TimeOnsite", false),
                CellFactory.GetLocalizedPickerCell("ShiftPattern", vm.AvailableShiftPatterns, "SelectedShiftPatternIndex", false),
            };

            editSalesEventForm.Add(ukAndIrelandFields);
        }

        private void AddEditableFormItems()
        {
            // Every row is always present here, and the date and time pickers bind to the ...F
            // properties of SalesEventExtended rather than to the raw strings.
            var editSalesEventFormSection = new TableSection
            {
                CellFactory.GetLocalizedReadOnlyCell("ActivityType", vm.SalesEvent.ActivityTypeName, handleCellTaps: false),
                CellFactory.GetLocalizedReadOnlyCell("CreatedBy", vm.SalesEvent.CreatedBy, handleCellTaps: false),
                new EditorFullScreen(Navigation, "Comments", "SalesEvent.Comments", vm.SalesEvent.Comments),
                EventStatusCell,
                CellFactory.GetLocalizedPickerCell("SentToOutlook", vm.OutlookSentPickerOptions, "SelectedOutlookSentIndex", true),
                CellFactory.GetLocalizedPickerCell("JobberPresent", vm.JobberPresentPickerOptions, "SelectedJobberPresentIndex", true),
                CellFactory.GetLocalizedDatePickerCell("EventStartDate", "SalesEventExtended.EventStartDateF"),
                CellFactory.GetLocalizedTimePickerCell("EventStartTime", "SalesEventExtended.EventStartTimeF"),
                CellFactory.GetLocalizedDatePickerCell("EventEndDate", "SalesEventExtended.EventEndDateF"),
                CellFactory.GetLocalizedTimePickerCell("EventEndTime", "SalesEventExtended.EventEndTimeF"),
                CellFactory.GetLocalizedReadOnlyCell("CompletedDate", vm.SalesEvent.CompletedDate, handleCellTaps: false),
            };

            editSalesEventForm.Add(editSalesEventFormSection);
        }

        private void AddReadOnlyFormItems()
        {
            var salesEventFormSection = new TableSection
            {
                CellFactory.GetLocalizedReadOnlyCell("ActivityType", vm.SalesEvent.ActivityTypeName, handleCellTaps: false),
                CellFactory.GetLocalizedReadOnlyCell("CreatedBy", vm.SalesEvent.CreatedBy, handleCellTaps: false),
                new EditorFullScreen(Navigation, "Comments", "SalesEvent.Comments", vm.SalesEvent.Comments),
                EventStatusCell,
                CellFactory.GetLocalizedReadOnlyCell("SentToOutlook", vm.SalesEvent.OutlookSentFlag ? LocalResourcesManager.Instance.GetString("Yes") : LocalResourcesManager.Instance.GetString("No"), handleCellTaps: false),
                CellFactory.GetLocalizedReadOnlyCell("JobberPresent", vm.SalesEvent.JobberPresent, handleCellTaps: false),
            };

            // Unlike the editable layout, each date, time and completed-date row is added only
            // when its string is non-empty, so an event with no end date shows no end rows.
            if (!string.IsNullOrEmpty(vm.SalesEventExtended.EventStartDate))
            {
                salesEventFormSection.Add(CellFactory.GetLocalizedReadOnlyCell("EventStartDate", vm.SalesEventExtended.EventStartDate, handleCellTaps: false));
            }

            if (!string.IsNullOrEmpty(vm.SalesEventExtended.EventStartTime))
            {
                salesEventFormSection.Add(CellFactory.GetLocalizedReadOnlyCell("EventStartTime", vm.SalesEventExtended.EventStartTime, handleCellTaps: false));
            }

            if (!string.IsNullOrEmpty(vm.SalesEventExtended.EventEndDate))
            {
                salesEventFormSection.Add(CellFactory.GetLocalizedReadOnlyCell("EventEndDate", vm.SalesEventExtended.EventEndDate, handleCellTaps: false));
            }

            if (!string.IsNullOrEmpty(vm.SalesEventExtended.EventEndTime))
            {
                salesEventFormSection.Add(CellFactory.GetLocalizedReadOnlyCell("EventEndTime", vm.SalesEventExtended.EventEndTime, handleCellTaps: false));
            }

            if (!string.IsNullOrEmpty(vm.SalesEvent.CompletedDate))
            {
                salesEventFormSection.Add(CellFactory.GetLocalizedReadOnlyCell("CompletedDate", vm.SalesEvent.CompletedDate, handleCellTaps: false));
            }

            editSalesEventForm.Add(salesEventFormSection);
        }
    }
}
