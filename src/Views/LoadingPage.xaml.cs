/*
 * Loading screen page whose code-behind only builds its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.Views 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage 
	{
		public LoadingPage () 
		{
			InitializeComponent ();
		}
	}
}
