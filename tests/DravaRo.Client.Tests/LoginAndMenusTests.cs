/*
 * Drives the running app through the test host for start, online and offline login, forced update,
 * session expiry, logout and both menus. Most steps go through `LogIn` and `Do`, whose returned
 * screen text is checked with `Assert.Contains`. Results are read from `HostPlatform.TopPage`, the
 * root page's master and detail, and the stored `Settings.Current` session values. The last theory
 * checks the time-ago converter directly, outside the host.
 */
using System;
using System.Globalization;
using DravaRo.Client.Helpers;
using DravaRo.Client.UI.ValueConverters;
using DravaRo.Client.ViewModels;
using DravaRo.Client.Views;
using DravaRo.Client.Views.Common;
using DravaRo.Host;
using Xamarin.Forms;
using Xunit;

namespace DravaRo.Client.Tests
{
	/// <summary>Jobs 1-8: start, log in online and offline, forced update, session expiry, log out, main and side menus.</summary>
	public class LoginAndMenusTests : AppTest
	{
		/// <summary>
		/// The cast assumes the application's main page is a `RootPage`; the tests read its
		/// `Master` and `Detail`.
		/// </summary>
		static RootPage Root => (RootPage)Application.Current.MainPage;

		[Fact]
		public void StartShowsTheLoginPageWithoutASessionAndTheAppWithOne()
		{
			// With no session the login page is on top while the root detail still shows the
			// loading page. After a login and a restart the menu page and the sales territories
			// master appear.
			Assert.IsType<LoginPage>(HostPlatform.TopPage);
			Assert.IsType<LoadingPage>(Root.Detail);
			LogIn();
			HostPlatform.StartApp();
			Assert.IsType<MenuPage>(HostPlatform.TopPage);
			Assert.IsType<SalesTerritoriesMenuPage>(Root.Master);
		}

		[Fact]
		public void OnlineLoginSavesTheSessionSyncsAndShowsTheMainMenuInTheDefaultTerritory()
		{
			// `LogIn` with no arguments signs in as user 10001, whose stored country and default
			// territory the asserts below read back.
			var screen = LogIn();
			Assert.IsType<MenuPage>(HostPlatform.TopPage);
			Assert.Contains("Collision / Chicago North", screen);
			Assert.Contains("Customer name or CTS ID", screen);
			Assert.True(Settings.Current.UserIsLoggedIn);
			Assert.Equal("10001", Settings.Current.LoggedUserId);
			Assert.Equal("USA", Settings.Current.LoggedUserCountryName);
			Assert.False(string.IsNullOrEmpty(Settings.Current.AccessToken));
			Assert.False(Settings.Current.IsFirstRun);
		}

		/// <summary>
		/// Each case keeps the login page and leaves no session: a missing ID, a missing PIN and a
		/// wrong PIN.
		/// </summary>
		[Theory]
		[InlineData("", "1234", "Please enter your ID.")]
		[InlineData("10001", "", "Please enter your PIN.")]
		[InlineData("10001", "9999", "The ID or PIN is not valid.")]
		public void LoginIsRefusedWithItsMessage(string id, string pin, string message)
		{
			Assert.Contains(message, LogIn(id, pin));
			Assert.IsType<LoginPage>(HostPlatform.TopPage);
			Assert.False(Settings.Current.UserIsLoggedIn);
		}

		[Fact]
		public void OfflineLoginWithTheRememberedIdAndPinOpensA24HourSession()
		{
			// The same steps appear in the refused-login theory below, which changes only the PIN,
			// so only the stored ID and PIN decide the offline login.
			Do("toggle 6");
			LogIn();
			LogOut();
			Do("offline");
			Do("tap Log in");
			Assert.IsType<MenuPage>(HostPlatform.TopPage);
			Assert.True(Settings.Current.UserIsLoggedIn);
			// 24 * 60 * 60 = 86400 seconds, one day.
			Assert.Equal(24 * 60 * 60, Settings.Current.SessionExpirationTimeInSeconds);
		}

		[Theory]
		[InlineData(false, "1234")]
		[InlineData(true, "9999")]
		public void OfflineLoginIsRefusedOnFirstRunOrWithOtherThanTheStoredValues(bool loggedInBefore, string pin)
		{
			// The false case writes ID and PIN into settings without ever logging in, so it is
			// still a first run and is refused. The true case logs in first but then offers PIN
			// 9999.
			if (loggedInBefore)
			{
				Do("toggle 6");
				LogIn();
				LogOut();
			}
			else
			{
				Settings.Current.DrarebexId = "10001";
				Settings.Current.Pin = "1234";
			}
			Do("offline");
			Assert.Contains("The server could not be reached.", LogIn("10001", pin));
			Assert.IsType<LoginPage>(HostPlatform.TopPage);
		}

		[Fact]
		public void ASyncFailingAfterLoginShowsTheLoginPageAgainAndTheNextLoginSyncs()
		{
			// The network drops once the login is through: the syncs that follow it fail.
			MessagingCenter.Subscribe<LoginViewModel, int>(this, "LoggedIn", (_, _) => Settings.Current.ApiEndpoint = "http://127.0.0.1:1");
			Assert.Contains("The server could not be reached.", LogIn());
			// Unsubscribing before the second login keeps the handler from running on it.
			MessagingCenter.Unsubscribe<LoginViewModel, int>(this, "LoggedIn");
			Assert.IsType<LoginPage>(HostPlatform.TopPage);
			Assert.False(Settings.Current.UserIsLoggedIn);
			Do("tap OK");
			Assert.Contains("Collision / Chicago North", LogIn());
			// The retry that succeeds is what clears the first-run flag.
			Assert.False(Settings.Current.IsFirstRun);
		}

		[Fact]
		public void AnOutdatedAppIsAskedToUpdateAndOkOpensTheStore()
		{
			// Version "0.9" counts as outdated, and OK on the notice opens a URI with the "market"
			// scheme.
			HostPlatform.AppVersion = "0.9";
			Assert.Contains("This version of the app is no longer supported.", LogIn());
			Do("tap OK");
			Assert.Equal("market", HostPlatform.OpenedUri.Scheme);
			Assert.False(Settings.Current.UserIsLoggedIn);
		}

		[Fact]
		public void A401FromAServiceEndsTheSessionAndShowsTheLoginPage()
		{
			LogIn();
			// The altered token makes the next service call fail with 401, after which the stored
			// token is reset to an empty string.
			Settings.Current.AccessToken = "expired";
			Assert.Contains("Your session has expired.", Do("tap Closest shops"));
			Assert.IsType<LoginPage>(HostPlatform.TopPage);
			Assert.False(Settings.Current.UserIsLoggedIn);
			Assert.Equal("", Settings.Current.AccessToken);
		}

		/// <summary>
		/// Logged out counts as expired even at 0 seconds. With a 3600-second lifetime, 3599
		/// seconds ago is still valid and 3601 is past it.
		/// </summary>
		[Theory]
		[InlineData(false, 0, true)]
		[InlineData(true, 3599, false)]
		[InlineData(true, 3601, true)]
		public void SessionExpiresWhenLoggedOutOrPastItsLifetime(bool loggedIn, int secondsAgo, bool expired)
		{
			Settings.Current.UserIsLoggedIn = loggedIn;
			Settings.Current.SessionExpirationTimeInSeconds = 3600;
			// The login time is stored in UTC, so it is moved back from `DateTime.UtcNow`.
			Settings.Current.LoggedInDateTimeUtc = DateTime.UtcNow.AddSeconds(-secondsAgo);
			Assert.Equal(expired, AuthHelpers.IsUserSessionExpired);
		}

		[Fact]
		public void LogOutAsksFirstAndYesShowsTheLoginPage()
		{
			LogIn();
			Do("menu");
			Do("tap Log out");
			// Cancel on the confirmation keeps the session; `LogOut` then confirms with OK.
			Do("tap Cancel");
			Assert.True(Settings.Current.UserIsLoggedIn);
			LogOut();
			Assert.IsType<LoginPage>(HostPlatform.TopPage);
			// After logout the side menu slot shows the loading page again.
			Assert.IsType<LoadingPage>(Root.Master);
			Assert.False(Settings.Current.UserIsLoggedIn);
			Assert.Equal("", Settings.Current.AccessToken);
		}

		[Fact]
		public void MainMenuOpensItsPagesAndOfflineListsOnlyThoseThatWorkOffline()
		{
			var screen = LogIn();
			foreach (var item in new[] { "Map view", "Closest shops", "My target listing", "New customer" })
				Assert.Contains(item, screen);
			Do("tap My target listing");
			Assert.IsType<CustomerTargetListingPage>(HostPlatform.TopPage);
			Do("offline");
			// Going back after the device goes offline redraws the menu without the items that
			// need the network.
			screen = Do("back");
			Assert.Contains("My target listing", screen);
			Assert.DoesNotContain("Map view", screen);
			Assert.DoesNotContain("New customer", screen);
		}

		[Fact]
		public void LocationItemsAskToTurnOnGpsFirst()
		{
			LogIn();
			// With GPS off, a location item shows a prompt and leaves the menu page on top.
			HostPlatform.GpsEnabled = false;
			Assert.Contains("Turn on location services", Do("tap Map view"));
			Assert.IsType<MenuPage>(HostPlatform.TopPage);
		}

		[Fact]
		public void SideMenuShowsVersionAndOpensTheSalesStructureOnlyOnline()
		{
			LogIn();
			Assert.Contains("Version 1.0.0 - PROD", Do("menu"));
			Do("offline");
			// Offline, the Segment row only shows a notice; the same tap online opens the sales
			// structure page.
			Assert.Contains("The sales structure can't be changed while offline.", Do("tap Segment"));
			Do("tap OK");
			Do("online");
			Do("tap Segment");
			Assert.IsType<SalesStructureItemsPage>(HostPlatform.TopPage);
		}

		[Theory]
		[InlineData(30, "30 minutes ago")]
		[InlineData(60, "1 hour ago")]
		[InlineData(3 * 24 * 60, "3 days ago")]
		public void LastSyncReadsAsTimeAgo(int minutes, string text)
		{
			// The date is one second further back than the given minutes. For example 3 * 24 * 60
			// = 4320 minutes reads as "3 days ago".
			var converted = new TimeagoConverter().Convert(DateTime.Now.AddMinutes(-minutes).AddSeconds(-1), typeof(string), null, CultureInfo.InvariantCulture);
			Assert.Equal(text, converted);
		}

		/// <summary>
		/// Opens the side menu, taps Log out and confirms with OK.
		/// </summary>
		static void LogOut()
		{
			Do("menu");
			Do("tap Log out");
			Do("tap OK");
		}
	}
}
