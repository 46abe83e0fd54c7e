namespace DravaRo.Client.Models.Requests
{
    /// <summary>
    /// Callers store the upper-cased name, so Prod and PROD are the same environment.
    /// </summary>
    public enum ApiEnvironment
    {
        PROD,
        TEST,
        Prod = PROD
    }
}
