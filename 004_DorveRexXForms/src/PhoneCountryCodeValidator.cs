/*
 * On every Text change, the behavior filters the Entry's text and writes it back only when
 * filtering or length capping changed it.
 */
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Keeps an entry's text a country calling code: an optional leading '+' and digits, at most
    /// MaxLength characters.
    /// </summary>
    public class PhoneCountryCodeValidator : Behavior<Entry>
    {
        /// <summary>
        /// The default of int.MaxValue means no length cap unless one is set.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(PhoneCountryCodeValidator), int.MaxValue);

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.PropertyChanged += OnPropertyChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.PropertyChanged -= OnPropertyChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (e.PropertyName != Entry.TextProperty.PropertyName || entry.Text == null)
                return;

            string text = entry.Text;
            // The index i is the position in the raw text, so a '+' survives only as the very
            // first character: "+4+4a9" gives "+449", while "4+49" gives "449".
            string valid = new string(text.Where((c, i) => char.IsDigit(c) || (c == '+' && i == 0)).ToArray());
            if (valid.Length > MaxLength)
                valid = valid.Substring(0, MaxLength);
            // Writing only on a difference ends the recursion, because the reassignment fires this
            // handler again with text that is already valid.
            if (valid != text)
                entry.Text = valid;
        }
    }
}
