/*
 * Places a centered message and a Done button on an absolute layout with proportional bounds.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Last step of the display profile set-up wizard: the display is ready; the button closes
    /// the wizard.
    /// </summary>
    public class ProfileSetupStepCompleted : AbsoluteLayout
    {
        public ProfileSetupStepCompleted()
        {
            var text = new StyledLabel
            {
                Text = ProfileSetupStepTwoSetPhoto.Translate("YouAreReadyToStartUsing"),
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontNormalizedSize = 60,
                TextColor = FormsParams.DisplayProfileSetupWizardTextColor
            };
            // Height -1 means auto-size. With only position and width proportional, the label sits
            // at 50% across and 30% down, is 80% wide, and is as tall as its wrapped text needs.
            SetLayoutBounds(text, new Rectangle(0.5, 0.3, 0.8, -1));
            SetLayoutFlags(text, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            Children.Add(text);

            var done = ProfileSetupStepTwoSetPhoto.CreateButton("Done", "CloseWizardCommand");
            // All flags make every value proportional: the button is 30% wide and 12% tall,
            // centered 80% of the way down.
            SetLayoutBounds(done, new Rectangle(0.5, 0.8, 0.3, 0.12));
            SetLayoutFlags(done, AbsoluteLayoutFlags.All);
            Children.Add(done);
        }
    }
}
