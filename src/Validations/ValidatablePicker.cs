using MvvmHelpers;
using DravaRo.Client.UI;

namespace DravaRo.Client.Validations
{
    /// <summary>
    /// A picker's choices and its choice; SelectedItem, SelectedIndex and Value are the same
    /// choice, and a change of it is announced under all three names.
    /// </summary>
    public class ValidatablePicker : ValidatableObject<DropdownItem>
    {
        private ObservableRangeCollection<DropdownItem> items = new ObservableRangeCollection<DropdownItem>();
        private string label;
        private bool isEnabled = true;

        public ValidatablePicker()
        {
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Value))
                {
                    OnPropertyChanged(nameof(SelectedItem));
                    OnPropertyChanged(nameof(SelectedIndex));
                }
            };
        }

        public ObservableRangeCollection<DropdownItem> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        public string Label
        {
            get => label;
            set => SetProperty(ref label, value);
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set => SetProperty(ref isEnabled, value);
        }

        public DropdownItem SelectedItem
        {
            get => Value;
            set => Value = value;
        }

        /// <summary>
        /// -1 when nothing is chosen; setting an index outside the list clears the choice.
        /// </summary>
        public int SelectedIndex
        {
            get => Items.IndexOf(Value);
            set => Value = value >= 0 && value < Items.Count ? Items[value] : null;
        }
    }
}
