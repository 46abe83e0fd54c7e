/*
 * Builds the target-listing menu. It loads customers from the remote service when connected, or
 * from local rows that have a Target when offline. It then groups them by each target name in
 * their Target field and turns every group into a menu item that opens a details page. Once
 * TargetListings holds items, later calls return at once, so grouping runs only until a non-empty
 * menu has been built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmHelpers;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Requests;
using DravaRo.Client.Persistance;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Views;
using Xamarin.Forms;

namespace DravaRo.Client.ViewModels
{
    public class CustomerTargetListingViewModel : CustomerSearchViewModelBase
    {
        public ObservableRangeCollection<DrarebexMenuItem> TargetListings { get; set; } = new ObservableRangeCollection<DrarebexMenuItem>();

        public CustomerTargetListingViewModel()
        {
            Title = LocalResourcesManager.Instance.GetString("MySSOListing");
        }

        public async Task SearchCustomersAsync()
        {
            // Listings already built are kept. An empty result leaves TargetListings empty, so the
            // next call searches again.
            if (TargetListings.Any())
                return;

            if (Settings.IsConnected)
            {
                var searchParams = GetSearchParams();
                await ExecuteSearchAsync(searchParams, customerSearchSvc.GetTargetListingsAsync);
            }
            else
            {
                await ExecuteOfflineSearchAsync();
            }

            // Both search paths end with IsBusy false, so it is raised again to cover the grouping
            // work below.
            IsBusy = true;
            // Single-target customers are grouped by the trimmed value, like the values split out
            // below.
            var targetList = Customers.Where(x => !string.IsNullOrWhiteSpace(x.Target) && !x.Target.Contains(","))
                .GroupBy(x => x.Target.Trim())
                .ToDictionary(x => x.Key, x => x.ToList());

            // Customers without a Target are skipped. A customer whose Target is "A, B" is added to
            // both "A" and "B".
            var multiTargetCustomers = Customers.Where(c => c.Target != null && c.Target.Contains(",")).ToList();
            foreach (var customer in multiTargetCustomers)
            {
                // Empty pieces from stray commas are dropped before trimming, so "North, South,"
                // gives "North" and "South".
                var customerTargets = customer.Target.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToList();
                foreach (var target in customerTargets)
                {
                    // Adds to a group that may already exist from the single-target pass, so a
                    // customer with "North" and one with "North, South" both land in "North".
                    if (targetList.ContainsKey(target))
                        targetList[target].Add(customer);
                    else
                        targetList.Add(target, new List<Customer>() { customer });
                }
            }

            var menuItems = new List<DrarebexMenuItem>();

            foreach (var target in targetList)
            {
                // The title shows the group size, such as "North (2)".
                var title = $"{target.Key} ({target.Value.Count})";
                // The page is built only when the item is first opened. Each lambda captures its
                // own dictionary entry, so the page gets that listing's name and customers.
                Lazy<Page> destPage = new Lazy<Page>(() => new CustomerTargetListingDetailsPage(target.Key, target.Value));

                menuItems.Add(new DrarebexMenuItem(title, destPage));
            }

            // Filling TargetListings here is what makes later calls to SearchCustomersAsync return
            // early.
            TargetListings.AddRange(menuItems);
            IsBusy = false;
        }


        protected override SearchCustomerRequestModel GetSearchParams()
        {
            // Only the common filter ids and token are sent, since listings have no search text.
            var searchparams = new SearchCustomerRequestModel();
            SetCommonParams(ref searchparams);

            return searchparams;
        }

        private async Task ExecuteOfflineSearchAsync()
        {
            if (IsBusy)
            {
                return;
            }

            Customers.Clear();
            IsBusy = true;

            try
            {
                var cnn = SQLiteDb.GetAsyncConnection();
                // Offline, only rows with a non-empty Target are loaded, since rows without one
                // would join no listing.
                var customers = await cnn.Table<Models.Local.LocalCustomer>().Where(x => x.Target != null && x.Target != string.Empty).ToListAsync();
                if (customers.Any())
                {
                    var list = customers.Select(x => new Customer()
                    {
                        ID = x.CtsId,
                        Name = x.CustomerFirstName,
                        CustomerName = x.CustomerFirstName,
                        Address = x.Address,
                        City = x.City,
                        State = x.State,
                        Zip = x.Zip,
                        ZipExt = x.ZipExt,
                        CustomerTypeName = x.CustomerTypeName,
                        CustomerTypeId = x.CustomerTypeId,
                        CustomerCountry = x.CustomerCountry,
                        Status = x.Status,
                        StatusId = x.StatusId,
                        ApprovedCollisionTarget = x.ApprovedCollisionTarget,
                        ApprovedCommercialTarget = x.ApprovedCommercialTarget,
                        UnapprovedCollisionTarget = x.UnapprovedCollisionTarget,
                        UnapprovedCommercialTarget = x.UnapprovedCommercialTarget,
                        Distributor = x.Distributors,
                        PaintLines = x.PaintLines,
                        AppType = x.AppType,
                        ShopValue = x.AnnualShopSales.ToString(),
                        NumberOfTechnicians = x.NumberOfTechnicians.ToString(),
                        Target = x.Target,
                        Latitude = x.Latitude,
                        Longitude = x.Longitude
                    });

                    originalCustomersResponse = list.ToList();
                    Customers.AddRange(list);
                    NoSearchResults = false;
                }
                else
                {
                    NoSearchResults = true;
                }
            }
            catch (Exception)
            {
                // A failure leaves Customers empty, so SearchCustomersAsync builds no menu items,
                // and a later call can try again.
                ShowLocalizedMessage("Information", "CustomerSearchError");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
