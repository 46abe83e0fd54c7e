using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using MvvmHelpers;
using DravaRo.Client.Persistance;
using DravaRo.Client.Models.Local;
using DravaRo.Client.UI;
using DravaRo.Client.Helpers;
using DravaRo.Client.Services.Sync;
using DravaRo.Client.Views;
using DravaRo.Client.UI.Localization;

namespace DravaRo.Client.ViewModels
{
    /// <summary>
    /// Represents a ViewModel for pages that use POS structure items.
    /// </summary>
    public class SalesStructureItemsViewModel : ViewModelBase
    {
        // Special identfier which used for 'All' option.
        const int AllOptionParentId = 999999;
        // Represents service for synchronizing data to Salesforce in offline mode.
        readonly IOfflineDataSyncService offlineDataSyncSvc;
        // Connection to local database.
        readonly SQLite.SQLiteAsyncConnection connection;
        // Represents items type of current page.
        readonly SalesStructureItemType itemsType;
        // Parent item Salesforce Id for current page.
        readonly int? parentSalesStructureId;

        /// <summary>
        /// Gets or sets list of sales structure items.
        /// </summary>
        public ObservableRangeCollection<DrarebexMenuItem> SalesStructureItems { get; set; } = new ObservableRangeCollection<DrarebexMenuItem>();

        /// <summary>
        /// Initializes new instance of the SalesStructureItemsViewModel class.
        /// </summary>
        /// <param name="itemsType">Items type.</param>
        /// <param name="parentSalesStructureId">Parent Salesforce Id. Use null for first level.</param>
        public SalesStructureItemsViewModel(SalesStructureItemType itemsType, int? parentSalesStructureId) : base()
        {
            this.offlineDataSyncSvc = DependencyService.Get<IOfflineDataSyncService>();
            this.connection = SQLiteDb.GetAsyncConnection();
            this.itemsType = itemsType;
            this.parentSalesStructureId = parentSalesStructureId;
            this.Title = GetPageTitle();
        }

        /// <summary>
        /// Handles loading POS structure items from local database.
        /// </summary>
        /// <returns>The load items async.</returns>
        public async Task LoadItemsAsync()
        {
            // The list is cleared before the awaits, so it stays empty while the database is read.
            SalesStructureItems.Clear();

            // Load items.
            var items = await LoadItemsFromLocalDbAsync();

            // Convert items to menu items.
            List<DrarebexMenuItem> menuItemsToAdd = new List<DrarebexMenuItem>();
            var isTerritoryPage = itemsType.Equals(SalesStructureItemType.Territory);

            // Items with empty or whitespace names are never shown.
            foreach(var item in items.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
            {
                Lazy<Page> page = null;

                // Territories are the last level. Their rows carry an arrow but no page, and a tap
                // on them is handled through SelectSalesStructureItemAsync.
                if (isTerritoryPage)
                {
                    menuItemsToAdd.Add(new DrarebexMenuItem(
                        id: item.ItemId,
                        title: item.Name, 
                        hasArrow: true));
                }
                else
                {
                    // The child type is looked up per item because the hierarchy can skip levels
                    // under some parents.
                    var childrenItemsType = await GetChildrenItemsTypeAsync(item.ItemId);
                    // The page is wrapped in Lazy so a child page is only built when its menu item
                    // is opened, not for every row listed.
                    page = new Lazy<Page>(() => new SalesStructureItemsPage(
                        itemsType: childrenItemsType.Value, 
                        parentSalesStructureId: item.ItemId));
                    menuItemsToAdd.Add(new DrarebexMenuItem(
                        id: item.ItemId,
                        title: item.Name, 
                        page: page));
                }
            }

            // Select distinct items.
            menuItemsToAdd = menuItemsToAdd.GroupBy(item => item.Id)
                                           .Select(group => group.First())
                                           .ToList();

            // Add found items.
            SalesStructureItems.AddRange(menuItemsToAdd);
        }

        /// <summary>
        /// Updates local settings for selected item.
        /// </summary>
        /// <returns>The sales structure item async.</returns>
        /// <param name="id">Item identifier.</param>
        public async Task SelectSalesStructureItemAsync(int id)
        {
            // Get item from local database by its Salesforce Id.
            var item = await connection.Table<SalesStructureItem>().Where(x => x.Type == itemsType 
                                                                               && x.ItemId == id).FirstAsync();

            // Save ids to local settings.
            switch (itemsType)
            {
                // Each level stores both id and name. Picking a level does not clear the levels
                // below it.
                case SalesStructureItemType.Segment:
                    Settings.Current.SelectedSegmentItemId = item.ItemId;
                    Settings.Current.SelectedSegmentName = item.Name;
                    break;
                case SalesStructureItemType.Zone:
                    Settings.Current.SelectedZoneItemId = item.ItemId;
                    Settings.Current.SelectedZoneName = item.Name;
                    break;
                case SalesStructureItemType.Region:
                    Settings.Current.SelectedRegionItemId = item.ItemId;
                    Settings.Current.SelectedRegionName = item.Name;
                    break;
                case SalesStructureItemType.Territory:
                    // The old id is captured before it is overwritten so a change of territory can
                    // be detected.
                    var previousId = Settings.Current.SelectedTerritoryItemId;
                    Settings.Current.SelectedTerritoryItemId = item.ItemId;
                    Settings.Current.SelectedTerritoryName = item.Name;

                    // Delete previous data and trigger data syncronization if user selected another territory.
                    if (previousId != item.ItemId && Settings.IsOfflineSupportEnabled)
                    {
                        // Sync status and the last sync time are reset before the trigger message
                        // is sent, so the sync that follows runs now and starts from scratch for
                        // the new territory.
                        await offlineDataSyncSvc.ResetSyncStatusAsync();
                        Settings.Current.LastSyncLocalTime = DateTime.MinValue;
                        MessagingCenter.Send<object>(this, "TriggerOfflineDataSync");
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets page title depending on items type.
        /// </summary>
        /// <returns>The page title.</returns>
        string GetPageTitle()
        {
            // Types not listed keep an empty title.
            var title = string.Empty;

            switch(itemsType)
            {
                case SalesStructureItemType.Segment:
                    title = LocalResourcesManager.Instance.GetString("Segment");
                    break;
                case SalesStructureItemType.Zone:
                    title = LocalResourcesManager.Instance.GetString("Zone");
                    break;
                case SalesStructureItemType.Region:
                    title = LocalResourcesManager.Instance.GetString("Region");
                    break;
                case SalesStructureItemType.Territory:
                    title = LocalResourcesManager.Instance.GetString("Territory");
                    break;
            }

            return title;
        }

        /// <summary>
        /// Gets children items type.
        /// </summary>
        /// <returns>The children item type async.</returns>
        /// <param name="salesStructureItemId">Parent item id.</param>
        async Task<SalesStructureItemType?> GetChildrenItemsTypeAsync(int salesStructureItemId)
        {
            // Check if there are some children with default type.
            var defaultChildrenType = GetDefaultChildrenItemsType(itemsType);

            // Territory has no default child type, so territory pages never reach this query.
            if (defaultChildrenType.HasValue)
            {
                // Only one matching child is needed to confirm the default level exists under this
                // item.
                var item = await connection.Table<SalesStructureItem>().Where(x => x.ParentSalesStructureId == salesStructureItemId 
                                                                                   && x.Type == defaultChildrenType)
                                                                              .FirstOrDefaultAsync();

                if (item != null)
                {
                    return defaultChildrenType;
                }
                else
                {
                    // If there are no item with default type then get next parent item type;
                    // below a region there is none, so its children stay territories.
                    return GetDefaultChildrenItemsType(defaultChildrenType.Value) ?? defaultChildrenType;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets default type of children items for specified parent type.
        /// </summary>
        /// <returns>The default children items type.</returns>
        /// <param name="parentType">Type of parent item.</param>
        SalesStructureItemType? GetDefaultChildrenItemsType(SalesStructureItemType parentType)
        {
            switch(parentType)
            {
                case SalesStructureItemType.Segment:
                    return SalesStructureItemType.Zone;
                case SalesStructureItemType.Zone:
                    return SalesStructureItemType.Region;
                case SalesStructureItemType.Region:
                    return SalesStructureItemType.Territory;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Loads sales structure items from database by specified type.
        /// </summary>
        /// <returns>The items from local db.</returns>
        async Task<List<SalesStructureItem>> LoadItemsFromLocalDbAsync()
        {
            List<SalesStructureItem> items;

            switch(this.itemsType)
            {
                case SalesStructureItemType.Zone:
                    // Every level except Segment needs a parent id. The constructor accepts null
                    // only for the first level.
                    items = await GetZonesAsync(parentSalesStructureId.Value);
                    break;
                case SalesStructureItemType.Region:
                    items = await GetRegionsAsync(parentSalesStructureId.Value);
                    break;
                case SalesStructureItemType.Territory:
                    items = await GetTerritoriesAsync(parentSalesStructureId.Value);
                    break;
                case SalesStructureItemType.Segment:
                    items = await GetSegmentsAsync();
                    break;
                default:
                    // Unknown types produce an empty list rather than an error.
                    items = new List<SalesStructureItem>();
                    break;
            }

            // Add 'All' option for current items type if it is not in the list yet.
            SalesStructureItem allOption = null;

            // Segment pages never get an "All" row, and GetSegmentsAsync filters it out as well.
            if (itemsType != SalesStructureItemType.Segment)
            {
                // The "All" row is stored per type under the reserved id and has no parent filter,
                // so it is shared by every parent.
                allOption = await connection.Table<SalesStructureItem>().Where(x => x.Type.Equals(itemsType)
                                                                                  && x.ItemId == AllOptionParentId).FirstOrDefaultAsync();
            }

            // This check keeps the "All" row from appearing twice when the type query already
            // returned it.
            var hasAllOption = items.Any(x => x.ItemId.Equals(AllOptionParentId));

            if (allOption != null && !hasAllOption)
            {
                items.Add(allOption);
            }

            return items;
        }

        /// <summary>
        /// Gets the segments async.
        /// </summary>
        /// <returns>The segments async.</returns>
        async Task<List<SalesStructureItem>> GetSegmentsAsync()
        {
            // The reserved "All" id is excluded at the first level.
            return await connection.Table<SalesStructureItem>().Where(x => x.Type == SalesStructureItemType.Segment
                                                                         && x.ItemId != AllOptionParentId).ToListAsync();
        }

        /// <summary>
        /// Gets the zones async.
        /// </summary>
        /// <returns>The zones async.</returns>
        /// <param name="segmentId">Segment Salesforce identifier.</param>
        async Task<List<SalesStructureItem>> GetZonesAsync(int segmentId)
        {
            return await connection.Table<SalesStructureItem>().Where(x => x.Type == SalesStructureItemType.Zone
                                                                     && x.ParentSalesStructureId == segmentId).ToListAsync();
        }

        /// <summary>
        /// Gets the regions async.
        /// </summary>
        /// <returns>The regions async.</returns>
        /// <param name="zoneId">Zone Salesforce identifier.</param>
        async Task<List<SalesStructureItem>> GetRegionsAsync(int zoneId)
        {
            // When the zone page's "All" row was picked, this gathers regions from every zone of
            // the segment saved in settings, so a segment must be selected before this page opens.
            if (zoneId == AllOptionParentId)
            {
                var zonesIds = (from zone in await GetZonesAsync(Settings.SelectedSegmentItemId)
                                select zone.ItemId);
                // Zone ids are ints, so they are joined straight into the IN list. For example,
                // zones 4 and 9 give "IN(4,9)".
                var querySql = "SELECT * FROM SalesStructureItem "
                             + $"WHERE Type = {(int)SalesStructureItemType.Region} "
                             + $"AND ParentSalesStructureId IN({ string.Join(",", zonesIds) })";

                return await connection.QueryAsync<SalesStructureItem>(querySql);
            }
            else
            {
                return await connection.Table<SalesStructureItem>().Where(x => x.Type == SalesStructureItemType.Region 
                                                                                 && x.ParentSalesStructureId == zoneId).ToListAsync();
            }
        }

        /// <summary>
        /// Gets the territories async.
        /// </summary>
        /// <returns>The territories async.</returns>
        /// <param name="regionId">Region Salesforce identifier.</param>
        async Task<List<SalesStructureItem>> GetTerritoriesAsync(int regionId)
        {
            // The same "All" expansion one level down: territories of every region under the zone
            // saved in settings.
            if (regionId == AllOptionParentId)
            {
                // If the saved zone is itself the "All" id, this call expands again through the
                // saved segment. So the choice can cascade up two levels.
                var regionsIds = (from region in await GetRegionsAsync(Settings.SelectedZoneItemId)
                                  select region.ItemId);
                var querySql = "SELECT * FROM SalesStructureItem "
                             + $"WHERE Type = {(int)SalesStructureItemType.Territory} "
                             + $"AND ParentSalesStructureId IN({ string.Join(",", regionsIds) })";

                return await connection.QueryAsync<SalesStructureItem>(querySql);
            }
            else
            {
                return await connection.Table<SalesStructureItem>().Where(x => x.Type == SalesStructureItemType.Territory
                                                                        && x.ParentSalesStructureId == regionId).ToListAsync();
            }
        }
    }
}
