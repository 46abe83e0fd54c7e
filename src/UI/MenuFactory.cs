using System;
using System.Collections.Generic;
using System.Linq;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Local;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Views;
using DravaRo.Client.Views.Common;
using DravaRo.Client.Views.SalesEvents;
using Xamarin.Forms;

namespace DravaRo.Client.UI
{
    /// <summary>
    /// Builds the app's menus. Entries whose pages have an offline path are listed offline too.
    /// </summary>
    public static class MenuFactory
    {
        public static DrarebexMenu GetMenu(MenuType menuType)
        {
            if (menuType == MenuType.SalesTerritories)
            {
                // Listed offline so that a tap can tell why it is blocked.
                return new DrarebexMenu(LocalResourcesManager.Instance.GetString("Menu"), new[]
                {
                    new DrarebexMenuItem("Segment", new Lazy<Page>(() => new SalesStructureItemsPage(SalesStructureItemType.Segment, null))) { IsVisibleOffline = true }
                });
            }

            return new DrarebexMenu(LocalResourcesManager.Instance.GetString("Menu"), new[]
            {
                new DrarebexMenuItem("lblCustomerNameorCTSID", new Lazy<Page>(() => new CustomerSearchByNamePage())) { IsVisibleOffline = true },
                new DrarebexMenuItem("MapView", new Lazy<Page>(() => new CustomerSearchOnMapPage())) { ShouldCheckLocationPermissions = true },
                new DrarebexMenuItem("ClosestShops", new Lazy<Page>(() => new ClosestShopsPage())) { ShouldCheckLocationPermissions = true, IsVisibleOffline = true },
                new DrarebexMenuItem("MySSOListing", new Lazy<Page>(() => new CustomerTargetListingPage())) { IsVisibleOffline = true },
                new DrarebexMenuItem("New customer", new Lazy<Page>(() => new CustomerWizardPage()))
            });
        }

        /// <summary>
        /// A type with subtypes opens the menu of its subtypes, each opening the new event form; a
        /// type without subtypes opens its yes/no survey, which is saved online only.
        /// </summary>
        public static DrarebexMenu GetNewSalesEventMenu(IEnumerable<SalesEventType> types, Customer customer)
        {
            var isUkOrIreland = string.Equals(customer.CustomerCountry, "UK & IRELAND", StringComparison.InvariantCultureIgnoreCase);

            return new DrarebexMenu(LocalResourcesManager.Instance.GetString("SalesEvent"), types.Select(type => type.SubTypes.Any()
                ? new DrarebexMenuItem(type.TypeName, new Lazy<Page>(() => new MenuPage(new DrarebexMenu(type.TypeName, type.SubTypes.Select(subType =>
                    new DrarebexMenuItem(subType.SubTypeName, new Lazy<Page>(() => new NewSalesEventsPage(customer,
                        new SalesEventForAdding(customer.ID, isUkOrIreland, subType.ActivitySubTypeId, subType.SubTypeName, type.TypeName) { ActivityTypeId = type.ActivityTypeId })))
                    { IsVisibleOffline = true }).ToList())))) { IsVisibleOffline = true }
                : new DrarebexMenuItem(type.TypeName, new Lazy<Page>(() => new NewSalesEventSurveyPage(type.TypeName, customer.ID)))).ToList());
        }
    }
}
