/*
 * Reads the locally cached sales hierarchy of segment, zone, region and territory from SQLite. It
 * uses it to pick a default selection and to test for the commercial segment. Each item points to
 * the level above through ParentSalesStructureId matching that level's ItemId. The chosen item's
 * id and name for each level are written to Settings.
 */
using System.Linq;
using System.Threading.Tasks;
using DravaRo.Client.Helpers;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;
using SQLite;

namespace DravaRo.Client.Services
{
    public class SalesStructureService : ISalesStructureService
    {
        /// <summary>
        /// The default-selection routine uses the async connection for the first lookups and the
        /// synchronous one to walk up through parents.
        /// </summary>
        private readonly SQLiteAsyncConnection asyncConnection;
        private readonly SQLiteConnection connection;

        /// <summary>
        /// Segment ItemId whose presence in the local table allows commercial sales events.
        /// </summary>
        public const int CommercialSegmentId = 2;

        public SalesStructureService()
        {
            asyncConnection = SQLiteDb.GetAsyncConnection();
            connection = SQLiteDb.GetConnection();
        }

        public async Task SetDefaultSalesStructureAsync(int defaultTerritoryId)
        {
            TableQuery<SalesStructureItem> localTable = connection.Table<SalesStructureItem>();

            AsyncTableQuery<SalesStructureItem> table = asyncConnection.Table<SalesStructureItem>();
            SalesStructureItem opSegment = null;
            SalesStructureItem zone = null;
            SalesStructureItem region = null;
            SalesStructureItem gac = null;

            // A non-positive id skips the lookup and falls through to the first-of-each-level
            // branch.
            SalesStructureItem territory = defaultTerritoryId > 0 ? await table.Where(x => x.Type == SalesStructureItemType.Territory & x.ItemId == defaultTerritoryId).FirstOrDefaultAsync() : null;
            if (territory != null)
            {
                gac = territory;
                // Walks upward: the region is the item whose ItemId equals the territory's parent
                // id.
                region = localTable.Where(x => x.Type == SalesStructureItemType.Region && x.ItemId == gac.ParentSalesStructureId).FirstOrDefault();
                // With no matching region the method returns before writing Settings, so the
                // previous selection stays.
                if (region == null)
                {
                    zone = localTable.Where(x => x.Type == SalesStructureItemType.Zone && x.ItemId == gac.ParentSalesStructureId).FirstOrDefault();
                    return;
                }

                zone = localTable.Where(x => x.Type == SalesStructureItemType.Zone && x.ItemId == region.ParentSalesStructureId).FirstOrDefault();
                // A missing zone or segment also ends the method with Settings untouched, so
                // Settings change only once all four levels are found.
                if (zone == null)
                {
                    return;
                }

                opSegment = localTable.Where(x => x.Type == SalesStructureItemType.Segment && x.ItemId == zone.ParentSalesStructureId).FirstOrDefault();
                if (opSegment == null)
                {
                    return;
                }
            }
            else
            {
                // Without a usable territory, the first segment is taken and the chain is followed
                // downward, taking the first child at each level. FirstAsync throws rather than
                // returning null when a level has no matching row.
                opSegment = await table.Where(x => x.Type == SalesStructureItemType.Segment).FirstAsync();
                zone = await table.Where(x => x.Type == SalesStructureItemType.Zone && x.ParentSalesStructureId == opSegment.ItemId).FirstAsync();
                region = await table.Where(x => x.Type == SalesStructureItemType.Region && x.ParentSalesStructureId == zone.ItemId).FirstAsync();
                gac = await table.Where(x => x.Type == SalesStructureItemType.Territory && x.ParentSalesStructureId == region.ItemId).FirstAsync();
            }

            // Id and name are saved in pairs, from segment down to territory.
            Settings.Current.SelectedSegmentItemId = opSegment.ItemId;
            Settings.Current.SelectedSegmentName = opSegment.Name;
            Settings.Current.SelectedZoneItemId = zone.ItemId;
            Settings.Current.SelectedZoneName = zone.Name;
            Settings.Current.SelectedRegionItemId = region.ItemId;
            Settings.Current.SelectedRegionName = region.Name;
            Settings.Current.SelectedTerritoryItemId = gac.ItemId;
            Settings.Current.SelectedTerritoryName = gac.Name;
        }

        public async Task<bool> CheckIfUserCouldAddCommercialSalesEventsAsync()
        {
            try
            {
                // True only when the commercial segment row is cached. A SQLite error, such as a
                // missing table, yields false instead of propagating.
                var type = await asyncConnection.Table<SalesStructureItem>().Where(x => x.Type == SalesStructureItemType.Segment && x.ItemId == CommercialSegmentId).FirstOrDefaultAsync();
                return type != null;
            }
            catch (SQLiteException)
            {
                return false;
            }
        }
    }
}
