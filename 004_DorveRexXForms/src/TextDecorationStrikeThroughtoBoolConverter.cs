/*
 * Gives true when the bound value, read the way ToDecorations reads it, has the Strikethrough
 * flag. So true, "strikethrough" or Underline|Strikethrough give true, and null gives false. It
 * works one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// True when the decoration includes a strike-through.
    /// </summary>
    public class TextDecorationStrikeThroughtoBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TextDecorationConverter.ToDecorations(value).HasFlag(TextDecorations.Strikethrough);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
