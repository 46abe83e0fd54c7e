namespace DravaRo.Client.Persistance
{
    /// <summary>
    /// Where the platform keeps the app's database file.
    /// </summary>
    public interface ISQLiteDb
    {
        string GetDbPath();
    }
}
