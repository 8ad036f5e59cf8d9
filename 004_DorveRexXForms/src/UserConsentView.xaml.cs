/*
 * Implements a Frame-based consent view whose bindable bool shows or hides its AgeCheckBoxes
 * element, and which on large screens rounds its corners, adds a shadow and, except on iOS, a
 * border. Setting the property routes through a static change callback that copies the new value
 * onto that element.
 */
using System.Windows.Input;
using UsingResxLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserConsentView : Frame
    {
        /// <summary>
        /// Xamarin.Forms raises propertyChanged only on an actual change, so the default of true is
        /// never pushed to AgeCheckBoxes. Only setting false takes effect.
        /// </summary>
        public static BindableProperty AgeCheckboxVisibleProperty = BindableProperty.Create(
            propertyName: nameof(AgeCheckboxVisible),
            returnType: typeof(bool),
            declaringType: typeof(UserConsentView),
            defaultValue: true,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => OnCheckboxVisibleChanged(bindable, (bool)oldValue, (bool)newValue));

        public bool AgeCheckboxVisible
        {
            get => (bool)GetValue(AgeCheckboxVisibleProperty);
            set => SetValue(AgeCheckboxVisibleProperty, value);
        }

        public UserConsentView()
        {
            InitializeComponent();
            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.LargeScreen)
            {
                CornerRadius = 10;
                HasShadow = true;
                if (!Dependentor.Platform.GlobalInstance.IsIOS)
                {
                    // An alpha of 128 out of 255 gives roughly half-transparent black.
                    BorderColor = Color.FromRgba(0, 0, 0, 128);
                }
            }
        }

        static void OnCheckboxVisibleChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is UserConsentView userConsentViewControl)
            {
                // The element comes from the XAML, so this relies on InitializeComponent having
                // run in the constructor.
                userConsentViewControl.AgeCheckBoxes.IsVisible = newValue;
            }
        }
    }
}
