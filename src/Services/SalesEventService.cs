/*
 * Reads and saves sales events for a customer against the SalesEvent endpoints. Each read builds a
 * query URL, sends an authenticated GET, and falls back to an empty sequence or an empty
 * SalesEventExtended. The update merges fields from a SalesEvent and its SalesEventExtended into
 * one JSON dictionary. It then POSTs that dictionary and reports success from the HTTP status
 * code. GetAssigneeList converts the assignee entries into the SaveAssignee shape that the save
 * body expects.
 */
using Newtonsoft.Json;
using DravaRo.Client.Helpers;
using DravaRo.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DravaRo.Client.Services
{
    public class SalesEventService : BaseService, ISalesEventsService
    {
        #region ISalesEventsService implementations

        /// <summary>
        /// The sales structure segment always comes from Settings.Current here, not from a
        /// parameter as in the other methods. The trailing '&amp;' after each part joins the three
        /// query keys.
        /// </summary>
        public async Task<IEnumerable<SalesEvent>> GetSalesEventsAsync(string authToken, int customerId, int selectedSegmentId)
        {
            var endpointUrl = $"{ApiEndpoint}/API/SalesEvent/GetSalesEventsForVPMobile?";
            endpointUrl += $"SelectedCustomer={customerId}&";
            endpointUrl += $"SelectedSegment={selectedSegmentId}&";
            endpointUrl += $"SelectedSalesStructureSegment={Settings.Current.SelectedSegmentItemId}";

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpointUrl));

            // If the call yields no data, the fallback is an empty sequence rather than null, so
            // callers can enumerate the result directly.
            return await SendAuthenticatedRequestAsync(request, authToken, Enumerable.Empty<SalesEvent>());
        }

        /// <summary>
        /// A value of -1, the default, leaves SelectedSalesStructureSegment out of the query. For
        /// example, customer 5 and segment 2 give "?SelectedCustomer=5&amp;SelectedSegment=2".
        /// Passing 9 instead appends "&amp;SelectedSalesStructureSegment=9".
        /// </summary>
        public async Task<IEnumerable<SalesEventType>> GetSalesEventsTypesAsync(string authToken, int customerId, int selectedSegmentId, int SelectedSalesStructureSegment = -1)
        {
            var endpointUrl = $"{ApiEndpoint}/API/SalesEvent/GetSalesEventTypes?";
            endpointUrl += $"SelectedCustomer={customerId}&";
            endpointUrl += $"SelectedSegment={selectedSegmentId}";

            if (SelectedSalesStructureSegment != -1)
            {
                endpointUrl += $"&SelectedSalesStructureSegment={SelectedSalesStructureSegment}";
            }

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpointUrl));

            return await SendAuthenticatedRequestAsync(request, authToken, Enumerable.Empty<SalesEventType>());
        }

        public async Task<SalesEventExtended> DownloadSalesEventsByActivityIdAsync(string authToken, string activityId)
        {
            var endpointUrl = $"{ApiEndpoint}/API/SalesEvent/GetSalesEvent?";
            endpointUrl += $"SelectedActivity={activityId}";

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpointUrl));

            // The fallback is a new, empty SalesEventExtended, so this method hands back an object
            // rather than null.
            return await SendAuthenticatedRequestAsync(request, authToken, new SalesEventExtended());
        }

        /// <summary>
        /// The body mixes two sources. IDs, start and end dates and times, and the exchange
        /// appointment fields come from updatedSalesEventExt. Descriptions, comments, status, and
        /// the shift and time fields come from updatedSalesEvent.
        /// </summary>
        public async Task<bool> UpdateSalesEventAsync(string authToken, SalesEvent updatedSalesEvent, SalesEventExtended updatedSalesEventExt, int selectedSegmentId, int SelectedSalesStructureSegment = -1)
        {
            var endpointUrl = $"{ApiEndpoint}/API/SalesEvent/SaveSalesEvent?";

            endpointUrl += $"SelectedSegment={selectedSegmentId}";

            if (SelectedSalesStructureSegment != -1)
            {
                endpointUrl += $"&SelectedSalesStructureSegment={SelectedSalesStructureSegment}";
            }

            var contentDictionary = new Dictionary<string, object>

            {
                { "ActivityID", updatedSalesEventExt.ActivityID},
                { "ActivitySubTypeID", updatedSalesEventExt.ActivitySubTypeID.ToString()},
                { "ActivityTypeDescription", updatedSalesEvent.ActivityTypeDescription},
                { "ActivitySubTypeDescription", updatedSalesEvent.ActivitySubTypeDescription},
                { "CustomerID", updatedSalesEventExt.CustomerID.ToString()},
                { "Comments", updatedSalesEvent.Comments ?? string.Empty },
                { "JobberPresent", updatedSalesEvent.JobberPresent},
                { "EventEndDate", updatedSalesEventExt.EventEndDate},
                { "EventEndTime", updatedSalesEventExt.EventEndTime},
                { "EventStartDate", updatedSalesEventExt.EventStartDate},
                { "EventStartTime", updatedSalesEventExt.EventStartTime},
                { "EventStatus",updatedSalesEvent.EventStatus},
                { "ExchangeAppointmentAddToOutlookFlag",updatedSalesEventExt.ExchangeAppointmentAddToOutlookFlag},
                { "ExchangeAppointmentAssigneeList",GetAssigneeList(updatedSalesEventExt.ExchangeAppointmentAssigneeList)},
                { "ExchangeAppointmentFullDayFlag",updatedSalesEventExt.ExchangeAppointmentFullDayFlag},
                { "ShiftPattern", updatedSalesEvent.ShiftPattern.ToString() },
                { "TimeOnsite", updatedSalesEvent.TimeOnsite },
                { "TravelTime", updatedSalesEvent.TravelTime }
            };

            var jsonBody = JsonConvert.SerializeObject(contentDictionary);
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(endpointUrl))
            {
                Content = new StringContent(jsonBody, Encoding.UTF8, "application/json")
            };

            // The result is set only inside the response callback. If that callback never runs,
            // the method returns false.
            var updatedOk = false;
            await this.SendAuthenticatedRequestAsync(request, authToken, async response =>
            {
                updatedOk = response.IsSuccessStatusCode;

            }, new CancellationTokenSource().Token);

            return updatedOk;
        }

        /// <summary>
        /// This produces one SaveAssignee per input item, in the same order, carrying only the
        /// UserID. An empty input gives an empty list.
        /// </summary>
        private List<SaveAssignee> GetAssigneeList(List<ExchangeAppointmentAssigneeList> exchangeAppointmentAssigneeList)
        {
            List<SaveAssignee> tmpList = new List<SaveAssignee>();

            foreach (var item in exchangeAppointmentAssigneeList)
            {
                tmpList.Add(new SaveAssignee()
                {
                    Assignee = new Assignee()
                    {
                        UserID = item.Assignee.UserID.Value,
                    }
                });
            }

            return tmpList;
        }

        public async Task<IEnumerable<SalesEventStatus>> GetSalesEventStatusesAsync(string authToken)
        {
            var endpointUrl = $"{ApiEndpoint}/API/SalesEvent/GetSalesEventStatuses";

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpointUrl));

            return await SendAuthenticatedRequestAsync(request, authToken, Enumerable.Empty<SalesEventStatus>());
        }

        #endregion ISalesEventsService implementations
    }
}
