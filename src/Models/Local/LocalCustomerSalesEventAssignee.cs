/*
 * A SQLite row linking a customer id to an assignee's email and user id.
 */
using SQLite;

namespace DravaRo.Client.Models.Local
{
    public class LocalCustomerSalesEventAssignee
    {
        /// <summary>
        /// sqlite-net assigns this on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int CustomerId { get; set; }

        public string AssigneeEmail { get; set; }

        public int UserID { get; set; }
    }
}
