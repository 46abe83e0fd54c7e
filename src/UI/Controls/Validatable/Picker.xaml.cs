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
        /// Each Picker that never sets this property gets its own default instance; bindings
        /// default to two-way.
        /// </summary>
        public static readonly BindableProperty ValidatablePickerProperty = BindableProperty.Create(nameof(ValidatablePicker), typeof(ValidatablePicker), typeof(ValidatablePicker), null, BindingMode.TwoWay, defaultValueCreator: bindable => new ValidatablePicker());

        public ValidatablePicker ValidatablePicker
        {
            get => (ValidatablePicker)GetValue(ValidatablePickerProperty);
            set => SetValue(ValidatablePickerProperty, value);
        }
    }
}
