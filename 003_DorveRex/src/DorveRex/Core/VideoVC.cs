/*
 * Runs one video call screen from set-up to teardown. InitializeScreen builds the view model,
 * subscribes to its events, picks and binds a screen, hands the model's video windows to the
 * engine, keeps the display on and navigates to the screen. PageAppearing then dials or answers on
 * its own when asked to. Authentication requests open a separate controller whose result goes back
 * to the model. When the call ends or is cancelled, the screen is popped at once, or, if the call
 * went unanswered, after its info is closed or a timer runs out.
 */
using System;
using System.Threading.Tasks;
using static DorveRex.Core.Dependentor;
using Cyvimex;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    public class VideoVC
    {
        private IViewLoader viewLoader;

        /// <summary>
        /// Set only while the unanswered-call info is shown; cleared when the screen closes or when
        /// the timer callback fires.
        /// </summary>
        private Timer callUnasweredInfoTimer = null;

        /// <summary>
        /// Both values are seconds: the long one is used when Item2 of the call-end result is true,
        /// the short one otherwise.
        /// </summary>
        private readonly int DisplayInfoLongTimeout = 60;
        private readonly int DisplayInfoShortTimeout = 10;

        private IDBUserService dbService;

        private VideoVM model;

        public VideoVC(IViewLoader viewLoader, IDBUserService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }
        private bool incomingCall;
        private bool autoAnswer;
        ILogger logger;
        bool autoDial;
        Guid myVideoUserId;
        INotifyPageStateChanged videoScreen = null;
        /// <summary>
        /// Must run before the screen is shown, since every handler below reads the model, logger
        /// and videoScreen fields set here.
        /// </summary>
        public async Task InitializeScreen(bool incomingCall,
                                           Guid myVideoUserId,
                                           string otherUserVideoAccount,
                                           string userName,
                                           Guid? organizationUserId,
                                           VideoAuthenticationLevels? expectedRemoteVideoAuthenticationLevel = null,
                                           bool startedFromDispayScreen = false,
                                           bool autoAnswer = false, ILogger extLogger=null)
        {
            // Without a supplied logger, a sub-logger for the video call log is created for the
            // other user's account.
            logger = extLogger ?? Utility.Logger.Current.CreateSubLogger(EventLogName.VideoCall, null, otherUserVideoAccount);
            logger.LogInfo("VideoVC Step 1");
            autoDial = startedFromDispayScreen;
            this.autoAnswer = autoAnswer;
            this.myVideoUserId = myVideoUserId;
            model = new VideoVM(dbService, incomingCall, myVideoUserId, otherUserVideoAccount, userName, organizationUserId, null, expectedRemoteVideoAuthenticationLevel);
            logger.LogInfo("VideoVC Step 2");
            model.CallEnded += HandleCallEnded;
            model.Cancelled += HandleCallCancelled;
            model.AuthenticationRequired += OnAuthenticationRequired;
            model.OnShowNoPermissionConfirmDialog += ShowNoPermissionConfirmDialog;

            // An auto-answered call counts as already started in the model.
            model.CallStarted = autoAnswer;
            logger.LogInfo("VideoVC Step 3");
            // On iOS an auto-answered incoming call is shown to the model as not incoming, but the
            // incomingCall field below stays true, so PageAppearing still takes its accept branch.
            if (Dependentor.Platform.GlobalInstance.IsIOS && incomingCall && autoAnswer)
            {
                model.IncomingCall = false;
            }
            this.incomingCall = incomingCall;
            // Only the display-screen variant listens for ToCalendar, which dismisses the current
            // page.
            if (startedFromDispayScreen)
            {
                logger.LogInfo("VideoVC Step 4.1");
                model.ToCalendar += Model_ToCalendar;
                videoScreen = viewLoader.CreateProfileDisplayVideoScreen();
            }
            else
            {
                logger.LogInfo("VideoVC Step 4.2");
                videoScreen = viewLoader.CreateVideoScreen();
            }
            logger.LogInfo("VideoVC Step 5");
            // Orientation changes are forwarded only on small screens, and only if the created
            // screen implements IPageOrientationChanged; both enums are compared as ints.
            if ((int)Configuration.Current.CurrentScreenSize == (int)Dependentor.ScreenSize.Small && videoScreen is IPageOrientationChanged orientatedPage)
            {
                logger.LogInfo("VideoVC Step 5.1");
                orientatedPage.OnOrientationChanged += OrientationChanged;
            }
            videoScreen.Appearing += PageAppearing;
            videoScreen.Disappearing += Screen_Disappearing;

            videoScreen.Closing += VideoScreen_Closing;

            viewLoader.BindModel(videoScreen, model);
            // The engine draws into the windows the model exposes, so this needs the model built
            // above.
            Dependentor.VideoService.GlobalInstance.VideoEngine.SetWindows(model.LocalVideoWindow, model.RemoteVideoWindow);

            logger.LogInfo("VideoVC Step 6 ForceScreenBright");
            Dependentor.ScreenControl.GlobalInstance.ForceScreenBright(true);
            Dependentor.ScreenControl.GlobalInstance.UnlockAndKeepScreenOn(true, true);

            logger.LogInfo("VideoVC Step 7");
            // Any existing video page is removed before the new screen is pushed.
            viewLoader.RemoveVideoPage();
            logger.LogInfo("VideoVC Step 8");
            await viewLoader.NavigateTo(videoScreen);
            logger.LogInfo("VideoVC Step 9");
        }

        

        /// <summary>
        /// confirmAction runs only if the dialog task completed and returned true; a fault, a
        /// cancel or false does nothing. It is posted to the main thread because the continuation
        /// may run elsewhere.
        /// </summary>
        private void ShowNoPermissionConfirmDialog(string message, Action confirmAction)
        {
            viewLoader.ShowConfirmDialog(AppResourcesDisplay.Videocall, message, AppResources.GoToDeviceSettings, AppResources.Cancel)
                .ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion && t.Result == true)
                    {
                        MainThread.BeginInvokeOnMainThread(() => {
                            confirmAction.Invoke();
                        });
                    }
                });
        }

        #region Authentication methods
        /// <summary>
        /// Needs the current user's login to have a DisplayProfileId, because .Value throws when it
        /// is empty; that profile is passed to the authentication controller.
        /// </summary>
        private void OnAuthenticationRequired(string conferenceId, string callWith, VideoAuthenticationLevels? authLevel, string externalLoginData)
        {
            var displayProfileId = Configuration.Current.GetUserLogin(myVideoUserId).DisplayProfileId.Value;
            var profile = dbService.SelectProfile(displayProfileId);

            VideoCallAuthVC authVC = new VideoCallAuthVC(profile, viewLoader, conferenceId, callWith);
            authVC.AuthenticationFinished += OnAuthenticationFinished;
            authVC.AuthenticationCanceled += OnAuthenticationCanceled;

            // Started without waiting; the empty continuation drops the outcome, and the result
            // arrives through the events subscribed above.
            authVC.InitializeScreen(authLevel, logger, externalLoginData).ContinueWith(t => { });
        }

        private void OnAuthenticationCanceled()
        {
            model.CancelAuthentication();
        }

        /// <summary>
        /// On success the pages above the video screen are popped on the main thread. The model
        /// gets the result in every case, possibly before that queued pop runs.
        /// </summary>
        private void OnAuthenticationFinished(AuthenticationResult result)
        {
            if (result == AuthenticationResult.Success)
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    viewLoader.PopToPage(videoScreen, false);
                });
            }
            model.AuthenticationFinished(result);
        }

        #endregion

        private void HandleCallCancelled(object sender, EventArgs e)
        {
            // A cancel is handled as an end with Item1 true, so the app is not sent to the
            // background, and Item2 false, so any unanswered info uses the 10 second timeout.
            HandleCallEnded(sender, Tuple.Create(true, false));
        }

        private void OrientationChanged(object sender, PageOrientation e)
        {
            if (model != null && model.GetVideoService() != null)
            {
                model.GetVideoService().VideoEngine.OrientationChanged(e);
            }
        }

        private void Screen_Disappearing(object sender, EventArgs e)
        {
            // Leaving the page clears the unanswered flag, so a later end is handled by popping at
            // once rather than keeping info on screen.
            model.CallUnanswered = false;
        }

        private void VideoScreen_Closing(object sender, EventArgs e)
        {
            ClearCallUnansweredInfoTimer();
        }

        private void ClearCallUnansweredInfoTimer()
        {
            if (callUnasweredInfoTimer != null)
            {
                callUnasweredInfoTimer.StopTimer();
                callUnasweredInfoTimer = null;
            }
        }

        private void ResetCallUnansweredInfoTimer()
        {
            // Any running timer is stopped before it is replaced, so only one countdown exists.
            callUnasweredInfoTimer?.StopTimer();
            callUnasweredInfoTimer = new Timer();
        }

        private void Model_ToCalendar(object sender, EventArgs e)
        {
            viewLoader.DissmisCurrentPage();
        }

        private void HandleCallEnded(object sender, Tuple<bool, bool> callEndResult)
        {
            // Unsubscribing first means a second end or cancel event raised for the same call does
            // not run this handler again.
            model.CallEnded -= HandleCallEnded;
            model.Cancelled -= HandleCallCancelled;

            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                // Unanswered calls keep the video screen up with info; other calls pop back at
                // once.
                if (model.CallUnanswered)
                {
                    if (model.WasAuthenticating)
                    {
                        // If authentication pages were open, they are popped first so the info on
                        // the video screen is visible.
                        viewLoader.PopToPage(videoScreen, false);
                    }
                    // The info closes either through the model event or when the timer fires; both
                    // go to the local function, which unsubscribes from the event.
                    model.CallUnasweredInfoClosed += Model_CallUnasweredInfoClosed;
                    ResetCallUnansweredInfoTimer();
                    // For example, Item2 true gives FromSeconds(60), and false gives
                    // FromSeconds(10). The callback returns false so the timer does not repeat.
                    callUnasweredInfoTimer.StartTimer(TimeSpan.FromSeconds(callEndResult.Item2 ? DisplayInfoLongTimeout : DisplayInfoShortTimeout),
                                                        () =>
                                                        {
                                                            Model_CallUnasweredInfoClosed();
                                                            callUnasweredInfoTimer = null;
                                                            return false;
                                                        });
                }
                else
                {
                    viewLoader.PopToPage(videoScreen, true);
                    GoBackApp();
                }
            });

            void Model_CallUnasweredInfoClosed()
            {
                model.CallUnasweredInfoClosed -= Model_CallUnasweredInfoClosed;
                viewLoader.PopToPage(videoScreen, true);
                GoBackApp();
            }

            // Item1 false sends the app to the background unless the device is display-only. On
            // desktop, an incoming call whose top window has no expiry time notes user interaction
            // and expires the latest window.
            void GoBackApp()
            {
                if (!callEndResult.Item1 && !Configuration.Current.DisplayOnly)
                {
                    Dependentor.ApplicationState.GlobalInstance.SendAppToBackground();
                }
                if (Configuration.Current.DesktopView 
                    && incomingCall 
                    && WindowTimeoutController.Current.GetTopWindowExpireTime().HasValue == false)
                {
                    WindowTimeoutController.Current.NoteUserInteraction();
                    WindowTimeoutController.Current.ExpireLatest();
                }
            }
        }

        /// <summary>
        /// Auto-dial applies only to outgoing calls and clears autoDial, so a later appearance does
        /// not dial again. Auto-answer applies to incoming calls whenever the accept command can
        /// execute.
        /// </summary>
        private void PageAppearing(object sender, EventArgs e)
        {
            if (model != null)
            {
                if (!incomingCall && autoDial && model.StartCallCommand != null && model.StartCallCommand.CanExecute(null))
                {
                    logger.LogInfo("VideoVC PageAppearing start call command");
                    autoDial = false;
                    model.StartCallCommand.Execute(null);
                }
                else if (autoAnswer && incomingCall && model.AcceptCallCommand.CanExecute(null))
                {
                    logger.LogInfo("VideoVC PageAppearing accept call command");
                    model.AcceptCallCommand.Execute(null);
                }
            }

        }
    }
}
