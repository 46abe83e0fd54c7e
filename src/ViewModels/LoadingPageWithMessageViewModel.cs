using System;
using Xamarin.Forms;

namespace DravaRo.Client.ViewModels
{
    public class LoadingPageWithMessageViewModel : ViewModelBase
    {
        /// <summary>
        /// Closes this modal when the sync-finished message arrives, then unsubscribes so a later
        /// sync doesn't pop another page.
        /// </summary>
        public LoadingPageWithMessageViewModel(INavigation navigation) : base(navigation)
        {
            //Subscribe to messaging center and tell load next page when data is actually ready
            MessagingCenter.Subscribe<object>(this, "FinishedOfflineDataSync", async (result) =>
            {
                await Navigation.PopModalAsync();
                MessagingCenter.Unsubscribe<object>(this, "FinishedOfflineDataSync");
            });
        }

    }
}
