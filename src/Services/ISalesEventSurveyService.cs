/*
 * Loads the survey questions and saves the answered questions for one customer, labelled with the
 * activity type's description.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DravaRo.Client.Models;

namespace DravaRo.Client.Services
{
    public interface ISalesEventSurveyService
    {
        Task<IEnumerable<SalesEventSurveyQuestion>> GetSurveyQuestionAsync(string authToken);
        Task SaveSurveyQuestionsAsync(string authToken, string activityTypeDescription, int customerId, IEnumerable<SalesEventSurveyQuestion> questions);
    }
}
