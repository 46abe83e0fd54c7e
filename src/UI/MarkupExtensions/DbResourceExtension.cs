using System;
using DravaRo.Client.UI.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.UI.MarkupExtensions
{
    /// <summary>
    /// The app string of the key Name, as synced from the server: {i18n:DbResource Key}.
    /// </summary>
    [ContentProperty(nameof(Name))]
    public class DbResourceExtension : IMarkupExtension<string>
    {
        public string Name { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return LocalResourcesManager.Instance.GetString(Name);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
