/*
 * Runs a two-step flow for a profile's authentication photo: a photo page, then a confirmation
 * page that needs a carer to sign in before it uploads. GoToNextStep chooses the step from its
 * parameters, and the upload model's PhotoConfirmed event calls it again with the photo stream and
 * orientation. The confirmation model's sign-in request rebuilds that model on the carer's service
 * and swaps it in for the current page. Show records the first page shown, and FinishWizard pops
 * back to it before raising WizardFinished. The static helpers turn face detection and call
 * verification results into user texts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Cyvimex;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;
using JaltaLin.API.Results;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// Wizard that sets a profile's authentication photo for video calls: take and validate the
    /// photo, then have a carer confirm the identity document and sign in to upload it.
    /// Also holds the texts for face detection and verification results.
    /// </summary>
    public class ProfileVideoAuthImageWizardVC
    {
        readonly IDBSingleProfileService dbService;
        readonly IViewLoader viewLoader;
        readonly ILogger logger;
        /// <summary>
        /// The first page this wizard pushed; it is set once and never reset, so FinishWizard
        /// returns to the start even after pages were replaced.
        /// </summary>
        object firstPage;
        /// <summary>
        /// Kept across calls: the PhotoConfirmed callback passes no "profile" entry, so the
        /// confirmation step uses the profile from the first call.
        /// </summary>
        SingleProfile profile;

        public event Action WizardFinished;

        public ProfileVideoAuthImageWizardVC(IDBSingleProfileService dbService, IViewLoader viewLoader)
        {
            this.dbService = dbService;
            this.viewLoader = viewLoader;
            logger = Logger.Current.CreateSubLogger();
        }

        /// <summary>
        /// Without a "photo" the photo step opens; with "photo" (and "orientation") the
        /// confirmation step. "profile" names the profile.
        /// </summary>
        public void GoToNextStep(Dictionary<string, object> parameters)
        {
            if (parameters.TryGetValue("profile", out var p) && p is SingleProfile singleProfile)
                profile = singleProfile;

            if (parameters.TryGetValue("photo", out var photo) && photo is Stream photoStream)
            {
                // A missing or non-int "orientation" falls back to 0.
                var orientation = parameters.TryGetValue("orientation", out var o) && o is int i ? i : 0;
                // The first confirmation model gets null confirmation data; only the model built
                // after a carer signs in carries the data the page returned.
                ShowConfirmStep(new ProfileVideoAuthImageConfirmVM(photoStream, dbService, profile, logger, null, orientation), photoStream);
            }
            else
            {
                // Each call builds a new upload model, so the Cancel and PhotoConfirmed handlers
                // below belong only to that model.
                var model = new ProfileVideoAuthImageUploadVM(dbService, new FaceUploadChecker(), logger);
                model.Cancel += FinishWizard;
                model.PhotoConfirmed += (stream, orientation) => GoToNextStep(new Dictionary<string, object>
                {
                    { "photo", stream },
                    { "orientation", orientation }
                });
                Show(viewLoader.CreateProfileAuthImageUploadPage(), model);
            }
        }

        void ShowConfirmStep(ProfileVideoAuthImageConfirmVM model, Stream photoStream)
        {
            model.Close += FinishWizard;
            // The lambda captures photoStream and reads Orientation from the model being shown, so
            // the rebuilt model keeps the same stream and rotation.
            model.ConfirmWithLoginRequested += async (data, reconfirming) => await ConfirmWithLogin(data, photoStream, model.Orientation);
            Show(viewLoader.CreateProfileAuthImageConfirmPage(), model);
        }

        /// <summary>
        /// The carer confirms by signing in; the upload then runs as that carer.
        /// </summary>
        async Task ConfirmWithLogin(ProfileAuthConfirmationContract data, Stream photoStream, int orientation)
        {
            // A cancelled dialog (null) or an empty login name ends here silently and leaves the
            // current page as it is.
            var login = await Dependentor.UserDialogs.GlobalInstance.LoginAsync(AppResourcesDisplay.Authentication, AppResourcesDisplay.Authentication, AppResources.Ok, AppResources.Cancel);
            if (login == null || string.IsNullOrEmpty(login.Login))
                return;
            try
            {
                // A failed sign-in, or any later failure in this block, goes to the catch below
                // and shows the innermost exception's message instead of moving on.
                var carerService = await dbService.AuthenticateUserAsync(login.Login, login.Password, null, null);
                // Rewinds the shared stream, which the earlier step may already have read, so the
                // new model reads the photo from its first byte.
                photoStream.Position = 0;
                // The new model works on the carer's service, narrowed to this wizard's profile by
                // SelectProfile(dbService.ProfileId).
                var model = new ProfileVideoAuthImageConfirmVM(photoStream, carerService.SelectProfile(dbService.ProfileId), profile, logger, data, orientation);
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    // The current page is captured before the new one is pushed, so only the old
                    // confirmation page is removed and the stack keeps one confirmation page.
                    var previous = viewLoader.GetCurrentPage();
                    ShowConfirmStep(model, photoStream);
                    viewLoader.RemovePage(previous);
                });
            }
            catch (Exception e)
            {
                logger.LogError("Carer sign-in for the authentication photo failed: " + e.GetBaseException().Message, nameof(ConfirmWithLogin));
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    viewLoader.ShowAlertDialog(AppResourcesDisplay.Authentication, e.GetBaseException().Message, AppResourcesDisplay._OK));
            }
        }

        void Show(object page, object model)
        {
            // Only the first page is remembered; later steps go on top of it.
            if (firstPage == null)
                firstPage = page;
            viewLoader.BindModel(page, model);
            viewLoader.NavigateTo(page);
        }

        void FinishWizard()
        {
            // Runs on the main thread because FinishWizard is also called from model events that
            // may come from other threads.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                if (firstPage != null)
                    viewLoader.PopToPage(firstPage, true);
                WizardFinished?.Invoke();
            });
        }

        public static OSPlatform GetOSPlatform()
        {
            var platform = Dependentor.Platform.GlobalInstance;
            // iOS maps to iOS, Windows to Unknown, and every other platform to Android.
            return platform.IsIOS ? OSPlatform.iOS : platform.IsWindows ? OSPlatform.Unknown : OSPlatform.Android;
        }

        /// <summary>
        /// Null for a found face; otherwise the server's text (by its key) or one for the status.
        /// validationOnly: the photo was only checked, not stored.
        /// </summary>
        public static string CreateFaceDetectionResultMessage(FaceDetectionStatuses status, bool validationOnly, string errorMessageKey)
        {
            if (status == FaceDetectionStatuses.Success)
                return null;
            // A text found under the server's key wins. Otherwise, for example, NoFacesDetected
            // gives PleaseMakeSure, and an unlisted status gives PleaseMakeSure when only
            // validating or FailedToUploadAuthImage after an upload.
            return TextForKey(errorMessageKey) ?? TextForStatus(status, validationOnly ? AppResourcesDisplay.PleaseMakeSure : AppResourcesDisplay.FailedToUploadAuthImage);
        }

        /// <summary>
        /// Null for a passed check; otherwise the server's text (by its key) or one for the
        /// detection status.
        /// </summary>
        public static string CreateFaceAuthResultMessageForCallAuth(FaceDetectionStatuses detectionStatus, string errorMessageKey, bool success)
        {
            if (success)
                return null;
            return TextForKey(errorMessageKey) ?? TextForStatus(detectionStatus, AppResourcesDisplay.VideoCallAuthenticationFailedTryAgain);
        }

        static string TextForKey(string key)
        {
            // ResourceManager.GetString returns null for an unknown key, so an unknown or empty
            // key falls through to the status text.
            return string.IsNullOrEmpty(key) ? null : AppResources.ResourceManager.GetString(key, AppResources.Culture);
        }

        static string TextForStatus(FaceDetectionStatuses status, string otherText)
        {
            // Each caller passes its own fallback; only these five statuses have fixed texts.
            switch (status)
            {
                case FaceDetectionStatuses.NoFacesDetected:
                case FaceDetectionStatuses.LivenessTestFailed:
                    return AppResourcesDisplay.PleaseMakeSure;
                case FaceDetectionStatuses.MultipleFacesDetected:
                    return AppResourcesDisplay.PleaseMakeSureSingleFace;
                case FaceDetectionStatuses.ProfileNotFound:
                case FaceDetectionStatuses.ImageNotFound:
                    return AppResourcesDisplay.RequiredAuthImageMissing;
                default:
                    return otherText;
            }
        }
    }
}
