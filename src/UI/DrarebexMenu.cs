using System.Collections.Generic;

namespace DravaRo.Client.UI
{
    /// <summary>
    /// A titled list of menu items, shown by a MenuPage or the side menu.
    /// </summary>
    public class DrarebexMenu
    {
        public DrarebexMenu(string title, IEnumerable<DrarebexMenuItem> menuItems)
        {
            Title = title;
            MenuItems = menuItems;
        }

        public string Title { get; }

        public IEnumerable<DrarebexMenuItem> MenuItems { get; }
    }
}
