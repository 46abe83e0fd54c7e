/*
 * Fetches the survey questions for sales event subtypes and saves the answers as sales events.
 * Each answered question becomes one SalesEventForAdding. All of them are then posted in parallel
 * through the inherited ExecuteSaveSalesEventAsync.
 */
using DravaRo.Client.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;

namespace DravaRo.Client.Services
{
    public class SalesEventSurveyService : SalesEventsCreator, ISalesEventSurveyService
    {
        public async Task<IEnumerable<SalesEventSurveyQuestion>> GetSurveyQuestionAsync(string authToken)
        {
            var endpointUrl = $"{ApiEndpoint}/API/SalesEvent/GetSalesEventSubTypeSurvey";

            var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri(endpointUrl));

            return await SendAuthenticatedRequestAsync(request, authToken, Enumerable.Empty<SalesEventSurveyQuestion>());
        }

        /// <summary>
        /// The caller supplies the question type, and the question text becomes the subtype
        /// description. Comments start as "Yes" or "No" from IsSelected, so a selected question
        /// with the comment "late" is saved as "Yes - late".
        /// </summary>
        public async Task SaveSurveyQuestionsAsync(string authToken, string activityTypeDescription, int customerId, IEnumerable<SalesEventSurveyQuestion> questions)
        {
            var salesEvents = new List<SalesEventForAdding>();
            foreach (var question in questions)
            {
                var salesEvent = new SalesEventForAdding
                {
                    ActivityTypeId = question.ActivityTypeId,
                    ActivitySubTypeId = question.ActivitySubTypeId,
                    ActivitySubTypeDescription = question.Question,
                    ActivityTypeDescription = activityTypeDescription,
                    CustomerId = customerId,
                    JobberPresent = false,
                    Comments = question.IsSelected ? "Yes" : "No"
                };

                if (!string.IsNullOrWhiteSpace(question.Comments)) salesEvent.Comments += " - " + question.Comments;

                salesEvents.Add(salesEvent);
            }

            var tasks = new List<Task>();
            foreach (var salesEvent in salesEvents)
            {
                // The segment comes from App.SelectedSegment and the sales structure segment from
                // Settings. All saves start at once, and Task.WhenAll waits until every one has
                // finished.
                tasks.Add(ExecuteSaveSalesEventAsync(authToken, salesEvent, App.SelectedSegment, DravaRo.Client.Helpers.Settings.Current.SelectedSegmentItemId));
            }

            await Task.WhenAll(tasks);
        }
    }
}
