/*
 * Turns an Entry's text red while it doesn't match two digits, a colon, then minutes whose first
 * digit is 0–5.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace DravaRo.Client.UI.Behaviors
{
    public class TimeValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Empty text is skipped, so whatever color the last non-empty value set stays.
            if (!string.IsNullOrEmpty(args.NewTextValue))
            {
                // Hours aren't range-checked: "99:30" passes, while "12:60" fails on the first
                // minute digit.
                bool isValid = Regex.IsMatch(args.NewTextValue, @"^\d{2}:[0-5]{1}\d{1}$");
                ((Entry)sender).TextColor = isValid ? Color.Default : Color.Red;
            }
        }

    }
}
