/*
 * One-way converter that reports whether a bound nullable date holds a value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// True when the nullable date has a value.
    /// </summary>
    public class DateTimeNullableToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A DateTime? with a value arrives boxed as a DateTime, and an empty one arrives as
            // null, so the type test alone decides. Any other type gives false.
            return value is DateTime;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
