/*
 * Drives one customer's contact pages with the screen commands of AppTest and checks each result
 * in up to three places: the screen text, the server read through the app's own
 * ICustomerContactsService, and the local SQLite contact table. Every test logs in first, because
 * the service call needs Settings.Current.AccessToken and the navigation starts on the page shown
 * after login. Some tests keep a page they have left in a local and end with GC.KeepAlive. The
 * page then stays alive and subscribed while another contact is saved, and the test checks that
 * the save changes only the pages it belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DravaRo.Client.Helpers;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;
using DravaRo.Client.Services;
using DravaRo.Client.ViewModels;
using DravaRo.Host;
using Xamarin.Forms;
using Xunit;

namespace DravaRo.Client.Tests
{
	/// <summary>Jobs 17-19: a customer's contacts, from the customer details "Contacts" link.</summary>
	public class ContactsTests : AppTest
	{
		/// <summary>
		/// CustomerId used by both the server and the local lookups; it must be the customer that
		/// OpenContacts opens by typing Lakeview, or the assertions read another customer's
		/// contacts.
		/// </summary>
		const int Lakeview = 100101;

		/// <summary>
		/// Starts on the page shown after login, types into the search box (control 2), taps the
		/// Lakeview row and then its Contacts link, and returns the contacts list screen.
		/// </summary>
		static string OpenContacts()
		{
			Do("tap Customer name");
			Do("type 2 Lakeview");
			Do("tap Lakeview");
			return Do("tap Contacts");
		}

		/// <summary>
		/// Reads the contacts straight from the server, not from the screen, so any change it shows
		/// was saved there; it needs a prior LogIn for the token.
		/// </summary>
		static Task<IEnumerable<CustomerContact>> ServerContactsAsync() =>
			DependencyService.Get<ICustomerContactsService>().GetCustomerContactsAsync(Settings.Current.AccessToken, Lakeview);

		/// <summary>
		/// Rows appear here after the first sync with offline support on, or after a contact is
		/// saved offline.
		/// </summary>
		static Task<List<LocalCustomerContact>> LocalContactsAsync() =>
			SQLiteDb.GetAsyncConnection().Table<LocalCustomerContact>().Where(x => x.CustomerId == Lakeview).ToListAsync();

		[Fact]
		public void ContactsListShowsTheCustomersContacts()
		{
			LogIn();

			var screen = OpenContacts();

			Assert.Contains("› Maya Patel", screen);
			Assert.Contains("› Luis Ortega", screen);
			Assert.DoesNotContain("Grace Kim", screen);
		}

		[Fact]
		public void ViewContactCallsThePhoneAndWritesTheEmail()
		{
			LogIn();
			OpenContacts();

			// Online, the contact view has an Edit toolbar item; the offline test checks that it
			// is absent there.
			Assert.Contains("toolbar [Edit]", Do("tap Maya Patel"));
			Do("tap Business phone");
			// HostPlatform records the last URI the app asked the device to open: tel: for the
			// phone, mailto: for the email.
			Assert.Equal("tel:(773)555-0141", HostPlatform.OpenedUri.ToString());
			Do("tap Email");
			Assert.Equal("mailto:maya@lakeviewcollision.example", HostPlatform.OpenedUri.ToString());
		}

		[Fact]
		public async Task EditedContactIsSavedAndShownInTheViewAndTheList()
		{
			LogIn();
			OpenContacts();
			Do("tap Luis Ortega");
			Do("tap Edit");

			// Control 5 on the contact form is the last name; the add tests also type the first
			// name into 3 and the last name into 5.
			Do("type 5 Ortiz");
			var view = Do("tap Submit");
			var list = Do("back");

			Assert.Contains("== Luis Ortiz ==", view);
			Assert.Contains("› Luis Ortiz", list);
			// Checked by id, so the existing contact was changed and no second one was added.
			Assert.Contains(await ServerContactsAsync(), c => c.ContactId == 5006 && c.LastName == "Ortiz");
		}

		[Fact]
		public void SavedChangeReachesOnlyTheEditedContactAndItsCustomersList()
		{
			LogIn();
			OpenContacts();
			// Pages left but not yet collected stay subscribed to saved changes.
			var lakeviewList = HostPlatform.TopPage;
			Do("tap Maya Patel");
			var mayaView = HostPlatform.TopPage;
			Do("back");
			Do("back");
			Do("back");
			Do("type 2 Lincoln");
			Do("tap Lincoln");
			Do("tap Contacts");
			Do("tap Grace Kim");
			Do("tap Edit");
			Do("type 5 Kimm");

			var view = Do("tap Submit");

			Assert.Contains("== Grace Kimm ==", view);
			// Maya's view, kept from before, must still show her own name after Grace's contact is
			// saved.
			Assert.Equal("Maya Patel", ((ViewCustomerContactViewModel)mayaView.BindingContext).Contact.FullName);
			GC.KeepAlive(lakeviewList);
		}

		[Fact]
		public void EditSavedOnlineAfterAListLoadedOfflineWasLeftIsShown()
		{
			LogIn();
			GoOffline();
			OpenContacts();
			// Left but not yet collected, this list of local ids stays subscribed.
			var offlineList = HostPlatform.TopPage;
			Do("back");
			Do("back");
			Do("online");
			Do("type 2 Lakeview");
			Do("tap Lakeview");
			Do("tap Contacts");
			Do("tap Luis Ortega");
			Do("tap Edit");
			Do("type 5 Ortiz");

			// The online save must still show while the list left offline, which holds local ids,
			// receives the same saved change.
			Assert.Contains("== Luis Ortiz ==", Do("tap Submit"));
			GC.KeepAlive(offlineList);
		}

		[Fact]
		public void ListLeftIsNotReloadedWhenAnotherCustomersContactIsAdded()
		{
			LogIn();
			OpenContacts();
			// Keeps the list's view model and its first item, so the test can later tell whether
			// the list was rebuilt.
			var lakeviewList = (CustomerContactsViewModel)HostPlatform.TopPage.BindingContext;
			var maya = lakeviewList.Contacts[0];
			Do("back");
			Do("back");
			Do("type 2 Lincoln");
			Do("tap Lincoln");
			Do("tap Contacts");
			Do("tap add.png");
			Do("type 3 Ann");
			Do("type 5 Lee");

			Assert.Contains("› Ann Lee", Do("tap Submit"));
			// Same reference, not just equal values: a reload would have put new item objects in
			// the list even with unchanged data.
			Assert.Same(maya, lakeviewList.Contacts[0]);
		}

		[Fact]
		public async Task ContactAddedOnlineIsSavedAndListed()
		{
			LogIn();
			OpenContacts();
			Do("tap add.png");
			Do("type 3 Ann");
			Do("type 5 Lee");
			Do("type 9 ann@lee.example");

			var list = Do("tap Submit");

			Assert.Contains("› Ann Lee", list);
			Assert.Contains(await ServerContactsAsync(), c => c.FullName == "Ann Lee" && c.Email == "ann@lee.example");
		}

		[Fact]
		public async Task ContactAddedOfflineIsPendingUntilTheNextSyncUploadsIt()
		{
			LogIn();
			Do("menu");
			// Taps the offline support switch by its text, not by the number that GoOffline reads
			// from the menu.
			Do("tap switch");
			Do("back");
			Do("offline");
			Assert.Contains("› Maya Patel", OpenContacts());
			// Offline, the contact view offers no Edit.
			Assert.DoesNotContain("[Edit]", Do("tap Maya Patel"));
			Do("back");

			Do("tap add.png");
			Do("type 3 Ann");
			Do("type 5 Lee");
			Assert.Contains("› Ann Lee", Do("tap Submit"));
			// An offline add goes only to the local table, with ContactId 0 and HasToBeSync set;
			// the server does not have it yet.
			Assert.Contains(await LocalContactsAsync(), c => c.FirstName == "Ann" && c.HasToBeSync && c.ContactId == 0);
			Assert.DoesNotContain(await ServerContactsAsync(), c => c.FirstName == "Ann");

			// Two hours later the device is back online: the sync is due again.
			HostPlatform.Run(() => ((GlobalMenuViewModel)((FlyoutPage)Application.Current.MainPage).Flyout.BindingContext).LastSyncLocalTime = DateTime.Now.AddHours(-3));
			Do("online");

			// After the sync there is exactly one Ann Lee on the server, and the local row has
			// taken the server's id and lost its pending flag.
			var uploaded = Assert.Single(await ServerContactsAsync(), c => c.FirstName == "Ann" && c.LastName == "Lee");
			var local = Assert.Single(await LocalContactsAsync(), c => c.FirstName == "Ann");
			Assert.Equal(uploaded.ContactId, local.ContactId);
			Assert.False(local.HasToBeSync);
		}

		[Theory]
		[InlineData("", "Lee", "First name is required")]
		[InlineData("Ann", "", "Last name is required")]
		public async Task SaveRefusesAMissingName(string first, string last, string message)
		{
			LogIn();
			OpenContacts();
			Do("tap add.png");
			Do("type 3 " + first);
			Do("type 5 " + last);

			var screen = Do("tap Submit");

			Assert.Contains("== New contact ==", screen);
			Assert.Contains(message, screen);
			// The server still has the customer's two contacts, so a refused save sent nothing.
			Assert.Equal(2, (await ServerContactsAsync()).Count());
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public async Task SaveThatCannotReachTheServerKeepsTheForm(bool offlineWithoutOfflineSupport)
		{
			LogIn();
			OpenContacts();
			Do("tap add.png");
			Do("type 3 Ann");
			Do("type 5 Lee");
			// Two ways to fail: the device offline with offline support never turned on, or online
			// with the server stopped.
			if (offlineWithoutOfflineSupport)
				Do("offline");
			else
				await Server.StopAsync();

			var screen = Do("tap Submit");

			Assert.Contains("== New contact ==", screen);
			Assert.Contains("The contact could not be saved.", screen);
		}
	}
}
