/*
 * Value converter that maps a bool to bold or normal font attributes, and back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class BoolToFontBoldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a boolean true, null included, gives None.
            return value is bool b && b ? FontAttributes.Bold : FontAttributes.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Going back gives true whenever the Bold flag is set, so Bold combined with Italic
            // also gives true.
            return value is FontAttributes attributes && attributes.HasFlag(FontAttributes.Bold);
        }
    }
}
