/*
 * A StyledLabel with a tap gesture that checks and runs TappedCommand with TappedCommandParameter,
 * briefly swapping TextColor to PressedColor; IsUnderline is mapped onto TextDecorations by a
 * property-changed callback.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Label that runs TappedCommand when tapped, shown in PressedColor while the command runs and
    /// underlined when IsUnderline is set.
    /// </summary>
    public class LinkLabel : StyledLabel
    {
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(LinkLabel), null);

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public static readonly BindableProperty TappedCommandParameterProperty =
            BindableProperty.Create(nameof(TappedCommandParameter), typeof(object), typeof(LinkLabel), null);

        public object TappedCommandParameter
        {
            get => GetValue(TappedCommandParameterProperty);
            set => SetValue(TappedCommandParameterProperty, value);
        }

        public static readonly BindableProperty IsUnderlineProperty =
            BindableProperty.Create(nameof(IsUnderline), typeof(bool), typeof(LinkLabel), false,
                propertyChanged: (bindable, oldValue, newValue) => ((LinkLabel)bindable).TextDecorations = (bool)newValue ? TextDecorations.Underline : TextDecorations.None);

        public bool IsUnderline
        {
            get => (bool)GetValue(IsUnderlineProperty);
            set => SetValue(IsUnderlineProperty, value);
        }

        public static readonly BindableProperty PressedColorProperty =
            BindableProperty.Create(nameof(PressedColor), typeof(Color), typeof(LinkLabel), Color.Default);

        public Color PressedColor
        {
            get => (Color)GetValue(PressedColorProperty);
            set => SetValue(PressedColorProperty, value);
        }

        /// <summary>
        /// Views that take the focus next when moving up, down, left or right (remote control).
        /// </summary>
        public View NextFocusUpView { get; set; }
        public View NextFocusDownView { get; set; }
        public View NextFocusLeftView { get; set; }
        public View NextFocusRightView { get; set; }

        public LinkLabel()
        {
            // The recognizer's command has no CanExecute of its own; all checks happen in
            // OnTapped.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnTapped) });
        }

        private void OnTapped()
        {
            // A disabled label, a null command or a CanExecute false for the current parameter
            // makes the tap do nothing.
            if (!IsEnabled || TappedCommand == null || !TappedCommand.CanExecute(TappedCommandParameter))
                return;

            Color color = TextColor;
            if (PressedColor != Color.Default)
                TextColor = PressedColor;
            TappedCommand.Execute(TappedCommandParameter);
            // The colour is restored as soon as Execute returns, so a command that starts work and
            // returns early shows PressedColor only for the length of that call.
            TextColor = color;
        }
    }
}
