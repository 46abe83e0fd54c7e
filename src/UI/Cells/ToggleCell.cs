/*
 * A form row whose Switch is bound both ways to the cell's IsToggled.
 */
using Xamarin.Forms;

namespace DravaRo.Client.UI.Cells
{
    public class ToggleCell : LabelledCell
    {
        /// <summary>
        /// Off by default. The binding is two-way by default, so flipping the switch writes the new
        /// state back to a bound source.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(ToggleCell), false, BindingMode.TwoWay);

        public ToggleCell()
        {
            AddControl(new Switch(), Switch.IsToggledProperty, nameof(IsToggled));
        }

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }
    }
}
