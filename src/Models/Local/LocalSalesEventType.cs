using SQLite;

namespace DravaRo.Client.Models.Local
{
    /// <summary>
    /// Local catalogue of sales event types, indexed by ActivityTypeId for lookups by type.
    /// </summary>
    public class LocalSalesEventType
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int ActivityTypeId { get; set; }

        public int ActivitySubTypeId { get; set; }

        public string TypeName { get; set; }

        public int SegmentId { get; set; }

        public string CustomerStatus { get; set; }

        /// <summary>
        /// It is an integer because Sqlite has no boolean types, so 1 is TRUE and 0 is FALSE.
        /// </summary>
        public int Admin { get; set; }
    }
}
