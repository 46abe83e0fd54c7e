/*
 * Holds app-wide preferences and session data behind one shared instance, Settings.Current,
 * created on first access. Most properties read and write straight through to the CrossSettings
 * store on every access, with no caching, so values survive restarts and their setters raise no
 * PropertyChanged. On Android, AccessToken and Pin go to CrossSecureStorage instead. IsConnected
 * and IsNotConnected exist only in memory, are kept as opposites and notify bindings when they
 * change.
 */
using MvvmHelpers;
using Plugin.SecureStorage;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace DravaRo.Client.Helpers
{
    public class Settings : ObservableObject
    {
        /// <summary>
        /// In-memory only; starts as connected, and isNotConnected below starts false to match.
        /// </summary>
        private bool isConnected = true;
        /// <summary>
        /// Null until Current is first read.
        /// </summary>
        private static Settings settings;

        /// <summary>
        /// Resolved on each access, so every property call goes to the current platform settings
        /// store.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        public static Settings Current => settings ?? (settings = new Settings());

        /// <summary>
        /// On Android the token lives in secure storage, and elsewhere in CrossSettings under the
        /// same key name. A read failure is reported to App Center Crashes with the platform and
        /// returns an empty string instead of throwing.
        /// </summary>
        public string AccessToken
        {
            get
            {
                try
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        return CrossSecureStorage.Current.GetValue(nameof(AccessToken));
                    }
                    else
                    {
                        return AppSettings.GetValueOrDefault(nameof(AccessToken), string.Empty);
                    }

                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex,
                        new Dictionary<string, string>
                        {{"Extended Message", "Trying to get AccessToken"},
                            {"Platform", Device.RuntimePlatform.ToString()}});
                }
                return "";
            }

            // Only the Android secure-storage write is guarded. A failure there is reported and
            // swallowed, so the token is not saved and the caller is not told.
            set
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    try
                    {
                        CrossSecureStorage.Current.SetValue(nameof(AccessToken), value);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex,
                            new Dictionary<string, string>
                            {
                                {"Extended Message", "Exception loading SecureStorageKeys."},
                                {"Platform", Device.RuntimePlatform.ToString()}
                            });
                    }
                }
                else
                {
                    AppSettings.AddOrUpdateValue(nameof(AccessToken), value);
                }
            }
        }

        /// <summary>
        /// Same platform split as AccessToken but without a try/catch, so any storage exception
        /// reaches the caller.
        /// </summary>
        public string Pin
        {
            get
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    return CrossSecureStorage.Current.GetValue(nameof(Pin));
                }
                else
                {
                    return AppSettings.GetValueOrDefault(nameof(Pin), string.Empty);
                }
            }

            set
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    CrossSecureStorage.Current.SetValue(nameof(Pin), value);
                }
                else
                {
                    AppSettings.AddOrUpdateValue(nameof(Pin), value);
                }
            }
        }

        /// <summary>
        /// Added to LoggedInDateTimeUtc by AuthHelpers.IsUserSessionExpired. It defaults to 0 when
        /// never set, which makes a session expire at its own login instant.
        /// </summary>
        public int SessionExpirationTimeInSeconds
        {
            get => AppSettings.GetValueOrDefault(nameof(SessionExpirationTimeInSeconds), 0);
            set => AppSettings.AddOrUpdateValue(nameof(SessionExpirationTimeInSeconds), value);
        }

        public string DrarebexId
        {
            get => AppSettings.GetValueOrDefault(nameof(DrarebexId), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(DrarebexId), value);
        }

        public bool ShouldRemember
        {
            get => AppSettings.GetValueOrDefault(nameof(ShouldRemember), false);
            set => AppSettings.AddOrUpdateValue(nameof(ShouldRemember), value);
        }

        public string DisplayLanguage
        {
            get => AppSettings.GetValueOrDefault(nameof(DisplayLanguage), "en");
            set => AppSettings.AddOrUpdateValue(nameof(DisplayLanguage), value);
        }

        /// <summary>
        /// Each endpoint setting has its own key and its own default address, which is used until a
        /// value is stored.
        /// </summary>
        public string ApiEndpoint
        {
            get => AppSettings.GetValueOrDefault(nameof(ApiEndpoint), "https://webservices.example/RefinishWebAPI");
            set => AppSettings.AddOrUpdateValue(nameof(ApiEndpoint), value);
        }

        public string ProdApiEndpoint
        {
            get => AppSettings.GetValueOrDefault(nameof(ProdApiEndpoint), "https://services.example/RefinishWebAPI");
            set => AppSettings.AddOrUpdateValue(nameof(ProdApiEndpoint), value);
        }

        public string TestApiEndpoint
        {
            get => AppSettings.GetValueOrDefault(nameof(TestApiEndpoint), "https://stg-services.example/RefinishWebAPI");
            set => AppSettings.AddOrUpdateValue(nameof(TestApiEndpoint), value);
        }

        /// <summary>
        /// Defaults to the name of ApiEnvironment.Prod in upper case, so "PROD" for a member
        /// spelled Prod.
        /// </summary>
        public string ApiEnvironment
        {
            get => AppSettings.GetValueOrDefault(nameof(ApiEnvironment), Models.Requests.ApiEnvironment.Prod.ToString().ToUpper());
            set => AppSettings.AddOrUpdateValue(nameof(ApiEnvironment), value);
        }

        public bool AppReady
        {
            get => AppSettings.GetValueOrDefault(nameof(AppReady), false);
            set => AppSettings.AddOrUpdateValue(nameof(AppReady), value);
        }

        public string LoggedUserId
        {
            get => AppSettings.GetValueOrDefault(nameof(LoggedUserId), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(LoggedUserId), value);
        }

        public string LoggedUserCountryName
        {
            get => AppSettings.GetValueOrDefault(nameof(LoggedUserCountryName), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(LoggedUserCountryName), value);
        }

        /// <summary>
        /// Read first by IsUserSessionExpired; it defaults to false, so a fresh install counts as
        /// expired.
        /// </summary>
        public bool UserIsLoggedIn
        {
            get => AppSettings.GetValueOrDefault(nameof(UserIsLoggedIn), false);
            set => AppSettings.AddOrUpdateValue(nameof(UserIsLoggedIn), value);
        }

        /// <summary>
        /// The moment the session length is counted from; it is DateTime.MinValue until stored.
        /// </summary>
        public DateTime LoggedInDateTimeUtc
        {
            get => AppSettings.GetValueOrDefault(nameof(LoggedInDateTimeUtc), DateTime.MinValue);
            set => AppSettings.AddOrUpdateValue(nameof(LoggedInDateTimeUtc), value);
        }

        public string SessionCookie
        {
            get => AppSettings.GetValueOrDefault(nameof(SessionCookie), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(SessionCookie), value);
        }

        /// <summary>
        /// Defaults to true, so it reads true until some caller stores false.
        /// </summary>
        public bool IsFirstRun
        {
            get => AppSettings.GetValueOrDefault(nameof(IsFirstRun), true);
            set => AppSettings.AddOrUpdateValue(nameof(IsFirstRun), value);
        }

        /// <summary>
        /// Segment, zone, region and territory selections are each stored as an id and name pair
        /// under separate keys, defaulting to 0 and an empty string.
        /// </summary>
        public int SelectedSegmentItemId
        {
            get => AppSettings.GetValueOrDefault(nameof(SelectedSegmentItemId), 0);
            set => AppSettings.AddOrUpdateValue(nameof(SelectedSegmentItemId), value);
        }

        public string SelectedSegmentName
        {
            get => AppSettings.GetValueOrDefault(nameof(SelectedSegmentName), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(SelectedSegmentName), value);
        }

        public int SelectedZoneItemId
        {
            get => AppSettings.GetValueOrDefault(nameof(SelectedZoneItemId), 0);
            set => AppSettings.AddOrUpdateValue(nameof(SelectedZoneItemId), value);
        }

        public string SelectedZoneName
        {
            get => AppSettings.GetValueOrDefault(nameof(SelectedZoneName), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(SelectedZoneName), value);
        }

        public int SelectedRegionItemId
        {
            get => AppSettings.GetValueOrDefault(nameof(SelectedRegionItemId), 0);
            set => AppSettings.AddOrUpdateValue(nameof(SelectedRegionItemId), value);
        }

        public string SelectedRegionName
        {
            get => AppSettings.GetValueOrDefault(nameof(SelectedRegionName), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(SelectedRegionName), value);
        }

        public int SelectedTerritoryItemId
        {
            get => AppSettings.GetValueOrDefault(nameof(SelectedTerritoryItemId), 0);
            set => AppSettings.AddOrUpdateValue(nameof(SelectedTerritoryItemId), value);
        }

        public string SelectedTerritoryName
        {
            get => AppSettings.GetValueOrDefault(nameof(SelectedTerritoryName), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(SelectedTerritoryName), value);
        }

        public bool UserCouldAddCommercialSalesEvents
        {
            get => AppSettings.GetValueOrDefault(nameof(UserCouldAddCommercialSalesEvents), false);
            set => AppSettings.AddOrUpdateValue(nameof(UserCouldAddCommercialSalesEvents), value);
        }

        /// <summary>
        /// SetProperty returns true only when the value actually changes, and only then is the
        /// opposite flag updated. That setter calls back here with an unchanged value, so the pair
        /// settles after one round. For example, IsConnected = false raises PropertyChanged and
        /// sets IsNotConnected = true, whose attempt to set IsConnected = false again finds nothing
        /// to change.
        /// </summary>
        public bool IsConnected
        {
            get => isConnected;
            set
            {
                if (SetProperty(ref isConnected, value))
                {
                    IsNotConnected = !isConnected;
                }
            }
        }

        /// <summary>
        /// Kept equal to !isConnected by the two setters.
        /// </summary>
        private bool isNotConnected = false;
        public bool IsNotConnected
        {
            get => isNotConnected;
            set
            {
                if (SetProperty(ref isNotConnected, value))
                {
                    IsConnected = !isNotConnected;
                }
            }
        }

        public bool IsOfflineSupportEnabled
        {
            get => AppSettings.GetValueOrDefault(nameof(IsOfflineSupportEnabled), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsOfflineSupportEnabled), value);
        }

        public bool IsSynced
        {
            get => AppSettings.GetValueOrDefault(nameof(IsSynced), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsSynced), value);
        }

        /// <summary>
        /// DateTime.MinValue until a value is first stored.
        /// </summary>
        public DateTime LastSyncLocalTime
        {
            get => AppSettings.GetValueOrDefault(nameof(LastSyncLocalTime), DateTime.MinValue);
            set => AppSettings.AddOrUpdateValue(nameof(LastSyncLocalTime), value);
        }
    }
}
