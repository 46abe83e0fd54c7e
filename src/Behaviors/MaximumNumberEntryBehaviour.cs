/*
 * Keeps an Entry's text numeric and capped. On each change, empty text becomes "0" and text that
 * does not parse as a double is reverted to the previous text. Parsed text goes to
 * AdditionalCheck, which by default reverts any value above MaximumAmount, which is 100 unless
 * set. For example, with old text "95", typing "950" brings back "95".
 */
using Xamarin.Forms;
using System;

namespace DravaRo.Client.Behaviors
{
    public class MaximumNumberEntryBehaviour : Behavior<Entry>
    {
        public int MaximumAmount { get; set; } = 100;

        /// <summary>
        /// The field is protected, so subclasses can swap in their own check or set it to null to
        /// allow any number.
        /// </summary>
        protected Action<Entry, string> AdditionalCheck;

        public MaximumNumberEntryBehaviour()
        {
            AdditionalCheck = (e, ot) => e.Text = (Convert.ToDouble(e.Text) > MaximumAmount) ? ot : e.Text;
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += TextChanged_Handler;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= TextChanged_Handler;
            base.OnDetachingFrom(bindable);
        }

        protected virtual void TextChanged_Handler(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ((Entry)sender).Text = (0).ToString();
                return;
            }

            // Setting Text raises TextChanged again. The restored old value then passes through
            // this handler once more.
            if (!double.TryParse(e.NewTextValue, out double output))
            {
                ((Entry)sender).Text = e.OldTextValue;
            }
            else
            {
                AdditionalCheck?.Invoke((Entry)sender, e.OldTextValue);
            }
        }
    }
}
