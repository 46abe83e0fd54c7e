// Stand-in for Acr.UserDialogs: alerts and action sheets shown through the main page's own
// DisplayAlert/DisplayActionSheet, so the host shows and answers them like any other alert.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public void Alert(string message, string title = null, string okText = "OK")
        {
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert(title, message, okText));
        }

        /// <summary>
        /// Runs the action of the option whose text was chosen; dismissing runs none.
        /// </summary>
        public void ActionSheet(ActionSheetConfig config)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var choice = await Application.Current.MainPage.DisplayActionSheet(
                    config.Title, config.Cancel?.Text, null, config.Options.Select(o => o.Text).ToArray());
                var chosen = config.Options.Concat(new[] { config.Cancel }).FirstOrDefault(o => o != null && o.Text == choice);
                chosen?.Action?.Invoke();
            });
        }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();
        public ActionSheetOption Cancel { get; set; }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; }
        public Action Action { get; }
    }
}
