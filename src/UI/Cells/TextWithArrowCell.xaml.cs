/*
 * A list cell that shows a text label and an arrow icon. It copies its values into the XAML views
 * whenever the binding context changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.UI.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextWithArrowCell : ViewCell
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label),
                                                                                        typeof(string),
                                                                                        typeof(TextWithArrowCell),
                                                                                        defaultBindingMode: BindingMode.OneWay);

        public string Label
        {
            get { return GetValue(LabelProperty) as string; }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Settable only from inside the assembly. A new value reaches the icon only on the next
        /// binding context change.
        /// </summary>
        public bool IsIconShown
        {
            get;
            internal set;
        }

        public TextWithArrowCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The views are refreshed only here, so nothing in this class reacts to a later change
            // of Label or IsIconShown until the binding context changes again.
            labelText.Text = Label;
            arrowIcon.IsVisible = IsIconShown;
        }
    }
}
