/*
 * Drives the login screen: it validates the typed ID and PIN, then logs in against the server when
 * Settings.IsConnected is true, or otherwise against the credentials remembered on the device.
 * IsTesting picks the API environment. That environment is sent with the request, compared with
 * the stored one and saved after a successful login. A successful login writes the session into
 * Settings, remembers or clears the credentials, broadcasts "LoggedIn" through MessagingCenter and
 * closes the modal page. IsBusy stops a second login from starting while one is running.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.DeviceInfo;
using DravaRo.Client.Helpers;
using DravaRo.Client.Models.Requests;
using DravaRo.Client.Services;
using DravaRo.Client.Services.Sync;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.UI.Resx;
using DravaRo.Client.Versioning;
using Xamarin.Forms;
using DravaRo.Client.Exceptions;

namespace DravaRo.Client.ViewModels
{
	public class LoginViewModel : ViewModelBase
	{
		private readonly IOfflineDataSyncService offlineDataSyncSvc;
		private readonly ILoginService loginSvc;
		private readonly IAppVersionProvider appVersionProvider;
		/// <summary>
		/// Derived from IsTesting by its setter; nothing else in this class assigns it.
		/// </summary>
		private ApiEnvironment environment;
		private bool isTesting;

		public LoginViewModel(INavigation navigation) : base(navigation)
		{
			offlineDataSyncSvc = DependencyService.Get<IOfflineDataSyncService>();
			loginSvc = DependencyService.Get<ILoginService>();
			appVersionProvider = DependencyService.Get<IAppVersionProvider>();

			LoginCommand = new Command(async () => await LoginAsync());
			ShouldRemember = Settings.ShouldRemember;
			PPGID = Settings.DrarebexId;
			Pin = Settings.Pin;
			// Goes through the setter so that environment becomes PROD; assigning the field
			// directly would not update environment.
			IsTesting = false;
		}

		public string PPGID { get; set; }
		public string Pin { get; set; }

		public bool ShouldRemember { get; set; }

		public string VersionNumber => $"{appVersionProvider.AppVersion}";

		public bool IsTesting
		{
			get { return isTesting; }
			set
			{
				isTesting = value;
				environment = IsTesting ? ApiEnvironment.TEST : ApiEnvironment.PROD;
			}
		}

		public ICommand LoginCommand { get; private set; }

		private async Task LoginAsync()
		{
			if (IsBusy)
			{
				return;
			}

			if (!LoginInfoIsValid())
			{
				return;
			}

			IsBusy = true;
			// Offline login needs a remembered ID and PIN and a finished first run.
			// SaveOrDeleteLoginInfo blanks the remembered values when ShouldRemember is off, so
			// unchecking it rules out a later offline login.
			bool canLogInOffline = !string.IsNullOrEmpty(Settings.DrarebexId) && !string.IsNullOrEmpty(Settings.Pin) && !Settings.IsFirstRun;
			if (Settings.IsConnected)
			{
				await HandleOnlineLoginProcessAsync();
			}
			else if(canLogInOffline)
			{
				await HandleOfflineLoginProcessAsync();
			}
			else
			{
				ShowMessage(AppResources.LoginPage_Error_Title, AppResources.LoginPage_Error_ServerError);	
			}

			IsBusy = false;
		}

		private bool LoginInfoIsValid()
		{
			if (string.IsNullOrWhiteSpace(PPGID))
			{
				ShowMessage(AppResources.LoginPage_Error_Title, AppResources.LoginPage_Error_IDEmpty);
				return false;
			}

			if (string.IsNullOrWhiteSpace(Pin))
			{
				ShowMessage(AppResources.LoginPage_Error_Title, AppResources.LoginPage_Error_PinEmpty);
				return false;
			}

			return true;
		}

		private async Task HandleOnlineLoginProcessAsync()
		{
			try
			{
				LoginResult loginResult = await SendLoginRequestAsync();
				if (loginResult.Success)
				{
					// A different user or environment from the last login sets the first-run flag
					// and clears the local tables and cached resources before the new session is
					// stored. The environment is upper-cased to match the form saved in
					// ProcessSuccessfulLoginResultAsync, e.g. TEST becomes "TEST".
					if (Settings.LoggedUserId != PPGID || environment.ToString().ToUpper() != Settings.ApiEnvironment)
					{
						Settings.IsFirstRun = true;
						await offlineDataSyncSvc.DeleteAllTablesAsync();
						LocalResourcesManager.Instance.ClearResourcesFromMemory();
					}

                    await ProcessSuccessfulLoginResultAsync(loginResult);
					await Navigation.PopModalAsync();
				}
				else
				{
					ShowMessage(AppResources.LoginPage_Error_Title, loginResult.ErrorMessage);
				}
			}
			catch(InvalidAppVersionException)
			{
				// A rejected app version sends a "Question" alert asking whether to open the
				// store; OnCompleted receives false on cancel and then does nothing.
				MessagingCenter.Send<object, AlertQuestion>(this, "Question", new AlertQuestion
				{
					Title = AppResources.LoginPage_Error_Title,
					Message = AppResources.LoginPage_Error_InvalidAppVersion,
					PositiveButtonLabel = AppResources.LoginPage_OkButton,
					NegativeButtonLabel = AppResources.LoginPage_CancelButton,
					OnCompleted = result =>
					{
						if (!result)
						{
							return;
						}

						if (Device.RuntimePlatform == Device.Android)
						{
							// On Android the store app link is tried first; if opening it throws,
							// the web store page is opened instead.
							try
							{
								Device.OpenUri(new Uri("market://details?id=com.example.salesapp"));
							}
							catch(Exception) // Play Store app isn't installed
							{
								Device.OpenUri(new Uri("http://play.google.com/store/apps/details?id=com.example.salesapp"));
							}
							
						}
						else
						{
							Device.OpenUri(new Uri("itms-services://?action=download-manifest&url=https://downloads.example/mobile/ios.plist"));
						}
					}
				});
			}
			catch (Exception)
			{
				// Any other exception shows the generic server error.
				ShowMessage(AppResources.LoginPage_Error_Title, AppResources.LoginPage_Error_ServerError);
			}
			finally
			{
				// Clears IsBusy even on failure; LoginAsync clears it again when this returns.
				IsBusy = false;
			}
		}

		private async Task<LoginResult> SendLoginRequestAsync()
		{
			LoginRequestModel model = new LoginRequestModel
			{
				DeviceId = CrossDeviceInfo.Current.Id,
				DevicePlatform = CrossDeviceInfo.Current.Platform.ToString(),
				Environtment = environment,
				UserId = PPGID,
				Pin = Pin
			};

            // The endpoint setting is updated before LoginAsync runs, so anything that reads it
            // during the call sees the environment chosen by IsTesting.
            Settings.ApiEndpoint = IsTesting ? Settings.TestApiEndpoint : Settings.ProdApiEndpoint;
			return await loginSvc.LoginAsync(model);
		}

		private async Task ProcessSuccessfulLoginResultAsync(LoginResult loginResult)
		{
            // Stored upper-cased, the same form both login paths compare against.
            Settings.ApiEnvironment = environment.ToString().ToUpper();
			Settings.UserIsLoggedIn = true;
			Settings.LoggedUserId = PPGID;
			Settings.LoggedUserCountryName = loginResult.CountryName;
			Settings.LoggedInDateTimeUtc = DateTime.UtcNow;
			Settings.AccessToken = loginResult.AccessToken;
			Settings.SessionCookie = loginResult.SessionCookie;
			Settings.SessionExpirationTimeInSeconds = loginResult.ExpirationTimeInSeconds;

			SaveOrDeleteLoginInfo();

			// SaveDeviceAsync swallows its own failures, so a failed device registration never
			// stops the LoggedIn message below.
			await SaveDeviceAsync(loginResult.AccessToken);

			MessagingCenter.Send(this, "LoggedIn", loginResult.DefaultTerritoryId);
		}

		private async Task HandleOfflineLoginProcessAsync()
        {
			// Offline login succeeds only when the typed ID, the PIN and the chosen environment
			// all match the values stored at the last remembered online login.
			if (Settings.DrarebexId == PPGID && Settings.Pin == Pin && Settings.ApiEnvironment == environment.ToString().ToUpper())
			{
				ProcessSuccessfulOfflineLogin();
				await Navigation.PopModalAsync();
			}
			else
			{
				ShowMessage(AppResources.LoginPage_Error_Title, AppResources.LoginPage_Error_ServerError);	
			}

			IsBusy = false;
		}

		private void ProcessSuccessfulOfflineLogin()
		{
			Settings.UserIsLoggedIn = true;
			Settings.LoggedInDateTimeUtc = DateTime.UtcNow;
			// Offline sessions get a fixed length of 24*60*60 = 86400 seconds. The access token
			// and user fields from the last online login are left as they are.
			Settings.SessionExpirationTimeInSeconds = 24 * 60 * 60; // 1 day

			SaveOrDeleteLoginInfo();

			// Uses the last selected territory, since the server's default territory comes only
			// with an online login result.
			MessagingCenter.Send(this, "LoggedIn", Settings.SelectedTerritoryItemId);
		}

		/// <summary>
		/// Persists the typed ID and PIN when ShouldRemember is set and blanks both otherwise; the
		/// blanks make canLogInOffline false on the next attempt.
		/// </summary>
		private void SaveOrDeleteLoginInfo()
		{
			if (ShouldRemember)
			{
				Settings.DrarebexId = PPGID;
				Settings.Pin = Pin;
				Settings.ShouldRemember = true;
			}
			else
			{
				Settings.DrarebexId = string.Empty;
				Settings.Pin = string.Empty;
				Settings.ShouldRemember = false;
			}
		}

		private async Task SaveDeviceAsync(string accessToken)
		{
			// Errors are swallowed so that device registration cannot fail the login.
			try
			{
				await loginSvc.SaveDeviceAsync(
					accessToken,
					CrossDeviceInfo.Current.Id,
					CrossDeviceInfo.Current.Model,
					CrossDeviceInfo.Current.Platform.ToString(),
					CrossDeviceInfo.Current.Version);
			}
			catch (Exception) { }
		}
	}
}
