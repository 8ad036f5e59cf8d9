using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// True for any number other than zero; null is false.
    /// </summary>
    public class IntegerToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && System.Convert.ToInt64(value, culture) != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
