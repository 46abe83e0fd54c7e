/*
 * Picker page for paint brands and lines. Selecting an enabled brand item asks the view model to
 * show its lines. Selecting an enabled line item adds it to the shared table and closes the
 * picker. Dismiss closes the picker too.
 */
using System;
using System.Collections.ObjectModel;
using DravaRo.Client.Models.UI;
using DravaRo.Client.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.Views.Modal
{
    public partial class SelectBrandAndLine : ContentPage
    {
        public SelectBrandAndLineViewModel vm;
        public PaintLinesTable Table;

        /// <summary>
        /// This constructor leaves vm and Table unset, and OnItemSelected needs both.
        /// </summary>
        public SelectBrandAndLine()
        {
            InitializeComponent();
        }

        public SelectBrandAndLine(PaintLinesTable paintLinesTable, ObservableCollection<PaintLinesTableItem> itemsList)
        {
            InitializeComponent();
            BindingContext = vm = new SelectBrandAndLineViewModel(Navigation, itemsList);
            vm.Table = paintLinesTable;
            Table = paintLinesTable;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (sender as ListView).SelectedItem as PaintLinesTableItem;

            // Disabled items are ignored, so nothing is added and no navigation happens.
            if (!item.Enabled)
            {
                return;
            }

            switch (item.Type)
            {
                case ModalLineSelectorType.Line:
                    Table.AddNewLine(item);
                    // Count - 2 is the page directly beneath this one. With a stack of [Home,
                    // Brands, Lines], Brands is removed first, so popping Lines returns to Home.
                    var parentPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
                    if (parentPage is SelectBrandAndLine)
                        Navigation.RemovePage(parentPage);
                    Navigation.PopAsync();
                    break;
                case ModalLineSelectorType.Brand:
                    vm.ShowLinesSelector(item);
                    break;
            }
          
        }

        async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            // Same stack handling as line selection, so dismissing from a line list also drops its
            // brand list.
            var parentPage = this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2];
            if (parentPage is SelectBrandAndLine)
                this.Navigation.RemovePage(parentPage);
            await Navigation.PopAsync();
        }
    }
}
