/*
 * Sets up the application's shell and routes app-wide events through MessagingCenter. On iOS and
 * Android the constructor applies the device culture before showing the root page. OnStart starts
 * App Center and then calls OnResume, so first launch and every resume follow the same path.
 * OnResume records connectivity, registers the message handlers, and either sends the user to
 * login or marks the app ready. OnSleep removes each handler and the connectivity handler, so the
 * next OnResume can register them again without duplicates. Login, token expiry and connectivity
 * all update the shared Settings.Current state that other pages read.
 */
using System;
using System.Threading.Tasks;

using Acr.UserDialogs;

using DravaRo.Client.ViewModels;
using DravaRo.Client.Views;
using DravaRo.Client.Views.Common;
using DravaRo.Client.Helpers;
using DravaRo.Client.Services;
using DravaRo.Client.Services.Sync;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Resx;
using DravaRo.Client.UI.Localization;

using Plugin.Connectivity;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Xamarin.Forms;

namespace DravaRo.Client
{
	public partial class App : Application
    {
		public App()
        {
			InitializeComponent();

            // Init App VIEW MODELS class
            ViewModelBase.Init();

            // Other platforms keep the default culture. The culture from the platform ILocalize
            // service is stored in Settings and set on AppResources so that resx lookups return
            // the matching language.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
			{
				var culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                Settings.Current.DisplayLanguage = culture.Name;
                AppResources.Culture = culture;
            }

            // RootPage is assumed by the GoToRootPage and GoToLoginPage handlers, which cast
            // MainPage to it.
            this.MainPage = new RootPage();
		}

		/// <summary>
		/// This is async void, so the awaits here do not delay the framework. OnResume runs only
		/// after App Center has been enabled.
		/// </summary>
		protected override async void OnStart()
		{
            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;
            AppCenter.Start("ios={ios-app-secret};android={android-app-secret};",
                              typeof(Analytics), typeof(Crashes));
            await AppCenter.SetEnabledAsync(true);

			// Calling OnResume here gives a cold start the same subscriptions and session check as
			// a resume.
			OnResume();
		}

		protected override void OnResume()
		{
            // The current state is stored before handlers are attached so that ConnectivityChanged
            // compares against a fresh value and not one left over from before sleep.
            Settings.Current.IsConnected = CrossConnectivity.Current.IsConnected;
            CrossConnectivity.Current.ConnectivityChanged += ConnectivityChanged;

            //
            // Message Subscriptions
            //

            // Logged In
            MessagingCenter.Subscribe<LoginViewModel, int>(this, "LoggedIn", async (sender, territoryId) =>
            {
                try
                {
                    await OnLoggedInAsync(sender, territoryId);
                }
                catch (Exception ex)
                {
                    // A failed sync ends the session, so the login that follows syncs again.
                    Crashes.TrackError(ex);
                    // The alert goes through the "Message" subscription registered below.
                    // GoToLoginPage then clears the session settings.
                    MessagingCenter.Send<object, AlertMessage>(this, "Message", new AlertMessage
                    {
                        Title = AppResources.LoginPage_Error_Title,
                        Message = AppResources.LoginPage_Error_ServerError
                    });
                    MessagingCenter.Send<object>(this, "GoToLoginPage");
                }
            });

			// Token Expired
            MessagingCenter.Subscribe<BaseService>(this, "TokenExpired", OnUserTokenExpired);

            // Display Message
            MessagingCenter.Subscribe<object, AlertMessage>(this, "Message", async (sender, message) =>
             {
                 // DisplayAlert is reached through null-conditionals, so the task is null when
                 // there is no current application or main page, and the message is then dropped.
                 var alertTask = Application.Current?.MainPage?.DisplayAlert(message.Title, message.Message, message.CloseButtonLabel);
                 if (alertTask == null)
                 {
                     return;
                 }
                 await alertTask;
            });

            // Display Question
            MessagingCenter.Subscribe<object, AlertQuestion>(this, "Question", async (sender, question) =>
            {
                // With accept and cancel labels, DisplayAlert returns true when the positive
                // button is tapped. That value is passed to OnCompleted.
                var questionTask = Application.Current?.MainPage?.DisplayAlert(question.Title, question.Message, question.PositiveButtonLabel, question.NegativeButtonLabel);
                if (questionTask == null)
                {
                    return;
                }
                var result = await questionTask;
                question?.OnCompleted?.Invoke(result);
            });

            // used to go to root view on the same navigation stack
			MessagingCenter.Subscribe<DrarebexMenuItem, INavigation>(this, "GoToRootPage", (sender, nav) =>
			{
                // The pop is not awaited. The Detail is replaced straight away with a new
                // navigation stack that holds the main menu.
                nav.PopToRootAsync();
                //Set the RootPage to Home View -  when recieved message
                ((MainPage as RootPage).Detail) = new NavigationPage(new MenuPage(MenuType.Main));
			});

            // use to present the login view when something unexpected happens
            MessagingCenter.Subscribe<object>(this, "GoToLoginPage", (sender) =>
            {
                // Master and Detail become loading pages and the drawer is closed, so nothing from
                // the old session stays visible behind the modal login page.
                var rp = MainPage as RootPage;
                rp.Master = new LoadingPage();
                rp.Detail = new LoadingPage();
                rp.IsPresented = false;

                ShowLoginPage();
            });

            // When the session has expired the user is sent to login and AppReady is left
            // unchanged. Otherwise a pending offline sync is started only if offline support is on
            // and the device is online.
            if (AuthHelpers.IsUserSessionExpired)
            {
                MessagingCenter.Send<object>(this, "GoToLoginPage");
            }
            else
            {
                // this will help to communicate App State was marked as ready to other pages
                Settings.Current.AppReady = true;

                if (Settings.Current.IsOfflineSupportEnabled && Settings.Current.IsConnected)
                {
                    // check for offline pending transactions
                    MessagingCenter.Send<object>(this, "TriggerOfflineDataSync");
                }
            }
        }

        protected override void OnSleep()
        {
            MessagingCenter.Unsubscribe<LoginViewModel, int>(this, "LoggedIn");
            MessagingCenter.Unsubscribe<object, AlertMessage>(this, "Message");
            MessagingCenter.Unsubscribe<object, AlertQuestion>(this, "Question");

            MessagingCenter.Unsubscribe<DrarebexMenuItem, INavigation>(this, "GoToRootPage");
            MessagingCenter.Unsubscribe<BaseService>(this, "TokenExpired");
            MessagingCenter.Unsubscribe<object>(this, "GoToLoginPage");

            CrossConnectivity.Current.ConnectivityChanged -= ConnectivityChanged;
        }

        /// <summary>
        /// The three syncs run one after another with the same token. If any of them throws, the
        /// rest are skipped, and so are the IsFirstRun reset and AppReady. The default sales
        /// structure step for the territory is then repeated at the next login.
        /// </summary>
        private async Task OnLoggedInAsync(object sender, int territoryId)
        {
            var token = Settings.Current.AccessToken;
            IOfflineDataSyncService offlineDataSyncSvc = DependencyService.Get<IOfflineDataSyncService>();
            await offlineDataSyncSvc.SyncAppResourcesAsync(token);

            await offlineDataSyncSvc.SyncSalesStructureAsync(token);

            await offlineDataSyncSvc.SyncLookupDataAsync(token);

            if(Settings.Current.IsFirstRun)
            {
                var salesStructureSvc = DependencyService.Get<ISalesStructureService>();
                await salesStructureSvc.SetDefaultSalesStructureAsync(territoryId);
            }

            // IsFirstRun is cleared only after every sync and the first-run step have completed.
            Settings.Current.IsFirstRun = false;

            // this will help to communicate App State was marked as ready to other pages
            MessagingCenter.Send<object>(this, "AppReady");
        }

        /// <summary>
        /// The alert is skipped when no user is logged in, so an expiry reported after logout shows
        /// nothing.
        /// </summary>
        private void OnUserTokenExpired(BaseService sender)
        {
            if (!Settings.Current.UserIsLoggedIn)
            {
                return;
            }
            MessagingCenter.Send<object, AlertMessage>(this, "Message", new AlertMessage
            {
                Title = LocalResourcesManager.Instance.GetString("SessionExpiredTitle"),
                Message = LocalResourcesManager.Instance.GetString("SessionExpiredMessage")
            });

            ShowLoginPage();
        }

        private void ShowLoginPage()
        {
            var nav = Application.Current?.MainPage?.Navigation;
            if (nav == null)
            {
                return;
            }
            // When any modal page is already shown, the method returns before resetting settings
            // or pushing anything, so a second login page is never stacked.
            if (nav.ModalStack.Count > 0)
            {
                return;
            }

            // Session values are cleared before the login page appears. The push itself is not
            // awaited.
            ResetSettings();
            nav.PushModalAsync(new LoginPage());
        }

        /// <summary>
        /// A sync starts only on a change from offline to online. For example, false becomes true
        /// with offline support on, so a sync is sent. A change from true to true sends nothing.
        /// </summary>
        private void ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            var wasConnected = Settings.Current.IsConnected;
            Settings.Current.IsConnected = e.IsConnected;

            // Execute offline data sync when Internet connection was gained
            if (!wasConnected && e.IsConnected && Settings.Current.IsOfflineSupportEnabled)
            {
                MessagingCenter.Send<object>(this, "TriggerOfflineDataSync");
            }
        }

        public static int SelectedSegment { get; set; }

        /// <summary>
        /// AppReady is cleared first. Then the user id, country, token, cookie, expiry seconds (0)
        /// and login time (DateTime.MinValue) are reset, which leaves the user logged out.
        /// </summary>
        private void ResetSettings()
        {
            // this will help to communicate App State was marked as not ready to other pages
            Settings.Current.AppReady = false;

            Settings.Current.UserIsLoggedIn = false;
            Settings.Current.LoggedUserId = string.Empty;
            Settings.Current.LoggedUserCountryName = string.Empty;
            Settings.Current.AccessToken = string.Empty;
            Settings.Current.SessionCookie = string.Empty;
            Settings.Current.SessionExpirationTimeInSeconds = 0;
            Settings.Current.LoggedInDateTimeUtc = DateTime.MinValue;
        }
	}
}
