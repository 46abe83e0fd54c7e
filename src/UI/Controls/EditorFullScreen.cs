/*
 * Shows a localized label and the trimmed value of a bound field in a read-only cell; a tap pushes
 * an EntryFocusedScreen built from this cell.
 */
using System;
using DravaRo.Client.UI.Cells;
using Xamarin.Forms;
using DravaRo.Client.UI.Controls;
using DravaRo.Client.Views.Common;
using DravaRo.Client.Helpers;
using DravaRo.Client.Converters;
using DravaRo.Client.UI.Localization;

namespace DravaRo.Client.UI.Controls
{
    public class EditorFullScreen : ReadOnlyCell
    {
        #region Constructors

        public EditorFullScreen(INavigation navigation, string label, string bindingField, string content)
        {
            // Detaching first keeps the handler attached only once; on a new instance the removal
            // does nothing.
            Tapped -= this.EntryTapped;
            Tapped += this.EntryTapped;

            this.Navigation = navigation;
            this.Content = content;
            // The label argument is a resource key, and the cell shows the string looked up from
            // it.
            this.Label = LocalResourcesManager.Instance.GetString(label);
            
            // The cell shows the trimmed bound value; the text written back by EntryFocusedScreen
            // goes to the source.
            this.SetBinding(ReadOnlyCell.ValueProperty, new Binding(bindingField, BindingMode.TwoWay, new TextTrimValueConverter(), null));
        }

        #endregion

        public INavigation Navigation
        {
            get;
        }

        public string Content
        {
            get;
        }

        private void EntryTapped(object sender, EventArgs e)
        {
            // The push is not awaited, so the tap handler returns before the screen appears.
            Navigation.PushAsync(new EntryFocusedScreen(this));
        }
    }
}
