/*
 * Multi-binding converter that gives true when any bound value is a boolean true.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// True when at least one bound value is true.
    /// </summary>
    public class AnyTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or empty array gives false, and entries that are null or not bool count as
            // false. For example, {false, "x", true} gives true.
            return values != null && values.Any(v => v is bool b && b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: binding back throws.
            throw new NotSupportedException();
        }
    }
}
