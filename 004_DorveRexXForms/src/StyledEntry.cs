/*
 * Extends the Xamarin.Forms Entry with bindable settings, a SetFocused flag that drives Focus and
 * Unfocus from a binding, and a CompletedCommand that runs when the entry raises Completed. The
 * IsInBackgroundColor, ShowPassword, FontNormalizedSize and CapitalizedFirstLetter values are only
 * stored here; nothing in this class reads them.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class StyledEntry : Entry
    {
        public static readonly BindableProperty IsInBackgroundColorProperty =
            BindableProperty.Create(nameof(IsInBackgroundColor), typeof(bool), typeof(StyledEntry), false);

        public bool IsInBackgroundColor
        {
            get => (bool)GetValue(IsInBackgroundColorProperty);
            set => SetValue(IsInBackgroundColorProperty, value);
        }

        public static readonly BindableProperty ShowPasswordProperty =
            BindableProperty.Create(nameof(ShowPassword), typeof(bool), typeof(StyledEntry), false);

        public bool ShowPassword
        {
            get => (bool)GetValue(ShowPasswordProperty);
            set => SetValue(ShowPasswordProperty, value);
        }

        public static readonly BindableProperty CompletedCommandProperty =
            BindableProperty.Create(nameof(CompletedCommand), typeof(ICommand), typeof(StyledEntry));

        public ICommand CompletedCommand
        {
            get => (ICommand)GetValue(CompletedCommandProperty);
            set => SetValue(CompletedCommandProperty, value);
        }

        public static readonly BindableProperty FontNormalizedSizeProperty =
            BindableProperty.Create(nameof(FontNormalizedSize), typeof(float), typeof(StyledEntry), (float)0);

        public float FontNormalizedSize
        {
            get => (float)GetValue(FontNormalizedSizeProperty);
            set => SetValue(FontNormalizedSizeProperty, value);
        }

        /// <summary>
        /// Defaults to true, unlike the other flags here, which default to false.
        /// </summary>
        public static readonly BindableProperty CapitalizedFirstLetterProperty =
            BindableProperty.Create(nameof(CapitalizedFirstLetter), typeof(bool), typeof(StyledEntry), true);

        public bool CapitalizedFirstLetter
        {
            get => (bool)GetValue(CapitalizedFirstLetterProperty);
            set => SetValue(CapitalizedFirstLetterProperty, value);
        }

        /// <summary>
        /// Bindable properties invoke propertyChanged only when the value actually changes, so
        /// setting true twice focuses once; to focus again after the user leaves the field, set
        /// false and then true.
        /// </summary>
        public static readonly BindableProperty SetFocusedProperty =
            BindableProperty.Create(nameof(SetFocused), typeof(bool), typeof(StyledEntry), false, 
                                    propertyChanged: (bindable, oldValue, newValue) =>
                                    {
                                        OnSetFocusedChanged(bindable, (bool)oldValue, (bool)newValue);
                                    });

        public bool SetFocused
        {
            get => (bool)GetValue(SetFocusedProperty);
            set => SetValue(SetFocusedProperty, value);
        }

        static void OnSetFocusedChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            // The cast with as makes the callback do nothing if the property is ever attached to a
            // different bindable type.
            var entry = bindable as StyledEntry;
            if (entry != null)
            {
                if (newValue == true)
                    entry.Focus();
                else
                    entry.Unfocus();
            }
        }

        public StyledEntry() : base()
        {
            // Subscribed once per instance, but CompletedCommand is read each time Completed
            // fires, so rebinding the command later takes effect without resubscribing. The
            // command gets a null parameter and is skipped when it is unset or when
            // CanExecute(null) is false.
            Completed += (sender, e) =>
            {
                if (CompletedCommand != null && CompletedCommand.CanExecute(null))
                {
                    CompletedCommand.Execute(null);
                }
            };
        }
    }
}
