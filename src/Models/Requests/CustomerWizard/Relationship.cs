/*
 * Request body for a customer relationship, prefilled with fixed type, status, percentage, reason
 * and Created action values.
 */
using System;
using DravaRo.Client.Models.Requests.WonLossCustomerWizard;

namespace DravaRo.Client.Models.Requests.CustomerWizard
{
    public class Relationship
    {
        public long CustomerRelationshipId = -1;
        public long RelationshipTypeId = 2;
        public bool RelationshipSource = true;
        public long RelationshipStatusId = 1;
        public long RelationshipPercentage = 100;
        public long ReasonId = 11839;
        public long Action = (long)EntityAction.Created;
        public long WizardId = -1;
        /// <summary>
        /// Wraps the id in a RelationshipCustomer and sets WinDate to noon on today's local date. A
        /// relationship created at 23:30 therefore gets a WinDate of 12:00 that day, already in the
        /// past. The resulting DateTime has Kind Unspecified.
        /// </summary>
        public Relationship(long customerID)
        {
            this.RelationshipCustomer = new RelationshipCustomer() { CustomerId = customerID };
            var now = DateTime.Today;
            this.WinDate = new DateTime(now.Year, now.Month, now.Day, 12, 0, 0);
        }
        public RelationshipCustomer RelationshipCustomer { get; set; }
        public DateTime WinDate { get; set; }
    }

    public class RelationshipCustomer
    {
        public long CustomerId { get; set; }
    }
}
