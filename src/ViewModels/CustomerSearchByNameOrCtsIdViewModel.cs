/*
 * Finds customers from a single text box, either through the remote search service when the device
 * is connected or through the local SQLite customer table when it is not. The search command picks
 * the path and builds the request from TextToSearch plus the shared filter ids. Both paths end by
 * filling Customers and originalCustomersResponse and setting NoSearchResults, so the base class
 * filter can work over the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Requests;
using DravaRo.Client.Persistance;
using DravaRo.Client.UI.Localization;
using Xamarin.Forms;

namespace DravaRo.Client.ViewModels
{
    public class CustomerSearchByNameOrCtsIdViewModel : CustomerSearchViewModelBase
    {
        /// <summary>
        /// Starts empty. An empty value does not parse as a number, so offline it becomes the
        /// pattern "%%", which matches every customer with a non-null first name.
        /// </summary>
        public string TextToSearch { get; set; } = string.Empty;

        public CustomerSearchByNameOrCtsIdViewModel()
        {
            Title = LocalResourcesManager.Instance.GetString("lblCustomerNameorCTSID");
            // Command takes a plain action, so the async search is wrapped in a lambda and runs
            // without the caller awaiting it.
            SearchCommand = new Command(async () => await ExecuteSearchCommandAsync());
        }

        public ICommand SearchCommand { get; private set; }

        protected override SearchCustomerRequestModel GetSearchParams()
        {
            // Uses the name-or-id request subtype, which is what ExecuteSearchCommandAsync casts
            // back to before calling the typed service method.
            var searchparams = new SearchCustomerByNameOrCtsIdRequestModel()
            {
                NameOrCtsId = TextToSearch
            };
            SetCommonParams(ref searchparams);

            return searchparams;
        }

        private async Task ExecuteSearchCommandAsync()
        {
            // Connection state alone chooses the source. Only the offline branch decides locally
            // whether the text is an id or a name.
            if (Settings.IsConnected)
            {
                var searchparams = (SearchCustomerByNameOrCtsIdRequestModel)GetSearchParams();
                await ExecuteSearchAsync(searchparams, customerSearchSvc.SearchByNameOrCtsIdAsync);
            }
            else
            {
                await ExecuteOfflineSearchAsync();
            }
        }

        private async Task ExecuteOfflineSearchAsync()
        {
            // Mirrors the base search guard: a second tap while a search runs is ignored rather
            // than queued.
            if (IsBusy)
            {
                return;
            }

            Customers.Clear();
            IsBusy = true;

            try
            {
                var cnn = SQLiteDb.GetAsyncConnection();
                IEnumerable<Models.Local.LocalCustomer> customers = Enumerable.Empty<Models.Local.LocalCustomer>();
                // Text that parses as an integer is treated as an exact CtsId, so "1234" matches
                // CtsId 1234 only and "0042" matches 42. Anything else, such as "smi", becomes the
                // pattern "%smi%" against CustomerFirstName.
                if (int.TryParse(TextToSearch, out int ctsId ))
                {
                    customers = await cnn.Table<Models.Local.LocalCustomer>().Where(x => x.CtsId == ctsId).ToListAsync();
                }
                else
                {
                    var query = "SELECT * FROM LocalCustomer WHERE CustomerFirstName LIKE ?";
                    // The text is passed as a query parameter rather than spliced into the SQL,
                    // and the surrounding % signs make it a substring match.
                    customers = await cnn.QueryAsync<Models.Local.LocalCustomer>(query, "%" + TextToSearch + "%");
                }

                if (customers.Any())
                {
                    // Converts each local row into the same Customer model the online search
                    // returns, turning the numeric sales and technician counts into strings.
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
                        StatusValue = x.StatusValue,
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

                    // Keeps the unfiltered results so that FilterCustomersByName in the base class
                    // can narrow and restore them.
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
                // Any database failure ends here, and the finally block still clears IsBusy so
                // later searches are not blocked.
                ShowMessage("Customer Search Error", "There was an error during the search, please try again or contact your administrator.");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
