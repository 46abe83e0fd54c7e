/*
 * A SQLite table of key and value text pairs.
 */
using SQLite;

namespace DravaRo.Client.Models.Local
{
    public class LocalAppResource
    {
        /// <summary>
        /// sqlite-net assigns this on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string ResourceKey { get; set; }

        public string ResourceValue { get; set; }
    }
}
