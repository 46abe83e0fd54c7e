/*
 * Keeps a fixed list of menu items and rebuilds the bound MenuItems collection from it on each
 * UpdateMenuItems call. When Settings.IsConnected is true it shows every item; otherwise it shows
 * only those with IsVisibleOffline set.
 */
using Xamarin.Forms;
using MvvmHelpers;
using DravaRo.Client.UI;
using System.Collections.Generic;
using System.Collections.Specialized;
using DravaRo.Client.Helpers;

namespace DravaRo.Client.ViewModels
{
	public class MenuViewModel : ViewModelBase
	{
		private List<DrarebexMenuItem> allMenuItems = new List<DrarebexMenuItem>();

		public ObservableRangeCollection<DrarebexMenuItem> MenuItems { get; private set; } =
			new ObservableRangeCollection<DrarebexMenuItem>();

		public MenuViewModel(INavigation navigation, string title, IEnumerable<DrarebexMenuItem> menuItems) :
			base(navigation)
		{
			allMenuItems.AddRange(menuItems);
			Title = title;
		}

		public void UpdateMenuItems()
		{
			// Cleared first so that repeated calls do not stack duplicate items.
			MenuItems.Clear();
			if (Settings.IsConnected)
			{
				MenuItems.AddRange(allMenuItems, NotifyCollectionChangedAction.Add);
			}
			else
			{
				foreach(DrarebexMenuItem item in allMenuItems)
				{
					if (item.IsVisibleOffline)
					{
						MenuItems.Add(item);
					}
				}
			}
		}
	}
}
