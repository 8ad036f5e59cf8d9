/*
 * Runs face authentication for a profile video call. OnFacesDetected filters the detected faces
 * and calls TakePicture once a face is present and enough time has passed since PageShowedTime.
 * The captured picture goes to dbService.VerifyProfileImageAsync with the call partner and
 * conference ids. The result either raises AuthenticationSucceeded or shows a retry message and
 * lengthens the wait before the next capture. UI-bound properties are set through
 * BeginInvokeOnMainThread because the verification continuation may run off the main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.Interfaces;
using JaltaLin.API.Results;

namespace DorveRex.Core
{
    public class ProfileVideoCallFaceAuthVM : VideoFaceAuthVM
    {
        public ProfileVideoCallFaceAuthVM(IDBSingleProfileService dbService, IFaceChecker faceChecker, string conferenceId, string callWith, ILogger extLogger = null)
                    : base(dbService, faceChecker, extLogger)
        {
            FaceAuthenticationInfo = AppResourcesDisplay.PleaseMakeSure;

            this.conferenceId = conferenceId;
            this.callWith = callWith;
        }


        /// <summary>
        /// With the value 2, a second consecutive failed verification ends authentication. A
        /// success resets the counter to 0.
        /// </summary>
        protected static readonly int FaceAuthFailRetryCounter = 2;
        /// <summary>
        /// Reference time for both the status-message hide timer and the delay before the next
        /// automatic capture. While it is null, face detection callbacks are ignored.
        /// </summary>
        public DateTime? PageShowedTime { get; set; }

        public override void OnCameraPictureTaken(CameraPicture picture)
        {
            var faceImageStream = CreateImageStream(picture);

            // A null stream ends authentication at once as failed, without using the retry
            // counter.
            if (faceImageStream == null)
            {
                StartPreview(false);
                ShowErrorMessageAndFinishAuthentiction(AppResources.VideoCallAuthenticationFailedEndCall, AuthenticationResult.Failed);
                return;
            }

            bool success = false;
            string errorMessage = null;

            Platform.GlobalInstance.BeginInvokeOnMainThread(() => { StartPreview(true); });

            dbService.VerifyProfileImageAsync(faceImageStream, callWith, conferenceId, picture.Orientation,
                                              ProfileVideoAuthImageWizardVC.GetOSPlatform())
                .ContinueWith((task) =>
                {
                    // A faulted or cancelled task leaves success false and errorMessage null. It
                    // therefore counts as a failure and falls back to the generic try-again text.
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        Trace.WriteLine($"Face verification result: detection: {task.Result.DetectionStatus}, verification: {task.Result.VerificationStatus}, isIdentical: {task.Result.IsIdentical}");
                        logger.LogInfo($"Face verification result: detection: {task.Result.DetectionStatus}, verification: {task.Result.VerificationStatus}, isIdentical: {task.Result.IsIdentical}");
                        // Success requires both a Success verification status and IsIdentical. A
                        // successful verification of a different person still fails.
                        success = task.Result.VerificationStatus == FaceVerificationStatuses.Success && task.Result.IsIdentical;

                        errorMessage = ProfileVideoAuthImageWizardVC.CreateFaceAuthResultMessageForCallAuth(task.Result.DetectionStatus,
                                                                                                                   task.Result.ErrorMessageKey,
                                                                                                                   success);
                    }

                    Platform.GlobalInstance.BeginInvokeOnMainThread(() => AuthenticationInProgress = false);
                    // Example: the counter goes from 0 to 1 on a first failure, which shows the
                    // retry message. A second failure makes it 2, which is at least
                    // FaceAuthFailRetryCounter and ends authentication.
                    authRetryCounter = success ? 0 : authRetryCounter + 1;

                    if (!success)
                    {
                        PageShowedTime = DateTime.Now;
                        // Doubles the wait after a failure. OnFacesDetected compares this against
                        // the seconds since PageShowedTime, which was just reset, before capturing
                        // again.
                        faceDetectionDelay = 2 * FaceDetectionDelaySeconds;
                        if (authRetryCounter >= FaceAuthFailRetryCounter)
                        {
                            Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                            {
                                AuthenticationInProgress = false;
                                StartPreview(false);
                            });

                            ShowErrorMessageAndFinishAuthentiction(AppResources.VideoCallAuthenticationFailedEndCall, AuthenticationResult.Failed);
                        }
                        else
                        {
                            Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                            {
                                AuthStatusInfo = errorMessage ?? AppResourcesDisplay.VideoCallAuthenticationFailedTryAgain;
                                AuthStatusInfoVisible = true;

                                AuthenticationInProgress = false;
                            });
                        }
                    }
                    else
                    {
                        Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                        {
                            AuthenticationInProgress = false;
                            StartPreview(false);
                        });

                        // Invoked on the continuation's thread rather than marshalled to the main
                        // thread. The null-conditional call tolerates having no subscribers.
                        AuthenticationSucceeded?.Invoke();
                    }
                });
        }


        #region Face Detection

        public override void OnFacesDetected(IEnumerable<CameraFace> faces)
        {
            if (PageShowedTime != null)
            {
                // Filtering happens on the callback thread, and only the result is handed to the
                // main-thread block.
                var allowedFaces = faceChecker.FilterFaces(faces);
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    this.Faces = allowedFaces;

                    // Skipping while a verification is running prevents a second capture before
                    // the current result arrives.
                    if (!AuthenticationInProgress)
                    {
                        // The failure or status message stays visible for
                        // AuthFailedInfoVisibleSeconds after PageShowedTime and is then hidden.
                        if ((DateTime.Now - PageShowedTime.Value).TotalSeconds >= AuthFailedInfoVisibleSeconds)
                        {
                            AuthStatusInfoVisible = false;
                        }

                        if (allowedFaces.Any() && (DateTime.Now - PageShowedTime.Value).TotalSeconds >= faceDetectionDelay)
                        {
                            TakePicture();
                        }
                    }
                });
            }
        }

        #endregion

        public override void TakePicture()
        {
            // The flag is set before the base capture starts, so detection callbacks arriving
            // meanwhile do not trigger another picture.
            AuthenticationInProgress = true;
            AuthStatusInfo = AppResourcesDisplay.Authenticating;
            AuthStatusInfoVisible = true;
            base.TakePicture();
        }

    }
}
