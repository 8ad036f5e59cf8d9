/*
 * Provides static entry points that turn incoming and outgoing video calls into VideoVC screens
 * and check camera and microphone permissions. Initialize must supply the view loader before calls
 * are handled, since ReceiveCallFrom, StartCallTo and Signaller_CallEnded use it directly. Call
 * handling is posted to the main thread, while Login and Logout only forward to the global video
 * service.
 */
using System;
using Cyvimex;
using Cyvimex.Common.Video.Interfaces;
using System.Threading.Tasks;
using DorveRex.Core.Utility;
using DorveRex.Core.Interfaces;
using System.Linq;
using System.Diagnostics;
using static DorveRex.Core.Utility.Logger;
using System.Collections.Generic;

namespace DorveRex.Core
{
	public class VideoController
	{
		public static readonly string VideoDataDictKey = "videoData";
		public static readonly string AutoAnswerDictKey = "autoAnswer";

		private static Cyvimex.IViewLoader viewLoader;

		public static void Initialize(Cyvimex.IViewLoader viewLoader)
		{
			VideoController.viewLoader = viewLoader;
		}

		public static void Login()
		{
			IMobileVideoService videoService = Dependentor.VideoService.GlobalInstance;
			videoService.Login();
		}

		/// <summary>
		/// With autoAnswer, short-circuiting means IncomingCall is never invoked.
		/// </summary>
		public static void ReceiveCallFrom(IDBUserService dbService, IncomingCallParams incomingCallParams, bool autoAnswer = false)
		{
			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(async () => {

				IMobileVideoService videoService = Dependentor.VideoService.GlobalInstance;

				// The scope from PauseProcessing spans the awaits below, so it is disposed only
				// after screen setup finishes or fails.
				using (videoService.PauseProcessing()) {
					// Any other IncomingCallResult is treated as an ongoing call and ignored.
					if (autoAnswer || (videoService.IncomingCall(dbService, incomingCallParams) == IncomingCallResult.NewIncomingCall)) {
						// The rest of this handler continues on the main thread after the await.
						string callerName = incomingCallParams.FromUserName ?? await dbService.GetCallerNameAsync(incomingCallParams.ToUserId, incomingCallParams.FromVideoAccount);

						var logger = Logger.Current.CreateSubLogger(EventLogName.VideoCall, incomingCallParams.ConferenceId, incomingCallParams.FromVideoAccount);

						Trace.WriteLine($"VideoController ReceiveCallFrom, DesktopView: {Configuration.Current.DesktopView}");

						if (Configuration.Current.DesktopView) {
							// Desktop view checks without prompting, so granted is true only when
							// both permissions were already given. Otherwise the call is rejected
							// below when a caller account is known.
							var granted = await CheckAndRequestPermissions(false);
							Trace.WriteLine($"Incoming call video/audio permissions granted: {granted}");

							logger.LogInfo($"Incoming call video/audio permissions granted: {granted}");
							
							if (granted) {
								VideoVC videoVC = new VideoVC(viewLoader, dbService);
								try {

									Trace.WriteLine($"Initializing screen from DesktopView, icCall: true, fromDisplayScreen: {Configuration.Current.DesktopView}, autoAnswer: {autoAnswer}");
									logger.LogInfo($"Initializing screen from DesktopView, icCall: true, fromDisplayScreen: {Configuration.Current.DesktopView}, autoAnswer: {autoAnswer}");
									
									await videoVC.InitializeScreen(true,
										incomingCallParams.ToUserId,
										incomingCallParams.FromVideoAccount,
										callerName, null,
										expectedRemoteVideoAuthenticationLevel: incomingCallParams.RequiredAuthenticationLevelRemote,
										startedFromDispayScreen: Configuration.Current.DesktopView,
										autoAnswer: autoAnswer,
										extLogger: logger);

									WindowTimeoutController.Current.AddTimeout(new Timeout(TimeSpan.FromSeconds(0), () => {
									}));
								} catch (Exception e) {
									logger.LogError($"VideoController, failed to initialize video page for desktop view, error: {e.Message}");
									Dependentor.Log("VideoController, failed to initialize video page for dsktop view");
								}
							} else {
								if (Configuration.Current.DesktopView && !string.IsNullOrWhiteSpace(incomingCallParams.FromVideoAccount)) {
									Trace.WriteLine("Reject incoming call - no video/audio permission.");
									logger.LogError("Reject incoming call - no video/audio permission.");
									videoService.RejectCallNoPermission();
								}
							}
						} else {
							// Carer view opens the screen without a permission check. Failures are
							// logged and swallowed, as in the desktop branch.
							VideoVC videoVC = new VideoVC(viewLoader, dbService);
							try {
								logger.LogInfo("Initializing screen");
								await videoVC.InitializeScreen(true,
									incomingCallParams.ToUserId,
									incomingCallParams.FromVideoAccount,
									callerName, null,
									expectedRemoteVideoAuthenticationLevel: incomingCallParams.RequiredAuthenticationLevelRemote,
									startedFromDispayScreen: Configuration.Current.DesktopView,
									autoAnswer: autoAnswer);
							} catch (Exception e) {
								logger.LogError($"VideoController, failed to initialize video page for carer view, error: {e.Message}");
								Dependentor.Log("VideoController, failed to initialize video page for carer view");
							}
						}
					} else {
						Trace.WriteLine("VideoController ReceiveCallFrom, do nothing there is already call ongoing");
					}
				}
			});
		}

		public static void StartCallTo(IDBUserService dbService, Guid myVideoUserId, string contactId, bool autoDial = false)
		{
			IMobileVideoService videoService = Dependentor.VideoService.GlobalInstance;
			// HaveCall is checked on the calling thread before posting, and autoDial is passed
			// through as autoAnswer.
			if (!videoService.HaveCall()) {
				Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(async () => {

					string calleeName = await dbService.GetCallerNameAsync(myVideoUserId, contactId);
					
					VideoVC videoVC = new VideoVC(viewLoader, dbService);

					await videoVC.InitializeScreen(false,
					   myVideoUserId,
					   contactId,
					   calleeName, null,
					   startedFromDispayScreen: Configuration.Current.DesktopView,
					   autoAnswer: autoDial);
				});
			}
		}
		
		public static void Logout()
		{
			IMobileVideoService videoService = Dependentor.VideoService.GlobalInstance;
			videoService.Logout();
		}

		/// <summary>
		/// A permission counts as missing when Granted is null or false. With nothing missing the
		/// result is true; with something missing and askUser false, it is false without prompting.
		/// </summary>
		public static async Task<bool> CheckAndRequestPermissions(bool askUser = true)
		{
			bool granted = false;

			IAppPermission appPermission = Dependentor.AppPermission.Create();

			var appPermissionResults = appPermission.CheckPermission(new List<AppPermissionType>()
			{
				AppPermissionType.Camera,
				AppPermissionType.Microphone
			});

			var permissionsToRequest = appPermissionResults.Where(p => !p.Granted.HasValue || !p.Granted.Value).ToList();
			if (permissionsToRequest.Count > 0) {

				if (askUser) {
					// Only the missing permissions are requested.
					appPermissionResults = await appPermission.RequestPermission(permissionsToRequest.Select(p => p.PermissionType).ToList());

					// Each flag is true unless the request result reports that permission as
					// granted, which includes the case where it is absent from the result.
					Configuration.Current.PermissionCameraAsked = !(appPermissionResults.FirstOrDefault(p => p.PermissionType == AppPermissionType.Camera)?.Granted == true);
					Configuration.Current.PermissionMicrophoneAsked = !(appPermissionResults.FirstOrDefault(p => p.PermissionType == AppPermissionType.Microphone)?.Granted == true);

					// The final answer comes from a fresh check, not from the request results.
					granted = appPermission.CheckPermission(new List<AppPermissionType>()
					{
						AppPermissionType.Camera,
						AppPermissionType.Microphone
					}).Count(p => !p.Granted.HasValue || !p.Granted.Value) == 0;
				}
			} else {
				granted = true;
			}

			return granted;
		}

		public static void Signaller_CallEnded(EndCallResult reason)
		{
			// The alert is shown only when the video page is not on screen and the reason is
			// classed as important. viewLoader must already be initialized here.
			if (!viewLoader.IsVideoPageVisible() && Cyvimex.VideoVM.IsAbortCallReasonMessageImportant(reason.Reason)) {
				Logger.Current.CreateSubLogger(EventLogName.VideoCall).LogInfo($"VideoVM showing call ended system popup message reason, {reason.Reason}");
				Dependentor.UserDialogs.GlobalInstance.AlertAsync(
						Cyvimex.VideoVM.CreateAbortCallReasonMessage(reason.Reason),
						AppResourcesDisplay.Videocall,
						AppResourcesDisplay._OK).ContinueWith(t => {

						});
			}
		}

		/// <summary>
		/// This uses a looser rule than CheckAndRequestPermissions: only an explicit false counts
		/// as denied, so undetermined (null) permissions pass. Example: camera null and microphone
		/// true gives true.
		/// </summary>
		public static bool CheckMediaPermissionForIncomingVOIPCall()
		{
			IAppPermission appPermission = Dependentor.AppPermission.Create();

			var appPermissionResults = appPermission.CheckPermission(new List<AppPermissionType>()
			{
				AppPermissionType.Camera,
				AppPermissionType.Microphone
			});

			var granted = appPermissionResults.Any(p => p.Granted.HasValue && !p.Granted.Value) == false;
			if (!granted) {
				// The dialog appears only when a view loader exists and the device is not
				// display-only. The method returns without waiting for the user's choice.
				if (viewLoader != null && !Configuration.Current.DisplayOnly) {
					IPlatform platform = Dependentor.Platform.Create();

					platform.BeginInvokeOnMainThread(() => {
						viewLoader.ShowConfirmDialog(AppResourcesDisplay.Videocall, AppResources.AccessCameraMicrophoneVideoCalling, AppResources.GoToDeviceSettings, AppResources.Cancel).ContinueWith(t => {
							if (t.Status == TaskStatus.RanToCompletion && t.Result) {
								// The continuation may run off the main thread, so opening
								// settings is posted back to it.
								platform.BeginInvokeOnMainThread(() => {
									platform.NavigateToApplicationSettings();

								});
							}
						});
					});
				}
			}

			return granted;
		}
	}
}
