/*
 * Checks customer search, the map, closest shops, the target listing, details and edits by reading
 * the screen text. Several tests run both online and after GoOffline, so the same results must
 * also come from the local tables. Rows and After turn the screen text into list rows and control
 * numbers, so tests find controls by their labels instead of by fixed numbers. Offline edits are
 * also checked in the local customer table, where each changed field carries its own pending flag.
 */
using System.Linq;
using System.Text.RegularExpressions;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;
using DravaRo.Host;
using Plugin.Geolocator;
using Xunit;

namespace DravaRo.Client.Tests
{
	/// <summary>Jobs 11-16: customer searches (name or CTS id, map, closest shops, target listing), details and edit.</summary>
	public class CustomerTests : AppTest
	{
		/// <summary>The rows of the list on the screen, each as its line's text.</summary>
		static string[] Rows(string screen) => Regex.Matches(screen, @"\d+\. › (.+)").Select(m => m.Groups[1].Value.Trim()).ToArray();

		/// <summary>The number of the control on the line after the row that starts with the label.</summary>
		static string After(string screen, string label)
		{
			// Example: if one line holds '› Address' and the next starts with '7.', the result is
			// "7". With no matching line, i is -1 and the first line is read.
			var lines = screen.Split('\n');
			var i = System.Array.FindIndex(lines, l => l.Contains("› " + label));
			return Regex.Match(lines[i + 1], @"(\d+)\.").Groups[1].Value;
		}

		static string Search(string text)
		{
			// Works from the page shown after login, where the search link opens a page whose
			// search box is control 2.
			Do("tap Customer name or CTS ID");
			return Do("type 2 " + text);
		}

		[Theory]
		[InlineData(false, "Albany Park Body Works", "Lincoln Park Auto Body", "Rogers Park Collision")]
		[InlineData(true, "Lincoln Park Auto Body", "Rogers Park Collision", "Albany Park Body Works")]
		public void SearchByNameOrCtsIdFindsTheTerritorysCustomersAndOpensDetails(bool offline, params string[] parks)
		{
			LogIn();
			if (offline)
				GoOffline();

			// Each case gives its own expected order for online and offline data; only the name
			// before the first ' · ' is compared.
			Assert.Equal(parks, Rows(Search("park")).Select(r => r.Split(" · ")[0]));
			// Typing into the box again replaces the search text; a CTS id matches one customer,
			// shown with its full address.
			Assert.Equal(new[] { "Uptown Paint & Body · 4700 N Broadway · Chicago, Illinois, 60640" }, Rows(Do("type 2 100103")));
			Assert.Contains("CTS ID · 100103", Do("tap Uptown"));
		}

		[Fact]
		public void MapShowsPinsByCategoryAroundTheDeviceAndOpensDetails()
		{
			LogIn();
			var map = Do("tap Map view");

			// Opened from the main page, the map centres on the device position with an 8 km span,
			// and each pin shows a colour code.
			Assert.Contains("map around 41.8781,-87.6298, 8 km", map);
			Assert.Equal(new[] { "Lincoln Park Auto Body", "Lakeview Collision Center", "Uptown Paint & Body", "Albany Park Body Works", "Rogers Park Collision" },
				Regex.Matches(map, @"pin (.+?) ·").Select(m => m.Groups[1].Value));
			Assert.Contains("pin Lakeview Collision Center · 3150 N Halsted St (#FF62D962)", map);
			Assert.Contains("pin Lincoln Park Auto Body · 2401 N Clybourn Ave (#FFE550E5)", map);
			Assert.Contains("CTS ID · 100102", Do("tap Lincoln Park"));

			// Opened from a customer's details, the map centres on that customer and marks it with
			// the star image instead of a colour.
			var around = Do("tap Map view");
			Assert.Contains("map around 41.926,-87.666, 8 km", around);
			Assert.Contains("pin Lincoln Park Auto Body · 2401 N Clybourn Ave (star_purple_256.png)", around);
		}

		[Fact]
		public void MapLinkWithTheGpsOffStaysOnDetailsWithAnAlert()
		{
			LogIn();
			Search("100101");
			Do("tap Lakeview");
			// With GPS turned off once the details are open, the map link shows a Location alert
			// and the details stay on screen.
			HostPlatform.GpsEnabled = false;

			var screen = Do("tap Map view");

			Assert.Contains("alert: Location", screen);
			Assert.Contains("CTS ID · 100101", screen);
		}

		[Fact]
		public void ClosestShopsOnlineAreNearestFirstAndFilteredByName()
		{
			LogIn();

			var shops = Rows(Do("tap Closest shops"));
			// All five shops come with distances; a name filters the same list, and an empty
			// search brings all five back.
			Assert.Equal(5, shops.Length);
			Assert.Equal("Lincoln Park Auto Body · 3.80MI · 2401 N Clybourn Ave · Chicago, Illinois, 60614", shops[0]);
			Assert.Equal(new[] { "Lincoln Park Auto Body", "Albany Park Body Works", "Rogers Park Collision" }, Rows(Do("type 2 park")).Select(r => r.Split(" · ")[0]));
			Assert.Equal(5, Rows(Do("type 2 ")).Length);
		}

		[Fact]
		public void ClosestShopsShownAgainWithoutAPositionFixAreNotLeftWorking()
		{
			LogIn();
			Do("tap Closest shops");
			Do("tap Lincoln Park");
			// Clears the geolocator's position before going back, so the page shown again has no
			// fix; it must not stay in its working state.
			CrossGeolocator.Current.Position = null;

			Assert.DoesNotContain("(working…)", Do("back"));
		}

		[Fact]
		public void ClosestShopsOfflineAreTheLocalShopsWithinFiveMilesForAUsaUser()
		{
			LogIn();
			GoOffline();
			// Moves the device so that distances are computed locally from this point; every
			// result is within five miles and shown in MI.
			Do("location 41.95 -87.66");

			var shops = Rows(Do("tap Closest shops")).Select(r => string.Join(" · ", r.Split(" · ").Take(2)));

			Assert.Equal(new[] { "Lakeview Collision Center · 0.94MI", "Uptown Paint & Body · 1.20MI", "Lincoln Park Auto Body · 1.70MI",
				"Albany Park Body Works · 2.81MI", "Rogers Park Collision · 4.10MI" }, shops);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void TargetListingGroupsCustomersByEachOfTheirTargets(bool offline)
		{
			LogIn();
			if (offline)
				GoOffline();

			// Each target shows its customer count; rows are sorted before comparing because the
			// test does not fix the listing order.
			Assert.Equal(new[] { "Conversion (2)", "Growth (2)", "Retention (1)" }, Rows(Do("tap My target listing")).OrderBy(r => r));
			Assert.Equal(new[] { "Lakeview Collision Center", "Uptown Paint & Body" }, Rows(Do("tap Growth")).Select(r => r.Split(" · ")[0]).OrderBy(r => r));
			Assert.Equal(new[] { "Uptown Paint & Body" }, Rows(Do("type 2 uptown")).Select(r => r.Split(" · ")[0]));
			Assert.Contains("CTS ID · 100103", Do("tap Uptown"));
		}

		[Fact]
		public void DetailsShowTheServersCustomerInItsSectionsAndGiveDirections()
		{
			LogIn();
			Search("100103");

			var details = Do("tap Uptown");

			Assert.DoesNotContain("(busy)", details);
			// Finds each label's position in the details text; none may be missing (-1), and they
			// must appear in this order.
			var order = new[] { "Collision sales events", "Commercial sales events", "Map view", "Contacts", "Get directions", "CTS ID · 100103", "Customer status · Active",
				"Target status · Approved collision target,Approved commercial target", "entry: Uptown Paint & Body", "Paint lines · Aqua Basecoat, Classic Solid",
				"# Segment", "Fleet refinish: on", "# Actions", "Training: on", "entry: 780000", "Market segments · Insurance repairs, CT - HEAVY DUTY TRUCK :: Heavy trucks",
				"picker: Truck & Trailer", "[Submit] (off)" }.Select(t => details.IndexOf(t)).ToArray();
			Assert.DoesNotContain(-1, order);
			Assert.Equal(order.OrderBy(i => i), order);
			Do("tap Get directions");
			// The directions URI uses the geo: scheme with the customer's coordinates, zoom 17 and
			// its name as the label.
			Assert.Equal("geo:41.9672,-87.658?z=17&q=41.9672,-87.658(Uptown Paint & Body)", HostPlatform.OpenedUri.ToString());
		}

		[Fact]
		public void EditOnlineSavesNameAddressAndMarketSegmentsThatAReloadShows()
		{
			LogIn();
			Search("100101");
			var details = Do("tap Lakeview");
			Do("type " + After(details, "Customer name") + " Lakeview Body Works");
			Do("type " + After(details, "Address") + " 1 N State St");
			// Market segments open on their own page; the toggle's number is read from that page,
			// and back returns to the details.
			Do("toggle " + After(Do("tap Market segments"), "Dealer work"));
			Do("back");

			Assert.Contains("The customer was updated.", Do("tap Submit"));
			Do("tap OK");
			Do("back");
			// Going back and opening the customer again reloads it, so the values shown are the
			// saved ones.
			var reloaded = Do("tap Lakeview");

			Assert.Contains("entry: Lakeview Body Works", reloaded);
			Assert.Contains("entry: 1 N State St", reloaded);
			Assert.Contains("Market segments · Insurance repairs, Dealer work", reloaded);
		}

		[Fact]
		public void EditOnlineOfACustomerWithoutAListedStateIsSaved()
		{
			// Logs in as the second user to reach a customer without a listed state.
			LogIn("10002", "5678");
			Search("Thames");
			Do("type " + After(Do("tap Thames"), "Address") + " 14 Wharf Rd");
			Assert.Contains("The customer was updated.", Do("tap Submit"));
			Do("tap OK");
			Do("back");

			Assert.Contains("entry: 14 Wharf Rd", Do("tap Thames"));
		}

		[Fact]
		public void EditOfflineStoresTechniciansAsAPendingLocalChange()
		{
			LogIn();
			GoOffline();
			Search("100102");
			var details = Do("tap Lincoln");
			Do("type " + After(details, "Number of technicians") + " 12");
			Do("tap Submit");
			Do("tap OK");

			// Offline, the edit goes to the local row with a pending flag only for the changed
			// field; the annual sales flag stays false.
			var local = SQLiteDb.GetConnection().Table<LocalCustomer>().First(c => c.CtsId == 100102);
			Assert.Equal(12, local.NumberOfTechnicians);
			Assert.True(local.NumberOfTechsHasPendingChanges);
			Assert.False(local.AnnualShopSalesHasPendingChanges);
			Do("back");
			Assert.Contains("entry: 12", Do("tap Lincoln"));
		}

		[Fact]
		public void EditOfflineSubmittedBackOnlineIsStoredAsAPendingLocalChange()
		{
			LogIn();
			GoOffline();
			Search("100102");
			Do("type " + After(Do("tap Lincoln"), "Number of technicians") + " 12");
			Do("online");

			// A form filled offline and submitted once online reports success and also leaves the
			// local pending flag set.
			Assert.Contains("The customer was updated.", Do("tap Submit"));
			Assert.True(SQLiteDb.GetConnection().Table<LocalCustomer>().First(c => c.CtsId == 100102).NumberOfTechsHasPendingChanges);
		}

		[Fact]
		public void PickingAHeavyTruckSegmentAddsTheCommercialShopTypeToTheDetailsSectionAndUnpickingRemovesIt()
		{
			LogIn();
			Search("100101");
			Do("tap Lakeview");
			var toggle = "toggle " + After(Do("tap Market segments"), "CT - HEAVY DUTY TRUCK");
			Do(toggle);

			var details = Do("back");
			// The commercial shop type field must appear after paint lines and before the segment
			// section.
			Assert.True(details.IndexOf("Paint lines") < details.IndexOf("Commercial shop type") && details.IndexOf("Commercial shop type") < details.IndexOf("# Segment"));
			Do("tap Market segments");
			Do(toggle);
			details = Do("back");
			Assert.DoesNotContain("Commercial shop type", details);
			Assert.Contains("Paint lines · Aqua Basecoat", details);
		}

		[Fact]
		public void MarketSegmentsPickedOnAnotherCustomerLeaveTheDetailsBelowUnchanged()
		{
			LogIn();
			Search("100101");
			Do("tap Lakeview");
			Do("tap Map view");
			Do("tap Uptown");
			Do("toggle " + After(Do("tap Market segments"), "Dealer work"));
			Do("back");
			Do("back");

			// Uptown was opened from the map over Lakeview's details; its segment changes must
			// leave Lakeview's Submit off.
			Assert.Contains("[Submit] (off)", Do("back"));
		}

		[Fact]
		public void EditWithAnEmptyNameIsRefused()
		{
			LogIn();
			Search("100101");
			Do("type " + After(Do("tap Lakeview"), "Customer name") + " ");

			// A blank name is refused with a message and nothing is saved.
			Assert.Contains("Enter the customer name.", Do("tap Submit"));
		}
	}
}
