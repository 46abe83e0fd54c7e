/*
 * A SQLite lookup row pairing a component id with its name.
 */
using SQLite;

namespace DravaRo.Client.Models.Local
{
    public class LocalCustomerExtendedDataComponent
    {
        /// <summary>
        /// sqlite-net assigns this on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int ComponentId { get; set; }

        public string ComponentName { get; set; }

    }
}
