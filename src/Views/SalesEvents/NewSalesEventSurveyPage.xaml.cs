/*
 * Builds a view model from the activity type description and customer id, binds the page to it,
 * loads survey questions each time the page appears, and clears list selection after a tap.
 */
using System;
using DravaRo.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.Views.SalesEvents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSalesEventSurveyPage : ContentPage
    {
        private readonly NewSalesEventSurveyViewModel vm;

        public NewSalesEventSurveyPage(string activityTypeDescription, int customerId)
        {
            InitializeComponent();

            BindingContext = vm = new NewSalesEventSurveyViewModel(Navigation, activityTypeDescription, customerId);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await vm.LoadSurveyQuestionsAsync();
        }

        private void QuestionSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null fires this handler again with a null item, and this
            // early return ends that second call.
            if (e.SelectedItem == null) return;
            ((ListView)sender).SelectedItem = null;
        }
    }
}
