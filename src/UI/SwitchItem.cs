using MvvmHelpers;

namespace DravaRo.Client.UI
{
    /// <summary>
    /// One on/off choice shown as a switch; Selected is the switch's state.
    /// </summary>
    public class SwitchItem : ObservableObject
    {
        private bool selected;
        private bool enabled;

        public long ID { get; set; }

        public string Name { get; set; }

        public bool IsVisible { get; set; }

        public bool Selected
        {
            get => selected;
            set => SetProperty(ref selected, value);
        }

        public bool Enabled
        {
            get => enabled;
            set => SetProperty(ref enabled, value);
        }
    }
}
