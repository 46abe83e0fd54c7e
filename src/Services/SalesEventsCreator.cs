/*
 * Builds and posts new sales events to the SaveSalesEvent endpoint for the services that derive
 * from this class. The protected save method assembles the query string from the segment ids and
 * an optional modification time. It flattens a SalesEventForAdding into a string-valued JSON
 * dictionary, with fixed invariant-culture date and time formats. Optional keys are added only
 * when the event calls for them. It returns whether the HTTP status was a success.
 */
using System.Collections.Generic;
using System.Globalization;
using DravaRo.Client.Models;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using System;
using Newtonsoft.Json;
using System.Text;

namespace DravaRo.Client.Services
{
    public abstract class SalesEventsCreator : BaseService
    {
        /// <summary>
        /// Both formats use InvariantCulture, so the result does not depend on the device's
        /// calendar or locale. Hours use the 24-hour clock.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";
        private const string TimeFormat = "HH:mm";

        protected async Task<bool> ExecuteSaveSalesEventAsync(string authToken, SalesEventForAdding newSalesEvent, int selectedSegmentId, int SelectedSalesStructureSegment = -1, DateTime? updatedAtUtc = null)
        {
            var endpointUrl = $"{ApiEndpoint}/API/SalesEvent/SaveSalesEvent?";
            endpointUrl += $"SelectedSegment={selectedSegmentId}";

            // A value of -1 means no sales structure segment, and the key is left out.
            if (SelectedSalesStructureSegment != -1)
            {
                endpointUrl += $"&SelectedSalesStructureSegment={SelectedSalesStructureSegment}";
            }

            if (updatedAtUtc.HasValue)
            {
                // In the format string, the 'T' is not a format specifier and is copied literally.
                // The result is a four-digit year, month and day, then 'T', then
                // hours:minutes:seconds in 24-hour time.
                endpointUrl += $"&ModifiedDate={updatedAtUtc.Value.ToString("yyyyMMddTHH:mm:ss", CultureInfo.InvariantCulture)}";
            }

            var contentDictionary = new Dictionary<string, object>()
            {
                { "ActivitySubTypeId", newSalesEvent.ActivitySubTypeId.ToString() },
                { "ActivitySubTypeDescription", newSalesEvent.ActivitySubTypeDescription },
                { "ActivityTypeDescription", newSalesEvent.ActivityTypeDescription },
                { "CustomerId", newSalesEvent.CustomerId.ToString() },
                { "Comments", newSalesEvent.Comments ?? string.Empty },
                { "JobberPresent", newSalesEvent.JobberPresent ? "1" : "0" },
                { "EventEndDate", newSalesEvent.EventEndDateTime.ToString(DateFormat, CultureInfo.InvariantCulture) },
                { "EventEndTime", newSalesEvent.EventEndDateTime.ToString(TimeFormat, CultureInfo.InvariantCulture) },
                { "EventStartDate", newSalesEvent.EventStartDateTime.ToString(DateFormat, CultureInfo.InvariantCulture) },
                { "EventStartTime", newSalesEvent.EventStartDateTime.ToString(TimeFormat, CultureInfo.InvariantCulture) },
                { "EventStatus", ((int)newSalesEvent.EventStatus).ToString() },
                { "ExchangeAppointmentAddToOutlookFlag", newSalesEvent.ExchangeAppointmentAddToOutlookFlag.ToString() },
                { "ExchangeAppointmentAssigneeList", GetAssigneeList(newSalesEvent.ExchangeAppointmentAssigneeList) },
                { "ExchangeAppointmentFullDayFlag", newSalesEvent.ExchangeAppointmentFullDayFlag.ToString() },
                { "CompletedDate", DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture) }
            };

            // ActivityTypeId is sent only when it is positive, so zero or a negative value omits
            // the key.
            if (newSalesEvent.ActivityTypeId > 0)
            {
                contentDictionary.Add("ActivityTypeId", newSalesEvent.ActivityTypeId.ToString());
            }

            // Travel time, time on site and shift pattern are included only for UK or Ireland
            // events. Null times become empty strings.
            if (newSalesEvent.IsUkOrIreland)
            {
                contentDictionary.Add("TravelTime", newSalesEvent.TravelTime ?? string.Empty);
                contentDictionary.Add("TimeOnsite", newSalesEvent.TimeOnsite ?? string.Empty);
                contentDictionary.Add("ShiftPattern", newSalesEvent.ShiftPattern.ToString());
            }

            var jsonBody = JsonConvert.SerializeObject(contentDictionary);
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(endpointUrl))
            {
                Content = new StringContent(jsonBody, Encoding.UTF8, "application/json")
            };

            // savedOk changes only inside the response callback, so it stays false if that
            // callback never runs.
            var savedOk = false;
            await this.SendAuthenticatedRequestAsync(request, authToken, async response =>
            {
                savedOk = response.IsSuccessStatusCode;
            }, new CancellationTokenSource().Token);

            return savedOk;
        }

        /// <summary>
        /// This takes SalesEventAssignee items with a nullable UserID. A missing UserID makes
        /// .Value throw InvalidOperationException.
        /// </summary>
        private List<SaveAssignee> GetAssigneeList(List<SalesEventAssignee> exchangeAppointmentAssigneeList)
        {
            var tmpList = new List<SaveAssignee>();

            foreach (var item in exchangeAppointmentAssigneeList)
            {
                tmpList.Add(new SaveAssignee()
                {
                    Assignee = new Assignee()
                    {
                        UserID = item.UserID.Value,
                    }
                });
            }

            return tmpList;
        }
    }

    /// <summary>
    /// This is the shape of one entry in ExchangeAppointmentAssigneeList in both save bodies.
    /// Action is a public field, and Json.NET serializes public fields, so every entry is sent with
    /// Action set to 1.
    /// </summary>
    class SaveAssignee
    {
        public Assignee Assignee { get; set; }
        public int Action = 1;
    }

    public class Assignee
    {
        public int UserID { get; set; }
    }
}
