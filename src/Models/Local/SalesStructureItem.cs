/*
 * Describes a SQLite table of named sales-structure entries, each tagged with a
 * SalesStructureItemType and found through the indexed integer ItemId and Type columns.
 */
using SQLite;

namespace DravaRo.Client.Models.Local
{
    public class SalesStructureItem
    {
        public SalesStructureItem()
        {
        }

        public SalesStructureItem(SalesStructureItemType type)
        {
            Type = type;
        }

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public int ItemId { get; set; }
        /// <summary>
        /// Nullable, so an entry can be stored with no parent.
        /// </summary>
        public int? ParentSalesStructureId { get; set; }
        [MaxLength(100)]
        public string Name { get; set; }
        [Indexed]
        public SalesStructureItemType Type { get; set; }
    }
}
