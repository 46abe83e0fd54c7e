/*
 * Describes an activity type with its name, segment, customer status and admin value, plus its
 * sub-types.
 */
using System.Collections.Generic;
using System.Linq;

namespace DravaRo.Client.Models
{
    public class SalesEventType
    {
        public SalesEventType()
        {
            // SubTypes starts as an empty sequence, not null, so callers can enumerate it without
            // a check.
            this.SubTypes = Enumerable.Empty<SalesEventSubType>();
        }
        public int ActivityTypeId { get; set; }
        public string TypeName { get; set; }
        public IEnumerable<SalesEventSubType> SubTypes { get; set; }
        public int SegmentId { get; set; }
        public string CustomerStatus { get; set; }
        public int Admin { get; set; }
    }
}
