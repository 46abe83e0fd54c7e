using Xamarin.Forms;

namespace DravaRo.Client.UI.Cells
{
    /// <summary>
    /// A row showing a menu item's text, with an arrow when it leads somewhere. A tap is announced
    /// as "LinkSelected" with the item, for pages that lay out their links in a table.
    /// </summary>
    public class LinkCell : TextWithArrowCell
    {
        public static readonly BindableProperty LinkMenuItemProperty = BindableProperty.Create(nameof(LinkMenuItem), typeof(DrarebexMenuItem), typeof(LinkCell),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var cell = (LinkCell)bindable;
                cell.Label = cell.LinkMenuItem?.Text;
                cell.IsIconShown = cell.LinkMenuItem?.HasArrow ?? false;
            });

        public LinkCell()
        {
            Tapped += (sender, e) => MessagingCenter.Send(this, "LinkSelected", LinkMenuItem);
        }

        public DrarebexMenuItem LinkMenuItem
        {
            get => (DrarebexMenuItem)GetValue(LinkMenuItemProperty);
            set => SetValue(LinkMenuItemProperty, value);
        }
    }
}
