/*
 * Holds the editable form of a sales event. Each property notifies through ObservableObject. Dates
 * and times exist both as strings and as typed DateTime and TimeSpan members (the F-suffixed
 * ones), and nothing in this class keeps the two forms in step. Assignees are stored as
 * ExchangeAppointmentAssigneeList wrappers, each holding one SalesEventAssignee. The constructor
 * seeds the typed date and time members with defaults, and ShallowCopy duplicates the object while
 * sharing the assignee list.
 */
using MvvmHelpers;
using System;
using System.Collections.Generic;
namespace DravaRo.Client.Models
{
    public class SalesEventExtended : ObservableObject
    {
        /// <summary>
        /// Public field, evaluated once per instance when it is created: midnight on 1 January of
        /// the current year. For example, an instance created in year Y gets 1 January Y.
        /// </summary>
        public DateTime DefaultDate = new DateTime(DateTime.Now.Year, 1, 1);
        /// <summary>
        /// Zero duration, meaning midnight, used as the initial start and end time.
        /// </summary>
        public TimeSpan DefaultTime = TimeSpan.FromHours(0);

        /// <summary>
        /// String backing fields start as empty strings, so a new instance returns "" rather than
        /// null from these properties.
        /// </summary>
        private string eventStartDate = string.Empty;
        private string eventStartTime = string.Empty;
        private string eventEndDate = string.Empty;
        private string eventEndTime = string.Empty;

        private string activityID = string.Empty;
        private int activityTypeID = 0;
        private int activitySubTypeID = 0;

        private int customerID = 0;
        private int customerCountyID = 0;

        private string comments = string.Empty;

        private string exchangeAppointmentID = string.Empty;
        /// <summary>
        /// Starts as an empty list, so callers can add assignees without creating the list first.
        /// </summary>
        private List<ExchangeAppointmentAssigneeList> _exchangeAppointmentAssigneeList = new List<ExchangeAppointmentAssigneeList>();
        private string exchangeAppointmentFullDayFlag = string.Empty;
        private string exchangeAppointmentAddToOutlookFlag = string.Empty;

        private DateTime eventStartDateF;
        private TimeSpan eventStartTimeF;

        private DateTime eventEndDateF;
        private TimeSpan eventEndTimeF;

        /// <summary>
        /// Unlike the string fields above, these three start as null, and shiftPattern starts at 0.
        /// </summary>
        private string travelTime;
        private string timeOnsite;
        private int shiftPattern;

        /// <summary>
        /// Field initializers run before this body, so DefaultDate and DefaultTime are already set.
        /// Assigning through the properties raises PropertyChanged, but nothing can be subscribed
        /// yet.
        /// </summary>
        public SalesEventExtended()
        {
            EventStartDateF = DefaultDate;
            EventStartTimeF = DefaultTime;
            EventEndDateF = DefaultDate;
            EventEndTimeF = DefaultTime;
        }

        public SalesEventExtended ShallowCopy()
        {
            // The copy shares the same assignee List instance, so adding to or removing from one
            // object's list changes the other. Assign a new list to the copy to separate them.
            // PropertyChanged subscribers are copied as well.
            return (SalesEventExtended)this.MemberwiseClone();
        }

        public string EventStartDate
        {
            get { return eventStartDate; }
            set { SetProperty(ref eventStartDate, value); }
        }

        public string EventStartTime
        {
            get { return eventStartTime; }
            set { SetProperty(ref eventStartTime, value); }
        }

        public string EventEndDate
        {
            get { return eventEndDate; }
            set { SetProperty(ref eventEndDate, value); }
        }

        public string EventEndTime
        {
            get { return eventEndTime; }
            set { SetProperty(ref eventEndTime, value); }
        }

        public string ActivityID
        {
            get { return activityID; }
            set { SetProperty(ref activityID, value); }
        }

        public int ActivityTypeID
        {
            get { return activityTypeID; }
            set { SetProperty(ref activityTypeID, value); }
        }

        public int ActivitySubTypeID
        {
            get { return activitySubTypeID; }
            set { SetProperty(ref activitySubTypeID, value); }
        }

        public int CustomerID
        {
            get { return customerID; }
            set { SetProperty(ref customerID, value); }
        }

        public int CustomerCountyID
        {
            get { return customerCountyID; }
            set { SetProperty(ref customerCountyID, value); }
        }

        public string Comments
        {
            get { return comments; }
            set { SetProperty(ref comments, value); }
        }

        public string ExchangeAppointmentID
        {
            get { return exchangeAppointmentID; }
            set { SetProperty(ref exchangeAppointmentID, value); }
        }

        public List<ExchangeAppointmentAssigneeList> ExchangeAppointmentAssigneeList
        {
            get { return _exchangeAppointmentAssigneeList; }
            // SetProperty only fires when a different list reference is assigned; adding items to
            // the existing list never calls this setter, so no notification is raised.
            set { SetProperty(ref _exchangeAppointmentAssigneeList, value); }
        }

        public string ExchangeAppointmentFullDayFlag
        {
            get { return exchangeAppointmentFullDayFlag; }
            set { SetProperty(ref exchangeAppointmentFullDayFlag, value); }
        }

        public string ExchangeAppointmentAddToOutlookFlag
        {
            get { return exchangeAppointmentAddToOutlookFlag; }
            set { SetProperty(ref exchangeAppointmentAddToOutlookFlag, value); }
        }

        /// <summary>
        /// Independent of the EventStartDate string: setting either one leaves the other unchanged.
        /// </summary>
        public DateTime EventStartDateF
        {
            get { return eventStartDateF; }
            set { SetProperty(ref eventStartDateF, value); }
        }

        public TimeSpan EventStartTimeF
        {
            get { return eventStartTimeF; }
            set { SetProperty(ref eventStartTimeF, value); }
        }

        public DateTime EventEndDateF
        {
            get { return eventEndDateF; }
            set { SetProperty(ref eventEndDateF, value); }
        }

        public TimeSpan EventEndTimeF
        {
            get { return eventEndTimeF; }
            set { SetProperty(ref eventEndTimeF, value); }
        }

        public string TravelTime
        {
            get { return travelTime; }
            set { SetProperty(ref travelTime, value); }
        }

        public string TimeOnsite
        {
            get { return timeOnsite; }
            set { SetProperty(ref timeOnsite, value); }
        }

        public int ShiftPattern
        {
            get { return shiftPattern; }
            set { SetProperty(ref shiftPattern, value); }
        }
    }

    /// <summary>
    /// Wrapper holding one assignee per list entry.
    /// </summary>
    public class ExchangeAppointmentAssigneeList
    {
        public SalesEventAssignee Assignee { get; set; }
    }

    /// <summary>
    /// CustomerID and UserID are nullable, so an assignee may have neither id set.
    /// </summary>
    public class SalesEventAssignee
    {
        public string FullName { get; set; }
        public int? CustomerID { get; set; }
        public string Email { get; set; }
        public int? UserID { get; set; }
    }
}
