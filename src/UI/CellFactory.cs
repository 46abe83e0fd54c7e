/*
 * Builds each form row for the pages that lay out their tables in code. Every factory creates a
 * cell, sets its label from LocalResourcesManager (a key with no synced string shows as the key
 * itself) and binds the cell's value to the given path. Text boxes and pickers bind both ways, so
 * edits flow back into the view model; the other rows only display what they are bound to.
 */
using System.Collections;
using DravaRo.Client.UI.Behaviors;
using DravaRo.Client.UI.Cells;
using DravaRo.Client.UI.Localization;
using Xamarin.Forms;

namespace DravaRo.Client.UI
{
    /// <summary>
    /// Builds the form rows of the pages that lay out their tables in code. Labels are string keys;
    /// paths are bound against the page's view model.
    /// </summary>
    public static class CellFactory
    {
        /// <summary>
        /// Shows the value given, or the one bound at valuePath; a row that doesn't handle taps is
        /// disabled.
        /// </summary>
        public static ReadOnlyCell GetLocalizedReadOnlyCell(string labelKey, string value, string valuePath = null, bool handleCellTaps = true)
        {
            var cell = new ReadOnlyCell { Label = LocalResourcesManager.Instance.GetString(labelKey), Value = value, IsEnabled = handleCellTaps };
            // With a path, the bound value takes over from value; GetBindableLocalizedReadOnlyCell
            // passes null for value and relies on this.
            if (valuePath != null)
            {
                cell.SetBinding(ReadOnlyCell.ValueProperty, valuePath);
            }
            return cell;
        }

        /// <summary>
        /// No label is set, and value is shown as given rather than looked up as a key.
        /// </summary>
        public static ReadOnlyCell GetLocalizedReadOnlyCellWithoutTitle(string value, bool handleCellTaps = true)
        {
            return new ReadOnlyCell { Value = value, IsEnabled = handleCellTaps };
        }

        public static ReadOnlyCell GetBindableLocalizedReadOnlyCell(string labelKey, string valuePath)
        {
            return GetLocalizedReadOnlyCell(labelKey, null, valuePath);
        }

        public static LabelledCell GetLocalizedTextBoxCell(string labelKey, string textPath, Keyboard keyboard = null)
        {
            // A null keyboard falls back to Keyboard.Default.
            return TextBoxCell(labelKey, textPath, new Entry { Keyboard = keyboard ?? Keyboard.Default });
        }

        /// <summary>
        /// A text box for a time of the form hh:mm, shown red while it doesn't match.
        /// </summary>
        public static LabelledCell GetLocalizedTimeEntryCell(string labelKey, string textPath, bool isEnabled = true)
        {
            // TimeValidationBehavior on the entry does the hh:mm check; the numeric keyboard only
            // narrows what is typed.
            var cell = TextBoxCell(labelKey, textPath, new Entry { Keyboard = Keyboard.Numeric, Behaviors = { new TimeValidationBehavior() } });
            // LabelledCell binds the entry's IsEnabled to the cell's, so disabling the cell also
            // disables the entry.
            cell.IsEnabled = isEnabled;
            return cell;
        }

        private static LabelledCell TextBoxCell(string labelKey, string textPath, Entry entry)
        {
            // Every text box gets the same width of 200, which LabelledCell then places at the
            // row's end.
            entry.WidthRequest = 200;
            // Two-way, so typing writes straight into the view model property at textPath.
            entry.SetBinding(Entry.TextProperty, textPath, BindingMode.TwoWay);
            return new LabelledCell(entry) { Label = LocalResourcesManager.Instance.GetString(labelKey) };
        }

        /// <summary>
        /// An optional choice says so in its label.
        /// </summary>
        public static PickerCell GetLocalizedPickerCell(string labelKey, IList items, string selectedIndexPath, bool isEnabled = true, bool isOptional = false)
        {
            var label = LocalResourcesManager.Instance.GetString(labelKey);
            var cell = new PickerCell
            {
                Label = isOptional ? $"{label} ({LocalResourcesManager.Instance.GetString("Optional")})" : label,
                AvailableItems = items,
                IsEnabled = isEnabled
            };
            // Two-way on the index, so a choice in the picker writes its position back to the view
            // model.
            cell.SetBinding(PickerCell.SelectedItemIndexProperty, selectedIndexPath, BindingMode.TwoWay);
            return cell;
        }

        public static DatePickerCell GetLocalizedDatePickerCell(string labelKey, string datePath)
        {
            var cell = new DatePickerCell { Label = LocalResourcesManager.Instance.GetString(labelKey) };
            cell.SetBinding(DatePickerCell.DateProperty, datePath);
            return cell;
        }

        public static TimePickerCell GetLocalizedTimePickerCell(string labelKey, string timePath)
        {
            var cell = new TimePickerCell { Label = LocalResourcesManager.Instance.GetString(labelKey) };
            cell.SetBinding(TimePickerCell.TimeProperty, timePath);
            return cell;
        }

        public static MultiPickerCell GetLocalizedMultiPickerCell(INavigation navigation, string labelKey, string optionsPath)
        {
            var cell = new MultiPickerCell(navigation) { Label = LocalResourcesManager.Instance.GetString(labelKey) };
            // A new Options value makes the cell show the chosen texts again, joined with commas.
            cell.SetBinding(MultiPickerCell.OptionsProperty, optionsPath);
            return cell;
        }
    }
}
