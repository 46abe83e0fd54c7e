/*
 * A SQLite row linking a customer id to one segment id, with its name and a selection flag.
 */
using MvvmHelpers;
using SQLite;

namespace DravaRo.Client.Models.Local
{
    public class LocalSegment : ObservableObject
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Both id columns are indexed, so lookups by customer or by segment can use an index.
        /// </summary>
        [Indexed]
        public int CustomerID { get; set; }

        [Indexed]
        public int SegmentID { get; set; }
        public string SegmentName { get; set; }

        public bool Selected { get; set; }

    }
}
