/*
 * Shows a SelectableCollection as the page's binding context, clears each row selection as it
 * happens, and broadcasts OptionsPickedMessage through MessagingCenter whenever the page
 * disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiSelectPage : ContentPage
    {
        public static string OptionsPickedMessage = "OptionsPicked";

        public MultiSelectPage()
        {
            InitializeComponent();
        }

        public MultiSelectPage(SelectableCollection options)
        {
            InitializeComponent();
            this.BindingContext = options;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the removal in OnDisappearing so repeated appearances never stack
            // duplicate handlers.
            multiSelectList.ItemSelected += OnItemSelected;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with null; returning here stops
            // that re-entry.
            if (e.SelectedItem == null)
                return;

            // Reset so that an item doesnt stay highlighted
            multiSelectList.SelectedItem = null;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            multiSelectList.ItemSelected -= OnItemSelected;

            // Sent after unsubscribing, on every disappearance.
            MessagingCenter.Send(this, OptionsPickedMessage);
        }
    }
}
