/*
 * Opens SQLite connections on the platform-specific database path obtained through
 * DependencyService. Each call returns a new connection object.
 */
using DravaRo.Client.Models.Local;
using SQLite;
using Xamarin.Forms;

namespace DravaRo.Client.Persistance
{
    public static class SQLiteDb
    {
        public static SQLiteAsyncConnection GetAsyncConnection()
        {
            // The true argument is sqlite-net's storeDateTimeAsTicks setting, so DateTime columns
            // are stored as tick counts.
            return new SQLiteAsyncConnection(GetDbPath(), true); 
        }

        public static SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(GetDbPath(), true);
        }

        private static string GetDbPath()
        {
            // Requires an ISQLiteDb implementation registered with DependencyService for the
            // running platform.
            return DependencyService.Get<ISQLiteDb>().GetDbPath();
        }
    }
}
