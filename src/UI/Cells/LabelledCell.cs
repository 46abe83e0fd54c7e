using Xamarin.Forms;

namespace DravaRo.Client.UI.Cells
{
    /// <summary>
    /// A form row: the bindable Label on the left, the row's control on the right. The control is
    /// enabled with the cell.
    /// </summary>
    public class LabelledCell : ViewCell
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(LabelledCell));

        public LabelledCell(View control = null)
        {
            var title = new Xamarin.Forms.Label { VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(Label), source: this));
            View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(12, 4), Children = { title } };

            if (control != null)
            {
                AddControl(control);
            }
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        protected void AddControl(View control)
        {
            control.HorizontalOptions = LayoutOptions.EndAndExpand;
            control.VerticalOptions = LayoutOptions.Center;
            control.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));
            ((StackLayout)View).Children.Add(control);
        }

        /// <summary>
        /// Binds a property of the row's control both ways to a property of this cell.
        /// </summary>
        protected T AddControl<T>(T control, BindableProperty controlProperty, string cellProperty) where T : View
        {
            control.SetBinding(controlProperty, new Binding(cellProperty, BindingMode.TwoWay, source: this));
            AddControl(control);
            return control;
        }
    }
}
