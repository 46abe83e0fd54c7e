using MvvmHelpers;
using DravaRo.Client.Helpers;
using DravaRo.Client.UI.Localization;
using System;
using System.Collections.Generic;

namespace DravaRo.Client.Models
{
    /// <summary>
    /// event itself
    /// data that is going to be used for creating the calendar event, SalesEvent
    /// </summary>
    public class SalesEventForAdding : ObservableObject
    {
        /// <summary>
        /// Only Closed and Open are ever produced by EventStatus here; the other values are never
        /// set by this class.
        /// </summary>
        public enum Status : int
        {
            //exchange status
            Closed = 0,
            Open = 1,

            //we have following statuses too, still exchange but to know what the other's are
            NotStarted = 2,
            InProgress = 3,
            OnHold = 4,
            Completed = 5,
            Pending = 6,
            Cancelled = 7
        }

        public SalesEventForAdding()
        { }

        /// <summary>
        /// Defaults the event to today, from the current whole hour to the next whole hour, and
        /// marks it as untouched.
        /// </summary>
        public SalesEventForAdding(int customerId, bool isUkOrIreland, int activitySubTypeId, string activitySubTypeDescription, string activityTypeDescription)
        {
            CustomerId = customerId;
            IsUkOrIreland = isUkOrIreland;
            ActivitySubTypeId = activitySubTypeId;
            ActivitySubTypeDescription = activitySubTypeDescription;
            ActivityTypeDescription = activityTypeDescription;
            var defaultTime = DateTime.Now;
            EventStartDate = new DateTime(defaultTime.Year, defaultTime.Month, defaultTime.Day);
            EventEndDate = defaultTime.AddHours(1).Date;
            EventStartTime = new TimeSpan(defaultTime.Hour, 0, 0);
            // Taken from the next hour's clock value and date, so at 23:xx the event ends at 00:00
            // on the next day.
            EventEndTime = new TimeSpan(defaultTime.AddHours(1).Hour, 0, 0);
            ExchangeAppointmentAssigneeList = new List<SalesEventAssignee>();
            // Set last, because the property setters above would otherwise clear it; the defaults
            // must not count as user edits.
            IsInDefaultState = true;
        }

        public bool IsInDefaultState { get; set; }
        /// <summary>
        /// Activity Type Id (ie. Marketing)
        /// </summary>
        public int ActivityTypeId { get; set; }
        /// <summary>
        /// Activity Sub Type Id (ie. Jobber)
        /// </summary>
        public int ActivitySubTypeId { get; set; }
        /// <summary>
        /// Activity Sub Type description (ie. Jobber)
        /// </summary>
        public string ActivitySubTypeDescription { get; set; }

        public string ActivityTypeDescription { get; set; }
        /// <summary>
        /// Customer Id (associated sales account)
        /// </summary>
        public int CustomerId { get; set; }
        private DateTime eventStartDate;
        /// <summary>
        /// SalesEvent Starting Date
        /// </summary>
        public DateTime EventStartDate
        {
            get
            {
                return eventStartDate;
            }
            set
            {
                // A new start date also moves the end date to the same day, so set the end date
                // after the start date when they differ.
                if (SetProperty(ref eventStartDate, value))
                {
                    this.EventEndDate = value;
                    IsInDefaultState = false;
                }
            }
        }
        private TimeSpan eventStartTime;
        /// <summary>
        /// SalesEvent Starting Time
        /// </summary>
        public TimeSpan EventStartTime
        {
            get
            {
                return eventStartTime;
            }
            set
            {
                // default event end time to be 1 hour after the start time.
                if (SetProperty(ref eventStartTime, value))
                {
                    this.EventEndTime = value.Add(TimeSpan.FromHours(1));
                    IsInDefaultState = false;
                }
            }
        }

        private DateTime eventEndDate;
        /// <summary>
        /// SalesEvent Ending Date
        /// </summary>
        public DateTime EventEndDate
        {
            get
            {
                return eventEndDate;
            }
            set
            {
                if (SetProperty(ref eventEndDate, value))
                {
                    // StatusText depends on the end date and time, so bindings are told to refresh
                    // it.
                    OnPropertyChanged("StatusText");
                    IsInDefaultState = false;
                }
            }
        }
        private TimeSpan eventEndTime;
        /// <summary>
        /// SalesEvent Ending Time
        /// </summary>
        public TimeSpan EventEndTime
        {
            get
            {
                return eventEndTime;
            }
            set
            {
                if (SetProperty(ref eventEndTime, value))
                {
                    OnPropertyChanged("StatusText");
                    IsInDefaultState = false;
                }
            }
        }
        private bool fullDayEvent;
        public bool ExchangeAppointmentFullDayFlag
        {
            get
            {
                return fullDayEvent;
            }

            set
            {
                // The times are forced even when the flag was already true; turning the flag off
                // leaves the 00:00–23:59 times in place.
                SetProperty(ref fullDayEvent, value);
                if (value)
                {
                    // Runs through the EventStartTime setter, which first sets the end to 01:00
                    // before the next line overwrites it with 23:59.
                    EventStartTime = new TimeSpan(0, 0, 0);
                    EventEndTime = new TimeSpan(23, 59, 0);
                }
                OnPropertyChanged("NoFullDayEvent");
                OnPropertyChanged("StatusText");
            }
        }
        public bool NoFullDayEvent
        {
            get
            {
                return !ExchangeAppointmentFullDayFlag;
            }
        }
        public bool ExchangeAppointmentAddToOutlookFlag { get; set; }
        /// <summary>
        /// Calendar event assignee
        /// </summary>
        public string ExchangeAppointmentAssignee { get; set; }
        /// <summary>
        /// Calendar multi event assignee
        /// </summary>
        public List<SalesEventAssignee> ExchangeAppointmentAssigneeList { get; set; } = new List<SalesEventAssignee>();
        /// <summary>
        /// Calendar event comments
        /// </summary>
        public string Comments { get; set; }
        /// <summary>
        /// Jobber present?
        /// </summary>
        public bool JobberPresent { get; set; }

        /// <summary>
        /// An untouched default event reports Closed even though its end lies in the future;
        /// otherwise it is Open only while the end is later than the local time now.
        /// </summary>
        public Status EventStatus =>
            IsInDefaultState ? Status.Closed : (EventEndDateTime > DateTime.Now ? Status.Open : Status.Closed);

        public string StatusText
        {
            get
            {
                var open = LocalResourcesManager.Instance.GetString("SalesEventOpen");
                var close = LocalResourcesManager.Instance.GetString("SalesEventClosed");
                return EventStatus == Status.Open ? open : close;
            }
        }
        public DateTime EventStartDateTime
        {
            get
            {
                // Adds the time of day to the date, for example 3 May + 14:00 gives 3 May 14:00.
                return this.EventStartDate + this.EventStartTime;
            }
        }
        public DateTime EventEndDateTime
        {
            get
            {
                return this.EventEndDate + this.EventEndTime;
            }
        }
        public bool IsUkOrIreland { get; set; }

        public string TravelTime { get; set; }
        public string TimeOnsite { get; set; }
        public int ShiftPattern { get; set; }
    }
}
