/*
 * Builds the photo step on an absolute layout. It also holds two internal helpers that other
 * profile screens reuse: CreateButton for styled, translated, command-bound buttons and Translate
 * for resource text.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Second step of the display profile set-up wizard: the profile's photo, with buttons to take
    /// one, close the wizard or go on.
    /// </summary>
    public class ProfileSetupStepTwoSetPhoto : AbsoluteLayout
    {
        public ProfileSetupStepTwoSetPhoto()
        {
            var title = new StyledLabel { Text = Translate("AddPhoto"), HorizontalTextAlignment = TextAlignment.Center, FontNormalizedSize = 60, TextColor = FormsParams.DisplayProfileSetupWizardTextColor };
            // Width and height -1 let the title size itself; only its position is proportional,
            // centered 12% from the top.
            Add(title, new Rectangle(0.5, 0.12, -1, -1), AbsoluteLayoutFlags.PositionProportional);

            var photo = new CircleImage { EmbeddedSource = "DorveRex.XForms.Images.User.png", StrokeColor = Color.White };
            photo.SetBinding(CircleImage.ImgSourceProperty, "Photo");
            Add(photo, new Rectangle(0.5, 0.45, 0.25, 0.4), AbsoluteLayoutFlags.All);

            Add(CreateButton("TakePhoto", "SetupProfileTakePhotoCommand"), new Rectangle(0.5, 0.8, 0.3, 0.1), AbsoluteLayoutFlags.All);
            // With proportional X of 0.05 and 0.95, the layout offsets each button by that share
            // of the space left beside it, so Close and Next sit near the left and right bottom
            // corners.
            Add(CreateButton("Close", "SetupProfileCancelWizardCommand"), new Rectangle(0.05, 0.95, 0.2, 0.1), AbsoluteLayoutFlags.All);
            Add(CreateButton("Next", "SetupProfileStepTwoNextCommand"), new Rectangle(0.95, 0.95, 0.2, 0.1), AbsoluteLayoutFlags.All);
        }

        private void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags)
        {
            SetLayoutBounds(view, bounds);
            SetLayoutFlags(view, flags);
            Children.Add(view);
        }

        internal static ProfileScreenButton CreateButton(string textKey, string commandPath)
        {
            // The text is looked up by resource key, so callers pass keys such as "Close"; every
            // caller gets the same font size and style.
            var button = new ProfileScreenButton { Text = Translate(textKey), FontNormalizedSize = 34 };
            button.SetDynamicResource(StyleProperty, "ProfileScreen_Button");
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        internal static string Translate(string key)
        {
            // Uses the XAML markup extension from code by setting its key and calling ProvideValue
            // without a service provider; the result is cast to string.
            return (string)new UsingResxLocalization.TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
