namespace DravaRo.Client.Versioning
{
    /// <summary>
    /// The installed app's version, given by each platform.
    /// </summary>
    public interface IAppVersionProvider
    {
        string AppVersion { get; }
    }
}
