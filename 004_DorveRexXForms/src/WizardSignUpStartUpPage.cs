/*
 * Centred start page with a logo, a sign-up button bound to ContinueCommand and an underlined
 * login link bound to LoginCommand. Both captions are translated once, when the page is built, and
 * the navigation bar shows no back button here.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// First page of the sign-up wizard: sign up (ContinueCommand) or log in with an existing
    /// account (LoginCommand).
    /// </summary>
    public class WizardSignUpStartUpPage : ContentPage
    {
        public WizardSignUpStartUpPage()
        {
            // The style is set as a dynamic resource, so a page background style that is replaced
            // in the app's resources also applies to a page that is already open.
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            NavigationPage.SetHasBackButton(this, false);
            var signUp = new StyledButton { Text = ProfileSetupStepTwoSetPhoto.Translate("SignUp"), WidthRequest = 250, HorizontalOptions = LayoutOptions.Center };
            signUp.SetBinding(Button.CommandProperty, "ContinueCommand");
            var login = new LinkLabel { Text = ProfileSetupStepTwoSetPhoto.Translate("Login"), IsUnderline = true, HorizontalOptions = LayoutOptions.Center };
            login.SetBinding(LinkLabel.TappedCommandProperty, "LoginCommand");
            Content = new StackLayout
            {
                Padding = 20,
                Spacing = 20,
                VerticalOptions = LayoutOptions.Center,
                Children = { new Image { Source = ImageSource.FromResource("DorveRex.XForms.Images.Logo.png", typeof(WizardSignUpStartUpPage).Assembly), HeightRequest = 120 }, signUp, login }
            };
        }
    }
}
