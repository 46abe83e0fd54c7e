/*
 * Lists sales structure items of one type under an optional parent, reloading them each time the
 * page appears; tapping an item records it in the view model, navigates onward, then clears the
 * selection.
 */
using DravaRo.Client.Models.Local;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Cells;
using DravaRo.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DravaRo.Client.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SalesStructureItemsPage : ContentPage
	{
		private readonly SalesStructureItemsViewModel vm;


		public SalesStructureItemsPage(SalesStructureItemType itemsType, int? parentSalesStructureId)
		{
			this.InitializeComponent();

			this.BindingContext = vm = new SalesStructureItemsViewModel(itemsType, parentSalesStructureId);
		}


		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// Runs on every appearance, including returning from a pushed page, so the list is
			// refreshed.
			await vm.LoadItemsAsync();
		}


		async void Navigating(object sender, SelectedItemChangedEventArgs e)
		{
			var menuItem = e.SelectedItem as DrarebexMenuItem;
			// Clearing SelectedItem below raises this handler again with null, which stops here.
			if (e.SelectedItem == null)
			{
				return;
			}

			await this.vm.SelectSalesStructureItemAsync(menuItem.Id.Value);

			await menuItem.NavigateAsync(this.Navigation);
			((ListView)sender).SelectedItem = null;
		}
	}
}
