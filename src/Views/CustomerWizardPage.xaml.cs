/*
 * Drives a customer-creation form page whose segment and action choices are rows of switches built
 * at run time. On appearing it may replace the view model, subscribes to two MessagingCenter
 * messages and fetches wizard data on the first load. It then rebuilds both switch lists and
 * checks that each has at least one item on. Disappearing unsubscribes both messages. Every toggle
 * re-evaluates the extended data and runs the same checks, and the vm field is the state that ties
 * these steps together.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Controls.Validatable;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Label = Xamarin.Forms.Label;
using Switch = Xamarin.Forms.Switch;

namespace DravaRo.Client.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class CustomerWizardPage: ContentPage
    {
        /// <summary>
        /// Always assigned together with BindingContext, so the casts of BindingContext elsewhere
        /// see this same instance.
        /// </summary>
        private CustomerWizardViewModel vm;
        /// <summary>
        /// Decides whether OnAppearing fetches wizard data. It is true until the first appearing
        /// completes and is set back to true whenever the view model is replaced.
        /// </summary>
        private bool isFirstLoad = true;

        public CustomerWizardPage()
        {
            InitializeComponent();
            BindingContext = vm = new CustomerWizardViewModel(Navigation);
        }

        protected override async void OnAppearing()
        {
            // A disabled form means the page starts over with a fresh view model: scrolled to the
            // top, focus on the name field, duplicate checks on, and data fetched again below.
            if (!vm.IsFormEnabled)
            {
                BindingContext = vm = new CustomerWizardViewModel(Navigation);
                isFirstLoad = true;
                vm.IsAskingForDuplicates = true;
                await FormScroll.ScrollToAsync(0, 0, false);
                CustomerName.Focus();
            }
            // Subscribed on each appearing and removed in OnDisappearing, so only one handler per
            // message is live while the page is shown.
            MessagingCenter.Subscribe<DropdownItem>(this, "CollisionTerritorySelected", async (territory) => {
                // Distributors load only when the wizard data requires them and the territory ID
                // is 1 or more. The picker is disabled and the busy flag set until the load
                // finishes.
                if (vm.CustomerWizardData.DistributorRequired && territory != null && (territory != null && territory.ID >= 1))
                {
                    vm.Distributor.DistributorEnabled = false;
                    vm.IsBusy = true;
                    await ((CustomerWizardViewModel)BindingContext).GetDistributorsAsync(territory.ID);
                    vm.IsBusy = false;
                    vm.Distributor.DistributorEnabled = true;
                }
            });

            // Each message starts its own one-second wait before the duplicate count, so several
            // quick updates each lead to a count.
            MessagingCenter.Subscribe<CustomerWizardViewModel>(this, "CustomerWizardInputUpdated", async (viewModel) => {
                await Task.Delay(1000);
                await viewModel.GetDuplicatedCustomersCountAsync();
            });

            if(isFirstLoad)
            {
                await ((CustomerWizardViewModel)BindingContext).GetCustomerWizardDataAsync();
            }

            // Must follow the data fetch, because it reads CustomerWizardData.
            vm.Distributor.DistributorPicker.IsVisible = vm.CustomerWizardData.DistributorRequired;

            AddSegmentSwitches();
            AddActionSwitches();

            // These separate calls make sure both error labels get placed. The && below skips the
            // segment check when no action is selected.
            ValidateActionSwitches();
            ValidateSegmentsSwitches();
            vm.IsValid = ValidateActionSwitches() && ValidateSegmentsSwitches();
            vm.Validate();

            isFirstLoad = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<DropdownItem>(this, "CollisionTerritorySelected");
            MessagingCenter.Unsubscribe<CustomerWizardViewModel>(this, "CustomerWizardInputUpdated");
            vm.IsBusy = false;
        }

        private void AddSegmentSwitches()
        {
            segmentSwitches.Children.Clear();
            foreach (var switchItem in vm.ExtendedData.SegmentSwitches)
            {
                segmentSwitches.Children.Add(CreateSwitchViewForItem(switchItem));
            }
        }

        private void AddActionSwitches()
        {
            actionsSwitches.Children.Clear();
            foreach (var switchItem in vm.ExtendedData.ActionSwitches)
            {
                actionsSwitches.Children.Add(CreateSwitchViewForItem(switchItem));
            }
        }

        /// <summary>
        /// Clears any earlier error label and then adds a localized one when no action switch is
        /// selected. At most one error label is left in the stack.
        /// </summary>
        private bool ValidateActionSwitches()
        {
            var isValid = true;
            var error = new Label()
            {
                Text = LocalResourcesManager.Instance.GetString("ActionRequired"), 
                Style = (Style) (Application.Current.Resources["ValidationErrorLabelStyle"])
            };

            var found = vm.ExtendedData.ActionSwitches.Any(x => x.Selected);
            RemoveErrors(actionsSwitches);
            if (!found)
            {
                actionsSwitches.Children.Add(error);
                isValid = false;
            }
            return isValid;
        }

        private bool ValidateSegmentsSwitches()
        {
            var isValid = true;
            var error = new Label()
            {
                Text = LocalResourcesManager.Instance.GetString("ApplicationRequired"),
                Style = (Style) (Application.Current.Resources["ValidationErrorLabelStyle"])
            };

            var found = vm.ExtendedData.SegmentSwitches.Any(x => x.Selected);
            RemoveErrors(segmentSwitches);
            if (!found)
            {
                segmentSwitches.Children.Add(error);
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Removes every Label that is a direct child. Switch rows are Grids, so they stay. The
        /// loop walks backward so that a removal does not shift children not yet visited. For
        /// example, with 3 children i takes the values 2, 1 and 0.
        /// </summary>
        private void RemoveErrors(StackLayout switches)
        {
            if (switches == null || switches.Children == null) return;
            var count = switches.Children.Count;
            if (count < 1) return;
            int i = count;
            while (i-- > 0)
            {
                if (switches.Children[i] is Label)
                {
                    switches.Children.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Builds one row with two equal star columns: the item name on the left and the switch on
        /// the right. The switch uses the item as its binding context, and its IsToggled property
        /// is bound to Selected, which is the value the validators read.
        /// </summary>
        private Grid CreateSwitchViewForItem(SwitchItem switchItem)
        {
            var title = new Label { Text = switchItem.Name, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start  };
            title.HorizontalOptions = LayoutOptions.StartAndExpand;
            Xamarin.Forms.Grid.SetColumn(title,0);
            

            var switchControl = new Switch() { BindingContext = switchItem, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0,0,20,0)};
            Xamarin.Forms.Grid.SetColumn(switchControl, 1);
            switchControl.SetBinding(Switch.IsToggledProperty, "Selected");
            // On every toggle, the extended data is recomputed and the commercial warning is
            // checked. The same validation sequence as in OnAppearing then runs.
            switchControl.Toggled += (object sender, ToggledEventArgs e) =>
            {
                vm.ExtendedData.GenerateDataDependencyList();
                vm.ExtendedData.EvaluateExtendedComponents();
                vm.NeedsCommercialWarning(CommercialTerritoryPicker, FormScroll);
                ValidateActionSwitches();
                ValidateSegmentsSwitches();
                vm.IsValid = ValidateActionSwitches() && ValidateSegmentsSwitches();
                vm.Validate();
            };

            return new Xamarin.Forms.Grid
            {
                Margin = new Thickness(0,10),
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width =  GridLength.Star }
                },
                Children = { title, switchControl }
            };
        }
    }
}
