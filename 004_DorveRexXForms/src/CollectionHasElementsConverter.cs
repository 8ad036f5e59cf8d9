using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// True when the collection has at least one element; ConverterParameter "inverse" turns the
    /// answer round.
    /// </summary>
    public class CollectionHasElementsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool hasElements = value is IEnumerable items && items.GetEnumerator().MoveNext();
            return "inverse".Equals(parameter) ? !hasElements : hasElements;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
