/*
 * Base for the app's view models. It holds the page navigation and localized resources built from
 * the display-language setting, and exposes settings shortcuts and a segment/territory breadcrumb.
 * It also registers service implementations with DependencyService, checks location permission and
 * GPS state, and raises alerts through MessagingCenter.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using MvvmHelpers;
using DravaRo.Client.Geolocation;
using DravaRo.Client.Helpers;
using DravaRo.Client.Services;
using DravaRo.Client.Services.Sync;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace DravaRo.Client.ViewModels
{
    public class ViewModelBase : BaseViewModel
    {
        /// <summary>
        /// Resource base name that the constructor passes to LocalizedResources together with this
        /// assembly.
        /// </summary>
        private const string ResourceId = "DravaRo.Client.UI.Resx.AppResources";

        /// <summary>
        /// Navigation is optional; when omitted it stays null, so derived code that pushes pages
        /// needs one passed in.
        /// </summary>
        public ViewModelBase(INavigation navigation = null)
        {
            Navigation = navigation;

            // The culture is read once, in the constructor, so an existing view model keeps its
            // Resources if DisplayLanguage changes later.
            var locale = new CultureInfo(Settings.Current.DisplayLanguage);
            Resources = new LocalizedResources(ResourceId, typeof(ViewModelBase).GetTypeInfo().Assembly, locale);
        }

        protected INavigation Navigation { get; }

        public LocalizedResources Resources { get; private set; }

        public Settings Settings => Settings.Current;

        public string AuthToken => Settings.AccessToken;

        /// <summary>
        /// For example, segment "North" and territory "Zone 2" give "North / Zone 2".
        /// </summary>
        public string Breadcrumb => string.Format(
            "{0} / {1}",
            Settings.Current.SelectedSegmentName,
            Settings.Current.SelectedTerritoryName);

        /// <summary>
        /// Maps each service interface to its implementation, so DependencyService.Get for these
        /// interfaces resolves them once this has run.
        /// </summary>
        public static void Init()
        {
            DependencyService.Register<ILoginService, LoginService>();
            DependencyService.Register<ISalesStructureService, SalesStructureService>();
            DependencyService.Register<ISalesStructureSyncService, SalesStructureSyncService>();
            DependencyService.Register<ICustomerSearchService, CustomerSearchService>();
            DependencyService.Register<ICustomerDetailsService, CustomerDetailsService>();
            DependencyService.Register<IAppResourcesSyncService, AppResourcesSyncService>();
            DependencyService.Register<ILookupDataSyncService, LookupDataSyncService>();
            DependencyService.Register<ICustomerContactsService, CustomerContactsService>();
            DependencyService.Register<ISalesEventsService, SalesEventService>();
            DependencyService.Register<ISalesEventCreationService, SalesEventCreationService>();
            DependencyService.Register<ISalesEventSurveyService, SalesEventSurveyService>();
            DependencyService.Register<ICustomersSyncService, CustomerSyncService>();
            DependencyService.Register<ICustomersContactsSyncService, CustomersContactsSyncService>();
            DependencyService.Register<ISalesEventsSyncService, SalesEventsSyncService>();
            DependencyService.Register<IOfflineDataSyncService, OfflineDataSyncService>();
            DependencyService.Register<ICustomerWizardService, CustomerWizardService>();
        }

        public async Task<bool> AskForLocationPermissionAsync()
        {
            // The check comes first so that an already granted permission does not trigger a
            // request.
            var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (permissionStatus != PermissionStatus.Granted)
            {
                var permissions = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                // If the request result has no Location entry, the earlier status is kept, so the
                // method returns false.
                if (permissions.ContainsKey(Permission.Location))
                {
                    permissionStatus = permissions[Permission.Location];
                }
            }

            return permissionStatus == PermissionStatus.Granted;
        }

        public bool IsGpsEnabled()
        {
            // Only Android asks the IGps dependency; every other platform reports GPS as enabled
            // without checking.
            if (Device.RuntimePlatform == Device.Android)
            {
                return DependencyService.Get<IGps>().IsGpsEnabled;
            }

            return true;
        }

        protected void ShowMessage(string title, string message)
        {
            var msg = new AlertMessage
            {
                Title = title,
                Message = message
            };

            // Sent with this instance as sender under the "Message" key, so only subscribers to
            // that key receive the alert.
            MessagingCenter.Send<object, AlertMessage>(this, "Message", msg);
        }

        protected void ShowLocalizedMessage(string titleKey, string messageKey)
        {
            // Looks up both keys through LocalResourcesManager.Instance, not through this
            // instance's Resources property.
            ShowMessage(
                LocalResourcesManager.Instance.GetString(titleKey),
                LocalResourcesManager.Instance.GetString(messageKey));
        }
    }
}
