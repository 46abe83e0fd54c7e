using System;
using System.Threading.Tasks;
using DravaRo.Client.Helpers;
using DravaRo.Client.UI.Localization;
using MvvmHelpers;
using Xamarin.Forms;

namespace DravaRo.Client.UI
{
    /// <summary>
    /// One menu entry. The title is a string key where one exists, else the text itself; the page
    /// is built on first use. An entry without a page brings its navigation back to the main menu.
    /// </summary>
    public class DrarebexMenuItem : ObservableObject
    {
        private readonly string title;
        private Color labelColor = Color.Default;

        public DrarebexMenuItem(string title, Lazy<Page> page = null, int? id = null, bool hasArrow = false)
        {
            this.title = title;
            Link = page;
            Id = id;
            HasArrow = hasArrow || page != null;
        }

        public string Text => LocalResourcesManager.Instance.GetString(title);

        public Lazy<Page> Link { get; }

        public int? Id { get; }

        public bool HasArrow { get; }

        /// <summary>
        /// The side menu opens the entry offline only when this is set.
        /// </summary>
        public bool AvailableOffline { get; set; }

        /// <summary>
        /// A menu lists the entry offline only when this is set.
        /// </summary>
        public bool IsVisibleOffline { get; set; }

        public bool ShouldCheckLocationPermissions { get; set; }

        public Color LabelColor
        {
            get => labelColor;
            set => SetProperty(ref labelColor, value);
        }

        /// <summary>
        /// Greys the entry out while it can't be opened: offline and not available offline.
        /// </summary>
        public void SetLabelColor()
        {
            LabelColor = Settings.Current.IsConnected || AvailableOffline ? Color.Default : Color.Gray;
        }

        public async Task NavigateAsync(INavigation navigation)
        {
            if (Link == null)
            {
                MessagingCenter.Send(this, "GoToRootPage", navigation);
                return;
            }

            await navigation.PushAsync(Link.Value);
        }
    }
}
