/*
 * A form row whose TimePicker is bound both ways to the cell's Time.
 */
using System;
using Xamarin.Forms;

namespace DravaRo.Client.UI.Cells
{
    public class TimePickerCell : LabelledCell
    {
        /// <summary>
        /// Defaults to TimeSpan.Zero, shown as midnight, until a time is bound or picked. The
        /// binding is two-way by default.
        /// </summary>
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(TimePickerCell), TimeSpan.Zero, BindingMode.TwoWay);

        public TimePickerCell()
        {
            AddControl(new TimePicker(), TimePicker.TimeProperty, nameof(Time));
        }

        public TimeSpan Time
        {
            get => (TimeSpan)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }
    }
}
