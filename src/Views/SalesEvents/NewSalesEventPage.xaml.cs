/*
 * Code-behind for the page that adds a sales event for a customer. The two-argument constructor
 * builds the view model, and OnAppearing then loads assignees, adds the UK and Ireland cells once,
 * and fills the assignee section. Online, that section is a set of read-only cells; tapping any of
 * them opens a multiple-selection view over the shared switch list. When the page reappears, the
 * selection is rebuilt from those switches. Offline, the section is a single picker bound to the
 * view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmHelpers;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Cells;
using DravaRo.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravaRo.Client.UI.MarkupExtensions;
using DravaRo.Client.Models;

namespace DravaRo.Client.Views.SalesEvents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSalesEventsPage
    {
        /// <summary>
        /// Set only by the two-argument constructor.
        /// </summary>
        readonly NewSalesEventViewModel vm;

        /// <summary>
        /// OnAppearing repeats on every return, so this flag keeps the extra UK and Ireland cells
        /// from being appended more than once.
        /// </summary>
        bool ukAndIrelandFieldsAdded;

        public NewSalesEventsPage()
        {
        }

        public NewSalesEventsPage(Customer customer, SalesEventForAdding salesEvent)
        {
            InitializeComponent();

            BindingContext = vm = new NewSalesEventViewModel(Navigation, customer, salesEvent);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Awaited so the assignee lists are loaded before the section below is built from
            // them.
            await vm.LoadAssigneesAsync();

            if (vm.NewSalesEvent.IsUkOrIreland && !ukAndIrelandFieldsAdded)
            {
                AddUkAndIrelandFields();
                ukAndIrelandFieldsAdded = true;
            }

            // OnAppearing runs again on every return to this page, so in offline mode the
            // assignee section is emptied before its picker cell is added.
            if (Helpers.Settings.Current.IsConnected)
            {
                ShowAsignees();
            }
            else // if not connected, show assignees as dropdown
            {
                var assigneePicker = new PickerCell
                {
                    Label = UI.Localization.LocalResourcesManager.Instance.GetString("Assignee")
                };

                assigneePicker.SetBinding(PickerCell.AvailableItemsProperty, new Binding("Assignees", BindingMode.TwoWay));
                assigneePicker.SetBinding(PickerCell.SelectedItemIndexProperty,
                    new Binding("SelectedAssigneeIndex", BindingMode.TwoWay));

                AssigneesTableSection.Clear();
                AssigneesTableSection.Add(assigneePicker);
            }
        }

        void ShowAsignees()
        {
            if (vm.Settings.IsNotConnected)
            {
                return;
            }

            // The switch list is filled on the first tap of an assignee cell. Once it exists, both
            // selection lists are rebuilt from its Selected flags. Clearing them first prevents
            // duplicates on repeated appearances. Example: switches 5 (on), 7 (off) and 9 (on)
            // give [5, 9] and two assignee entries with UserID 5 and 9.
            if (vm.AssigneesSwitches.Any())
            {
                // init new selectedassignee list
                vm.SelectedAssignees = new ObservableRangeCollection<int>();
                vm.NewSalesEvent.ExchangeAppointmentAssigneeList.Clear();
                foreach (var asignee in vm.AssigneesSwitches)
                {
                    if (asignee.Selected)
                    {
                        vm.SelectedAssignees.Add((int)asignee.ID);
                        vm.NewSalesEvent.ExchangeAppointmentAssigneeList.Add(new SalesEventAssignee
                        {
                            UserID = (int)asignee.ID
                        });
                    }
                }
            }

            // With no selection, a single tappable placeholder cell shows the localized "none
            // selected" text.
            if (vm.SelectedAssignees == null || !vm.SelectedAssignees.Any())
            {
                AssigneesTableSection.Clear();
                var standardReadOnlyCell = CellFactory.GetLocalizedReadOnlyCell("Assignees",
                    UI.Localization.LocalResourcesManager.Instance.GetString("NoneSelectedAssignee"));
                standardReadOnlyCell.Tapped += OnAssigneeTextCellTapped;
                AssigneesTableSection.Add(standardReadOnlyCell);
            }
            else
            {
                AssigneesTableSection.Clear();
                // Only the first cell carries the "Assignees" title, so the names read as one
                // titled block. For [5, 9], that is a titled cell with user 5's name followed by
                // an untitled cell with user 9's name. Each selected ID must exist in
                // AvailableAssignees, since First throws otherwise.
                var isFirst = true;
                foreach (var asignee in vm.SelectedAssignees)
                {
                    Cell cell;
                    if (isFirst)
                    {
                        cell = CellFactory.GetLocalizedReadOnlyCell("Assignees",
                            vm.AvailableAssignees.First(a => a.UserID == asignee).FullName);
                        isFirst = false;
                    }
                    else
                    {
                        cell = CellFactory.GetLocalizedReadOnlyCellWithoutTitle(
                            vm.AvailableAssignees.First(a => a.UserID == asignee).FullName);
                    }
                    cell.Tapped += OnAssigneeTextCellTapped;
                    AssigneesTableSection.Add(cell);
                }
            }
        }

        internal void OnAssigneeTextCellTapped(object sender, EventArgs e)
        {
            if (!vm.AvailableAssignees.Any())
            {
                // no assignee list, can't open assignee view
                return;
            }

            // The switches are built once and then reused, so earlier Selected flags survive later
            // taps. Assignees whose email contains "-1" and assignees without a UserID are left
            // out.
            if (!vm.AssigneesSwitches.Any())
            {
                foreach (var assignee in vm.AvailableAssignees)
                {
                    if (assignee.Email.Contains("-1"))
                    {
                        continue;
                    }

                    if (assignee.UserID != null)
                    {
                        vm.AssigneesSwitches.Add(new SwitchItem
                        {
                            ID = (int)assignee.UserID,
                            Name = assignee.FullName
                        });
                    }
                }
            }

            var multipleSelectionView = new Modal.MultipleSelectionView(
                vm.AssigneesSwitches)
            {
                Title = UI.Localization.LocalResourcesManager.Instance.GetString("Assignees")
            };

            // The same switch instances are handed to the pushed view. When the user navigates
            // back, OnAppearing runs ShowAsignees, which reads their Selected flags.
            Navigation.PushAsync(multipleSelectionView);
        }

        void AddUkAndIrelandFields()
        {
            // These cells are appended to the first section of the form. The two time entry cells
            // bind to NewSalesEvent.TravelTime and NewSalesEvent.TimeOnsite. The optional picker
            // binds to SelectedShiftPatternIndex and uses the AvailableShiftPatterns collection as
            // it stands when the cells are added.
            NewSalesEventForm.Root.First().Add(new List<Cell>
            {
                CellFactory.GetLocalizedTimeEntryCell("TravelTime", "NewSalesEvent.TravelTime"),
                CellFactory.GetLocalizedTimeEntryCell("TimeOnsite", "NewSalesEvent.TimeOnsite"),
                CellFactory.GetLocalizedPickerCell("ShiftPattern", vm.AvailableShiftPatterns,
                    "SelectedShiftPatternIndex", isOptional: true)
            });
        }
    }
}
