/*
 * A SQLite row holding one contact of a customer, with nullable phone and email ids, active and
 * primary flags, and creation, update and sync times plus a flag marking the row for syncing.
 */
using SQLite;
using System;

namespace DravaRo.Client.Models.Local
{
    public class LocalCustomerContact
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Indexed to speed up loading all contacts of one customer.
        /// </summary>
        [Indexed]
        public int CustomerId { get; set; }

        public int ContactId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string BusinessPhone { get; set; }

        /// <summary>
        /// Nullable, so a contact without a stored phone id can be saved with a null column.
        /// </summary>
        public int? BusinessPhoneId { get; set; }

        public string Email { get; set; }

        public int? EmailId { get; set; }

        public bool PrimaryContact { get; set; }

        public bool Active { get; set; }

        public DateTime CreatedAtUtc { get; set; }

        public DateTime UpdatedAtUtc { get; set; }

        public DateTime SyncedAtUtc { get; set; }

        public bool HasToBeSync { get; set; }
    }
}
