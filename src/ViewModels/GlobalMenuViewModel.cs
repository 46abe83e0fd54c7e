/*
 * Runs the side menu's offline data sync and its logout. The constructor loads the stored sync
 * flags from Settings and subscribes to two messages: "TriggerOfflineDataSync" starts a sync
 * attempt, and "MenuOpened" refreshes the shown sync time and the item colours. A sync first
 * passes three checks: offline support is on, the device is connected, and the 120-minute window
 * allows it. It then runs under a static semaphore, creates the tables, syncs customers, contacts,
 * sales events and event types in that order, and records the result. The setters for offline
 * support, sync state and last-sync time also write to Settings, and logout clears Settings only
 * after the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using DravaRo.Client.Helpers;
using DravaRo.Client.Services.Sync;
using DravaRo.Client.Versioning;
using DravaRo.Client.Views;

namespace DravaRo.Client.ViewModels
{

	public class GlobalMenuViewModel : MenuViewModel
	{
		/// <summary>
		/// Static, so every instance shares one gate and only one sync body runs at a time, even
		/// when several menus receive the trigger message.
		/// </summary>
		private static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

		private readonly IOfflineDataSyncService offlineDataSyncSvc;
		private readonly IAppVersionProvider appVersionProvider;

		private bool isOfflineSupportEnabled;

		private bool isSyncing;
		private bool isSynced;
		/// <summary>
		/// Starts true to match isSyncing being false, because only the IsSyncing setter keeps the
		/// two in step.
		/// </summary>
		private bool isNotSyncing = true;

		private DateTime lastSyncLocalTime;

		public GlobalMenuViewModel(INavigation navigation, string title, IEnumerable<DravaRo.Client.UI.DrarebexMenuItem> menuItems) : base(navigation, title, menuItems)
		{
			this.offlineDataSyncSvc = DependencyService.Get<IOfflineDataSyncService>();
			this.appVersionProvider = DependencyService.Get<IAppVersionProvider>();

			this.LogOutCommand = new Command(async () => await this.ExecuteLogOutCommandAsync());

			this.IsOfflineSupportEnabled = Settings.Current.IsOfflineSupportEnabled;
			this.IsSynced = Settings.Current.IsSynced;
			this.LastSyncLocalTime = Settings.Current.LastSyncLocalTime;

			// The sender is ignored, so any sender of this message starts an attempt, which may
			// still return early in SyncOfflineDataAsync.
			MessagingCenter.Subscribe<object>(
				this,
				"TriggerOfflineDataSync",
				async (sender) =>
				{
					await this.SyncOfflineDataAsync();
				},
				null);

			MessagingCenter.Subscribe<RootPage>(
				this,
				"MenuOpened",
				(sender) =>
				{
					this.OnMenuOpened();
				},
				null);
		}

		#region Properties
		public bool IsOfflineSupportEnabled
		{
			get
			{
				return this.isOfflineSupportEnabled;
			}
			set
			{
				// Settings is written before SetProperty, so the stored value is updated even when
				// the value is unchanged and no change event is raised.
				Settings.Current.IsOfflineSupportEnabled = value;
				SetProperty(ref this.isOfflineSupportEnabled, value, nameof(IsOfflineSupportEnabled));
			}
		}

		public bool IsSyncing
		{
			get
			{
				return this.isSyncing;
			}
			set
			{
				// The change chains on: IsSyncing true makes IsNotSyncing false, which makes
				// IsBusy true. Each step runs only when SetProperty reports a change.
				if (SetProperty(ref this.isSyncing, value, nameof(IsSyncing)))
				{
					IsNotSyncing = !this.isSyncing;
				}
			}
		}

		public bool IsNotSyncing
		{
			get
			{
				return this.isNotSyncing;
			}
			set
			{
				if (SetProperty(ref this.isNotSyncing, value, nameof(IsNotSyncing)))
				{
					IsBusy = !this.isNotSyncing;
				}
			}
		}

		public bool IsSynced
		{
			get
			{
				return this.isSynced;
			}
			set
			{
				Settings.Current.IsSynced = value;
				SetProperty(ref this.isSynced, value, nameof(IsSynced));
			}
		}

		public DateTime LastSyncLocalTime
		{
			get
			{
				return this.lastSyncLocalTime;
			}
			set
			{
				Settings.Current.LastSyncLocalTime = value;
				SetProperty(ref this.lastSyncLocalTime, value, nameof(LastSyncLocalTime));
			}
		}

		public string AppVersion
		{
			get
			{
				string labelVersionNo = UI.Localization.LocalResourcesManager.Instance.GetString("VersionNo");
				// Built again on each read, as the localized label, the app version and the API
				// environment.
				return $"{labelVersionNo} {appVersionProvider.AppVersion} - {Settings.ApiEnvironment}";
			}
		}
		#endregion

		#region Commands
		public ICommand LogOutCommand
		{
			get;
			private set;
		}
		#endregion

		#region Methods
		public async Task OnOfflineSupportToggledAsync()
		{
			// Disabling resets the time to MinValue and IsSynced to false, so turning support on
			// again counts as a first sync and shows the loading page.
			if (!Settings.Current.UserIsLoggedIn)
			{
				return;
			}

			if (IsOfflineSupportEnabled)
			{
				await this.SyncOfflineDataAsync();
			}
			else
			{
				await this.offlineDataSyncSvc.DeleteOfflineSupportTablesAsync();

				LastSyncLocalTime = DateTime.MinValue;
				IsSynced = false;
			}
		}
		#endregion

		#region Private methods
		private async Task SyncOfflineDataAsync()
		{
			if (!IsOfflineSupportEnabled)
			{
				return;
			}

			if (!Settings.IsConnected)
			{
				return;
			}

			if (IsSynced)
			{
				// Worked example: last sync at 10:00, checked at 11:30 gives 90 minutes, so
				// nothing happens; at 12:00 it is 120 and the sync runs. The limit applies only
				// while IsSynced is true, so a first sync, or one after offline support was turned
				// off, always runs; so does one after a territory change, which clears the stored time.
				if ((DateTime.Now - Settings.Current.LastSyncLocalTime).TotalMinutes < 120)
				{
					return;
				}
			}

			// Taken after the early returns, so skipped attempts never wait; the finally block
			// releases it, so a failed sync does not block later ones.
			await semaphoreSlim.WaitAsync();

			try
			{
				await this.offlineDataSyncSvc.CreateOfflineSupportTablesAsync();

				// Sets IsSyncing, which makes the page busy, and may push the loading page; it
				// must come before the sync calls so that both show while they run.
				await this.OnOfflineDataSyncStartedAsync();

				await this.offlineDataSyncSvc.SyncCustomersAsync(
					base.AuthToken,
					Settings.Current.SelectedSegmentItemId,
					Settings.Current.SelectedTerritoryItemId);

				await this.offlineDataSyncSvc.SyncCustomersContactsAsync(
					base.AuthToken,
					Settings.Current.SelectedSegmentItemId,
					Settings.Current.SelectedTerritoryItemId);

				await this.offlineDataSyncSvc.SyncSalesEventsAsync(base.AuthToken);

				await this.offlineDataSyncSvc.SyncSalesEventsTypesAsync(
					this.AuthToken,
					Settings.SelectedSegmentItemId,
					Settings.SelectedTerritoryItemId);

				// Reached only when all four calls succeed; any throw jumps to the catch and
				// leaves IsSynced and the stored time as they were.
				this.OnOfflineDataSyncFinished();
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);

				// A failed first sync closes its loading page and turns offline support back off: the
				// side menu built again behind that page would otherwise start the sync again at once.
				if (!IsSynced && LastSyncLocalTime.Equals(DateTime.MinValue))
				{
					IsOfflineSupportEnabled = false;
					MessagingCenter.Send<object>(this, "FinishedOfflineDataSync");
				}

				ShowMessage("Error", "There was an error while syncing the data.");
			}
			finally
			{
				// Cleared here as well because the catch path never calls
				// OnOfflineDataSyncFinished.
				IsSyncing = false;

				semaphoreSlim.Release();
			}
		}

		private async Task ExecuteLogOutCommandAsync()
		{
			if (!Settings.UserIsLoggedIn)
			    return;

			// Nothing is cleared when the message is sent; the reset runs in OnCompleted only if
			// the user chooses the positive button.
			MessagingCenter.Send<object, UI.AlertQuestion>(this, "Question", new UI.AlertQuestion
			{
				Title = UI.Localization.LocalResourcesManager.Instance.GetString("LogOutTitle"),
				Message = UI.Localization.LocalResourcesManager.Instance.GetString("LogOutConfirmation"),
				PositiveButtonLabel = UI.Localization.LocalResourcesManager.Instance.GetString("OK"),
				NegativeButtonLabel = UI.Localization.LocalResourcesManager.Instance.GetString("Cancel"),
				OnCompleted = async (result) =>
				{
					if (!result)
						return;

					Settings.AppReady = false;

					Settings.UserIsLoggedIn = false;

					Settings.LoggedUserCountryName = string.Empty;

					Settings.AccessToken = string.Empty;
					Settings.SessionCookie = string.Empty;
					Settings.SessionExpirationTimeInSeconds = 0;

					Settings.LoggedInDateTimeUtc = DateTime.MinValue;

					// The sync flags are written straight to Settings, not through this view
					// model's properties, so no property-change events are raised.
					Settings.IsOfflineSupportEnabled = false;
					Settings.IsSynced = false;
					Settings.LastSyncLocalTime = DateTime.MinValue;

					Settings.UserCouldAddCommercialSalesEvents = false;

					MessagingCenter.Send<object>(this, "GoToLoginPage");
				}
			});
		}

		private async Task OnOfflineDataSyncStartedAsync()
		{
			IsSyncing = true;

			// MinValue means no sync has completed since the last reset; only then is the modal
			// loading page pushed.
			if (LastSyncLocalTime.Equals(DateTime.MinValue))
			{
				await Navigation.PushModalAsync(new LoadingPageWithMessage());
			}
		}

		private void OnOfflineDataSyncFinished()
		{
			IsSyncing = false;

			IsSynced = true;

			if (LastSyncLocalTime.Equals(DateTime.MinValue))
			{
				MessagingCenter.Send<object>(this, "FinishedOfflineDataSync");
			}
			LastSyncLocalTime = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
		}

		private void OnMenuOpened()
		{
			// Raised without a value change so that the open menu reads the sync time again; each
			// item then recomputes its label colour.
			OnPropertyChanged("LastSyncLocalTime");

			foreach (var menuItem in MenuItems)
			{
				menuItem.SetLabelColor();
			}
		}
		#endregion
	}
}
