/*
 * A labelled row that shows text: a Label whose Text is bound to the cell's Value.
 */
using Xamarin.Forms;

namespace DravaRo.Client.UI.Cells
{
    /// <summary>
    /// A row that shows its bindable Value as text.
    /// </summary>
    public class ReadOnlyCell : LabelledCell
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(ReadOnlyCell));

        public ReadOnlyCell()
        {
            // The helper makes this binding two-way, but a Label never edits its text, so text
            // only flows from Value to the Label.
            AddControl(new Xamarin.Forms.Label(), Xamarin.Forms.Label.TextProperty, nameof(Value));
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }
}
