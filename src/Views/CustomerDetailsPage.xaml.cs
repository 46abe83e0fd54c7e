/*
 * Shows one customer's details as a TableView form and links to related pages. OnAppearing
 * subscribes to link taps, then (unless the view model reports unsaved edits) clears the form,
 * loads the customer and rebuilds it. AddCustomerOptions puts a navigation section at the top, and
 * AddFormItems appends editable sections when online or mostly read-only ones when offline. When
 * online, the market-segment picker feeds OnMarketSegmentsPicked, which can add or remove a
 * commercial shop type picker and marks the data as modified. A toolbar button opens the win/loss
 * wizard, first asking for a segment when the customer has both.
 */
namespace DravaRo.Client.Views
{
	using System;
	using Acr.UserDialogs;
	using DravaRo.Client.UI;
	using DravaRo.Client.UI.Cells;
	using DravaRo.Client.Helpers;
	using DravaRo.Client.Views.SalesEvents;
	using DravaRo.Client.ViewModels;
	using System.Linq;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using UI.Localization;
	using UI.Controls;
	using Models;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomerDetailsPage : ContentPage
	{

		/// <summary>
		/// Set only by the customerID constructor; every handler below reads it, so the page relies
		/// on that constructor being used.
		/// </summary>
		readonly CustomerDetailsViewModel vm;

		/// <summary>
		/// Page-level flags: optionsAdded records whether the navigation section sits at index 0;
		/// the two commercialShopTypes flags decide whether OnMarketSegmentsPicked may add or
		/// remove the commercial shop type cell.
		/// </summary>
		private bool formLoaded,
					 optionsAdded,
					 commercialShopTypesVisibleByDefault,
					 commercialShopTypesVisible;

		/// <summary>
		/// Sets up only the XAML; no view model or binding context is assigned.
		/// </summary>
		public CustomerDetailsPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Starts busy and disabled so the form can't be touched before OnAppearing has loaded the
		/// customer and re-enabled the page.
		/// </summary>
		public CustomerDetailsPage(int customerID)
		{
			IsBusy = true;
			IsEnabled = false;
            InitializeComponent();
            BindingContext = vm = new CustomerDetailsViewModel(customerID);
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			// Link taps arrive through MessagingCenter rather than cell events; the subscription
			// is removed again in OnDisappearing so a hidden page does not react.
			MessagingCenter.Subscribe<LinkCell, DrarebexMenuItem>(this, "LinkSelected", async (sender, menuItem) =>
			{

				// Items flagged this way (the map link) need both location permission and GPS on
				// before navigating; failing either shows an alert instead.
				if (menuItem.ShouldCheckLocationPermissions)
				{

					if (await vm.AskForLocationPermissionAsync())
					{

						//Ask for the Enable Location service
						if (vm.IsGpsEnabled())
						{

							//Go to next step if it's all ok
							await menuItem.NavigateAsync(this.Navigation);
						}
						else
						{
                            await DisplayAlert(LocalResourcesManager.Instance.GetString("LocationInfo"),
                                               LocalResourcesManager.Instance.GetString("EnableGpsRequest"),
                                               LocalResourcesManager.Instance.GetString("OK"));
						}
					}
					else
					{
						await DisplayAlert(LocalResourcesManager.Instance.GetString("LocationError"),
						                   LocalResourcesManager.Instance.GetString("LocationPermissionDenied"),
						                   LocalResourcesManager.Instance.GetString("OK"));
					}

				}
				else
				{
					await menuItem.NavigateAsync(this.Navigation);
				}

			});


			// Reset each time the page appears, so AddCustomerOptions does not drop index 0 of a
			// form that EmptyTable has just cleared.
			vm.CustomerReady = false;
			optionsAdded = false;

			// When the view model reports modified data (for example after a market-segment pick),
			// the form is kept as it is rather than reloaded, so the user's edits survive coming
			// back to the page.
			if (!vm.DataWasModified)
			{
                EmptyTable();
				await vm.LoadCustomerDetailsAsync();
				// Copies the page's requested ID onto the loaded customer; the contacts page and
				// the win/loss wizard read vm.Customer.ID.
				vm.Customer.ID = vm.CustomerID;

                AddCustomerOptions();
				AddFormItems();
			}

			IsEnabled = true;
			IsBusy = vm.IsBusy = false;

		}

        /// <summary>
        /// Removes every section except the GetDirections section, which is kept across rebuilds.
        /// </summary>
        void EmptyTable()
        {
            // Walks backwards so that removing a section does not shift the indices still to be
            // visited.
            for (int i = editCustomerForm.Root.Count - 1; i > -1; i--)
            {
                if(editCustomerForm.Root[i] != GetDirections)
                {
                    editCustomerForm.Root.Remove(editCustomerForm.Root[i]);
                }
            }
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<LinkCell, DrarebexMenuItem>(this, "LinkSelected");

		}

		/// <summary>
		/// Builds the top navigation section, one link per sales-event category for the customer's
		/// AppType, plus the map (online only) and contacts links, and inserts it at index 0.
		/// </summary>
		private void AddCustomerOptions()
		{
			// Drops the previous navigation section only if one was added and the root is not
			// empty, so repeated calls don't stack sections.
			if (optionsAdded && editCustomerForm.Root.Any())
			{ editCustomerForm.Root.RemoveAt(0); }

            var tableSalesEvents = new TableSection();

            // Lazy defers building each target page until its Value is first read, so unused links
            // create no pages.
            var collisionPage = new Lazy<Page>(() => new SalesEventsPage(vm.Customer, SalesEventsCategory.Collison));
            var commercialPage = new Lazy<Page>(() => new SalesEventsPage(vm.Customer, SalesEventsCategory.Commercial));
		    // An AppType of CollisionCommercial gets both links; any other value gets no
		    // sales-event link.
		    switch (vm.Customer.AppType)
		    {
		        case CustomerAppType.Collision:
		            tableSalesEvents.Add(new LinkCell { LinkMenuItem = new DrarebexMenuItem("CollisionSalesEvent", collisionPage) });
		            break;
		        case CustomerAppType.Commercial:
		            tableSalesEvents.Add(new LinkCell { LinkMenuItem = new DrarebexMenuItem("CommercialSalesEvent", commercialPage) });
		            break;
		        case CustomerAppType.CollisionCommercial:
		            tableSalesEvents.Add(new LinkCell { LinkMenuItem = new DrarebexMenuItem("CollisionSalesEvent", collisionPage) });
		            tableSalesEvents.Add(new LinkCell { LinkMenuItem = new DrarebexMenuItem("CommercialSalesEvent", commercialPage) });
		            break;
		    }


			if (Settings.Current.IsConnected)
			{
				var mapPage = new Lazy<Page>(() => new CustomerSearchOnMapPage(vm.Customer));
				// This flag sends the tap through the permission and GPS checks in OnAppearing.
				var menuItem = new DrarebexMenuItem("MapView", mapPage) { ShouldCheckLocationPermissions = true };
				tableSalesEvents.Add(new LinkCell { LinkMenuItem = menuItem });
			}

            var contactsPage = new Lazy<Page>(() => new CustomerContactsPage(vm.Customer.ID));
			var menuItemContacts = new DrarebexMenuItem("Contacts", contactsPage);
			tableSalesEvents.Add(new LinkCell { LinkMenuItem = menuItemContacts });

			editCustomerForm.Root.Insert(0, tableSalesEvents);

			optionsAdded = true;
		}

		private void AddFormItems()
		{
			if (vm.Settings.IsConnected)
			{
				AddFormItemsWhenOnline();

				// The ToolbarItems.Count check stops a second button being added each time the
				// form is rebuilt.
				if(vm.Customer.WinLossAction > 0 && ToolbarItems.Count < 1){
					ToolbarItems.Add(new ToolbarItem("", "add.png", GetWinLossAction(vm.Customer.WinLossAction)));
				}
			}
			else
			{
				AddFormItemsWhenOffline();
			}


		}

		/// <summary>
		/// Online form: the fields are bound to view-model paths, so edits go straight into
		/// vm.Customer; the optional fields appear only when their Show flag is set.
		/// </summary>
		private void AddFormItemsWhenOnline()
		{
			var status = new ViewCell();
            // An exact, case-sensitive match on "Active" makes the status read-only; any other
            // value, null or empty, gives a picker.
            if (!String.IsNullOrEmpty(vm.Customer.StatusValue) && vm.Customer.StatusValue.Equals("Active"))
            {
				status = CellFactory.GetLocalizedReadOnlyCell("CustomerStatus", vm.Customer.Status);
			}
            else
            {
				status = CellFactory.GetLocalizedPickerCell("CustomerStatus", vm.CustomerStatusTypes, "SelectedCustomerStatusTypeIndex");
			}

			// Text box and picker cells take binding paths relative to the view model, while
			// read-only cells take the current value.
			var tableDetails = new TableSection()
			{
                CellFactory.GetLocalizedReadOnlyCell("CTSId", vm.CustomerID.ToString()),
				status,
                CellFactory.GetLocalizedReadOnlyCell("SSOStatus", vm.Customer.TargetStatus),
				CellFactory.GetLocalizedTextBoxCell("CustomerName", "Customer.Name"),
				CellFactory.GetLocalizedTextBoxCell("Address", "Customer.Address"),
				CellFactory.GetLocalizedTextBoxCell("City", "Customer.City"),
				CellFactory.GetLocalizedPickerCell("State", vm.States, "SelectedState"),
				CellFactory.GetLocalizedTextBoxCell("Zip", "Customer.Zip"),
				CellFactory.GetLocalizedPickerCell("Type", vm.CustomerTypes, "SelectedCustomerTypeIndex"),
                CellFactory.GetLocalizedReadOnlyCell("Distributors", vm.Customer.Distributor),
                CellFactory.GetLocalizedReadOnlyCell("PaintLine", vm.Customer.PaintLines)
			};

			var tableSegments = new TableSection(LocalResourcesManager.Instance.GetString("Segment"));
			foreach (var segment in vm.Customer.Segments)
			{
				// Segment and action switches are disabled, so they only show the selection and
				// cannot change it.
				tableSegments.Add(new SwitchCell { Text = segment.Name, On = segment.Selected, IsEnabled = false });
			}

			var tableActions = new TableSection(LocalResourcesManager.Instance.GetString("Actions"));
			foreach (var action in vm.Customer.Actions)
			{
				tableActions.Add(new SwitchCell { Text = action.Name, On = action.Selected, IsEnabled = false });
			}

			var tableOthers = new TableSection();

            if (vm.Customer.ShowCollisionShopType)
            {
                tableOthers.Add(CellFactory.GetLocalizedPickerCell("CollisionShopType", vm.CollisionShopTypes, "SelectedCollisionShopTypeIndex"));
            }

            if (vm.Customer.ShowNumberOfTechnicians)
            {
                tableOthers.Add(CellFactory.GetLocalizedTextBoxCell("NumberOfTechs", "Customer.NumberOfTechnicians", keyboard: Keyboard.Numeric));
            }

            if (vm.Customer.ShowDistributorEstimatedYearlySales)
            {
                tableOthers.Add(CellFactory.GetLocalizedTextBoxCell("EstimatedYearlySales", "Customer.DistributorEstimatedYearlySales", keyboard: Keyboard.Numeric));
            }

            if (vm.Customer.ShowShopValue)
            {
                tableOthers.Add(CellFactory.GetLocalizedTextBoxCell("ShopValue", "Customer.ShopValue", keyboard: Keyboard.Numeric));
            }
            
            if (vm.Customer.ShowMonthlyCarsPerShop)
            {
                tableOthers.Add(CellFactory.GetLocalizedTextBoxCell("MonthlyCarsPerShop", "Customer.MonthlyCarsPerShop", keyboard: Keyboard.Numeric));
            }

            if (vm.Customer.ShowPricePerLiter)
            {
                tableOthers.Add(CellFactory.GetLocalizedTextBoxCell("PricePerLiter", "Customer.PricePerLiter", keyboard: Keyboard.Numeric));
            }

            if (vm.Customer.ShowVolumePerCar)
            {
                tableOthers.Add(CellFactory.GetLocalizedTextBoxCell("VolumePerCar", "Customer.VolumePerCar", keyboard: Keyboard.Numeric));
            }
            
            if (vm.Customer.ShowMonthlyCarsPerShop)
            {
                tableOthers.Add(CellFactory.GetLocalizedTextBoxCell("CarsPerMonth", "Customer.MonthlyCarsPerShop", keyboard: Keyboard.Numeric));
            }
            
            if (vm.Customer.ShowPiecesPerCar)
            {
                tableOthers.Add(CellFactory.GetLocalizedTextBoxCell("PiecesPerCar", "Customer.PiecesPerCar", keyboard: Keyboard.Numeric));
            }

            if (vm.Customer.ShowPricePerPiece)
            {
                tableOthers.Add(CellFactory.GetLocalizedTextBoxCell("PricePerPiece", "Customer.PricePerPiece", keyboard: Keyboard.Numeric));
            }

            if (vm.Customer.ShowEstimatedYearlyPurchasesAtDistributor)
            {
                tableOthers.Add(CellFactory.GetLocalizedTextBoxCell("EstYrPurchAtDistributor", "Customer.EstimatedYearlyPurchasesAtDistributor", keyboard: Keyboard.Numeric));
            }

            if (vm.Customer.ShowYearlyValueAtDRAREBEXJobberCost)
            {
                tableOthers.Add(CellFactory.GetBindableLocalizedReadOnlyCell("Proval", "Customer.YearlyValueAtDRAREBEXJobberCost"));
            }

            // The picker cell is added only when the view model supplies selectable segments; the
            // subscription names this cell as source, so only its OptionsPicked messages reach
            // OnMarketSegmentsPicked.
            if (vm.SelectableMarketSegments != null)
            {
                var marketSegmentsCell = CellFactory.GetLocalizedMultiPickerCell(Navigation, "MarketSegments", "SelectableMarketSegments");
                tableOthers.Add(marketSegmentsCell);
                MessagingCenter.Subscribe<MultiPickerCell>(this, "OptionsPicked", OnMarketSegmentsPicked, marketSegmentsCell);
            }

            // Once set, commercialShopTypesVisibleByDefault stays true for the page's life, so
            // OnMarketSegmentsPicked never adds or removes this cell.
            if (vm.Customer.ShowCommercialShopType)
            {
                tableOthers.Add(CellFactory.GetLocalizedPickerCell("CommercialShopType", vm.CommercialShopTypes, "SelectedCommercialShopTypeIndex"));
                commercialShopTypesVisibleByDefault = true;
            }

			// Order matters: OnMarketSegmentsPicked finds its section by index in Root.
			editCustomerForm.Root.Add(tableDetails);
			editCustomerForm.Root.Add(tableSegments);
			editCustomerForm.Root.Add(tableActions);
			editCustomerForm.Root.Add(tableOthers);


		}

		/// <summary>
		/// Maps the customer's WinLossAction code to a toolbar handler: 1 opens the collision
		/// wizard, 2 the commercial one, 3 asks which, and any other value shows a no-segment
		/// alert.
		/// </summary>
		Action GetWinLossAction(int winLossAction)
		{

			switch (winLossAction)
			{
				case 1:
					return WinLossActionCollision;
				case 2:
					return WinLossActionCommercial;
				case 3:
					return WinLossActionAll;
				default:
					return WinLossActionNone;
			}
		}

		void WinLossActionNone(){
            UserDialogs.Instance.Alert(LocalResourcesManager.Instance.GetString("NoSegmentSelected"), LocalResourcesManager.Instance.GetString("Segment"));
		}

		/// <summary>
		/// Offers both segments in an action sheet; each option calls the same handler as codes 1
		/// and 2, and cancel does nothing.
		/// </summary>
		void WinLossActionAll(){
				var configArguments = new ActionSheetConfig()
				{
                    Options = { 
                        new ActionSheetOption(LocalResourcesManager.Instance.GetString("SegmentAutomotive"), WinLossActionCollision), 
                        new ActionSheetOption(LocalResourcesManager.Instance.GetString("Commercial"), WinLossActionCommercial)}, 
                        Cancel = new ActionSheetOption(LocalResourcesManager.Instance.GetString("Cancel")), 
                        Title = LocalResourcesManager.Instance.GetString("WinLossSegmentSelection")
				};
                UserDialogs.Instance.ActionSheet(configArguments);
		}

		void WinLossActionCommercial(){
			RedirectToWinLossWizard(vm.Customer.ID, 2);
		}

		void WinLossActionCollision(){
			RedirectToWinLossWizard(vm.Customer.ID, 1);
		}

		/// <summary>
		/// Passes selectedSegmentID as 1 for collision or 2 for commercial, the same numbers used
		/// by GetWinLossAction.
		/// </summary>
		void RedirectToWinLossWizard(int customerID, int selectedSegmentID){
            var nextScreen = new WinLossWizardPage(customerID, selectedSegmentID, vm.Customer.CustomerCountryID);
            // The push is not awaited, so the tap handler returns before navigation has finished.
            Navigation.PushAsync(nextScreen);
		}

        Command WinLossActionWithoutSegment()
        {
            return new Command(() =>
            {
                MessagingCenter.Send<object, AlertMessage>(this, "Message", new AlertMessage
                {
                    Title = LocalResourcesManager.Instance.GetString("Segment"),
                    Message = LocalResourcesManager.Instance.GetString("NoSegmentSelected")
                });
            });
        }

		/// <summary>
		/// Offline form: most fields are read-only with plain values, but the technician and
		/// shop-value cells are still bound text boxes.
		/// </summary>
		private void AddFormItemsWhenOffline()
		{
			var tableDetails = new TableSection()
			{
                CellFactory.GetLocalizedReadOnlyCell("CTSId", vm.Customer.ID.ToString()),
                CellFactory.GetLocalizedReadOnlyCell("CustomerStatus", vm.Customer.Status),
                CellFactory.GetLocalizedReadOnlyCell("SSOStatus", vm.Customer.TargetStatus),
                CellFactory.GetLocalizedReadOnlyCell("CustomerName", vm.Customer.Name),
                CellFactory.GetLocalizedReadOnlyCell("Address", vm.Customer.Address),
                CellFactory.GetLocalizedReadOnlyCell("City", vm.Customer.City),
                CellFactory.GetLocalizedReadOnlyCell("State", vm.Customer.State),
                CellFactory.GetLocalizedReadOnlyCell("Zip", vm.Customer.Zip),
                CellFactory.GetLocalizedReadOnlyCell("Type", vm.Customer.CustomerTypeName)
			};

			// Empty, untitled sections are created first, so an empty Actions or Segments list
			// still adds a blank section and the section count stays the same.
			var tableActions = new TableSection();
			var tableSegments = new TableSection();

			if (vm.Customer.Actions.Count > 0)
			{
                tableActions = new TableSection(LocalResourcesManager.Instance.GetString("Actions"));
				foreach (var action in vm.Customer.Actions)
				{
					tableActions.Add(new SwitchCell { Text = action.Name, On = action.Selected, IsEnabled = false });
				}
			}
			if (vm.Customer.Segments.Count > 0)
			{
				tableSegments = new TableSection(LocalResourcesManager.Instance.GetString("Segment"));
				foreach (var segment in vm.Customer.Segments)
				{
					tableSegments.Add(new SwitchCell { Text = segment.Name, On = segment.Selected, IsEnabled = false });
				}
			}
			
			if (vm.Customer.ShowCollisionShopType)
            {
                tableDetails.Add(CellFactory.GetLocalizedReadOnlyCell("CollisionShopType", vm.Customer.CollisionShopType));
            }

            if (vm.Customer.ShowNumberOfTechnicians)
            {
                tableDetails.Add(CellFactory.GetLocalizedTextBoxCell("NumberOfTechs", "Customer.NumberOfTechnicians", keyboard: Keyboard.Numeric));
            }

            if (vm.Customer.ShowShopValue)
            {
                tableDetails.Add(CellFactory.GetLocalizedTextBoxCell("ShopValue", "Customer.ShopValue", keyboard: Keyboard.Numeric));
            }

            if (vm.Customer.ShowDistributorEstimatedYearlySales)
            {
                tableDetails.Add(CellFactory.GetLocalizedReadOnlyCell("EstimatedYearlySales", vm.Customer.DistributorEstimatedYearlySales));
            }

            if (vm.Customer.ShowEstimatedYearlyPurchasesAtDistributor)
            {
                tableDetails.Add(CellFactory.GetLocalizedReadOnlyCell("EstYrPurchAtDistributor", vm.Customer.EstimatedYearlyPurchasesAtDistributor));
            }

            if (vm.Customer.ShowYearlyValueAtDRAREBEXJobberCost)
            {
                tableDetails.Add(CellFactory.GetLocalizedReadOnlyCell("Proval", vm.Customer.YearlyValueAtDRAREBEXJobberCost));
            }

			editCustomerForm.Root.Add(tableDetails);
			editCustomerForm.Root.Add(tableActions);
			editCustomerForm.Root.Add(tableSegments);
		}

        /// <summary>
        /// Runs after the market-segment multi-picker reports a choice and always sets
        /// DataWasModified, which keeps OnAppearing from reloading over the pick.
        /// </summary>
        void OnMarketSegmentsPicked(MultiPickerCell sender)
        {
            if (commercialShopTypesVisibleByDefault)
            {
                vm.DataWasModified = true;
                return;
            }

            // True if any selected segment's text contains "CT - HEAVY DUTY TRUCK ::", ignoring
            // case.
            var containsCommercialTruckType = vm.SelectableMarketSegments.Items.Where(x => x.Text.IndexOf("CT - HEAVY DUTY TRUCK ::",StringComparison.OrdinalIgnoreCase) != -1).Where(x => x.IsSelected).Any();

            // Takes the section at index 2 of the root; the added cell is appended to it and later
            // removed as its last cell.
            var detailsTableSection = editCustomerForm.Root[2];

            // Example: selecting a matching segment while the cell is hidden appends the
            // commercial shop type picker; deselecting it later removes the last cell of that
            // section, which assumes nothing was appended after it.
            if (containsCommercialTruckType && !commercialShopTypesVisible)
            {
                var newCell = CellFactory.GetLocalizedPickerCell("CommercialShopType", vm.CommercialShopTypes, "SelectedCommercialShopTypeIndex");

                detailsTableSection.Insert(detailsTableSection.Count,newCell);
                commercialShopTypesVisible = true;

                vm.DataWasModified = true;
            }
            else if (!containsCommercialTruckType && commercialShopTypesVisible)
            {
                detailsTableSection.RemoveAt(detailsTableSection.Count-1);
                commercialShopTypesVisible = false;

                vm.DataWasModified = true;
            }
            else
            {
                vm.DataWasModified = true;
            }
        }

		/// <summary>
		/// Event handler that passes the request for directions to the view model.
		/// </summary>
		private void GetDirection(object sender, EventArgs e)
		{
			vm.GetCustomerDirection();
		}
	}
}
