/*
 * InitializeScreen picks one path by level, and every path ends in Finish or, if the page is left
 * first, in AuthenticationCanceled. Exempt and EmployeeVerification finish without showing a page.
 * Level4 shows the external login page with this controller as its model. Any other level, null
 * included, shows the face recognition page with its own model. The finished flag makes the first
 * outcome the only one reported; any later result, cancel or page change is ignored.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// Checks who answers a video call on a display profile, at the profile's authentication
    /// level: face recognition against the profile's photo, a strong login on the external page
    /// (Level4), the caller's confirmation (EmployeeVerification), or none (Exempt). The
    /// controller is the external page's model.
    /// </summary>
    public class VideoCallAuthVC : INotifyPropertyChanged
    {
        readonly IDBSingleProfileService dbService;
        readonly IViewLoader viewLoader;
        readonly string conferenceId;
        readonly string callWith;
        /// <summary>
        /// Set once an outcome is reported, by Finish or by the page being left. Nothing resets it,
        /// so an instance reports one outcome only.
        /// </summary>
        bool finished;

        public event Action<AuthenticationResult> AuthenticationFinished;
        public event Action AuthenticationCanceled;

        public VideoCallAuthVC(IDBSingleProfileService dbService, IViewLoader viewLoader, string conferenceId, string callWith)
        {
            this.dbService = dbService;
            this.viewLoader = viewLoader;
            this.conferenceId = conferenceId;
            this.callWith = callWith;
            // Cancelling on the external page counts as a failed authentication, not as a cancel.
            AuthUserCancelCommand = new Command(p => Finish(AuthenticationResult.Failed));
        }

        public async Task InitializeScreen(VideoAuthenticationLevels? authLevel, ILogger logger, string externalLoginData)
        {
            switch (authLevel)
            {
                case VideoAuthenticationLevels.Exempt:
                    Finish(AuthenticationResult.Success);
                    return;
                case VideoAuthenticationLevels.EmployeeVerification:
                    var confirmed = await Dependentor.UserDialogs.GlobalInstance.ConfirmAsync(AppResources.EmployeeVerificationConfirmThisIsProfileYoureCalling,
                        AppResourcesDisplay.Authentication, AppResources.Ok, AppResources.Cancel);
                    // Declining the confirmation fails the authentication.
                    Finish(confirmed ? AuthenticationResult.Success : AuthenticationResult.Failed);
                    return;
                case VideoAuthenticationLevels.Level4:
                    // The login data goes on this controller because it serves as the external
                    // page's model; the setter raises PropertyChanged for the binding.
                    ExternalLoginSource = externalLoginData;
                    Show(viewLoader.CreateProfileVideoCallAuthPage(authLevel), this);
                    return;
            }

            // Reached for every level the switch does not handle, null included.
            var model = new ProfileVideoCallFaceAuthVM(dbService, new FaceAuthChecker(), conferenceId, callWith, logger);
            model.AuthenticationSucceeded = () => Finish(AuthenticationResult.Success);
            // The face model's results also go through Finish, so they follow the same report-once
            // rule as every other path.
            model.AuthenticationFinished = Finish;
            // PageShowedTime keeps the time of the first Appearing; later Appearing events leave
            // it unchanged.
            var page = viewLoader.CreateProfileVideoCallAuthPage(authLevel);
            // Faces are looked for only once the page shows.
            page.Appearing += (s, e) => model.PageShowedTime = model.PageShowedTime ?? DateTime.Now;
            Show(page, model);
        }

        void Show(INotifyPageStateChanged page, object model)
        {
            page.Disappearing += (s, e) =>
            {
                // Leaving the page before any result counts as a cancel; a Disappearing while the
                // page is still the current one changes nothing.
                if (!finished && !viewLoader.IsCurrentPage(page))
                {
                    finished = true;
                    AuthenticationCanceled?.Invoke();
                }
            };
            viewLoader.BindModel(page, model);
            // Navigation is posted to the main thread, so InitializeScreen returns before the page
            // shows.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.NavigateTo(page));
        }

        void Finish(AuthenticationResult result)
        {
            if (finished)
                return;
            finished = true;
            AuthenticationFinished?.Invoke(result);
        }

        #region External page

        public bool LoginPageVisible => true;

        string _ExternalLoginSource;
        public string ExternalLoginSource
        {
            get => _ExternalLoginSource;
            set { _ExternalLoginSource = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ExternalLoginSource))); }
        }

        public string ExternalCookies { get; set; }

        string _ExternalPageUrl;
        /// <summary>
        /// The external login ends on a page whose address carries a token (or code).
        /// </summary>
        public string ExternalPageUrl
        {
            get => _ExternalPageUrl;
            set
            {
                _ExternalPageUrl = value;
                // Only the query is checked. "?code=1" or "?token=x" finishes with success and
                // "?error=denied" with failure, while a relative or malformed address changes
                // nothing. Token and code are checked first, so a query holding both kinds
                // succeeds. Matching is by case-insensitive substring.
                var uri = Uri.TryCreate(value, UriKind.Absolute, out var u) ? u : null;
                var query = uri?.Query ?? string.Empty;
                if (query.IndexOf("token=", StringComparison.OrdinalIgnoreCase) >= 0 || query.IndexOf("code=", StringComparison.OrdinalIgnoreCase) >= 0)
                    Finish(AuthenticationResult.Success);
                else if (query.IndexOf("error=", StringComparison.OrdinalIgnoreCase) >= 0)
                    Finish(AuthenticationResult.Failed);
            }
        }

        public ICommand AuthUserCancelCommand { get; }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
