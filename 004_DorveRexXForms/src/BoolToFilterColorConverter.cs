using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Filter button text colour: the accent colour while a filter is set, the primary text colour
    /// otherwise.
    /// </summary>
    public class BoolToFilterColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? FormsParams.AppAccentColor : FormsParams.AppPrimaryTextColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
