/*
 * Wires a Picker into a labelled row: the item list flows in, and the chosen index flows both
 * ways.
 */
using System.Collections;
using Xamarin.Forms;

namespace DravaRo.Client.UI.Cells
{
    /// <summary>
    /// A row with a picker over AvailableItems; SelectedItemIndex is the choice, -1 for none.
    /// </summary>
    public class PickerCell : LabelledCell
    {
        public static readonly BindableProperty AvailableItemsProperty = BindableProperty.Create(nameof(AvailableItems), typeof(IList), typeof(PickerCell));

        /// <summary>
        /// Starts at -1, the value Picker.SelectedIndex uses for no selection. The binding is
        /// two-way by default, so a user's pick reaches the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedItemIndexProperty = BindableProperty.Create(nameof(SelectedItemIndex), typeof(int), typeof(PickerCell), -1, BindingMode.TwoWay);

        public PickerCell()
        {
            var picker = new Picker();
            // Only the item list is bound here, one way from the cell. AddControl adds the two-way
            // index binding and places the picker in the row.
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(AvailableItems), source: this));
            AddControl(picker, Picker.SelectedIndexProperty, nameof(SelectedItemIndex));
        }

        public IList AvailableItems
        {
            get => (IList)GetValue(AvailableItemsProperty);
            set => SetValue(AvailableItemsProperty, value);
        }

        public int SelectedItemIndex
        {
            get => (int)GetValue(SelectedItemIndexProperty);
            set => SetValue(SelectedItemIndexProperty, value);
        }
    }
}
