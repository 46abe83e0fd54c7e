/*
 * Page code for a win/loss wizard that loads data on first appearance and then builds a
 * label-and-switch row for each segment item and each action item. It also fills the relationships
 * table and validates both groups. Each switch is two-way bound to its item's Selected flag.
 * Toggling a switch regenerates the extended data's dependencies, evaluates its components and
 * revalidates both groups. Validation adds a localized error label to a group's StackLayout when
 * none of its switches is on, and the combined result goes to vm.IsValid. IsBusy is set in the
 * parameterized constructor and cleared when the first load ends.
 */
using System.Linq;
using DravaRo.Client.ViewModels;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using Xamarin.Forms;

namespace DravaRo.Client.Views
{
    public partial class WinLossWizardPage : ContentPage
    {
        /// <summary>
        /// Makes OnAppearing load data and build the switch rows only once; later appearances of
        /// the page would otherwise add the rows again.
        /// </summary>
        private bool firstLoad = true;
        private readonly WinLossWizardViewModel vm;
        private int customerID, selectedSegmentID, customerCountryID;

        /// <summary>
        /// Sets up only the XAML; no view model or BindingContext is created here.
        /// </summary>
        public WinLossWizardPage()
        {
            // initialize UI elements
            this.InitializeComponent();
            this.IsBusy = false;
        }

        public WinLossWizardPage(int customerID, int selectedSegmentID, int customerCountryID)
        {
            // initialize UI elements
            this.InitializeComponent();

            this.customerID = customerID;
            this.selectedSegmentID = selectedSegmentID;
            // The same view model instance serves as the binding context and as the field that the
            // page's handlers and validators read.
            BindingContext = vm = new WinLossWizardViewModel(Navigation, customerID, selectedSegmentID);
            vm.CustomerCountryID = customerCountryID;
            vm.IsBusy = true;
        }

        /// <summary>
        /// Appends one label-and-switch grid per segment item, in list order, after any children
        /// already in the layout.
        /// </summary>
        private void AddSegmentSwitches()
        {
            foreach (var item in vm.ExtendedData.SegmentSwitches)
            {
                segmentSwitches.Children.Add(CreateSwitchViewForItem(item));
            }
        }

        /// <summary>
        /// Appends one label-and-switch grid per action item, in list order, after any children
        /// already in the layout.
        /// </summary>
        private void AddActionSwitches()
        {
            foreach (var item in vm.ExtendedData.ActionSwitches)
            {
                actionsSwitches.Children.Add(CreateSwitchViewForItem(item));
            }
        }

        /// <summary>
        /// Validates action switches selections if any of items is selected.
        /// </summary>
        /// <returns><c>true</c>, if action switches was validated, <c>false</c> otherwise.</returns>
        private bool ValidateActionSwitches()
        {
            var success = true;
            var label = new Label
            {
                Text = LocalResourcesManager.Instance.GetString("ActionRequired"),
                Style = (Style)Application.Current.Resources["ValidationErrorLabelStyle"]
            };

            var anySelected = vm.ExtendedData.ActionSwitches.Any(x => x.Selected);
            // Old error labels are cleared first, so repeated validation leaves at most one error
            // label in the group, added at the end after the switch rows.
            RemoveErrors(actionsSwitches);
            if (!anySelected)
            {
                actionsSwitches.Children.Add(label);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Validates segments switches selections if any of items is selected.
        /// </summary>
        /// <returns><c>true</c>, if segments switches was validated, <c>false</c> otherwise.</returns>
        private bool ValidateSegmentsSwitches()
        {
            var success = true;
            var label = new Label
            {
                Text = LocalResourcesManager.Instance.GetString("ApplicationRequired"),
                Style = (Style)Application.Current.Resources["ValidationErrorLabelStyle"]
            };

            var anySelected = vm.ExtendedData.SegmentSwitches.Any(x => x.Selected);
            // Clears this group's old error label before adding a new one, as in
            // ValidateActionSwitches.
            RemoveErrors(segmentSwitches);
            if (!anySelected)
            {
                segmentSwitches.Children.Add(label);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Removes the errors labels from StackLayout element.
        /// </summary>
        /// <param name="switches">StackLayout element.</param>
        private void RemoveErrors(StackLayout switches)
        {
            if (switches == null || switches.Children == null)
            {
                return;
            }

            var childrenCount = switches.Children.Count;
            if (childrenCount < 1)
            {
                return;
            }

            // Walks backwards so that RemoveAt does not shift indices still to be visited; only
            // direct Label children go, and the switch rows are Grids, so they stay. For example,
            // children [Grid, Grid, Label] give i = 2, 1, 0, and only index 2 is removed.
            int i = childrenCount;
            while (i-- > 0)
            {
                if (switches.Children[i] is Label)
                {
                    switches.Children.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Creates the switchItem and returns its view.
        /// </summary>
        /// <returns>The switchItem view.</returns>
        /// <param name="switchItem">Data for the switchItem.</param>
        private Grid CreateSwitchViewForItem(SwitchItem switchItem)
        {
            var label = new Label
            {
                Text = switchItem.Name,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            // The label sits in column 0 and the switch in column 1, and the two star columns
            // split the row width equally.
            Grid.SetColumn(label, 0);

            var switchElement = new Switch
            {
                BindingContext = switchItem,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 20, 0),
                IsEnabled = switchItem.Enabled
            };
            Grid.SetColumn(switchElement, 1);

            // Binding two-way to Selected keeps the SwitchItem in step with the toggle, and the
            // validators read those same items through vm.ExtendedData.
            switchElement.SetBinding(Switch.IsToggledProperty, "Selected", BindingMode.TwoWay);
            switchElement.Toggled += (sender, e) =>
            {
                // Dependencies are regenerated before components are evaluated, and only then are
                // both groups validated against the new selections.
                vm.ExtendedData.GenerateDataDependencyList();
                vm.ExtendedData.EvaluateExtendedComponents();
                ValidateActionSwitches();//Labels child will be added here if any
                ValidateSegmentsSwitches();//Same as above
                // The && short-circuits once ActionSwitches fails, which is why both validators
                // also run on their own above, so each group's error label is refreshed.
                vm.IsValid = ValidateActionSwitches() && ValidateSegmentsSwitches();
            };

            var viewGrid = new Grid
            {
                Margin = new Thickness(0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Star}
                }
            };

            viewGrid.Children.Add(label);
            viewGrid.Children.Add(switchElement);

            return viewGrid;
        }

        /// <summary>
        /// firstLoad is cleared before the await, so an appearance during loading returns early
        /// instead of starting a second load.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!firstLoad)
            {
                return;
            }
            firstLoad = false;

            await vm.GetDataAsync();
            // ExtendedData is populated from the fetched data before the segment and action switch
            // lists are read to build rows.
            vm.ExtendedData.Populate(vm.data);
            AddSegmentSwitches();
            AddActionSwitches();
            vm.SetRelationshipsTable(RelationshipCustomers);

            // This validations needs to be called:
            //  In the first load.
            ValidateActionSwitches();
            ValidateSegmentsSwitches();
            // As in the Toggled handler, the separate calls above refresh both groups' labels,
            // because this combined check may skip the second validator.
            vm.IsValid = ValidateActionSwitches() && ValidateSegmentsSwitches();

            // The busy state set in the constructor is cleared only after data, switches,
            // relationships and validation are all in place.
            vm.IsBusy = false;
        }
    }
}
