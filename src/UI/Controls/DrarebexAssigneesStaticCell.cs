/*
 * Two TableView subclasses with empty constructors; each behaves exactly like the base TableView.
 */
using Xamarin.Forms;

namespace DravaRo.Client.UI.Controls
{
    public class CustomTableView : TableView
    {
        public CustomTableView()
        {
        }
    }

    public class CustomTableAssignesView : TableView
    {
        public CustomTableAssignesView()
        {
        }
    }
}
