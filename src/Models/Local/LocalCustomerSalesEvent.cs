using System;
using SQLite;

namespace DravaRo.Client.Models.Local
{
    /// <summary>
    /// Base local record of a sales event, shared by the customer sales event table through
    /// inheritance.
    /// </summary>
    public class LocalSalesEvent
    {
        /// <summary>
        /// Sets or Gets the Local Sales Event's Id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Type and subtype ids are kept together with their descriptions so the event can be shown
        /// without a lookup.
        /// </summary>
        public int ActivityTypeId { get; set; }

        public int ActivitySubTypeId { get; set; }

        public string ActivitySubTypeDescription { get; set; }

        public string ActivityTypeDescription { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Vent's Customer Id
        /// </summary>
        public int CustomerId { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's date.
        /// </summary>
        /// <value>The Sales Event's Date.</value>
        public DateTime EventStartDate { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's start time.
        /// </summary>
        /// <value>The Sales Event's start time.</value>
        public TimeSpan EventStartTime { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's end date.
        /// </summary>
        public DateTime EventEndDate { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's end time.
        /// </summary>
        /// <value>The Sales Event's end time.</value>
        public TimeSpan EventEndTime { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's full day flag.
        /// </summary>
        public bool FullDayEvent { get; set; }

        /// <summary>
        /// Sets or Gets the flag to add or not the Sales Event to the Exchange Appointment.
        /// </summary>
        public bool ExchangeAppointmentAddToOutlookFlag { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's Users assignees.
        /// </summary>
        public string ExchangeAppointmentAssignee { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's comments.
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Sets or Gets if the Jobber is present in the Sales Event or not.
        /// </summary>
        public bool JobberPresent { get; set; }

        /// <summary>
        /// Sets or Gets the flag that determines if the Sales Event is associated with an UK/Ireland Customer.
        /// </summary>
        public bool IsUkOrIreland { get; set; }

        /// <summary>
        /// Sets or Gets the traveling time before the Sales Event.
        /// </summary>
        public string TravelTime { get; set; }

        /// <summary>
        /// Sets or Gets the time spent onsite during the Sales Event.
        /// </summary>
        public string TimeOnsite { get; set; }

        /// <summary>
        /// Sets or Gets the shift pattern associated to the Sales Event.
        /// </summary>
        public int ShiftPattern { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's creation date, in UTC.
        /// </summary>
        public DateTime CreatedAtUtc { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's update date, in UTC.
        /// </summary>
        public DateTime UpdatedAtUtc { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's last sync date, in UTC.
        /// </summary>
        public DateTime SyncedAtUtc { get; set; }

        /// <summary>
        /// Sets or Gets the flag indicating if the Sales Event has been synced with the server or not.
        /// </summary>
        public bool IsSynced { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's Territory Segment.
        /// </summary>
        public int SelectedSegment { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's Territory Segment Item.
        /// </summary>
        public int SelectedSegmentItemId { get; set; }
    }

    /// <summary>
    /// Sales event tied to a customer, adding status and creator to the base fields; SQLite-net
    /// maps this class to its own table with all inherited columns.
    /// </summary>
    public class LocalCustomerSalesEvent : LocalSalesEvent
    {
        /// <summary>
        /// Sets or Gets the Sales Event's status.
        /// </summary>
        public string EventStatus { get; set; }

        /// <summary>
        /// Sets or Gets the Sales Event's status description.
        /// </summary>
        public string EventStatusDescription { get; set; }

        /// <summary>
        /// Sets or Gets Sales Event's creator.
        /// </summary>
        public string CreatedBy { get; set; }

    }
}
