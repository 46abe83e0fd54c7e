using System.Linq;
using DravaRo.Client.UI.Controls;
using Xamarin.Forms;

namespace DravaRo.Client.UI.Cells
{
    /// <summary>
    /// A row that shows the chosen options and opens a MultiSelectPage on tap. When that page
    /// reports the options picked, the row shows them and passes the message on as its own.
    /// </summary>
    public class MultiPickerCell : ReadOnlyCell
    {
        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(nameof(Options), typeof(SelectableCollection), typeof(MultiPickerCell),
            propertyChanged: (bindable, oldValue, newValue) => ((MultiPickerCell)bindable).ShowSelection());

        public MultiPickerCell(INavigation navigation)
        {
            Tapped += async (sender, e) =>
            {
                MessagingCenter.Subscribe<MultiSelectPage>(this, MultiSelectPage.OptionsPickedMessage, page =>
                {
                    MessagingCenter.Unsubscribe<MultiSelectPage>(this, MultiSelectPage.OptionsPickedMessage);
                    ShowSelection();
                    MessagingCenter.Send(this, MultiSelectPage.OptionsPickedMessage);
                });
                await navigation.PushAsync(new MultiSelectPage(Options));
            };
        }

        public SelectableCollection Options
        {
            get => (SelectableCollection)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        private void ShowSelection()
        {
            Value = Options == null ? null : string.Join(", ", Options.Items.Where(x => x.IsSelected).Select(x => x.Text));
        }
    }
}
