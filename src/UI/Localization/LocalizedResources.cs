using System.Globalization;
using System.Reflection;

namespace DravaRo.Client.UI.Localization
{
    /// <summary>
    /// The embedded texts of one resource set in one culture, made by every view model; no view
    /// reads them.
    /// </summary>
    public class LocalizedResources
    {
        public LocalizedResources(string resourceId, Assembly assembly, CultureInfo culture)
        {
        }
    }
}
