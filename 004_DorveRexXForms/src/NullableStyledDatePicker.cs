/*
 * The base picker's non-nullable Date is wrapped by a two-way NullableDate. While there is no
 * date, Format is swapped to a single space to hide the text, and the real format is kept in a
 * field so it can be restored.
 */
using System;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Date picker whose date may be empty: NullableDate null shows no text; picking a date sets
    /// it. The Format given is kept for when there is a date.
    /// </summary>
    public class NullableStyledDatePicker : StyledDatePicker
    {
        /// <summary>
        /// A one-space format shows blank text, and OnPropertyChanged uses this value to tell its
        /// own swaps from formats that callers set.
        /// </summary>
        private const string EmptyFormat = " ";
        private string format;

        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableStyledDatePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((NullableStyledDatePicker)bindable).UpdateDate());

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        public NullableStyledDatePicker()
        {
            // Captures the base picker's starting format before UpdateDate can blank it.
            format = Format;
            DateSelected += (s, e) => NullableDate = e.NewDate;
            UpdateDate();
        }

        private void UpdateDate()
        {
            if (NullableDate.HasValue)
            {
                Date = NullableDate.Value;
                Format = format;
            }
            else
            {
                Format = EmptyFormat;
            }
        }

        protected override void OnPropertyChanged(string property = null)
        {
            base.OnPropertyChanged(property);
            // Only non-blank formats are remembered. If no date is set, the new format is stored
            // and the blank one put back, so a format set before any date arrives is kept for
            // later.
            if (property == FormatProperty.PropertyName && Format != EmptyFormat)
            {
                format = Format;
                if (!NullableDate.HasValue)
                    Format = EmptyFormat;
            }
        }
    }
}
