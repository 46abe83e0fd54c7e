/*
 * Describes a SQLite table of named lookup entries, each tagged with a LookupDataType and found
 * through the indexed ItemId and Type columns.
 */
using SQLite;

namespace DravaRo.Client.Models.Local
{
    public class LookupData
    {
        /// <summary>
        /// sqlite-net needs this parameterless constructor to build rows it reads back.
        /// </summary>
        public LookupData()
        {
        }

        public LookupData(LookupDataType type)
        {
            Type = type;
        }

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string ItemId { get; set; }
        [MaxLength(100)]
        public string Name { get; set; }
        [Indexed]
        public LookupDataType Type { get; set; }
    }
}
