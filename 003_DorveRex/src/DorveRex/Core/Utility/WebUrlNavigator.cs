/*
 * Opens a link in the system browser, or in an in-app web view bound to SimpleWebviewVM when
 * Configuration.Current.DisplayMDM is set and a view loader is given. Neither path awaits the
 * opening; each attaches an empty continuation and returns at once.
 */
using System;
using Xamarin.Essentials;

namespace DorveRex.Core.Utility
{
    public class WebUrlNavigator
    {
        /// <summary>
        /// The private constructor leaves only the static methods in use.
        /// </summary>
        private WebUrlNavigator()
        {
        }

        public static void NavigateToUrl(Uri url)
        {
            Browser.OpenAsync(url, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred)
                .ContinueWith(t => { });
        }

        public static void NavigateToLink(string url, Cyvimex.IViewLoader viewLoader, string pageTitle = null, Action closeAction = null)
        {
            if (!Configuration.Current.DisplayMDM || viewLoader == null)
            {
                Browser.OpenAsync(url, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred)
                .ContinueWith(t => { });
            }
            else
            {
                var screen = viewLoader.CreateSimpleWebViewPage();

                viewLoader.BindModel(screen, new HelperModels.SimpleWebviewVM(closeAction)
                {
                    Title = pageTitle,
                    UrlLink = url
                });

                viewLoader.NavigateTo(screen).ContinueWith(t => { });
            }
        }
    }
}
