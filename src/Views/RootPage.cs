/*
 * Shows loading placeholders until an "AppReady" message arrives, then loads local resources,
 * stores readiness and the commercial-sales permission in settings, and swaps in the real menus.
 * The handler is subscribed each time the page appears and removed after it runs or when the page
 * disappears.
 */
using System;
using System.Threading.Tasks;
using DravaRo.Client.Helpers;
using DravaRo.Client.Services;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Views.Common;
using Xamarin.Forms;

namespace DravaRo.Client.Views
{
    public class RootPage : MasterDetailPage
    {
        public RootPage()
        {
            Master = new LoadingPage();
            Detail = new LoadingPage();

            IsPresentedChanged += (sender, e) =>
            {
                if (IsPresented)
                {
                    // Sent only when the menu opens, not when it closes.
                    MessagingCenter.Send(this, "MenuOpened");
                }
            };
        }

        public async Task NavigateAsync(Page newPage)
        {
            // Selecting the page already shown resets its navigation stack to the root.
            if (Detail == newPage)
            {
                await newPage.Navigation.PopToRootAsync();
            }
            Detail = newPage;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<object>(this, "AppReady", async sender =>
            {
                await LocalResourcesManager.Instance.LoadResourcesInMemoryAsync();

                MessagingCenter.Send<object>(this, "LocalResourcesLoaded");

                Settings.Current.AppReady = true;

                // check if user could add commercial sales events
                Settings.Current.UserCouldAddCommercialSalesEvents = await DependencyService.Get<ISalesStructureService>().CheckIfUserCouldAddCommercialSalesEventsAsync();

                Master = new SalesTerritoriesMenuPage(this);
                Detail = new NavigationPage(new MenuPage(UI.MenuType.Main));

                // Removing the handler after one run keeps later "AppReady" messages from
                // rebuilding the pages.
                MessagingCenter.Unsubscribe<object>(this, "AppReady");
            });
            // If readiness was already recorded, the page sends the message to itself so the
            // handler still runs.
            if (Settings.Current.AppReady)
            {
                MessagingCenter.Send<object>(this, "AppReady");
            }
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object>(this, "AppReady");
        }
    }
}
