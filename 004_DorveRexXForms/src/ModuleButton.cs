/*
 * This image acts as a button: its Source follows the enabled state and its tap goes through a
 * gesture recognizer to a bindable command. Changes to either image path and to IsEnabled all lead
 * to UpdateImage. The constructor wires the tap and focus handlers once per instance.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Image button of the profile screen's modules bar. It shows DeafultImage while enabled and
    /// DisabledImage while disabled (file images, when set), and runs TappedCommand on a tap
    /// unless TapGestureDisabled is set. Notify marks the module as having something new.
    /// </summary>
    public class ModuleButton : Image
    {
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(ModuleButton), null);

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public static readonly BindableProperty DeafultImageProperty =
            BindableProperty.Create(nameof(DeafultImage), typeof(string), typeof(ModuleButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ModuleButton)bindable).UpdateImage());

        public string DeafultImage
        {
            get => (string)GetValue(DeafultImageProperty);
            set => SetValue(DeafultImageProperty, value);
        }

        public static readonly BindableProperty DisabledImageProperty =
            BindableProperty.Create(nameof(DisabledImage), typeof(string), typeof(ModuleButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ModuleButton)bindable).UpdateImage());

        public string DisabledImage
        {
            get => (string)GetValue(DisabledImageProperty);
            set => SetValue(DisabledImageProperty, value);
        }

        public static readonly BindableProperty NotifyProperty =
            BindableProperty.Create(nameof(Notify), typeof(bool), typeof(ModuleButton), false);

        public bool Notify
        {
            get => (bool)GetValue(NotifyProperty);
            set => SetValue(NotifyProperty, value);
        }

        /// <summary>
        /// When true, a focused button is drawn at 1.1 times its size; Unfocused puts it back to 1
        /// in either case.
        /// </summary>
        public static readonly BindableProperty ScaleOnFocusProperty =
            BindableProperty.Create(nameof(ScaleOnFocus), typeof(bool), typeof(ModuleButton), true);

        public bool ScaleOnFocus
        {
            get => (bool)GetValue(ScaleOnFocusProperty);
            set => SetValue(ScaleOnFocusProperty, value);
        }

        /// <summary>
        /// A plain property, not bindable, so it can be set but not bound; it is read on every tap.
        /// </summary>
        public bool TapGestureDisabled { get; set; }

        public ModuleButton()
        {
            // The recognizer always runs OnTapped, which does the gating, so TappedCommand is read
            // at tap time and can be bound or replaced after construction.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnTapped) });
            Focused += (s, e) => Scale = ScaleOnFocus ? 1.1 : 1;
            Unfocused += (s, e) => Scale = 1;
        }

        private void OnTapped()
        {
            // All four checks must pass; CanExecute gets the same null parameter that Execute
            // receives.
            if (!TapGestureDisabled && IsEnabled && TappedCommand != null && TappedCommand.CanExecute(null))
                TappedCommand.Execute(null);
        }

        private void UpdateImage()
        {
            string image = IsEnabled ? DeafultImage : DisabledImage;
            // A null or empty path for the current state leaves the previous Source in place, so
            // disabling with no DisabledImage keeps showing DeafultImage.
            if (!string.IsNullOrEmpty(image))
                Source = image;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // IsEnabled has no change callback here, so this override is what swaps the image when
            // the button is enabled or disabled.
            if (propertyName == IsEnabledProperty.PropertyName)
                UpdateImage();
        }
    }
}
