/*
 * A SQLite row storing one customer's value for one extended-data component, with visibility and
 * modified flags.
 */
using SQLite;

namespace DravaRo.Client.Models.Local
{
    public class LocalCustomerExtendedDataValue
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int CustomerId { get; set; }

        /// <summary>
        /// Matches ComponentId in LocalCustomerExtendedDataComponent.
        /// </summary>
        public int ComponentId { get; set; }

        public bool VisibleForCustomer { get; set; }

        public string Value { get; set; }

        public bool ModifiedFlag { get; set; }
    }
}
