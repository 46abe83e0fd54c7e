/*
 * Loads a customer's sales events and the sales event types that can be used to add new ones, from
 * the sales events service when connected or from local SQLite tables when offline. The
 * constructor sets the app-wide selected segment from the category, and the later service calls
 * read that segment. It also subscribes to "SalesEventAdded" messages so the events list can be
 * refreshed. LoadSalesEventsAsync must run before the add command is useful, because the command
 * reads the types list that the load fills. IsBusy keeps a load and a refresh from overlapping.
 */
namespace DravaRo.Client.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Helpers;
    using MvvmHelpers;
    using Persistance;
    using DravaRo.Client.Models;
    using DravaRo.Client.Models.Local;
    using Services;
    using UI;
    using UI.Localization;
    using Views.Common;
    using Xamarin.Forms;

    /// <summary>
    /// SalesEvents is an observable range collection, so the view sees its Clear and AddRange
    /// updates; SalesEventsTypes is a plain list that is read only when the add command runs.
    /// </summary>
    public class SalesEventsViewModel : ViewModelBase
    {
        private readonly ISalesEventsService salesEventsSvc;
        private readonly SalesEventsCategory category;
        private bool salesEventsLoaded;
        private bool noSalesEvents;

        public ObservableRangeCollection<SalesEvent> SalesEvents { get; set; } = new ObservableRangeCollection<SalesEvent>();

        public List<SalesEventType> SalesEventsTypes { get; set; } = new List<SalesEventType>();

        public SalesEventsViewModel(
            INavigation navigation,
            Customer customer,
            SalesEventsCategory category)
            : base(navigation)
        {
            // Only Prospective and Commercial change the static App.SelectedSegment. Any other
            // category keeps whatever segment was set before, and every service call in this class
            // passes that shared value.
            switch (category)
            {
                case SalesEventsCategory.Prospective:
                    App.SelectedSegment = ApplicationSegment.Prospective;
                    break;

                case SalesEventsCategory.Commercial:
                    App.SelectedSegment = ApplicationSegment.CommercialAllDRAREBEX;
                    break;
            }

            salesEventsSvc = DependencyService.Get<ISalesEventsService>();
            // The lambda captures the customer argument rather than reading the Customer property,
            // so assigning Customer later does not change which customer the new-event menu is
            // built for.
            this.AddSalesEventCommand = new Command(async () => await this.ExecuteAddSalesEventCommandAsync(customer));
            this.Customer = customer;
            this.category = category;
            this.Title = LocalResourcesManager.Instance.GetString("SalesEvent");

            // The message payload is ignored; the handler simply queries the events list again.
            MessagingCenter.Subscribe<NewSalesEventViewModel, SalesEventForAdding>(
                this,
                "SalesEventAdded",
                async (sender, salesEventAdded) => await this.OnSalesEventAddedAsync());
        }

        public Customer Customer { get; set; }

        public bool NoSalesEvents
        {
            get { return this.noSalesEvents; }
            set { this.SetProperty(ref this.noSalesEvents, value); }
        }

        public ICommand AddSalesEventCommand { get; private set; }

        public async Task LoadSalesEventsAsync()
        {
            // A call made while a load or a post-add refresh is running returns at once and is
            // dropped, not queued.
            if (this.IsBusy)
            {
                return;
            }

            this.IsBusy = true;

            try
            {
                // Both requests start before the await, so they run concurrently. If either one
                // faults, WhenAll rethrows into the catch below.
                if (Settings.IsConnected)
                {
                    // load both categories with SEs and SET tasks to avoid multiple loadings
                    var taskList = new List<Task>
                    {
                        this.InitSalesEventsAsync(),
                        this.InitSalesEventsTypesAsync()
                    };

                    await Task.WhenAll(taskList);
                }
                else
                {
                    // Offline, the two steps run one after the other, and the types step may
                    // return early.
                    await this.InitOfflineSalesEventsAsync();
                    await this.InitOfflineSalesEventsTypesAsync();
                }
            }
            catch (System.Exception)
            {
                // Any failure on either path ends in this one message, and the collections keep
                // whatever was filled before the exception.
                this.ShowLocalizedMessage("Information", "ErrorLoadingSalesEvents");
            }
            finally
            {
                // Resetting IsBusy here keeps a failed load from blocking every later load or
                // refresh.
                this.IsBusy = false;
            }
        }

        private async Task InitOfflineSalesEventsAsync()
        {
            // Load Sales Events
            var localSalesEvents = await SQLiteDb.GetAsyncConnection().Table<LocalCustomerSalesEvent>().Where(x => x.CustomerId == Customer.ID).ToListAsync();
            SalesEvents.Clear();
            SalesEvents.AddRange(localSalesEvents.Select(
                x => new SalesEvent
                {
                    ActivityTypeName = x.ActivityTypeDescription,
                    Comments = x.Comments,
                    EventStatusDescription = x.EventStatusDescription,
                    OutlookSentFlag = x.ExchangeAppointmentAddToOutlookFlag,
                    JobberPresent = x.JobberPresent ? "Yes" : "No",
                    CompletedDate = x.EventEndDate.ToString(),
                    CreatedBy = x.CreatedBy
                }));

            NoSalesEvents = !SalesEvents.Any();
        }

        private async Task ExecuteAddSalesEventCommandAsync(Customer customer)
        {
            if (!this.SalesEventsTypes.Any())
            {
                this.ShowLocalizedMessage("Information", "NoSalesEventTypesDefine");
            }
            else
            {
                MenuPage menu = new MenuPage(MenuFactory.GetNewSalesEventMenu(this.SalesEventsTypes, customer));
                await Navigation.PushAsync(menu);
            }
        }

        private async Task InitSalesEventsAsync()
        {
            // The list is cleared before the request is awaited, so it stays empty while the
            // request runs, and it remains empty if the request throws.
            this.SalesEvents.Clear();

            var salesEvents = await this.salesEventsSvc.GetSalesEventsAsync(
                this.AuthToken,
                this.Customer.ID,
                App.SelectedSegment);

            if (salesEvents.Any())
            {
                this.SalesEvents.AddRange(salesEvents);
                this.NoSalesEvents = false;
            }
            else
            {
                this.NoSalesEvents = true;
            }
        }

        private async Task InitSalesEventsTypesAsync()
        {
            var salesEventsTypes = await this.salesEventsSvc.GetSalesEventsTypesAsync(
                this.AuthToken,
                this.Customer.ID,
                App.SelectedSegment,
                Helpers.Settings.Current.SelectedSegmentItemId);

            // The existing types are replaced only when the service returns some. An empty result
            // keeps the previous list and shows a message with an empty title.
            if (salesEventsTypes.Any())
            {
                this.SalesEventsTypes.Clear();
                this.SalesEventsTypes.AddRange(salesEventsTypes);
            }
            else
            {
                this.ShowLocalizedMessage(string.Empty, "NoSalesEventTypesDefine");
            }
        }

        private async Task InitOfflineSalesEventsTypesAsync()
        {
            // Offline types are loaded only while the list is empty. Because this method adds rows
            // without clearing, repeated offline loads don't duplicate entries, and types fetched
            // online are kept.
            if (SalesEventsTypes.Any())
            {
                return;
            }

            var cnn = SQLiteDb.GetAsyncConnection();

            // Type rows are filtered by the customer's StatusId.
            var localSalesEventTypes = await cnn.Table<LocalSalesEventType>().Where(salesEventType => salesEventType.CustomerStatus.Equals(Customer.StatusId)).ToListAsync();

            foreach (var localSalesEventsType in localSalesEventTypes)
            {
                if (localSalesEventsType.Admin == 1 && Customer.CustomerTypeId != "52")
                {
                    // Si es una tarea de Administrator pero el cliente no es Labels (52) no se agrega
                    continue;
                }

                Models.SalesEventType salesEventType = new Models.SalesEventType
                {
                    ActivityTypeId = localSalesEventsType.ActivityTypeId,
                    TypeName = localSalesEventsType.TypeName
                };
                // Sub-types come from the same table: rows that share this ActivityTypeId and have
                // an ActivitySubTypeId above zero. This runs one extra query per type kept.
                var localSubTypes = await cnn.Table<LocalSalesEventType>().Where(x => x.ActivityTypeId == localSalesEventsType.ActivityTypeId && x.ActivitySubTypeId > 0).ToListAsync();

                // Select is deferred, so the sub-type objects are built from the already fetched
                // list each time SubTypes is enumerated.
                salesEventType.SubTypes = localSubTypes.Select(x => new SalesEventSubType
                {
                    ActivityTypeId = x.ActivityTypeId,
                    ActivitySubTypeId = x.ActivitySubTypeId,
                    SubTypeName = x.TypeName
                });
                SalesEventsTypes.Add(salesEventType);
            }
        }

        private async Task OnSalesEventAddedAsync()
        {
            // If a load is already running, this refresh is skipped, and the new event shows only
            // when that load or a later one fetches the list.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // When offline, nothing is reloaded, so the list keeps its earlier contents.
                if (Settings.IsConnected)
                {
                    await this.InitSalesEventsAsync();
                }
            }
            catch (System.Exception)
            {
                this.ShowLocalizedMessage("Information", "ErrorLoadingSalesEvents");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
