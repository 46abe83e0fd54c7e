namespace DravaRo.Client.Geolocation
{
    /// <summary>
    /// The device's GPS switch, given by each platform.
    /// </summary>
    public interface IGps
    {
        bool IsGpsEnabled { get; }
    }
}
