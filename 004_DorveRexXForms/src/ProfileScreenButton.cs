/*
 * A styled button with a bindable WillShow flag that sets the profile screen's primary text color
 * again after each enabled-state change.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DorveRex.XForms.FormsParams;

namespace DorveRex.XForms {

    public class ProfileScreenButton : StyledButton {

        /// <summary>
        /// Defaults to false; one-way binding copies source values in but never back.
        /// </summary>
        public static readonly BindableProperty WillShowProperty = BindableProperty.Create (
          propertyName: "WillShow",
       returnType: typeof (bool),
       declaringType: typeof (ProfileScreenButton),
     defaultValue: false,
   defaultBindingMode: BindingMode.OneWay);

        public bool WillShow { get => ( bool ) GetValue (WillShowProperty); set => SetValue (WillShowProperty, value); }

        public ProfileScreenButton() : base() { }

        protected override void OnPropertyChanged (string propertyName) {
            base.OnPropertyChanged (propertyName);
            if (propertyName == IsEnabledProperty.PropertyName) {
                // Runs on both enabling and disabling, so either state shows this color.
                TextColor = ProfileScreenPrimaryTextColor;
            }
        }
    }
}
