/*
 * A form row whose DatePicker is bound both ways to the cell's Date.
 */
using System;
using Xamarin.Forms;

namespace DravaRo.Client.UI.Cells
{
    public class DatePickerCell : LabelledCell
    {
        /// <summary>
        /// DateTime.Today is read once, when the class is initialized, so the default stays that
        /// day even if the app runs past midnight.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePickerCell), DateTime.Today, BindingMode.TwoWay);

        public DatePickerCell()
        {
            AddControl(new DatePicker(), DatePicker.DateProperty, nameof(Date));
        }

        public DateTime Date
        {
            get => (DateTime)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }
    }
}
