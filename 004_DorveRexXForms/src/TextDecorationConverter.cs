/*
 * Turns a bound value into TextDecorations for one-way bindings, and ConvertBack throws
 * NotSupportedException. TextDecorationStrikeThroughtoBoolConverter reuses the same matching
 * through ToDecorations.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// TextDecorations from a decoration value, its name, or a bool meaning struck through.
    /// </summary>
    public class TextDecorationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ToDecorations(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The checks run in order: a TextDecorations value is returned as is, a bool gives
        /// Strikethrough for true, and text is parsed as an enum name ignoring case, so "Underline,
        /// Strikethrough" also parses. Null, other types and unparsable text give None.
        /// </summary>
        internal static TextDecorations ToDecorations(object value)
        {
            if (value is TextDecorations decorations)
                return decorations;
            if (value is bool strikeThrough)
                return strikeThrough ? TextDecorations.Strikethrough : TextDecorations.None;
            if (value is string text && Enum.TryParse(text, true, out TextDecorations parsed))
                return parsed;
            return TextDecorations.None;
        }
    }
}
