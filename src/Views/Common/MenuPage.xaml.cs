/*
 * Shows a menu list whose view model is built from a DrarebexMenu, either passed in or fetched
 * from MenuFactory by type, with Main as the default. Selecting an item navigates to it. Items
 * flagged for location are checked for permission and GPS first, with localized alerts when a
 * check fails.
 */
using DravaRo.Client.UI;
using DravaRo.Client.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravaRo.Client.UI.Localization;
namespace DravaRo.Client.Views.Common
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuPage : ContentPage
	{
		private readonly MenuViewModel vm;

		public MenuPage()
		{
			InitializeComponent();

			var drarebexMenu = MenuFactory.GetMenu(MenuType.Main);

			BindingContext = vm = new MenuViewModel(Navigation, drarebexMenu.Title, drarebexMenu.MenuItems);
		}

		public MenuPage(MenuType menuType)
		{
			InitializeComponent();

			var drarebexMenu = MenuFactory.GetMenu(menuType);

			BindingContext = vm = new MenuViewModel(Navigation, drarebexMenu.Title, drarebexMenu.MenuItems);
		}

		public MenuPage(DrarebexMenu menu)
		{
			InitializeComponent();
		
			BindingContext = vm = new MenuViewModel(Navigation, menu.Title, menu.MenuItems);
		}


		/// <summary>
		/// Refreshes the view model's items each time the page appears, not only when it is built.
		/// </summary>
		protected override void OnAppearing()
		{
			vm.UpdateMenuItems();
		}

		async void Navigating(object sender, SelectedItemChangedEventArgs e)
		{
			var menuItem = e.SelectedItem as DrarebexMenuItem;
			// Clearing SelectedItem at the end raises this handler again with null, and this
			// return ends that second call.
			if (e.SelectedItem == null)
				return;
			
			if (menuItem.ShouldCheckLocationPermissions)
			{
				var passedPermissions = await vm.AskForLocationPermissionAsync();

				if (passedPermissions)
				{
					// Permission alone is not enough, because GPS must also be on. Otherwise the
					// user is asked to enable it.
					if (vm.IsGpsEnabled())
					{
						await menuItem.NavigateAsync(Navigation);
					}
					else
					{
						await DisplayAlert(LocalResourcesManager.Instance.GetString("LocationInfo")
							, LocalResourcesManager.Instance.GetString("EnableGpsRequest")
							, LocalResourcesManager.Instance.GetString("OK"));
					}
				}
				else
				{
					await DisplayAlert(LocalResourcesManager.Instance.GetString("LocationError")
						, LocalResourcesManager.Instance.GetString("LocationPermissionDenied")
						, LocalResourcesManager.Instance.GetString("OK"));
				}
			}
			else
			{
				await menuItem.NavigateAsync(Navigation);
			}

			((ListView)sender).SelectedItem = null;
		}
	}
}
