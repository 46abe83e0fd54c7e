/*
 * A form row whose multi-line Editor edits the cell's Text both ways and is enabled with the cell.
 */
using Xamarin.Forms;

namespace DravaRo.Client.UI.Cells
{
    /// <summary>
    /// A row with a multi-line editor for its bindable Text.
    /// </summary>
    public class TextAreaCell : LabelledCell
    {
        /// <summary>
        /// Two-way by default, so a binding to Text returns edits without naming a mode.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextAreaCell), null, BindingMode.TwoWay);

        public TextAreaCell()
        {
            AddControl(new Editor { HeightRequest = 80 }, Editor.TextProperty, nameof(Text));
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
