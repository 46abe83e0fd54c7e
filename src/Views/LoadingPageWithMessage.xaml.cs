using System.Linq;
using Acr.UserDialogs;
using DravaRo.Client.Services;
using DravaRo.Client.ViewModels;
using DravaRo.Client.Views;
using Xamarin.Forms;

namespace DravaRo.Client.Views

{
	public partial class LoadingPageWithMessage : ContentPage
	{
		public LoadingPageWithMessage()
		{
			InitializeComponent();

			BindingContext = new LoadingPageWithMessageViewModel(this.Navigation);

			// Hides the toolbar back arrow; OnBackButtonPressed covers the hardware button, so the
			// download page cannot be left.
			NavigationPage.SetHasBackButton(this, false);
		}

		protected override bool OnBackButtonPressed()
		{
			//As per Microsoft's recommendation, returning true from this function 
			//will disable the back button.
			return true;
		}
	}
}
