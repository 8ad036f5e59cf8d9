/*
 * Shows a consent form inside a Frame whose look is driven by two bindable bool properties, both
 * defaulting to false and binding two-way. When LargeFonts becomes true, either through its change
 * callback or because it is already true in the constructor, ResizeFonts enlarges the fonts of the
 * named XAML controls. Changing ShowOnRunningDisplay hides or shows the contact and display-user
 * inputs and fixes which of two buttons is shown. The constructor also adds rounded corners and a
 * shadow when Configuration reports a large screen.
 */
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileConsentView : Frame
    {
        /// <summary>
        /// The change callback runs only when the value actually differs from the old one, so
        /// resizing happens on a false-to-true change.
        /// </summary>
        public static BindableProperty LargeFontsProperty =BindableProperty.Create(nameof(LargeFonts), typeof(bool), typeof(ProfileConsentView), false,
                           defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
                           {
                               OnLargeFontsChanged(bindable, (bool)oldValue, (bool)newValue);
                           });

        /// <summary>
        /// Because the callback fires only on a real change and the default is false, the form
        /// keeps its XAML visibility until this is first set to true.
        /// </summary>
        public static BindableProperty ShowOnRunningDisplayProperty = BindableProperty.Create(nameof(ShowOnRunningDisplay), typeof(bool), typeof(ProfileConsentView), false,
                           defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
                           {
                               OnShowOnRunningDisplayChanged(bindable, (bool)oldValue, (bool)newValue);
                           });

        public bool ShowOnRunningDisplay
        {
            get => (bool)GetValue(ShowOnRunningDisplayProperty);
            set => SetValue(ShowOnRunningDisplayProperty, value);
        }

        public bool LargeFonts
        {
            get => (bool)GetValue(LargeFontsProperty);
            set => SetValue(LargeFontsProperty, value);
        }

        public ProfileConsentView()
        {
            InitializeComponent();

            // Large screens get a corner radius of 10 and a shadow, while other screen sizes keep
            // the Frame defaults.
            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.LargeScreen)
            {
                CornerRadius = 10;
                HasShadow = true;
            }

            // This check handles a value that is already true at this point, while later changes
            // go through OnLargeFontsChanged.
            if (LargeFonts)
            {
                ResizeFonts();
            }
        }

        /// <summary>
        /// Only a change to true acts, and a change to false leaves the current font sizes as they
        /// are.
        /// </summary>
        private static void OnLargeFontsChanged(BindableObject bindable, bool oldValue, bool newVaule)
        {

            // The pattern match ignores any other bindable object, so nothing happens if the
            // callback is invoked for another type.
            if (bindable is ProfileConsentView view)
            {
                if (newVaule)
                {
                    view.ResizeFonts();
                }
            }
        }

        /// <summary>
        /// Each listed control's visibility is the inverse of the new value, so true hides the
        /// inputs and false shows them again.
        /// </summary>
        private static void OnShowOnRunningDisplayChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is ProfileConsentView view)
            {
                view.AgeCheckBoxesView.IsVisible = !newValue;
                view.SendConsetInfoBox.IsVisible = !newValue;
                view.EmailLabel.IsVisible = !newValue;
                view.Email.IsVisible = !newValue;
                view.PhoneLabel.IsVisible = !newValue;
                view.CountryCode.IsVisible = !newValue;
                view.PhoneNumber.IsVisible = !newValue;
                view.SendConsetInfoBoxLabel.IsVisible = !newValue;
                view.DisplayUserLabel.IsVisible = !newValue;

                view.WhoUseDisplayLabel.IsVisible = !newValue;
                view.WhoUseDisplayEntry.IsVisible = !newValue;
                view.ThisDisplayUserLabel.IsVisible = !newValue;
                view.ParentEmailEntry.IsVisible = !newValue;

                // These two buttons get the same visibility whichever value arrives, unlike the
                // controls above.
                view.AgreeBtn.IsVisible = true;
                view.SendDsiplayParentInfoBtn.IsVisible = false;
           }
        }

        private void ResizeFonts()
        {
            // The title gets a fixed size of 24, and every other control shares the FontParams
            // size, so changing that one value resizes all of them together.
            TitleLabel.FontNormalizedSize = 24;

            ContentLabel.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            TermsLink.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            PolicyLink.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            SendConsetInfoBox.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            EmailLabel.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            Email.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            PhoneLabel.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            CountryCode.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            PhoneNumber.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            CloseBtn.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            AgreeBtn.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            SendConsetInfoBoxLabel.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            DisplayUserLabel.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            Above18CheckBox.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            Below18CheckBox.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            Above18Label.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            Under18Label.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            WhoUseDisplayLabel.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            WhoUseDisplayEntry.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            ThisDisplayUserLabel.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            ParentEmailEntry.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
        }
    }
}
