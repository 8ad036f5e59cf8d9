/*
 * Builds a full-screen game page in which a web view fills an absolute layout and a close button
 * sits over its top-right corner, each wired to the binding context by property name.
 */
using Cyvimex.Common.VideoRendererCustom;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// A game of the display profile in a web view (HtmlSource or Source); the page's script is
    /// reached through CallJSCommand. Close runs CloseCommand.
    /// </summary>
    public class ProfileGamePage : NotifyContentPage
    {
        public ProfileGamePage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.Black;

            var webview = new NativeWebView();
            webview.SetBinding(NativeWebView.HtmlSourceProperty, "HtmlSource");
            webview.SetBinding(WebView.SourceProperty, "Source");
            // OneWayToSource means the web view supplies the command and the binding writes it
            // into the context's CallJSCommand, so the context can reach the page's script.
            webview.SetBinding(NativeWebView.CallJSCommandProperty, "CallJSCommand", BindingMode.OneWayToSource);
            webview.SetBinding(NativeWebView.CallJSResultCommandProperty, "CallJSResultCommand");
            AbsoluteLayout.SetLayoutBounds(webview, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(webview, AbsoluteLayoutFlags.All);

            var close = ProfileSetupStepTwoSetPhoto.CreateButton("Close", "CloseCommand");
            // A proportional x of 1 puts the button against the right edge, and it takes 15% of
            // the width and 10% of the height.
            AbsoluteLayout.SetLayoutBounds(close, new Rectangle(1, 0, 0.15, 0.1));
            AbsoluteLayout.SetLayoutFlags(close, AbsoluteLayoutFlags.All);

            // The web view is added first, so the close button is drawn above it.
            Content = new AbsoluteLayout { Children = { webview, close } };
        }
    }
}
