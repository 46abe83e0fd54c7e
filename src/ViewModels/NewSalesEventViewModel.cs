/*
 * Collects the details of a new sales event for a customer. It saves the event through
 * ISalesEventCreationService when Settings.IsConnected is true, or otherwise as an unsynced row in
 * the local SQLite database. Assignees are loaded once, from the service when online or, offline,
 * from local tables joined by customer. For UK or Ireland events, a shift pattern is picked from a
 * fixed list and its ID is copied into the event before saving. After a save the class broadcasts
 * "SalesEventAdded", removes the two pages below itself and pops, taking the user three pages
 * back.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using DravaRo.Client.Models;
using DravaRo.Client.Services;
using System.Threading.Tasks;
using System;
using System.Windows.Input;
using MvvmHelpers;
using DravaRo.Client.UI.Localization;
using System.Linq;
using DravaRo.Client.Persistance;
using DravaRo.Client.Models.Local;
using DravaRo.Client.UI;
using DravaRo.Client.Helpers;
using SQLite;

namespace DravaRo.Client.ViewModels
{
	public class NewSalesEventViewModel : ViewModelBase
	{
		private readonly ISalesEventCreationService salesEventCreationSvc;
		/// <summary>
		/// The order of this list sets the picker positions: AvailableShiftPatterns is built from
		/// it in the same order, and SelectedShiftPatternIndex indexes back into it.
		/// </summary>
		private List<SalesEventShiftPattern> shiftPatterns = new List<SalesEventShiftPattern>()
		{
			new SalesEventShiftPattern(1, "Days"),
			new SalesEventShiftPattern(2, "Earlies"),
			new SalesEventShiftPattern(3, "Lates"),
			new SalesEventShiftPattern(4, "Nights")
		};

		private bool assignessLoaded;
		/// <summary>
		/// -1 means nothing is picked; the offline save then leaves the assignee email unset.
		/// </summary>
		private int selectedAssigneeIndex = -1;
		private string submitButtonText;
		private int selectedShiftPatternIndex = -1;
		/// <summary>
		/// Starts true to mirror isSaving starting false.
		/// </summary>
		private bool isNotSaving = true;

		private bool isSaving;

		public List<SalesEventAssignee> AvailableAssignees = new List<SalesEventAssignee>();
		public ObservableRangeCollection<string> Assignees { get; set; } = new ObservableRangeCollection<string>();
		public ObservableRangeCollection<int> SelectedAssignees = new ObservableRangeCollection<int>();
		public ObservableRangeCollection<string> AvailableShiftPatterns { get; set; } = new ObservableRangeCollection<string>();

		public ObservableRangeCollection<SwitchItem> AssigneesSwitches { get; set; } = new ObservableRangeCollection<SwitchItem>();

		public NewSalesEventViewModel(INavigation navigation, Customer customer, SalesEventForAdding salesEvent) : 
		base(navigation)
		{
			salesEventCreationSvc = DependencyService.Get<ISalesEventCreationService>();
			SaveSalesEventCommand = new Command(async () => await ExecuteSaveSalesEventCommandAsync());

			NewSalesEvent = salesEvent;
			Customer = customer;

			Title = salesEvent.ActivitySubTypeDescription;
			SubmitButtonText = LocalResourcesManager.Instance.GetString("Submit");

			if (salesEvent.IsUkOrIreland)
			{
				// Resource keys are "ShiftPattern" plus the name, e.g. "ShiftPatternDays"; index 0
				// preselects Days.
				AvailableShiftPatterns.AddRange(this.shiftPatterns.Select(x => LocalResourcesManager.Instance.GetString("ShiftPattern" + x.Name)));
				SelectedShiftPatternIndex = 0;
			}

			IsBusy = false;
		}

		public int SelectedAssigneeIndex
		{
			get { return selectedAssigneeIndex; }
			set { SetProperty(ref selectedAssigneeIndex, value); }
		}

		public Customer Customer { get; set; }

		public int SelectedShiftPatternIndex
		{
			get { return selectedShiftPatternIndex; }
			set { SetProperty(ref selectedShiftPatternIndex, value); }
		}

		public SalesEventForAdding NewSalesEvent { get; set; }

		public string SubmitButtonText
		{
			get { return submitButtonText; }
			set { SetProperty(ref submitButtonText, value); }
		}

		public ICommand SaveSalesEventCommand { get; private set; }

		public async Task LoadAssigneesAsync()
		{
			// assignessLoaded is set in finally, so a failed load is not retried on a later call
			// either.
			if (assignessLoaded || IsBusy)
			{
				return;
			}

			IsBusy = true;

			try
			{
				if (Settings.IsConnected)
				{
                    AvailableAssignees = (await salesEventCreationSvc.GetSalesEventAssigneesAsync(AuthToken, Customer.ID)).ToList();
				}
				else
				{
					// The offline branch also lists each FullName in Assignees in the same order
					// as AvailableAssignees, so a picker position and SelectedAssigneeIndex point
					// at the same assignee.
					AvailableAssignees = await LoadSalesEventsAssigneesOfflineAsync();
                    foreach(SalesEventAssignee assignee in AvailableAssignees)
                    {
                        Assignees.Add(assignee.FullName);
                    }
				}
			}
			catch (Exception)
			{
				ShowLocalizedMessage("Information", "ErrorLoadingAssignees");
			}
			finally
			{
				assignessLoaded = true;
				IsBusy = false;
			}
		}

		public bool IsSaving
		{
			get { return isSaving; }
			set
			{
				// SetProperty returns true only when the value changes, which ends the
				// back-and-forth between the two setters. Setting IsSaving to true flips
				// IsNotSaving to false; that setter writes true back to IsSaving, finds no change
				// and stops.
				if (SetProperty(ref isSaving, value))
				{
					IsNotSaving = !isSaving;
				} 
			}
		}

		public bool IsNotSaving
		{
			get { return isNotSaving; }
			set
			{
				if (SetProperty(ref isNotSaving, value))
				{
					IsSaving = !isNotSaving ;
				}
			}
		}

		public ObservableRangeCollection<SalesEventAssignee> SelectedAsignees { get; set; }

		private async Task ExecuteSaveSalesEventCommandAsync()
		{
			// Validation runs before the saving check, so an invalid event shows its error even
			// while a save is in progress.
			if (!SalesEventIsValid())
			{
				return;
			}
			if (IsSaving)
			{
				return;
			}

			SubmitButtonText = LocalResourcesManager.Instance.GetString("Submitting");
			IsSaving = true;

			if (NewSalesEvent.IsUkOrIreland)
			{
				// E.g. index 2 gives Lates, with ID 3. For these events the constructor sets the
				// index to 0 unless the picker changes it.
				NewSalesEvent.ShiftPattern = shiftPatterns[SelectedShiftPatternIndex].Id;
			}

			try
			{
				if (Settings.IsConnected)
				{
                    await salesEventCreationSvc.CreateSalesEventAsync(AuthToken, NewSalesEvent);
				}
				else
				{
					await SaveSalesEventOfflineAsync(AvailableAssignees);
				}

				MessagingCenter.Send(this, "SalesEventAdded", NewSalesEvent);

				// Removes the two pages below this one, then pops: stack [A, B, C, New] becomes
				// [A, B, New], then [A, New], then [A].
				foreach (var page in Enumerable.Range(0, 2))
				{
					Page oldPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
					Navigation.RemovePage(oldPage);
				}

				await Navigation.PopAsync();
            }
            catch (Exception)
			{
				// A failure in saving or in navigation shows this one message, and the form stays
				// open.
				ShowLocalizedMessage("Information", "NewSalesEventErrorSaving");
			}
			finally
			{
				SubmitButtonText = LocalResourcesManager.Instance.GetString("Submit");
				IsSaving = false;
            }
		}

		private bool SalesEventIsValid()
		{
			// An end time equal to or before the start is rejected. Closed events get the
			// negative-duration message and all others the zero-duration one.
			if (NewSalesEvent.EventEndDateTime <= NewSalesEvent.EventStartDateTime)
			{
				string message = NewSalesEvent.EventStatus == SalesEventForAdding.Status.Closed ? "NegativeDurationError" : "ZeroDurationError";
				ShowLocalizedMessage("Information", message);
				return false;
			}

			return true;
		}

		private async Task SaveSalesEventOfflineAsync(IReadOnlyList<SalesEventAssignee> availableAssignees)
		{
			// The assignee email is filled only when the list is non-empty and a position is
			// selected.
			if (availableAssignees.Any() && SelectedAssigneeIndex >= 0)
			{
				NewSalesEvent.ExchangeAppointmentAssignee = availableAssignees[SelectedAssigneeIndex].Email;
			}

			// One timestamp serves as both created and updated time. SyncedAtUtc of
			// DateTime.MinValue and IsSynced false mark the row as not yet synced.
			DateTime now = DateTime.UtcNow;

			LocalSalesEvent newSalesEvent = new LocalSalesEvent
			{
				ActivityTypeId = NewSalesEvent.ActivityTypeId,
				ActivitySubTypeId = NewSalesEvent.ActivitySubTypeId,
				ActivitySubTypeDescription = NewSalesEvent.ActivitySubTypeDescription,
				ActivityTypeDescription = NewSalesEvent.ActivityTypeDescription,
				CustomerId = NewSalesEvent.CustomerId,
				EventStartDate = NewSalesEvent.EventStartDate,
				EventStartTime = NewSalesEvent.EventStartTime,
				EventEndDate = NewSalesEvent.EventEndDate,
				EventEndTime = NewSalesEvent.EventEndTime,
				FullDayEvent = NewSalesEvent.ExchangeAppointmentFullDayFlag,
				ExchangeAppointmentAddToOutlookFlag = NewSalesEvent.ExchangeAppointmentAddToOutlookFlag,
				ExchangeAppointmentAssignee = NewSalesEvent.ExchangeAppointmentAssignee,
				Comments = NewSalesEvent.Comments,
				JobberPresent = NewSalesEvent.JobberPresent,
				IsUkOrIreland = NewSalesEvent.IsUkOrIreland,
				CreatedAtUtc = now,
				UpdatedAtUtc = now,
				SyncedAtUtc = DateTime.MinValue,
				IsSynced = false,
                SelectedSegment = App.SelectedSegment,
                SelectedSegmentItemId = DravaRo.Client.Helpers.Settings.Current.SelectedSegmentItemId
            };

			// Travel time, time on site and shift pattern are stored only for UK or Ireland
			// events.
			if (NewSalesEvent.IsUkOrIreland)
			{
				newSalesEvent.TravelTime = NewSalesEvent.TravelTime;
				newSalesEvent.TimeOnsite = NewSalesEvent.TimeOnsite;
				newSalesEvent.ShiftPattern = NewSalesEvent.ShiftPattern;
			}

			SQLiteAsyncConnection cnn = SQLiteDb.GetAsyncConnection();
			await cnn.InsertAsync(newSalesEvent);
        }

        /// <summary>
        /// Builds the offline assignee list. The row whose Email equals the fixed "-1|-1" value
        /// comes first when present, followed by the assignees linked to this customer through
        /// LocalCustomerSalesEventAssignee.
        /// </summary>
        private async Task<List<SalesEventAssignee>> LoadSalesEventsAssigneesOfflineAsync()
        {
            SQLiteAsyncConnection cnn = SQLiteDb.GetAsyncConnection();
            List<SalesEventAssignee> assigneesToReturn = new List<SalesEventAssignee>();

            LocalSalesEventAssignee currentUserAssignee = await cnn.Table<LocalSalesEventAssignee>()
                                                                   .Where(x => x.Email == "-1|-1")
                                                                   .FirstOrDefaultAsync();
            if (currentUserAssignee != null)
            {
                assigneesToReturn.Add(new SalesEventAssignee
                {
                    Email = currentUserAssignee.Email,
                    FullName = currentUserAssignee.FullName
                });
            }

            // The ? placeholder is bound to Customer.ID by QueryAsync.
            const string query = "SELECT LocalSalesEventAssignee.* FROM LocalSalesEventAssignee " +
                "INNER JOIN LocalCustomerSalesEventAssignee " +
                "ON LocalSalesEventAssignee.Email = LocalCustomerSalesEventAssignee.AssigneeEmail " +
                "WHERE LocalCustomerSalesEventAssignee.CustomerId = ?";

            List<LocalSalesEventAssignee> localAssignees = new List<LocalSalesEventAssignee>();

            // A query failure is swallowed and leaves localAssignees empty, so the result then
            // holds at most the first entry.
            try
            {
                localAssignees = await cnn.QueryAsync<LocalSalesEventAssignee>(query, Customer.ID);
            }
            catch (Exception) { }

            if (localAssignees != null && localAssignees.Any())
            {
                var assignees = localAssignees.Select(x => new SalesEventAssignee
                {
                    Email = x.Email,
                    FullName = x.FullName,
                    UserID = x.UserID
                });

                assigneesToReturn.AddRange(assignees);
            }

            return assigneesToReturn;
        }
    }
}
