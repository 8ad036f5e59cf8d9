using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Date text to DateTime and back; text that does not parse gives today's date.
    /// </summary>
    public class StringToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTime.TryParse(value as string, culture, DateTimeStyles.None, out DateTime date) ? date : DateTime.Today;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.ToString(culture) : null;
        }
    }
}
