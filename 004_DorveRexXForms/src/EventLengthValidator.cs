/*
 * A behavior that watches its InputView's property changes and trims Text to MaxLength whenever a
 * change leaves it longer; it hooks the event on attach and unhooks it on detach.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Cuts the text of the entry or editor it is attached to down to MaxLength characters.
    /// </summary>
    public class EventLengthValidator : Behavior<InputView>
    {
        /// <summary>
        /// Defaults to int.MaxValue, so a validator with no MaxLength set never trims.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(EventLengthValidator), int.MaxValue);

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.PropertyChanged += OnPropertyChanged;
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.PropertyChanged -= OnPropertyChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var view = (InputView)sender;
            // Writing the trimmed text raises Text's change again, but then Length equals
            // MaxLength and the check stops; with MaxLength 5, pasting "abcdefgh" leaves "abcde".
            if (e.PropertyName == InputView.TextProperty.PropertyName && view.Text != null && view.Text.Length > MaxLength)
                view.Text = view.Text.Substring(0, MaxLength);
        }
    }
}
