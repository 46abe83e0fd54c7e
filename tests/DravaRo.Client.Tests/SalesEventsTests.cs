/*
 * Exercises sales events in the running app: the per-customer list, the new-event form online and
 * offline, the yes/no survey, and viewing or editing an event. `OpenEvents` navigates from the
 * main menu to a customer's events link, and `Count` counts occurrences in the screen text.
 * Offline saves are checked in the local SQLite `LocalSalesEvent` table. Failure paths stop the
 * server mid-flow, and some tests change the culture or time zone around a single step and restore
 * it in `finally`.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;
using DravaRo.Client.ViewModels;
using DravaRo.Client.Views.SalesEvents;
using DravaRo.Host;
using Xamarin.Forms;
using Xunit;

namespace DravaRo.Client.Tests
{
	/// <summary>Jobs 20-23: a customer's sales events, a new event, the yes/no survey, and viewing or editing an event.</summary>
	public class SalesEventsTests : AppTest
	{
		/// <summary>From the main menu: the customer found by its id, then its sales events link.</summary>
		static string OpenEvents(string customerId, string link = "Collision sales events")
		{
			// Searches for the customer by id and opens the given link. The default link is the
			// collision one, and the UK test passes the commercial link.
			Do("tap Customer name or CTS ID");
			Do("type 2 " + customerId);
			Do("tap 3");
			return Do("tap " + link);
		}

		/// <summary>
		/// The text split on each match gives one more part than there are matches, so "a x b x"
		/// split on "x" gives three parts and a count of two.
		/// </summary>
		static int Count(string screen, string text) => screen.Split(text).Length - 1;

		[Fact]
		public void ListShowsTheCollisionEventsOfTheCustomerOrNoData()
		{
			LogIn();

			var list = OpenEvents("100103");
			// Two backs return to the customer search, so the second id is typed there without
			// tapping the search row again.
			Do("back");
			Do("back");
			Do("type 2 100104");
			Do("tap 3");
			var empty = Do("tap Collision sales events");

			// Customer 100103 lists the color training but not the fleet visit, and 100104 has no
			// events.
			Assert.Contains("› Visit/Color training · Trained two painters.", list);
			Assert.DoesNotContain("Fleet visit", list);
			Assert.Contains("No data available.", empty);
		}

		[Fact]
		public void OfflineListShowsTheStoredEventsOnceEach()
		{
			LogIn();
			GoOffline();
			OpenEvents("100103");
			// Opening the form and going back reloads the list; the count of one catches the
			// stored event being shown twice.
			Do("tap add.png");

			var list = Do("back");

			Assert.Equal(1, Count(list, "Visit/Color training"));
			Assert.Contains("Trained two painters. · Status · Closed · Sent to Outlook · No · Jobber present · Yes", list);
		}

		[Fact]
		public void NewEventSavedOnlineWithItsAssigneesIsInTheListItStartedFrom()
		{
			LogIn();
			OpenEvents("100101");
			Do("tap add.png");
			Do("tap Visit");
			Do("tap Sales call");
			// The assignee picker is opened twice, and the second visit toggles the same entry
			// again plus another. The details must show only the final choice: Alex Chen and not
			// Maria Lopez.
			Do("tap Assignees");
			Do("toggle 2");
			Do("back");
			Do("tap Assignees");
			Do("toggle 2");
			Do("toggle 4");
			Do("back");
			Do("type 18 Bring the new clearcoat");

			// Submit returns to the list the form was opened from, which shows the new event.
			var list = Do("tap Submit");
			var details = Do("tap Bring the new clearcoat");

			Assert.Contains("== Sales events ==", list);
			Assert.Contains("› Visit/Sales call · Bring the new clearcoat", list);
			Assert.Contains("Assignees · Alex Chen", details);
			Assert.DoesNotContain("Maria Lopez", details);
		}

		[Fact]
		public void NewEventSavedOfflineIsStoredForTheUpload()
		{
			LogIn();
			GoOffline();
			OpenEvents("100101");
			Do("tap add.png");
			Do("tap Visit");
			Do("tap Sales call");
			Do("pick 13 Maria Lopez");
			Do("type 19 Visited offline");

			var list = Do("tap Submit");

			Assert.Contains("== Sales events ==", list);
			// Offline, the event is only stored locally and not yet synced. It carries the
			// customer, the subtype, the comment, the assignee's email from the picker and segment
			// 1.
			var saved = Assert.Single(SQLiteDb.GetConnection().Table<LocalSalesEvent>().ToList());
			Assert.Equal((100101, 11, "Visited offline", "maria.lopez@drarebex.example", 1, false),
				(saved.CustomerId, saved.ActivitySubTypeId, saved.Comments, saved.ExchangeAppointmentAssignee, saved.SelectedSegment, saved.IsSynced));
		}

		[Fact]
		public void SurveySavesAnEventForEachQuestionAndReturnsToTheList()
		{
			LogIn();
			OpenEvents("100101");
			Do("tap add.png");
			Do("tap Yes/No survey");
			// Each survey question becomes its own event. Unchanged answers are saved as Yes, and
			// the toggled one is saved as No with its comment appended.
			Do("toggle 5");
			Do("type 6 Old scales");

			var list = Do("tap Submit");

			Assert.Contains("== Sales events ==", list);
			Assert.Contains("› Yes/No survey/Does the shop use a waterborne system? · Yes ·", list);
			Assert.Contains("› Yes/No survey/Is the mixing room up to date? · No - Old scales ·", list);
			Assert.Contains("› Yes/No survey/Would the painters attend a training? · Yes ·", list);
		}

		[Fact]
		public void EditedEventIsSavedWithTheCommentFromItsEditorAndItsNewDates()
		{
			LogIn();
			OpenEvents("100101");
			Do("tap Marketing/Promotion");
			// The comment is edited in a separate editor and kept when OK closes it.
			Do("tap Comments");
			Do("type 1 Promotion moved to July");
			Do("tap OK");
			Do("type 12 2027-07-02");
			Do("type 16 2027-07-02");

			var list = Do("tap Submit");
			var details = Do("tap Promotion moved to July");

			Assert.Contains("› Marketing/Promotion · Promotion moved to July · Status · Open", list);
			// Both edited dates are 2027-07-02, so the details show that date twice.
			Assert.Equal(2, Count(details, "date: 2027-07-02"));
		}

		[Fact]
		public void UkAndIrelandEventsCarryTravelTimeOnSiteAndShiftPattern()
		{
			// User 10002 sees commercial events whose forms carry travel time, time on site and a
			// shift pattern. The existing event shows 01:15 and Days, and the new one is saved
			// with 01:30, 03:00 and Nights.
			LogIn("10002", "5678");
			OpenEvents("100501", "Commercial sales events");
			var existing = Do("tap Fleet visit/Fleet review");
			Do("back");
			Do("tap add.png");
			Do("tap Fleet visit");
			Do("tap Fleet review");
			Do("type 13 01:30");
			Do("type 15 03:00");
			Do("pick 17 Nights");
			Do("type 24 Night shift check");
			Do("tap Submit");

			var added = Do("tap Night shift check");

			Assert.Contains("entry: 01:15 (off)", existing);
			Assert.Contains("picker: Days (off)", existing);
			Assert.Contains("entry: 01:30 (off)", added);
			Assert.Contains("entry: 03:00 (off)", added);
			Assert.Contains("picker: Nights (off)", added);
		}

		[Fact]
		public void NewEventMadeInTheLastHourOfTheDayEndsAtMidnightAndCanBeSaved()
		{
			LogIn();
			OpenEvents("100101");
			Do("tap add.png");
			Do("tap Visit");
			// A whole-hour zone where it is now 23:xx (Etc/GMT+N lies N hours behind UTC).
			var (zone, offset) = (Environment.GetEnvironmentVariable("TZ"), 23 - DateTime.UtcNow.Hour);
			// Offsets above 14 wrap to a negative value, so the result stays between -9 and 14.
			offset -= offset > 14 ? 24 : 0;
			Environment.SetEnvironmentVariable("TZ", offset > 0 ? "Etc/GMT-" + offset : "Etc/GMT+" + -offset);
			// Clearing the cache makes `TimeZoneInfo.Local` read the new TZ value.
			TimeZoneInfo.ClearCachedData();
			try
			{
				// Only the tap that fills in the default times runs in the shifted zone; `finally`
				// restores TZ even if the tap throws.
				Do("tap Sales call");
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}

			// The event ending at midnight is accepted and the list appears.
			Assert.Contains("== Sales events ==", Do("tap Submit"));
		}

		[Fact]
		public void ReturnToTheNewEventFormOfflineShowsOnlyTheAssigneePicker()
		{
			LogIn();
			OpenEvents("100101");
			Do("tap add.png");
			Do("tap Visit");
			Do("tap Sales call");
			Do("offline");
			// After going offline, returning from the assignees page must redraw a single picker
			// with no "None selected" text.
			Do("tap Assignees");

			var form = Do("back");

			Assert.Equal(1, Count(form, "picker:"));
			Assert.DoesNotContain("None selected", form);
		}

		[Fact]
		public async Task ListReloadThatFailsAfterAnEventIsAddedIsReportedAndLeavesTheListFree()
		{
			LogIn();
			OpenEvents("100101");
			Do("tap add.png");
			Do("tap Visit");
			Do("tap Sales call");
			// Both view models are taken while the server still runs, the form from the top page
			// and the list from the navigation stack.
			var form = (NewSalesEventViewModel)HostPlatform.TopPage.BindingContext;
			var list = (SalesEventsViewModel)HostPlatform.TopPage.Navigation.NavigationStack.OfType<SalesEventsPage>().Single().BindingContext;
			await Server.StopAsync();

			// What the form sends once its event is saved; the list's reload then finds no server.
			HostPlatform.Run(() => MessagingCenter.Send(form, "SalesEventAdded", form.NewSalesEvent));

			// The failed reload shows its message, and the list's busy flag is cleared afterwards.
			Assert.Contains("The sales events could not be loaded.", Do("show"));
			Assert.False(list.IsBusy);
		}

		[Fact]
		public async Task SurveyThatCannotLoadItsQuestionsSaysItAndStopsWorking()
		{
			LogIn();
			OpenEvents("100101");
			Do("tap add.png");
			// The server stops after the form opens, so the survey's question load fails and no
			// "working" text is left.
			await Server.StopAsync();

			var survey = Do("tap Yes/No survey");

			Assert.Contains("There was an error while sending the request.", survey);
			Assert.DoesNotContain("working", survey);
		}

		[Fact]
		public async Task EventDetailsThatCannotBeLoadedSayItOnceAndStopWorking()
		{
			LogIn();
			OpenEvents("100101");
			await Server.StopAsync();

			// Only the events message appears; the assignee load does not add a second message.
			var details = Do("tap Marketing/Promotion");

			Assert.Contains("The sales events could not be loaded.", details);
			Assert.DoesNotContain("The assignees could not be loaded.", details);
			Assert.DoesNotContain("working", details);
		}

		[Fact]
		public void EventDatesAreReadAndSavedAsGregorianDatesInAThaiCalendarCulture()
		{
			LogIn();
			OpenEvents("100101");
			// The Thai culture uses the Thai Buddhist calendar by default, so the dates must still
			// be read and written as Gregorian 2027.
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("th-TH");
			try
			{
				Do("tap Marketing/Promotion");
				Do("type 16 2027-07-02");
				Do("tap Submit");
				Do("tap add.png");
				Do("tap Visit");
				Do("tap Sales call");
				Do("type 18 Added in Thai");
				Do("tap Submit");
			}
			finally
			{
				// Setting null returns new threads to the system culture.
				CultureInfo.DefaultThreadCurrentCulture = null;
			}

			var details = Do("tap Marketing/Promotion");
			Do("back");
			var added = Do("tap Added in Thai");

			// The event keeps its start date 2027-06-02 with the edited end date, and the new
			// event starts today in invariant formatting.
			Assert.Contains("date: 2027-06-02", details);
			Assert.Contains("date: 2027-07-02", details);
			Assert.Contains("Start date · " + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), added);
		}

		[Fact]
		public void EditedDatesSurviveTheCommentEditorAndAllAssigneesCanBeCleared()
		{
			LogIn();
			OpenEvents("100101");
			Do("tap Marketing/Promotion");
			// The date is changed before the comment editor opens, and it must survive the return
			// from that editor.
			Do("type 16 2027-06-03");
			Do("tap Comments");
			Do("type 1 Promotion runs two days");
			Do("tap OK");
			Do("tap Assignees");
			// Toggling off the only assignee leaves none, and the form shows "None selected" both
			// before and after saving.
			Do("toggle 4");
			var cleared = Do("back");

			Do("tap Submit");
			var details = Do("tap Promotion runs two days");

			Assert.Contains("Assignees · None selected", cleared);
			Assert.Contains("Assignees · None selected", details);
			Assert.Contains("date: 2027-06-03", details);
		}

		[Fact]
		public void DetailsStillShowAfterTheDeviceGoesOfflineAndTheCommentEditorCloses()
		{
			LogIn();
			OpenEvents("100101");
			Do("tap Marketing/Promotion");
			Do("offline");
			// The device goes offline while the details are open, and closing the comment editor
			// must redraw the details.
			Do("tap Comments");

			Assert.Contains("Comments · Spring clearcoat promotion.", Do("tap OK"));
		}

		/// <summary>
		/// The first three rows lead to an event that does not end after it starts: equal times, an
		/// end date before the start, or an earlier end time. The last row types a comment over 200
		/// characters.
		/// </summary>
		[Theory]
		[InlineData("The event must", "tap add.png", "tap Visit", "tap Sales call", "type 5 2030-01-07", "type 7 10:00", "type 11 10:00")]
		[InlineData("The event must", "tap Marketing/Promotion", "type 16 2027-06-01")]
		[InlineData("The event must", "tap Marketing/Promotion", "type 18 09:00")]
		[InlineData("Comments can't be longer than 200 characters.", "tap Marketing/Promotion", "tap Comments", "type 1 " +
			"xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx", "tap OK")]
		public void FormsRefuseAnEventThatDoesNotEndAfterItStartsOrHasTooLongAComment(string message, params string[] commands)
		{
			LogIn();
			OpenEvents("100101");
			foreach (var command in commands)
				Do(command);

			var refused = Do("tap Submit");

			Assert.Contains(message, refused);
			// OK dismisses the refusal and the form stays open instead of returning to the list.
			Assert.DoesNotContain("== Sales events ==", Do("tap OK"));
		}
	}
}
