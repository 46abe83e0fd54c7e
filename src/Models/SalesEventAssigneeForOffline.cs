/*
 * Plain data record for an offline sales-event assignee; unlike SalesEventAssignee, it carries a
 * sequence of customer ids.
 */
using System.Collections.Generic;

namespace DravaRo.Client.Models
{
    public class SalesEventAssigneeForOffline
    {
        public IEnumerable<int> CustomerId { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public int? UserID { get; set; }
    }
}
