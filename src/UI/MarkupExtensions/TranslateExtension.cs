using System;
using DravaRo.Client.UI.Resx;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.UI.MarkupExtensions
{
    /// <summary>
    /// The embedded text of the key Text in the app's culture; a key without a text reads as itself.
    /// </summary>
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
