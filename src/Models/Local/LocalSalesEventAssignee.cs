/*
 * A SQLite row linking a user, with name and email, to one sales event id.
 */
using SQLite;

namespace DravaRo.Client.Models.Local
{
    public class LocalSalesEventAssignee
    {
        /// <summary>
        /// sqlite-net assigns this on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int UserID { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }

        public int SalesEventID { get; set; }
    }
}
