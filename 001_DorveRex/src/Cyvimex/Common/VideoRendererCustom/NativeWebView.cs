/*
 * A Xamarin.Forms WebView whose bindable properties carry data both ways. HtmlSource flows in from
 * the view model. Url, Cookies and CallJSCommand are OneWayToSource, so the view writes them out
 * to whatever they are bound to. After every navigation the Navigated handler refreshes Url and
 * Cookies. The view model then runs page functions by executing the command it received, and the
 * answers come back to it through CallJSResultCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Cyvimex.Common.VideoRendererCustom
{
    /// <summary>
    /// Web view of the login, video-call and stream pages. HtmlSource shows inline HTML; after each
    /// page load Url and Cookies ("name=value" strings of that address) are handed out. The view
    /// gives CallJSCommand: a function name, or a (name, argument) tuple, is called in the page and
    /// its answer, when it gives one, passed to CallJSResultCommand (a call that gives nothing, such
    /// as a game's mmxLoadGameState, answers null, which is no state).
    /// </summary>
    public class NativeWebView : WebView
    {
        public static readonly BindableProperty HtmlSourceProperty =
            BindableProperty.Create(nameof(HtmlSource), typeof(string), typeof(NativeWebView), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // A null value leaves the current Source in place, so clearing HtmlSource does
                    // not blank the page that is already shown.
                    if (newValue != null)
                        ((NativeWebView)bindable).Source = new HtmlWebViewSource { Html = (string)newValue };
                });

        public string HtmlSource
        {
            get => (string)GetValue(HtmlSourceProperty);
            set => SetValue(HtmlSourceProperty, value);
        }

        /// <summary>
        /// With OneWayToSource the view writes the address out to the bound property; a value set
        /// on the bound side is not pushed back into the view.
        /// </summary>
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(NativeWebView), null, BindingMode.OneWayToSource);

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        /// <summary>
        /// The new modifier hides WebView.Cookies, a CookieContainer. Inside this class,
        /// base.Cookies is that container and Cookies is the list of strings handed out.
        /// </summary>
        public new static readonly BindableProperty CookiesProperty =
            BindableProperty.Create(nameof(Cookies), typeof(IEnumerable<string>), typeof(NativeWebView), null, BindingMode.OneWayToSource);

        public new IEnumerable<string> Cookies
        {
            get => (IEnumerable<string>)GetValue(CookiesProperty);
            set => SetValue(CookiesProperty, value);
        }

        /// <summary>
        /// Starts the view with no cookies kept from earlier pages.
        /// </summary>
        public static readonly BindableProperty ClearCookiesProperty =
            BindableProperty.Create(nameof(ClearCookies), typeof(bool), typeof(NativeWebView), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // Only true acts, replacing the container with an empty one; setting false
                    // keeps the current cookies. The cast to WebView reaches the container, not
                    // the hidden string list.
                    if ((bool)newValue)
                        ((WebView)bindable).Cookies = new CookieContainer();
                });

        public bool ClearCookies
        {
            get => (bool)GetValue(ClearCookiesProperty);
            set => SetValue(ClearCookiesProperty, value);
        }

        public static readonly BindableProperty ShowNumPadForInputProperty =
            BindableProperty.Create(nameof(ShowNumPadForInput), typeof(bool), typeof(NativeWebView), false);

        public bool ShowNumPadForInput
        {
            get => (bool)GetValue(ShowNumPadForInputProperty);
            set => SetValue(ShowNumPadForInputProperty, value);
        }

        public static readonly BindableProperty PageLoadedProperty =
            BindableProperty.Create(nameof(PageLoaded), typeof(ICommand), typeof(NativeWebView), null, BindingMode.OneWayToSource);

        public ICommand PageLoaded
        {
            get => (ICommand)GetValue(PageLoadedProperty);
            set => SetValue(PageLoadedProperty, value);
        }

        /// <summary>
        /// defaultValueCreator makes one Command per view, bound to that view. OneWayToSource then
        /// pushes it to the view model, which executes it to call into the page.
        /// </summary>
        public static readonly BindableProperty CallJSCommandProperty =
            BindableProperty.Create(nameof(CallJSCommand), typeof(ICommand), typeof(NativeWebView), null, BindingMode.OneWayToSource,
                defaultValueCreator: bindable => new Command(p => ((NativeWebView)bindable).CallJS(p)));

        public ICommand CallJSCommand
        {
            get => (ICommand)GetValue(CallJSCommandProperty);
            set => SetValue(CallJSCommandProperty, value);
        }

        public static readonly BindableProperty CallJSResultCommandProperty =
            BindableProperty.Create(nameof(CallJSResultCommand), typeof(ICommand), typeof(NativeWebView), null);

        public ICommand CallJSResultCommand
        {
            get => (ICommand)GetValue(CallJSResultCommandProperty);
            set => SetValue(CallJSResultCommandProperty, value);
        }

        public NativeWebView()
        {
            // Subscribed once in the constructor, so every navigation of this view updates Url and
            // Cookies.
            Navigated += OnNavigated;
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Url is written on every navigation. Cookies is only replaced when the address is
            // absolute and a container exists; otherwise the previous list stays. A cookie sid
            // with value abc comes out as "sid=abc".
            Url = e.Url;
            if (Uri.TryCreate(e.Url, UriKind.Absolute, out Uri uri) && base.Cookies != null)
                Cookies = base.Cookies.GetCookies(uri).Cast<Cookie>().Select(c => c.Name + "=" + c.Value).ToList();
        }

        private async void CallJS(object parameter)
        {
            // A (name, argument) tuple of two strings becomes name("argument"), with the argument
            // JSON-quoted and escaped; a null argument gives name(null). Any other parameter is
            // turned into text and called with no arguments, and a null parameter gives "()".
            string script = parameter is Tuple<string, string> call
                ? call.Item1 + "(" + JsonConvert.SerializeObject(call.Item2) + ")"
                : parameter + "()";
            // CallJS is async void, so the command's Execute returns before the page answers; the
            // answer reaches the view model only through CallJSResultCommand.
            string result = await EvaluateJavaScriptAsync(script);
            // A null answer is dropped, and CanExecute receives the answer string itself, so the
            // result command can refuse particular answers.
            if (result != null && CallJSResultCommand != null && CallJSResultCommand.CanExecute(result))
                CallJSResultCommand.Execute(result);
        }
    }
}
