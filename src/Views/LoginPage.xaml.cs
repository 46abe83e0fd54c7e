/*
 * Login page that gives its view model the page's Navigation, binds it after loading the XAML, and
 * blocks the back button.
 */
using DravaRo.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            var viewModel = new LoginViewModel(Navigation);

            InitializeComponent();
            BindingContext = viewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}
