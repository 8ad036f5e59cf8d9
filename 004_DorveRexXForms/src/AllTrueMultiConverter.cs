/*
 * Multi-binding converter that gives true only when every bound value is a boolean true.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// True when every bound value is true.
    /// </summary>
    public class AllTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array gives false. An empty array gives true, because All holds over no
            // elements. Any null or non-bool entry makes the result false.
            return values != null && values.All(v => v is bool b && b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: binding back throws.
            throw new NotSupportedException();
        }
    }
}
