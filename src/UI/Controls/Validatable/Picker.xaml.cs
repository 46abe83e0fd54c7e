using DravaRo.Client.Validations;
using Xamarin.Forms;

namespace DravaRo.Client.UI.Controls.Validatable
{
    public partial class Picker : ContentView
    {
        public Picker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default instance is created once and shared by every Picker that never sets this
        /// property; bindings default to two-way.
        /// </summary>
        public static readonly BindableProperty ValidatablePickerProperty = BindableProperty.Create(nameof(ValidatablePicker), typeof(ValidatablePicker), typeof(ValidatablePicker), new ValidatablePicker(), BindingMode.TwoWay);

        public ValidatablePicker ValidatablePicker
        {
            get => (ValidatablePicker)GetValue(ValidatablePickerProperty);
            set => SetValue(ValidatablePickerProperty, value);
        }
    }
}
