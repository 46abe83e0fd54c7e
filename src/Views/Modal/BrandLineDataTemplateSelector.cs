/*
 * Picks a row template for the paint-lines list: if any row in the list's ItemsSource is a
 * Manufacturer, Manufacturer rows get BrandTemplate; otherwise Brand rows do, and every other row
 * gets LineTemplate.
 */
using DravaRo.Client.UI.Localization;
using DravaRo.Client.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.Views.Modal
{
    public class BrandLineDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BrandTemplate { get; set; }
        public DataTemplate LineTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Casts the container to a ListView whose ItemsSource holds only PaintLinesTableItem
            // rows, and rescans the whole list for each row it styles.
            var collection = (container as ListView).ItemsSource.Cast<Models.UI.PaintLinesTableItem>().ToList();
            var itemSelected = item as Models.UI.PaintLinesTableItem;
            var hasManufacturer = collection.Any(i => i.Type == ModalLineSelectorType.Manufacturer);
            if (hasManufacturer)
            {
                return itemSelected.Type == ModalLineSelectorType.Manufacturer ? BrandTemplate : LineTemplate;
            }

            return itemSelected.Type == ModalLineSelectorType.Brand ? BrandTemplate : LineTemplate;
        }
    }
}
