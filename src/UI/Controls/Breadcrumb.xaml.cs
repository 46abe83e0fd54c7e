/*
 * Code-behind for a reusable view whose layout lives in compiled XAML, loaded by the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Breadcrumb : ContentView
    {
        public Breadcrumb()
        {
            InitializeComponent();
        }
    }
}
