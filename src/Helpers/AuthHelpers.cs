/*
 * Decides whether the saved login session has run out, using the login flag, login time and
 * session length kept in Settings.
 */
using System;

namespace DravaRo.Client.Helpers
{
    public static class AuthHelpers
    {
        public static bool IsUserSessionExpired
        {
            get
            {
                if (!Settings.Current.UserIsLoggedIn)
                {
                    return true;
                }

                int secondsInTheCookie = Settings.Current.SessionExpirationTimeInSeconds;
                DateTime expirationDateTimeOnSession = Settings.Current.LoggedInDateTimeUtc.AddSeconds(secondsInTheCookie);
                // Expiry is inclusive: a login at 10:00:00 UTC with 3600 seconds counts as expired
                // from 11:00:00 exactly.
                return DateTime.UtcNow >= expirationDateTimeOnSession;
            }
        }
    }
}
