using SQLite;
using System;

namespace DravaRo.Client.Models.Local
{
    /// <summary>
    /// One row per syncable item type holding when that type was last synced.
    /// </summary>
    public class SyncStatus
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Sets or Gets the last sync date of a Syncable Item, in UTC.
        /// </summary>
        /// <value>The last synced date in UTC.</value>
        public DateTime LastSyncAtUtc { get; set; }

        /// <summary>
        /// Sets or Gets the Syncable Item Type.
        /// </summary>
        public SyncableItemType SyncableItemType { get; set; }
    }
}
