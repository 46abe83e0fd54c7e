/*
 * Holds one sales event for data binding. Most settable members raise change notifications through
 * the MvvmHelpers ObservableObject base. Two read-only properties split the combined activity type
 * name into a type part and a subtype part. ShallowCopy lets callers work on a duplicate whose
 * field changes do not reach the original instance.
 */
using MvvmHelpers;
using System;

namespace DravaRo.Client.Models
{
    public class SalesEvent : ObservableObject
    {
        private string activityTypeName;

        /// <summary>
        /// MemberwiseClone copies every field, including the base class's PropertyChanged handler
        /// field, so handlers subscribed to the original also receive notifications raised by the
        /// copy.
        /// </summary>
        public SalesEvent ShallowCopy()
        {
            return (SalesEvent)this.MemberwiseClone();
        }

        /// <summary>
        /// Plain auto-property: unlike most members here, setting it raises no change notification.
        /// </summary>
        public string ActivityId { get; set; }

        public string ActivityTypeName
        {
            get { return activityTypeName; }
            set
            {
                SetProperty(ref activityTypeName, value);
            }
        }

        /// <summary>
        /// Reads ActivityTypeName, which must be non-null. It raises no notification of its own
        /// when ActivityTypeName changes.
        /// </summary>
        public string ActivityTypeDescription
        {
            get
            {
                // Returns the text before the first slash, so "Visit/Demo" gives "Visit", and a
                // name with no slash gives an empty string.
                return ActivityTypeName.Contains("/") ? ActivityTypeName.Split('/')[0] : "";
            }
        }

        public string ActivitySubTypeDescription
        {
            get
            {
                // Index 1 takes only the segment between the first and second slash: "A/B/C" gives
                // "B", and "C" is dropped.
                return ActivityTypeName.Contains("/") ? ActivityTypeName.Split('/')[1] : "";
            }
        }

        private string comments;
        public string Comments
        {
            get { return comments; }
            set { SetProperty(ref comments, value); }
        }

        private string jobberPresent;
        public string JobberPresent
        {
            get { return jobberPresent; }
            set { SetProperty(ref jobberPresent, value); }
        }

        private string completedDate;
        public string CompletedDate
        {
            get { return completedDate; }
            set { SetProperty(ref completedDate, value); }
        }


        private string createdBy;
        public string CreatedBy
        {
            get { return createdBy; }
            set { SetProperty(ref createdBy, value); }
        }

        private string eventStatus;
        public string EventStatus
        {
            get { return eventStatus; }
            set { SetProperty(ref eventStatus, value); }
        }

        private string eventStatusDescription;
        public string EventStatusDescription
        {
            get { return eventStatusDescription; }
            set { SetProperty(ref eventStatusDescription, value); }
        }

        private bool outlookSentFlag;
        public bool OutlookSentFlag
        {
            get { return outlookSentFlag; }
            set { SetProperty(ref outlookSentFlag, value); }
        }

        private string travelTime;
        public string TravelTime
        {
            get { return travelTime; }
            set { SetProperty(ref travelTime, value); }
        }

        private string timeOnsite;
        public string TimeOnsite
        {
            get { return timeOnsite; }
            set { SetProperty(ref timeOnsite, value); }
        }

        private int shiftPattern;
        public int ShiftPattern
        {
            get { return shiftPattern; }
            set { SetProperty(ref shiftPattern, value); }
        }

        /// <summary>
        /// Auto-property with no change notification, so bound views are not told when it is set.
        /// </summary>
        public bool IsUkOrIreland { get; set; }
    }
}
