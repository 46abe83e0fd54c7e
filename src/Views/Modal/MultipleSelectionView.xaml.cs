/*
 * Modal page that shows a caller-supplied collection of switch items, binding a new
 * MultipleSelectionViewVM as the page's context and handing it that collection through DataList.
 */
using DravaRo.Client.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravaRo.Client.Models;
using MvvmHelpers;

namespace DravaRo.Client.Views.Modal
{
    public partial class MultipleSelectionView : ContentPage
    {

        public MultipleSelectionViewVM vm;
        public MultipleSelectionView(ObservableRangeCollection<SwitchItem> assigneesSwitches)
        {
            InitializeComponent();

            // The view model becomes the binding context before DataList is assigned.
            BindingContext = vm = new MultipleSelectionViewVM();
            this.vm.DataList = new ObservableRangeCollection<SwitchItem>();
            this.vm.DataList = assigneesSwitches;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
