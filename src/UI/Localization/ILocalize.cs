using System.Globalization;

namespace DravaRo.Client.UI.Localization
{
    /// <summary>
    /// The platform's current culture, given by each platform.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
