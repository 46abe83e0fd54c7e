/*
 * A Xamarin.Forms side-menu page for the sales territories section that builds its items from
 * MenuFactory and binds them through GlobalMenuViewModel. Selecting an item closes the root page's
 * flyout and opens the item's page, but only when connected or when the item is available offline;
 * otherwise it publishes a localized alert. Items are refreshed each time the page appears.
 */
using DravaRo.Client.Helpers;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesTerritoriesMenuPage : ContentPage
    {
        private bool appReady = false;
        private readonly GlobalMenuViewModel vm;
        private readonly RootPage rootPage;

        public SalesTerritoriesMenuPage(RootPage root)
        {
            InitializeComponent();
            rootPage = root;

            var menu = MenuFactory.GetMenu(MenuType.SalesTerritories);
            BindingContext = vm = new GlobalMenuViewModel(Navigation, menu.Title, menu.MenuItems);
            // Records that RootPage has announced the app is ready.
            MessagingCenter.Subscribe<RootPage>(this, "AppReady", (sender) =>
            {
                appReady = true;
            });
        }

        protected override void OnAppearing()
        {
            vm.UpdateMenuItems();
        }

        private async void SelectMenuItem(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end raises this handler again with null, so that call
            // ends here, and the same item can be chosen again.
            if (e.SelectedItem == null)
                return;
            
            var item = (DrarebexMenuItem)e.SelectedItem;

            if (Settings.Current.IsConnected || item.AvailableOffline)
            {
                // Hides the flyout so the new page is visible.
                rootPage.IsPresented = false;

                await rootPage.NavigateAsync(new NavigationPage(item.Link.Value));
            }
            else
            {
                // Subscribers to "Message" show this alert instead of navigating.
                MessagingCenter.Send<object, UI.AlertMessage>(this, "Message", new UI.AlertMessage
                {
                    Title = LocalResourcesManager.Instance.GetString("Information"),
                    Message = LocalResourcesManager.Instance.GetString("SalesStructureDisabled")
                });
            }

            ((ListView)sender).SelectedItem = null;
        }

        private async void OfflineSupportToggled(object sender, ToggledEventArgs e)
        {
            await vm.OnOfflineSupportToggledAsync();
        }
    }
}
