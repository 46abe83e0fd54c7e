using DravaRo.Client.Behaviors;
using DravaRo.Client.Managers;
using DravaRo.Client.Models.Requests.CustomerWizard;
using DravaRo.Client.Services;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.ViewModels;
using Xamarin.Forms;

namespace DravaRo.Client.Views
{
    public partial class CustomerWizardPage : ContentPage
    {
    }
}
