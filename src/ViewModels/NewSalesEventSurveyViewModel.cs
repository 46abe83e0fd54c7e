/*
 * Backs the survey page for a sales event. LoadSurveyQuestionsAsync fetches the questions once
 * into Questions. The save command sends those questions with the activity description and
 * customer ID, then leaves the page. IsBusy keeps loading and saving from overlapping, and
 * SubmitButtonText shows a submitting label while a save runs.
 */
using System;
using System.Threading.Tasks;
using MvvmHelpers;
using DravaRo.Client.Models;
using DravaRo.Client.Services;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;
using DravaRo.Client.UI.Localization;

namespace DravaRo.Client.ViewModels
{
	public class NewSalesEventSurveyViewModel : ViewModelBase
	{
		private readonly ISalesEventSurveyService salesEventSurveySvc;
		private bool questionsLoaded;
		private string submitButtonText;

		public ObservableRangeCollection<SalesEventSurveyQuestion> Questions { get; set; } =
		new ObservableRangeCollection<SalesEventSurveyQuestion>();

		public NewSalesEventSurveyViewModel(INavigation navigation, string activityTypeDescription, int customerId) : 
		base(navigation)
		{
			salesEventSurveySvc = DependencyService.Get<ISalesEventSurveyService>();
			ActivityTypeDescription = activityTypeDescription;
			CustomerId = customerId;

			SaveSurveyCommand = new Command(async () => await ExecuteSaveSurveyCommandAsync());
			Title = LocalResourcesManager.Instance.GetString("YesNoSurveyQuestions");
			SubmitButtonText = LocalResourcesManager.Instance.GetString("Submit");
		}

		public string SubmitButtonText
		{
			get { return submitButtonText; }
			set { SetProperty(ref submitButtonText, value); }
		}

		public ICommand SaveSurveyCommand { get; private set; }

		private string ActivityTypeDescription { get; set; }
		private int CustomerId { get; set; }

        public async Task LoadSurveyQuestionsAsync()
		{
			// questionsLoaded is set only on success, so calling this again after a failed load
			// retries it.
			if (questionsLoaded || IsBusy)
			{
				return;
			}

			IsBusy = true;

			try
			{
				var questions = await salesEventSurveySvc.GetSurveyQuestionAsync(AuthToken);
				Questions.AddRange(questions);
				questionsLoaded = true;
			}
			catch (Exception)
			{
				ShowLocalizedMessage("Information", "ErrorWhileSendingRequest");
			}
			finally
			{
				IsBusy = false;
			}
		}

		private async Task ExecuteSaveSurveyCommandAsync()
		{
			if (IsBusy)
			{
				return;
			}

			IsBusy = true;
			SubmitButtonText = LocalResourcesManager.Instance.GetString("Submitting");

			try
			{
                await salesEventSurveySvc.SaveSurveyQuestionsAsync(AuthToken, ActivityTypeDescription, CustomerId, Questions);

                // Runs once, removing the page just below this one before the pop, e.g. stack [A,
                // B, Survey] becomes [A, Survey] and then [A].
                foreach (var page in Enumerable.Range(0, 1))
				{
					Page oldPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
					Navigation.RemovePage(oldPage);
				}

				await Navigation.PopAsync();
			}
			catch (Exception)
			{
				ShowLocalizedMessage("Information", "SalesEventSurveyErrorSaving");
			}
			finally
			{
				IsBusy = false;
				// Restores the label whether or not the save worked.
				SubmitButtonText = LocalResourcesManager.Instance.GetString("Submit");
			}
		}
	}
}
