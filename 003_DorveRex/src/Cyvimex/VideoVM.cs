/*
 * Drives the screen state of one video call, incoming or outgoing, on top of the video service
 * shared by the whole app. Commands from the view call into that service to start, accept, reject
 * or end a call, or to report an employee verification result. Service events come back through
 * handlers that switch to the main thread and update the IncomingCall, Connecting and CallStarted
 * flags. Derived values such as VideoScreenVisible, AcceptRejectVisible and the popup button flags
 * are computed from those flags, so the setters raise change notifications for them by name. When
 * the call ends, the handlers are detached, the end reason becomes a toast, popup or desktop
 * banner, and CallEnded tells the page what to do next.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.ComponentModel;
using System.IO;
using Cyvimex.Common.Video.Interfaces;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.Utility;
using DorveRex.XForms;
using JaltaLin.Contracts;

namespace Cyvimex
{
	public class VideoVM: INotifyPropertyChanged
	{
		/// <summary>
		/// Set by the page. It receives the permission message text and an action that opens the
		/// app settings, and is used when camera or microphone permission is missing.
		/// </summary>
		public Action<string, Action> OnShowNoPermissionConfirmDialog;

		/// <summary>
		/// On mobile, end messages for these reasons appear as a full-screen popup instead of a
		/// toast. On desktop, they set the importance item of CallEnded to true.
		/// </summary>
		private static readonly EndCallReason[] importantReasons = new EndCallReason[] {
			EndCallReason.LocalVideoProviderDeprecated,
			EndCallReason.RemoteVideoProviderDeprecated
		};

		/// <summary>
		/// Video account of the other party. StartCall only asks the service for an outgoing call
		/// when this is not blank.
		/// </summary>
		private string contactId;
		private Guid? organizationUserId;
		private Guid myVideoUserId;
		private IMobileVideoService videoService;
		private DorveRex.Core.Interfaces.ILogger logger;
		private IDBUserService dbService;

		private string _ContactName;
		private string _ExpectedRemoteVideoAuthLevel;

		private Stream _RawPhotoData;
		private bool _IncomingCall;
		private bool _CallInfoPopupVisible;
		private bool _ShowEmployeeVerificationFrame;
		private bool _ShowEmployeeVerificationPanel;
		private bool _CallStarted;
		private bool _Connecting;
		private string _PopupCallTitle;
		private bool _PopupEndCallBtnVisible;
		private bool _PopupCancelCallBtnVisible;
		private string _DebugInfo;

		/// <summary>
		/// First item tells whether the app counts as active (forced true on some desktop paths);
		/// second item tells whether the end reason is one of importantReasons.
		/// </summary>
		public event EventHandler<Tuple<bool, bool>> CallEnded;
		public event Action CallUnasweredInfoClosed;
		public event EventHandler Connected;
		public event EventHandler Cancelled;
		public event EventHandler ToCalendar;
		/// <summary>
		/// Raised on the main thread with the conference id, the caller, the required level and the
		/// external login data. It is only wired when the app runs display-only.
		/// </summary>
		public event Action<string, string, VideoAuthenticationLevels?, string> AuthenticationRequired;

		public ICommand StartCallCommand { get; set; }
		public ICommand EndCallCommand { get; set; }
		public ICommand RejectCallCommand { get; set; }
		public ICommand AcceptCallCommand { get; set; }
		public ICommand CancelCommand { get; set; }
		public ICommand BackToCalendarCommand { get; set; }
		public ICommand CallUnasweredInfoCommand { get; set; }
		public ICommand CloseCallInfoPopupCommand { get; set; }
		public ICommand EmployeeVerificationSucceededCommand { get; set; }
		public ICommand EmployeeVerificationFailedCommand { get; set; }


		/// <summary>
		/// Copied from the end-call result so the page can check, after CallEnded, whether
		/// authentication was in progress when the call ended.
		/// </summary>
		public bool WasAuthenticating { get; private set; }

		/// <summary>
		/// Guards StartCall so repeated command runs make at most one attempt. This class sets it
		/// once and never clears it, unlike the bindable CallStarted.
		/// </summary>
		private bool callStarted = false;

		/// <summary>
		/// Subscribes to the global video service. Most handlers are removed only when the call
		/// ends or an outgoing call does not start, so until then the service keeps this instance alive.
		/// </summary>
		public VideoVM(IDBUserService dbService, bool incomingCall, Guid myVideoUserId, string contactVideoAccount, string contactName, Guid? organizationUserId, DorveRex.Core.Interfaces.ILogger extLogger = null, VideoAuthenticationLevels? expectedRemoteVideoAuthenticationLevel = null)
		{
			// Uses the supplied logger, or else a video sub-logger tagged with the contact's
			// account.
			logger = extLogger ?? Logger.Current.CreateSubLogger(EventLogName.VIDEO, null, contactVideoAccount);
			this.dbService = dbService;

			IncomingCall = incomingCall;
			// Written to the field directly, so no change notification fires during construction.
			_PopupCallTitle = incomingCall ? AppResourcesDisplay.IncomingCallFrom : AppResourcesDisplay.VideocallWith;

			contactId = contactVideoAccount;
			this.organizationUserId = organizationUserId;
			this.myVideoUserId = myVideoUserId;
			ContactName = contactName;

			// Initial label from the level the caller expects; HandleCallStarted later replaces it
			// with the level the service reports.
			ExpectedRemoteVideoAuthLevel = GetExpectedRemoteVideoAuthLevelName(expectedRemoteVideoAuthenticationLevel);

			// Every instance shares this service, so the handlers attached below receive events
			// for whatever call the service is running.
			videoService = VideoService.GlobalInstance;

			StartCallCommand = new Command(p => {
				// StartCall runs without being awaited, so the command returns at once while
				// permissions are checked.
				StartCall().ContinueWith(t => { });
			}, p => { return true; });

			EndCallCommand = new Command(p => {
				EndCall();
			}, p => { return true; });

			RejectCallCommand = new Command(p => {
				RejectCall();
			}, p => { return true; });

			CancelCommand = new Command(p => {
				Cancel();
			}, p => { return true; });

			AcceptCallCommand = new Command(p => {
				AcceptCall();
			}, p => { return true; });

			BackToCalendarCommand = new Command(p => {
				BackToCalendar();
			}, p => { return true; });

			CallUnasweredInfoCommand = new Command(p => {
				CallUnanswered = false;
				CallUnasweredInfoClosed?.Invoke();
			}, p => { return true; });

			// Closing the important-reason popup is what finally reports CallEnded on mobile. The
			// second item is false because the message has already been shown. The command can run
			// only while the popup is visible, and its setter re-queries that.
			CloseCallInfoPopupCommand = new Command(p => {
				CallInfoPopupVisible = false;

				CallEnded?.Invoke(this, Tuple.Create(Platform.GlobalInstance.IsAppActive, false));
			}, p => { return CallInfoPopupVisible; });

			// Both verification commands are usable only while the panel is shown; the
			// ShowEmployeeVerificationPanel setter re-evaluates them.
			EmployeeVerificationSucceededCommand = new Command(p => {
				OnEmployeeVerificationSucceeded();
			}, p => { return ShowEmployeeVerificationPanel;	});

			EmployeeVerificationFailedCommand = new Command(p => {
				OnEmployeeVerificationFailed();
			}, p => { return ShowEmployeeVerificationPanel; });

			// Handlers are removed in both HandleCallEnded and DetachFromVideoService, so any
			// handler added here must also be removed in both places.
			videoService.CallStarted += HandleCallStarted;

			videoService.CallEnded += HandleCallEnded;

			videoService.CallConnected += HandleCallConnected;

			videoService.AuthenticateRemoteRequired += VideoService_AuthenticateRemoteRequired;

			videoService.RemoteParticipantStartedAuthenticating += HandleRemoteParticipantStartedAuthenticating;

			// In display-only mode, authentication is handed to the page through
			// AuthenticationRequired; that handler detaches itself on first use.
			if (Configuration.Current.DisplayOnly)
			{
				videoService.AuthenticationRequired += OnAuthenticationRequired;
			}

			// Debug output is wired only in test mode or debug builds, and the same condition
			// guards its removal so subscribe and unsubscribe stay paired.
			if (Configuration.Current.RunInTestMode || ApplicationInfo.GlobalInstance.GetBuildConfig() == BuildConfig.Debug)
			{
				videoService.VideoEngine.DebugInfo += VideoEngine_DebugInfo;
			}

			// For incoming calls, the caller photo loads off the UI thread and is assigned on the
			// main thread. A load that faults or is cancelled leaves the photo unset.
			if (incomingCall)
			{
				Task.Run(() =>
				{
					logger.LogInfo($"VideoVM LoadCallerImage, dbService: {dbService != null}");
					dbService.GetCallerImageAsync(myVideoUserId, contactVideoAccount).ContinueWith(t =>
					{
						logger.LogInfo($"VideoVM LoadCallerImage task succeeded: {t.Status == TaskStatus.RanToCompletion}");
						if (t.Status == TaskStatus.RanToCompletion)
						{
							Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
							{
								logger.LogInfo($"VideoVM showing caller photo: {t.Result != null}");

								RawPhotoData = t.Result;

								logger.LogInfo($"VideoVM showing caller photo ends");
							});
						}
					});
				});
			}
		}

		/// <summary>
		/// Maps a level to a label in brackets: FaceRecognition, for example, gives "(" + its
		/// resource text + ")". No level, Exempt or any unlisted level gives null, so no label is
		/// shown.
		/// </summary>
		private string GetExpectedRemoteVideoAuthLevelName(VideoAuthenticationLevels? videoAuthenticationLevel)
		{
			if (!videoAuthenticationLevel.HasValue)
				return null;

			switch (videoAuthenticationLevel.Value)
			{
				case VideoAuthenticationLevels.Level4:
					return "(" + AppResources.VideoAuthenticationLevel_Level4 + ")";
				case VideoAuthenticationLevels.FaceRecognition:
					return "(" + AppResources.VideoAuthenticationLevel_FaceRecognition + ")";
				case VideoAuthenticationLevels.EmployeeVerification:
					return "(" + AppResources.VideoAuthenticationLevel_EmployeeVerification + ")";
				case VideoAuthenticationLevels.Exempt:
				default:
					return null;
			}
		}

		private void VideoEngine_DebugInfo(string message)
		{
			DebugInfo = message;
		}

		/// <summary>
		/// Only employee verification is acted on: the frame and panel are shown so the local user
		/// can confirm the remote person. Other levels are ignored.
		/// </summary>
		private void VideoService_AuthenticateRemoteRequired(VideoAuthenticationLevels? authenticationLevel)
		{
			if(authenticationLevel == VideoAuthenticationLevels.EmployeeVerification)
			{
				Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
				{
					ShowEmployeeVerificationFrame = true;
					ShowEmployeeVerificationPanel = true;
				});
			}
		}

		/// <summary>
		/// Passes the authentication outcome from the page back to the service.
		/// </summary>
		public void AuthenticationFinished(AuthenticationResult result)
		{
			videoService.Authenticated(result);
		}

		/// <summary>
		/// Removes the display-only handler first, then ends the call through the service.
		/// </summary>
		public void CancelAuthentication()
		{
			videoService.AuthenticationRequired -= OnAuthenticationRequired;

			EndCall();
		}

		private void OnAuthenticationRequired(string conferenceId, string callWith, VideoAuthenticationLevels? authLevel, string externalLoginData)
		{
			// Need to detach from the service event, we don't care anymore if it is started and other conditions happen.
			// Otherwise the VideoVM instance remains in memory in user VideoPage and this event keeps reacting to it
			videoService.AuthenticationRequired -= OnAuthenticationRequired;

			// Raised on the main thread because subscribers update the UI.
			Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				AuthenticationRequired?.Invoke(conferenceId, callWith, authLevel, externalLoginData);
			});
		}

		private void HandleCallConnected()
		{
			Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				// Clearing Connecting before setting CallStarted keeps VideoScreenVisible true
				// throughout. The IncomingCall setter does not notify AcceptRejectVisible, so it
				// is raised here by hand.
				Connecting = false;
				CallStarted = true;
				IncomingCall = false;
				NotifyPropertyChanged("IncomingCall");
				NotifyPropertyChanged("AcceptRejectVisible");
				
				Connected?.Invoke(this, EventArgs.Empty);
			});
		}

		private void HandleRemoteParticipantStartedAuthenticating()
		{
			Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				// Swaps the popup title while the remote side authenticates.
				PopupCallTitle = AppResourcesDisplay.Authenticating;
			});
		}

		private void HandleCallStarted(VideoAuthenticationLevels? remoteAuthLevel)
		{
			Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{				
				ExpectedRemoteVideoAuthLevel = GetExpectedRemoteVideoAuthLevelName(remoteAuthLevel);
			});
		}

		private void HandleCallEnded(EndCallResult result)
		{
			// Handlers are removed straight away on the calling thread, before the UI work is
			// queued, so later events from the shared service no longer reach this instance.
			videoService.CallStarted -= HandleCallStarted;
			videoService.CallEnded -= HandleCallEnded;
			videoService.CallConnected -= HandleCallConnected;
			videoService.AuthenticateRemoteRequired -= VideoService_AuthenticateRemoteRequired;
			videoService.RemoteParticipantStartedAuthenticating -= HandleRemoteParticipantStartedAuthenticating;
			videoService.AuthenticationRequired -= OnAuthenticationRequired;


			if (Configuration.Current.RunInTestMode || ApplicationInfo.GlobalInstance.GetBuildConfig() == BuildConfig.Debug)
			{
				videoService.VideoEngine.DebugInfo -= VideoEngine_DebugInfo;
			}

			Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				IncomingCall = false;
				Connecting = false;
				CallStarted = false;

				var isAppActive = Platform.GlobalInstance.IsAppActive;

				WasAuthenticating = result.WasAuthenticating;

				logger.LogInfo($"VideoVM call ended reason: {result.Reason}");
				// Example: for CallDeclined, the message is the decline text and ShouldShowInfo is
				// true. On mobile that reason is not important, so it becomes a 4000 ms error
				// toast if the app is active, or a system toast otherwise, followed by
				// CallEnded(isAppActive, false).
				var message = CreateAbortCallReasonMessage(result.Reason, ContactName);
				// Info appears only when the reason is not silent and its message is non-empty.
				// For example, CallUnanswered in display-only mode yields empty text and falls
				// through to the plain CallEnded below.
				if (ShouldShowInfo(result.Reason) && message != string.Empty)
				{
					CallUnansweredInfo = message;

					// Desktop shows the info inline. CallUnanswered and CallUnansweredInfo are
					// plain auto-properties, so they are notified by hand.
					if (Configuration.Current.DesktopView)
					{
						CallUnanswered = true;
						NotifyPropertyChanged(nameof(CallUnanswered));
						NotifyPropertyChanged(nameof(CallUnansweredInfo));

						CallEnded?.Invoke(this, Tuple.Create(true, IsAbortCallReasonMessageImportant(result.Reason)));
					}
					else
					{
						// Important reasons open the popup and delay CallEnded until
						// CloseCallInfoPopupCommand runs.
						if (IsAbortCallReasonMessageImportant(result.Reason))
						{
							logger.LogInfo("VideoVM showing call ended full screen popup message reason");
							NotifyPropertyChanged("CallUnansweredInfo");
							CallInfoPopupVisible = true;
						}
						else
						{
							if (isAppActive)
							{
								UserDialogs.GlobalInstance.ErrorToast(CallUnansweredInfo, 4000);
							}
							else
							{
								UserDialogs.GlobalInstance.SystemToast(CallUnansweredInfo, false, true);
							}

							CallEnded?.Invoke(this, Tuple.Create(isAppActive, false));
						}
					}
				}
				else
				{
					// No message to show: the first item is true on desktop, when the result says
					// the app was active, or when the app is active now.
					CallEnded?.Invoke(this, Tuple.Create((Configuration.Current.DesktopView || result.WasAppActive == true) || isAppActive, false));
				}

				// to not flicker during switching from MainPage
				ScreenControl.GlobalInstance.ForceScreenBright(false);
				ScreenControl.GlobalInstance.UnlockAndKeepScreenOn(Configuration.Current.DisplayOnly, false);
			});
		}

		/// <summary>
		/// Silent reasons are cancellation, employee verification failure or timeout, and WebRTC,
		/// signalling, connection or ICE errors. On desktop, authentication failure and timeout are
		/// silent too. Every other reason returns true.
		/// </summary>
		private static bool ShouldShowInfo(EndCallReason reason)
		{
			return !(reason == EndCallReason.CallCancelled ||
				reason == EndCallReason.EmployeeVerificationFailed ||
				reason == EndCallReason.EmployeeVerificationTimeout ||
				reason == EndCallReason.WebRtcError ||
				reason == EndCallReason.SignallingError ||
				reason == EndCallReason.ConnectionLost ||
				reason == EndCallReason.IceConnectionFail ||
				(Configuration.Current.DesktopView && (reason == EndCallReason.AuthenticationFailedTimeout || reason == EndCallReason.AuthenticationFailed)));
		}

		/// <summary>
		/// Turns an end reason into text for the user, where an empty string means there is nothing
		/// to show. Several texts depend on DesktopView or DisplayOnly.
		/// </summary>
		public static string CreateAbortCallReasonMessage(EndCallReason reason, string contactName = null)
		{
			switch (reason)
			{
				case EndCallReason.CallUnanswered:
					// With a null or empty contactName, or in display-only mode, the result is
					// empty. Otherwise the name is formatted into the unanswered template.
					return (Configuration.Current.DisplayOnly || string.IsNullOrEmpty(contactName)) ? string.Empty : String.Format(AppResourcesDisplay.CallUnasweredInfo, contactName);
				case EndCallReason.CallDeclined:
					return AppResources.VideoCallRejectDeclined;
				case EndCallReason.AuthenticationFailed:
					return AppResources.VideoCallAuthenticationFailedEndCall;
				case EndCallReason.AuthenticationFailedTimeout:
					return AppResources.VideoCallAuthenticationTimeoutEndCall;
				case EndCallReason.RemoteVideoProviderDeprecated:
					return Configuration.Current.DesktopView ? AppResourcesDisplay.RemoteVideoProviderDeprecated : AppResources.RemoteVideoProviderDeprecated;
				case EndCallReason.LocalVideoProviderDeprecated:
					return Configuration.Current.DesktopView ? AppResourcesDisplay.LocalVideoProviderDeprecated : AppResources.LocalVideoProviderDeprecated;
				case EndCallReason.RemoteRequiredAuthImageIsMissing:
				case EndCallReason.LocalRequiredAuthImageIsMissing:
					return AppResourcesDisplay.RequiredAuthImageMissing;
				case EndCallReason.MediaAccessDenied:
					// Display-only devices show the declined text instead of the camera and
					// microphone hint.
					return Configuration.Current.DisplayOnly ? AppResources.VideoCallRejectDeclined : AppResources.RemoteAccessCameraMicrophoneVideoCalling;
				default:
					return string.Empty;
			}
		}

		public static bool IsAbortCallReasonMessageImportant(EndCallReason reason)
		{
			return importantReasons.Contains(reason);
		}

		public string ContactName
		{
			get { return _ContactName; }
			set { if (_ContactName != value) { _ContactName = value; NotifyPropertyChanged("ContactName"); } }
		}

		public string ExpectedRemoteVideoAuthLevel
		{
			get { return _ExpectedRemoteVideoAuthLevel; }
			set { if (_ExpectedRemoteVideoAuthLevel != value) { _ExpectedRemoteVideoAuthLevel = value; NotifyPropertyChanged("ExpectedRemoteVideoAuthLevel"); } }
		}

		public bool CallUnanswered { get; set; }
		public string CallUnansweredInfo { get; set; }

		public Stream RawPhotoData
		{
			get { return _RawPhotoData; }
			// Rewinds the new stream and raises a change for Photo, the bound property, rather
			// than for RawPhotoData.
			set
			{
				if (_RawPhotoData != value)
				{
					_RawPhotoData = value;
					_RawPhotoData.Position = 0;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Photo"));
				}
			}
		}

		/// <summary>
		/// /Return photo as a new instance of a data source
		/// </summary>
		public object Photo
		{
			get
			{
				// Each read builds a new image source whose factory rewinds the shared stream and
				// copies it, so repeated reads do not consume the stored stream.
				return RawPhotoData != null ? ImageUtility.GlobalInstance.ImageSourceFromStream(() =>
				{
					RawPhotoData.Position = 0;
					return FileStorage.CopyStream(RawPhotoData);
				}) : null;
			}
		}

		public bool IncomingCall
		{
			get => _IncomingCall;
			// Notifies on every set, even when the value is unchanged. AcceptRejectVisible,
			// OutgoingCall and the popup button flags read this value but are not notified here.
			set
			{
				_IncomingCall = value;
				NotifyPropertyChanged("IncomingCall");
			}
		}

		/// <summary>
		/// True only before any call activity: not ringing, not connecting and not started.
		/// </summary>
		public bool OutgoingCall => !IncomingCall && !Connecting && !CallStarted;

		public IVideoWindow LocalVideoWindow { get; set; }

		public IVideoWindow RemoteVideoWindow { get; set; }

		public bool CallInfoPopupVisible
		{
			get => _CallInfoPopupVisible;
			// Also re-queries the close command, whose can-execute depends on this flag.
			set
			{
				_CallInfoPopupVisible = value;
				NotifyPropertyChanged("CallInfoPopupVisible");
				(CloseCallInfoPopupCommand as Command).CanActionInvalid();
			}
		}

		public bool ShowEmployeeVerificationFrame
		{
			get => _ShowEmployeeVerificationFrame;
			set
			{
				_ShowEmployeeVerificationFrame = value;
				NotifyPropertyChanged("ShowEmployeeVerificationFrame");
			}
		}

		public bool ShowEmployeeVerificationPanel
		{
			get => _ShowEmployeeVerificationPanel;
			set
			{
				_ShowEmployeeVerificationPanel = value;
				(EmployeeVerificationFailedCommand as Command).CanActionInvalid();
				(EmployeeVerificationSucceededCommand as Command).CanActionInvalid();
				NotifyPropertyChanged("ShowEmployeeVerificationPanel");
			}
		}

		/// <summary>
		/// Checks permissions, asking to request them when not in desktop view. Then, on the main
		/// thread, it either moves to Connecting and accepts through the service, or rejects with a
		/// no-permission reason.
		/// </summary>
		private void AcceptCall()
		{
			logger.LogInfo($"VideoVM Accept Call, CheckAndRequestPermissions");

			VideoController.CheckAndRequestPermissions(!Configuration.Current.DesktopView).ContinueWith(t =>
			{
				Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
				{
					// A permission task that faulted or was cancelled counts as a denial.
					if (t.Status == TaskStatus.RanToCompletion && t.Result == true)
					{
						Connecting = true;
						IncomingCall = false;

						NotifyPropertyChanged("IncomingCall");
						NotifyPropertyChanged("AcceptRejectVisible");
						// OutgoingCall and PopupEndCallBtnVisible depend on IncomingCall, whose
						// setter does not notify them.
						NotifyPropertyChanged(nameof(OutgoingCall));
						NotifyPropertyChanged("PopupEndCallBtnVisible");

						logger.LogInfo($"VideoVM AcceptCall, videoService accept call, dbService: {dbService != null}");
						videoService.AcceptCall(dbService, myVideoUserId);
					}
					else
					{
						logger.LogInfo($"VideoVM Aceept Call, no camera or mic permission granted, reject call");

						RejectCallNoPermission();
						// Popup chooser for cam and mic permission settings only if accidently no permission was given before
						if (!Configuration.Current.DisplayOnly)
						{
							Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => {
								OnShowNoPermissionConfirmDialog?.Invoke(AppResources.AccessCameraMicrophoneVideoCalling, () =>
								{
									Xamarin.Essentials.AppInfo.ShowSettingsUI();
								});
							});
						}
					}
				});
			});
		}

		/// <summary>
		/// Outgoing path with one attempt per instance. With permission, a call starts only if
		/// there is a contact and the service has no call. Otherwise the handlers are detached so
		/// the service no longer drives this instance.
		/// </summary>
		private async Task StartCall()
		{
			if (!callStarted)
			{
				callStarted = true;
				if (await VideoController.CheckAndRequestPermissions(true))
				{
					if (!string.IsNullOrWhiteSpace(contactId) && !videoService.HaveCall())
					{
						ScreenControl.GlobalInstance.ForceScreenBright(true);

						Connecting = true;

						PopupCallTitle = AppResourcesDisplay.Calling;

						NotifyPropertyChanged(nameof(OutgoingCall));

						videoService.StartCall(dbService, contactId, null, organizationUserId);
					}
					else
					{
						DetachFromVideoService();
					}
				}
				else
				{
					// Without permission, this detaches, raises Cancelled so the page closes, and
					// outside display-only mode offers the settings dialog.
					DetachFromVideoService();
					Cancel();

					// Popup chooser for cam and mic permission settings only if accidently no permission was given before
					if (!Configuration.Current.DisplayOnly)
					{
						Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => {
							OnShowNoPermissionConfirmDialog?.Invoke(AppResources.AccessCameraMicrophoneVideoCalling, () => {
								Xamarin.Essentials.AppInfo.ShowSettingsUI();
							});
						});
					}
				}
			}
		}

		/// <summary>
		/// Same removals as at the start of HandleCallEnded. Both lists must match the
		/// subscriptions made in the constructor.
		/// </summary>
		private void DetachFromVideoService()
		{
			videoService.CallStarted -= HandleCallStarted;
			videoService.CallEnded -= HandleCallEnded;
			videoService.CallConnected -= HandleCallConnected;
			videoService.AuthenticateRemoteRequired -= VideoService_AuthenticateRemoteRequired;
			videoService.RemoteParticipantStartedAuthenticating -= HandleRemoteParticipantStartedAuthenticating;
			videoService.AuthenticationRequired -= OnAuthenticationRequired;

			if (Configuration.Current.RunInTestMode || ApplicationInfo.GlobalInstance.GetBuildConfig() == BuildConfig.Debug)
			{
				videoService.VideoEngine.DebugInfo -= VideoEngine_DebugInfo;
			}
		}

		/// <summary>
		/// Hides the frame and panel, then reports the remote person as verified to the service.
		/// </summary>
		private void OnEmployeeVerificationSucceeded()
		{
			ShowEmployeeVerificationFrame = false;
			ShowEmployeeVerificationPanel = false;

			videoService.RemoteLocallyAuthenticated(true);
		}

		/// <summary>
		/// Keeps the frame but hides the panel, which disables both verification commands, then
		/// reports the failure to the service.
		/// </summary>
		private void OnEmployeeVerificationFailed()
		{
			ShowEmployeeVerificationFrame = true;
			ShowEmployeeVerificationPanel = false;

			videoService.RemoteLocallyAuthenticated(false);
		}

		/// <summary>
		/// Only asks the service to end the call. State cleanup happens when the service raises
		/// CallEnded and HandleCallEnded runs.
		/// </summary>
		private void EndCall()
		{
			IncomingCall = false;

			logger.LogInfo("VideoVM EndCAll by user, stop ringer");
			videoService.EndCall();
		}

		private void RejectCall()
		{
			IncomingCall = false;

			logger.LogInfo("VideoVM Reject Call, stop ringer");
			videoService.RejectCall();
		}

		private void RejectCallNoPermission()
		{
			IncomingCall = false;

			logger.LogInfo("VideoVM Reject Call, no local media permission");
			videoService.RejectCallNoPermission();
		}

		/// <summary>
		/// Leaves the service untouched and lets the page close through Cancelled.
		/// </summary>
		private void Cancel()
		{
			IncomingCall = false;
			Cancelled?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Back navigation ends a started or connecting call the service still holds, rejects a
		/// ringing incoming call, or otherwise goes straight to the calendar.
		/// </summary>
		private void BackToCalendar()
		{
			CallUnanswered = false;

			if (videoService.HaveCall() && (CallStarted || Connecting))
			{
				EndCall();
			}
			else if (IncomingCall)
			{
				RejectCall();
			}
			else
			{
				ToCalendar?.Invoke(this, EventArgs.Empty);
			}
		}

		public IMobileVideoService GetVideoService()
		{
			return videoService;
		}

		public bool CallStarted
		{
			get { return _CallStarted; }
			// Setting true also clears Connecting, whose setter notifies the visibility and button
			// flags.
			set
			{
				if (_CallStarted != value)
				{
					_CallStarted = value;
					NotifyPropertyChanged("CallStarted");

					if(value)
					{
						Connecting = false;
					}

					NotifyPropertyChanged("VideoScreenVisible");
				}
			}
		}

		public bool Connecting
		{
			get { return _Connecting; }
			// Raises a change for each property computed from Connecting.
			set
			{
				if (_Connecting != value)
				{
					_Connecting = value;
					NotifyPropertyChanged("Connecting");

					NotifyPropertyChanged("VideoScreenVisible");
					NotifyPropertyChanged("PopupEndCallBtnVisible");
					NotifyPropertyChanged("PopupCancelCallBtnVisible");
					NotifyPropertyChanged("AcceptRejectVisible");
				}
			}
		}

		public bool VideoScreenVisible
		{
			get { return Connecting || CallStarted; }
		}

		public bool AcceptRejectVisible
		{
			get { return Connecting || IncomingCall; }
		}

		public string PopupCallTitle
		{
			get { return _PopupCallTitle; }
			set
			{
				if (_PopupCallTitle != value)
				{
					_PopupCallTitle = value;
					NotifyPropertyChanged("PopupCallTitle");
				}
			}
		}

		public bool PopupEndCallBtnVisible
		{
			// Visible while connecting and not ringing, for example after AcceptCall or StartCall
			// sets Connecting.
			get { return Connecting && !IncomingCall; }
			set
			{
				if (_PopupEndCallBtnVisible != value)
				{
					_PopupEndCallBtnVisible = value;
					NotifyPropertyChanged("PopupEndCallBtnVisible");
				}
			}
		}

		public bool PopupCancelCallBtnVisible
		{
			// Visible on an outgoing screen before connecting starts; hidden while ringing or
			// connecting.
			get { return !Connecting && !IncomingCall; }
			set
			{
				if (_PopupCancelCallBtnVisible != value)
				{
					_PopupCancelCallBtnVisible = value;
					NotifyPropertyChanged("PopupCancelCallBtnVisible");
				}
			}
		}

		/// <summary>
		/// Latest message from the video engine's debug event, which is wired only in test mode or
		/// debug builds.
		/// </summary>
		public string DebugInfo
		{
			get { return _DebugInfo; }
			set
			{
				if (_DebugInfo != value)
				{
					_DebugInfo = value;
					NotifyPropertyChanged("DebugInfo");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
