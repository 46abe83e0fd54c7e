/*
 * Checks choosing a territory in the sales structure and the offline data sync. Turning offline
 * support on runs the first sync into local SQLite tables. Going online again uploads the events,
 * contacts and technician counts saved offline. A later sync fetches what the server changed, and
 * turning support off drops the offline tables. `Api` calls the server directly with the user's
 * token, so the tests can check uploads there or change server data behind the app's back. `Local`
 * reads a whole local table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using DravaRo.Client.Helpers;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;
using DravaRo.Client.Views;
using DravaRo.Host;
using Xamarin.Forms;
using Xunit;

namespace DravaRo.Client.Tests
{
	/// <summary>Jobs 9 and 10: choosing a territory; offline support and the offline data sync.</summary>
	public class SyncTests : AppTest
	{
		/// <summary>
		/// Counts "FinishedOfflineDataSync" messages; it is fed only after
		/// `LogInWithOfflineSupport` subscribes.
		/// </summary>
		int finishedFirstSyncs;

		/// <summary>Logs in and turns offline support on in the side menu: the first sync, behind the loading page.</summary>
		string LogInWithOfflineSupport()
		{
			// The subscription is made before login so that the first sync's message is counted.
			MessagingCenter.Subscribe<object>(this, "FinishedOfflineDataSync", _ => finishedFirstSyncs++);
			LogIn();
			Do("menu");
			return Do("toggle 4");
		}

		static List<T> Local<T>() where T : new() => SQLiteDb.GetConnection().Table<T>().ToList();

		/// <summary>A call to the server stand-in as the logged-in user; returns the body.</summary>
		static string Api(string path, params string[] form)
		{
			// The form arguments come in key, value pairs: ("CustomerId", "100102",
			// "NumberOfTechnicians", "12") gives two fields, and an odd last item is dropped. The
			// send and the read both block until the server answers.
			using var http = new HttpClient();
			var request = new HttpRequestMessage(HttpMethod.Post, Settings.Current.ApiEndpoint + path)
			{
				Content = new FormUrlEncodedContent(Enumerable.Range(0, form.Length / 2).Select(i => new KeyValuePair<string, string>(form[2 * i], form[2 * i + 1])))
			};
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Settings.Current.AccessToken);
			return http.Send(request).Content.ReadAsStringAsync().Result;
		}

		/// <summary>
		/// Reads the server's events for one customer in segment 1.
		/// </summary>
		static string ServerEvents(int customer) => Api($"/API/SalesEvent/GetSalesEventsForVPMobile?SelectedCustomer={customer}&SelectedSegment=1");

		/// <summary>A sales event as the new-event form stores it offline.</summary>
		static void SaveEventOffline(string comments) => SQLiteDb.GetConnection().Insert(new LocalSalesEvent
		{
			ActivityTypeId = 1, ActivitySubTypeId = 11, ActivityTypeDescription = "Visit", ActivitySubTypeDescription = "Sales call",
			CustomerId = 100101, EventStartDate = DateTime.Today.AddDays(1), EventStartTime = TimeSpan.FromHours(10),
			EventEndDate = DateTime.Today.AddDays(1), EventEndTime = TimeSpan.FromHours(11), Comments = comments,
			CreatedAtUtc = DateTime.UtcNow, UpdatedAtUtc = DateTime.UtcNow, SelectedSegment = 1, SelectedSegmentItemId = 1
		});

		[Fact]
		public void ChosenTerritoryIsStoredShownInTheBreadcrumbAndItsCustomersSynced()
		{
			// Turning offline support on first makes the territory choice also sync that
			// territory's customers locally.
			LogInWithOfflineSupport();
			foreach (var row in new[] { "Segment", "Commercial", "North America Commercial", "Chicago Fleet" })
				Do("tap " + row);
			var screen = Do("tap Chicago Fleet Metro");

			Assert.Contains("1. Commercial / Chicago Fleet Metro", screen);
			// The selected segment, zone, region and territory ids and the territory name are all
			// stored.
			Assert.Equal((2, 21, 211, 2111, "Chicago Fleet Metro"), (Settings.Current.SelectedSegmentItemId, Settings.Current.SelectedZoneItemId,
				Settings.Current.SelectedRegionItemId, Settings.Current.SelectedTerritoryItemId, Settings.Current.SelectedTerritoryName));
			Assert.Subset(Local<LocalCustomer>().Select(c => c.CtsId).ToHashSet(), new HashSet<int> { 100401, 100402, 100403 });
		}

		[Fact]
		public void AllRowsLeadThroughEveryLevelToTheWholeSegment()
		{
			LogIn();
			Do("menu");
			foreach (var row in new[] { "Segment", "Collision", "All" })
				Do("tap " + row);
			// The same "All" label is tapped at each level, and the last tap picks the "All"
			// territory with id 999999.
			var territories = Do("tap All");
			var screen = Do("tap All");

			Assert.Contains("Chicago North", territories);
			Assert.Contains("West Suburbs", territories);
			Assert.Contains("1. Collision / All", screen);
			Assert.Equal(999999, Settings.Current.SelectedTerritoryItemId);
		}

		[Fact]
		public void ARegionWithoutTerritoriesAndTheAllRegionOpenTheTerritoryPage()
		{
			LogIn();
			var connection = SQLiteDb.GetConnection();
			// A region is added with no territories under it, and the "All" territory loses its
			// parent; both must still open the territory page.
			connection.Insert(new SalesStructureItem(SalesStructureItemType.Region) { ItemId = 113, Name = "Chicago Loop", ParentSalesStructureId = 11 });
			var allTerritories = connection.Table<SalesStructureItem>().First(i => i.Type == SalesStructureItemType.Territory && i.ItemId == 999999);
			allTerritories.ParentSalesStructureId = null;
			connection.Update(allTerritories);
			Do("menu");
			foreach (var row in new[] { "Segment", "Collision", "North America Collision" })
				Do("tap " + row);

			Assert.Contains("== Territory ==", Do("tap Chicago Loop"));
			Do("back");
			Assert.Contains("West Suburbs", Do("tap All"));
		}

		[Fact]
		public void AFailedFirstSyncClosesTheLoadingPageAndLeavesOfflineSupportOffToTryAgain()
		{
			LogIn();
			var api = Settings.Current.ApiEndpoint;
			// The unreachable endpoint makes the first sync fail, and it is restored only after
			// the failure is checked.
			Settings.Current.ApiEndpoint = "http://127.0.0.1:1";
			Do("menu");

			Assert.Contains("There was an error while syncing the data.", Do("toggle 4"));
			Assert.IsNotType<LoadingPageWithMessage>(HostPlatform.TopPage);
			Assert.False(Settings.Current.IsOfflineSupportEnabled);
			Settings.Current.ApiEndpoint = api;
			Do("tap OK");
			Do("menu");
			Do("toggle 4");
			Assert.True(Settings.Current.IsSynced);
			// The retry with a working endpoint completes and stores five customers.
			Assert.Equal(5, Local<LocalCustomer>().Count);
		}

		[Fact]
		public void OfflineSupportFillsTheLocalTablesAndBackOnlineUploadsWhatWasSavedOffline()
		{
			LogInWithOfflineSupport();

			// Exactly one sync finished, and the loading page is gone.
			Assert.Equal(1, finishedFirstSyncs);
			Assert.IsNotType<LoadingPageWithMessage>(HostPlatform.TopPage);
			Assert.Equal(new[] { 100101, 100102, 100103, 100104, 100105 }, Local<LocalCustomer>().Select(c => c.CtsId).OrderBy(i => i));
			Assert.Equal(4, Local<LocalCustomerContact>().Count);
			Assert.Contains(Local<LocalCustomerExtendedDataValue>(), v => v.CustomerId == 100101 && v.ComponentId == 3 && v.Value == "6");
			Assert.Equal(4, Local<LocalCustomerSalesEvent>().Count(e => e.CustomerId == 100101 || e.CustomerId == 100103));
			Assert.Equal(15, Local<LocalSalesEventType>().Count);
			Assert.Equal(4, Local<LocalSalesEventAssignee>().Count);

			Do("offline");
			SaveEventOffline("Visited while offline");
			// Each offline change is marked pending: the contact by `HasToBeSync` and the customer
			// by `NumberOfTechsHasPendingChanges`.
			SQLiteDb.GetConnection().Insert(new LocalCustomerContact { CustomerId = 100102, FirstName = "Nina", LastName = "Berg", BusinessPhone = "555-0100", Email = "nina@example.test", HasToBeSync = true });
			var customer = Local<LocalCustomer>().Single(c => c.CtsId == 100101);
			customer.NumberOfTechnicians = 9;
			customer.NumberOfTechsHasPendingChanges = true;
			SQLiteDb.GetConnection().Update(customer);
			Settings.Current.LastSyncLocalTime = DateTime.Now.AddHours(-3);
			Do("online");

			// The server now holds the event, the contact and the technician count 9, and locally
			// the sent events are removed and the pending flags cleared.
			Assert.Contains("Visited while offline", ServerEvents(100101));
			Assert.Contains("Nina", Api("/API/Customers/GetCustomerContactsForVPMobile?SelectedCustomerId=100102"));
			Assert.Contains("\"ComponentId\":3,\"VisibleForCustomer\":true,\"Value\":\"9\"", Api("/API/Customers/GetCustomerExtendedDataForVPMobile?SelectedCustomerID=100101"));
			Assert.Empty(Local<LocalSalesEvent>());
			Assert.DoesNotContain(Local<LocalCustomerContact>(), c => c.HasToBeSync);
			Assert.DoesNotContain(Local<LocalCustomer>(), c => c.NumberOfTechsHasPendingChanges);
		}

		[Fact]
		public void WithNothingPendingALaterSyncFetchesOnlyWhatChangedOnTheServerInAnyCulture()
		{
			LogInWithOfflineSupport();
			var events = ServerEvents(100101);
			// The change is made directly on the server, so the app only learns of it through the
			// next sync.
			Api("/API/Customers/SaveCustomerExtendedDataVPMobile", "CustomerId", "100102", "NumberOfTechnicians", "12");
			Settings.Current.LastSyncLocalTime = DateTime.Now.AddHours(-3);
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("th-TH");
			try
			{
				Do("offline");
				Do("online");
			}
			finally
			{
				CultureInfo.DefaultThreadCurrentCulture = null;
			}

			Assert.Contains(Local<LocalCustomerExtendedDataValue>(), v => v.CustomerId == 100102 && v.ComponentId == 3 && v.Value == "12");
			Assert.Equal(14, Local<LocalCustomerExtendedDataComponent>().Count);
			// The events on the server are unchanged, so the sync under the Thai culture uploaded
			// nothing again.
			Assert.Equal(events, ServerEvents(100101));
		}

		[Fact]
		public void ATriggerWhileOfflineNeitherUploadsNorCountsAsASync()
		{
			LogInWithOfflineSupport();
			SaveEventOffline("Still pending");
			var lastSync = Settings.Current.LastSyncLocalTime = DateTime.Now.AddHours(-3);
			Do("offline");
			// The trigger is sent on the host while offline; afterwards the last sync time must be
			// unchanged and the event still unsynced.
			HostPlatform.Run(() => MessagingCenter.Send<object>(this, "TriggerOfflineDataSync"));

			Assert.Equal(lastSync, Settings.Current.LastSyncLocalTime);
			Assert.Single(Local<LocalSalesEvent>(), e => !e.IsSynced);
		}

		[Fact]
		public void OfflineSupportOffDropsTheOfflineTablesAndOnAgainStartsFromScratch()
		{
			LogInWithOfflineSupport();
			Do("toggle 4");
			var connection = SQLiteDb.GetConnection();

			// Turning support off drops the customer and sync status tables but keeps the sales
			// structure and clears the synced flag.
			Assert.Empty(connection.GetTableInfo(nameof(LocalCustomer)));
			Assert.Empty(connection.GetTableInfo(nameof(SyncStatus)));
			Assert.NotEmpty(Local<SalesStructureItem>());
			Assert.False(Settings.Current.IsSynced);

			Do("toggle 4");
			// Turning it on again runs a second first sync, which reloads the five customers.
			Assert.Equal(2, finishedFirstSyncs);
			Assert.Equal(5, Local<LocalCustomer>().Count);
		}
	}
}
