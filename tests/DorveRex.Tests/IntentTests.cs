/*
 * Each test hands an intent to the running MainActivity on the main thread, as Android would, then
 * polls the top page until the app has acted on it. Links are built on
 * Configuration.Current.WebAppPath. The confirmation test reads the mailed link from the backend's
 * output. Each test leaves the app on the display login page, or signs out, so the next test
 * starts from the same place.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Cyvimex;
using DorveRex.Core;
using DorveRex.Core.DBWrappper;
using JaltaLin.Contracts;
using Newtonsoft.Json;
using Xunit;

namespace DorveRex.Tests
{
    /// <summary>
    /// Links and tapped push notifications, handed to the running MainActivity as Android hands
    /// them over (OnNewIntent), and what the app then does.
    /// </summary>
    public class IntentTests
    {
        /// <summary>
        /// AppRun.Running is the activity launched last, so intents still reach the live activity
        /// after AppRun.Restart has replaced it.
        /// </summary>
        static void Deliver(Intent intent) => AppHost.OnMain(() =>
        {
            AppRun.Running.PerformNewIntent(intent);
            return 0;
        });

        static Intent Link(string pathAndQuery) =>
            new Intent(Intent.ActionView, Android.Net.Uri.Parse(Configuration.Current.WebAppPath + pathAndQuery));

        [Fact]
        public async Task AConfirmRegistrationLinkConfirmsTheAccountWithTheMailedToken()
        {
            var email = $"link-{Guid.NewGuid():N}@example.test";
            await new WebAPIService().RegisterUser(email, AppRun.Password, "Carer", null, "en-GB", null);
            var user = (WebAPIService)await new WebAPIService().AuthenticateUserAsync(email, AppRun.Password, null, null);
            string mail = null;
            // WaitFor repeats this until the backend has logged a line naming both this address
            // and confirmRegistration; the last such line is kept.
            AppHost.WaitFor(() => (mail = System.Linq.Enumerable.LastOrDefault(AppHost.BackendOutput, l => l.Contains(email) && l.Contains("confirmRegistration"))) != null);

            // Only the text from confirmRegistration on is kept, so the link is rebuilt on the
            // app's own WebAppPath whatever host the mail named.
            Deliver(Link(mail.Substring(mail.IndexOf("confirmRegistration"))));
            // ConfirmationFailed is read only after ConfirmationProgress has gone false, that is,
            // after the confirmation call has ended.
            AppHost.WaitFor(() => AppRun.Top().BindingContext is SignUpConfirmationVM { ConfirmationProgress: false });
            var model = (SignUpConfirmationVM)AppRun.Showing.BindingContext;
            Assert.IsType<SignUpConfirmationPage>(AppRun.Showing);
            Assert.False(model.ConfirmationFailed);
            // The backend is asked directly, so this checks the account itself and not only what
            // the page shows.
            Assert.True(await user.IsEmailConfirmed());

            AppHost.OnMain(() => { model.ContinueCommand.Execute(null); return 0; });
            AppHost.WaitFor(() => AppRun.Top() is XForms.DisplayLoginPage);
        }

        [Fact]
        public void AnInvitationLinkOpensSignUpForTheInvitedAddress()
        {
            _ = AppHost.Activity;
            // %2B and %40 must come out as + and @ in the sign-up form.
            Deliver(Link("invited?email=anna%2Bcare%40example.test&token=abc"));
            AppHost.WaitFor(() => AppRun.Top().BindingContext is SignUpVC);
            var signUp = (SignUpVC)AppRun.Showing.BindingContext;
            Assert.Equal("anna+care@example.test", signUp.Email);
            Assert.False(signUp.CanChangeEmail);

            AppHost.OnMain(() => AppRun.Top().Navigation.PopAsync());
            AppHost.WaitFor(() => AppRun.Top() is XForms.DisplayLoginPage);
        }

        [Fact]
        public async Task ATappedPushNotificationLeavesTheDisplayOnItsScreen()
        {
            var profileId = await AppRun.SetUpDisplay();
            try
            {
                var screen = AppRun.Showing;
                var push = JsonConvert.SerializeObject(new NotificationContract
                {
                    Type = NotificationContract.NotificationType.Visit, ProfileId = profileId, Title = "Visit", Text = "Anna came by", Time = DateTime.UtcNow
                });
                Deliver(new Intent(Android.App.Application.Context, typeof(DorveRex.Droid.MainActivity)).PutExtra("notify", push));
                // No page change is expected to wait for, so a fixed half second gives the app
                // time to react before checking that the same page instance is still on top.
                await Task.Delay(500);
                Assert.Same(screen, AppRun.Showing);
            }
            finally
            {
                await AppRun.SignOut();
            }
        }
    }
}
