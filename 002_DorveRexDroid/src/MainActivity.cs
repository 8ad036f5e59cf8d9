/*
 * Hosts the Xamarin.Forms app as the launcher activity. OnCreate wires platform services,
 * Firebase, notification channels and a periodic status worker. Each incoming intent is turned
 * into one ApplicationController action: push notifications, video signals, deep links and shared
 * images all pass through ProcessIntentData, which picks an action and fills a parameter
 * dictionary. Lifecycle callbacks keep the screen-lock state in step with Configuration. While the
 * screen is locked, they pull the task back to the front and broadcast requests to close system
 * dialogs. Permission and activity results go to handlers that the AppPermission factory attaches
 * when it creates its instance.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.XForms;
using Application = Android.App.Application;
using Trace = System.Diagnostics.Trace;
using Timer = System.Timers.Timer;
using Xamarin.Forms;
using Acr.UserDialogs;
using DorveRex.Core.Utility;
using DorveRex.Droid.PushNotificatons;
using DorveRex.Core.Interfaces;
using Newtonsoft.Json;
using JaltaLin.API.Contracts;
using JaltaLin.Contracts;
using Firebase;
using Firebase.Messaging;
using DorveRex.Droid.Utils;
using AndroidX.Work;

namespace DorveRex.Droid
{
	/// <summary>
	/// SingleInstance makes later launches arrive through OnNewIntent on the existing instance. The
	/// declared config changes let rotation and resizing happen without recreating the activity.
	/// The leanback category lists the app on TV launchers.
	/// </summary>
	[Activity(MainLauncher = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleInstance, Exported = true)]
	[IntentFilter(new [] { Intent.ActionMain }, Categories = new [] { "android.intent.category.LEANBACK_LAUNCHER" })]
	public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity, ActivityCompat.IOnRequestPermissionsResultCallback
	{
		// Assigned by the AppPermission factory in SetDependencies; it stays null until that
		// factory runs, so permission results arriving earlier reach no handler.
		private EventHandler<IEnumerable<AppPermissionResult>> OnPermisionRequested;
		private EventHandler<bool> OnSettingsPermisionRequested;

		private Cyvimex.IViewLoader viewLoader;
		// True until the first intent is processed, so the launch intent always reaches DoAction
		// even when it maps to the Default action.
		bool firstIntent = true;
		// Instances are numbered 1, 2, 3 in creation order from the static counter; the number
		// only tags trace lines so overlapping instances can be told apart.
		readonly int instanceIdx = ++instancesCount;
		// Per-instance flag shared by OnCreate and OnStart, so only the first of them to run calls
		// UserDialogs.Init for this instance.
		private bool acrUserDialogsInited;

		private static volatile int instancesCount;

		// Created lazily on the first loss of focus while locked and reused after that; every
		// access to it is locked on the timer itself.
		private Timer closeOtherDialogsTimer;
		private int closeOtherDialogsTimerCount;

		// Receives every activity result, after OnActivityResult has handled the
		// settings-permission request code.
		internal Action<int, Result, Intent> OnActivityResultAction;

		protected override void OnNewIntent(Intent intent)
		{
			Trace.WriteLine($"+MainActivity({instanceIdx}) OnNewIntent(action = {intent.Action})");
			base.OnNewIntent(intent);
			// Launcher re-entries carry ActionMain; skipping them keeps the current screen instead
			// of the Home action that ProcessIntentData would choose.
			if (intent.Action != Intent.ActionMain)
			{
				ProcessIntentData(intent);
			}
			Trace.WriteLine($"-MainActivity({instanceIdx}) OnNewIntent");
		}

		protected override void OnPause()
		{
			Trace.WriteLine($"+MainActivity({instanceIdx}) OnPause");
			base.OnPause();
			// The cast relies on the ScreenControl factory from SetDependencies. The media-picker
			// check lets the user leave for a picker while the display is locked.
			if (((ScreenControl_Android)ScreenControl.GlobalInstance).IsScreenLocked && !((ScreenControl_Android)ScreenControl.GlobalInstance).IsMediaPickerActive)
			{
				//Try to move display back to top if user tries to switch to another app
				ActivityManager activityManager = (ActivityManager)GetSystemService(ActivityService);
				activityManager.MoveTaskToFront(TaskId, 0);
			}
			Trace.WriteLine($"-MainActivity({instanceIdx}) OnPause");
		}

		protected override void OnResume()
		{
			Trace.WriteLine($"+MainActivity({instanceIdx}) OnResume");
			// The stored lock value is reloaded first so the comparison uses the latest setting;
			// LockDevice is called only when the live state differs.
			Configuration.Current.RefreshLockValue();
			if (((ScreenControl_Android)ScreenControl.GlobalInstance).IsScreenLocked != Configuration.Current.LockTheDisplay)
			{
				ScreenControl.GlobalInstance.LockDevice(Configuration.Current.LockTheDisplay);
			}
			ApplicationController.Instance.ApplicationEnteredForeground();
			base.OnResume();
			Trace.WriteLine($"-MainActivity({instanceIdx}) OnResume");
		}

		protected override void OnRestart()
		{
			Trace.WriteLine($"+MainActivity({instanceIdx}) OnRestart");
			Configuration.Current.RefreshLockValue();
			if (((ScreenControl_Android)ScreenControl.GlobalInstance).IsScreenLocked != Configuration.Current.LockTheDisplay)
			{
				ScreenControl.GlobalInstance.LockDevice(Configuration.Current.LockTheDisplay);
			}
			// Unlike OnPause, there is no media-picker exemption here: a locked screen always
			// pulls the task to the front.
			if (((ScreenControl_Android)ScreenControl.GlobalInstance).IsScreenLocked)
			{
				//Try to move display back to top if user tries to switch to another app
				ActivityManager activityManager = (ActivityManager)GetSystemService(ActivityService);
				activityManager.MoveTaskToFront(TaskId, 0);
			}

			base.OnRestart();
			Trace.WriteLine($"-MainActivity({instanceIdx}) OnRestart");
		}

		#region "Voice Recognition Overlay Fix"
		public override void OnWindowFocusChanged(bool hasFocus)
		{
			base.OnWindowFocusChanged(hasFocus);
			// Runs only on API levels below S and only when focus is lost while the screen is
			// locked.
			if (!hasFocus && global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.S && ((ScreenControl_Android)ScreenControl.GlobalInstance).IsScreenLocked)
			{
				if (closeOtherDialogsTimer == null)
				{
					closeOtherDialogsTimer = new Timer();
					closeOtherDialogsTimer.Interval = 200;
					closeOtherDialogsTimer.Elapsed += CloseOtherDialogs;
				}

				// Restarting the timer and zeroing the count means each new loss of focus starts a
				// fresh run of repeated broadcasts.
				lock (closeOtherDialogsTimer)
				{
					closeOtherDialogsTimer.Start();

					closeOtherDialogsTimerCount = 0;
				}

				Intent cancelDialogsIntent = new Intent("android.intent.action.CLOSE_SYSTEM_DIALOGS");
				SendBroadcast(cancelDialogsIntent);
			}
		}

		private void CloseOtherDialogs(object sender, ElapsedEventArgs e)
		{
			// Elapsed fires on a thread-pool thread, so the count shared with OnWindowFocusChanged
			// is read and bumped under the same lock.
			lock (closeOtherDialogsTimer)
			{
				//Stop timer after 200ms * 10 = 2s has been passed
				if (closeOtherDialogsTimerCount++ > 10)
				{
					closeOtherDialogsTimer.Stop();
				}
			}
			Intent cancelDialogsIntent = new Intent("android.intent.action.CLOSE_SYSTEM_DIALOGS");
			SendBroadcast(cancelDialogsIntent);
		}
		#endregion "Voice Recognition Overlay Fix"

		protected override void OnCreate(Bundle bundle)
		{
			Trace.WriteLine($"+MainActivity({instanceIdx}) OnCreate");
			// Factories left over from an earlier instance are dropped before anything can resolve
			// them; SetDependencies registers new ones bound to this activity.
			ClearDependenciesConnectedToThisActivity();
			SetTheme(Resource.Style.MainTheme);
			base.OnCreate(bundle);
			
			// Platform libraries are initialised before the dependency setup and before any Forms
			// page or database work further down.
			Xamarin.Essentials.Platform.Init(this, bundle);
			CreateNotificationChannel();
			Xamarin.Forms.Forms.Init(this, bundle);
			PanCardView.Droid.CardsViewRenderer.Preserve();
			SQLitePCL.Batteries_V2.Init();
			
			if (!acrUserDialogsInited)
			{
				acrUserDialogsInited = true;
				Acr.UserDialogs.UserDialogs.Init(() => this);
			}
			MR.Gestures.Android.Settings.LicenseKey = "<MR_GESTURES_LICENSE_KEY>";
			SetDependencies();

			// Outside test mode the window is flagged secure, which blocks screenshots and hides
			// the content in the recent-apps view.
			if (!Configuration.Current.RunInTestMode)
			{
				Window.SetFlags(Android.Views.WindowManagerFlags.Secure, Android.Views.WindowManagerFlags.Secure);
			}

			var version = GetVersionCode(ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0));
			// A changed installed version code clears both obsolete-version markers, so they start
			// unset for the new build.
			if (version != Configuration.Current.AppDisplayVersionCode)
			{
				Configuration.Current.AppDisplayVersionCode = version;
				Configuration.Current.ObsoleteDisplayVersionSince = null;
				Configuration.Current.ObsoleteNotificationSent = null;
			}

			if (Core.Dependentor.DeviceDisplay.GlobalInstance.isTablet() || Configuration.Current.DisplayOnly)
				RequestedOrientation = ScreenOrientation.SensorLandscape;

			// The compound assignment keeps encryption on only if it was already requested and
			// secure storage is supported; it can never switch encryption on.
			Configuration.Current.EncryptLocalDB &= Core.Dependentor.SecureStorage.GlobalInstance.IsSecureStorageSupported();

			var app = new XForms.MainApplication();
			// The first callback installs each page the loader supplies as MainPage, loads the app
			// and configures Raygun. The second callback finishes the activity and removes its
			// task.
			viewLoader = new ViewLoader(p =>
			{
				((XForms.MainApplication)app).MainPage = p;
				LoadApplication(app) ;

				Raygun4Xamarin.Forms.Android.RaygunPlatform.Configure(this);
			}, () => FinishAndRemoveTask());
			// The controller is initialised with the loader before LoginScreen runs and before
			// ProcessIntentData dispatches an action through it.
			ApplicationController.Init(viewLoader);
			ApplicationController.Instance.LoginScreen();
			VideoController.Initialize(viewLoader);
			var uiModeManager = (UiModeManager)GetSystemService(UiModeService);
			if (uiModeManager != null)
			{
				Core.Configuration.Current.RunsOnTVDevice = uiModeManager.CurrentModeType == Android.Content.Res.UiMode.TypeTelevision;
				Trace.WriteLine("Running on a TV Device: " + (Core.Configuration.Current.RunsOnTVDevice ? "TRUE" : "FALSE"));
			}

			// The default Firebase app is built from string resources only when none is registered
			// yet, so a recreated activity does not initialise it twice.
			if (!FirebaseApp.GetApps(this.ApplicationContext).Any(a => a.Name == FirebaseApp.DefaultAppName))
			{
				var options = new FirebaseOptions.Builder()
				   .SetApplicationId(GetString(Resource.String.google_app_id))
				   .SetApiKey(GetString(Resource.String.google_api_key))
				   .SetDatabaseUrl(GetString(Resource.String.firebase_database_url))
				   .SetGcmSenderId(GetString(Resource.String.gcm_defaultSenderId))
				   .Build();


				FirebaseApp.InitializeApp(this.ApplicationContext, options);
			}
			ProcessIntentData(Intent);

			Trace.WriteLine($"-MainActivity({instanceIdx}) OnCreate");

			//setup a announce status worker in case of video app so it can announce the device is registered
			if (Configuration.Current.DisplayOnly)
			{
				// 900000 ms is 15 minutes, and the worker runs only with a network connection. The
				// Replace policy swaps any queued worker of the same name, so repeated launches
				// keep a single schedule.
				var announcer = PeriodicWorkRequest.Builder.From<ApplicationStatusWorker>(TimeSpan.FromMilliseconds(900000))
					.SetConstraints(new global::AndroidX.Work.Constraints.Builder().SetRequiredNetworkType(NetworkType.Connected).Build()).Build();

				WorkManager.GetInstance(this.ApplicationContext).EnqueueUniquePeriodicWork("ApplicationStatusWorker", ExistingPeriodicWorkPolicy.Replace, announcer);
			}
		}

		int GetVersionCode(Android.Content.PM.PackageInfo packageInfo)
		{
			var versionCode = AndroidX.Core.Content.PM.PackageInfoCompat.GetLongVersionCode(packageInfo);
			// The long version code is narrowed with an unchecked cast, so only its low 32 bits
			// are kept.
			return (int)versionCode;
		}

		void CreateNotificationChannel()
		{
			// Notification channels exist only from API O; on older versions nothing is created.
			if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
			{
				var name = "Cyvimex";
				var description = "Cyvimex";
				var channel = new NotificationChannel(NotificationCategory.Call.ToString(), name, NotificationImportance.High)
				{
					Description = description
				};

				var videoChannel = VideoIntentParser.CreateVideoNotificationChannel();

				var notificationManager = (NotificationManager)GetSystemService(NotificationService);
				notificationManager.CreateNotificationChannel(channel);

				notificationManager.CreateNotificationChannel(videoChannel);
			}
		}

		// True only for a content URI whose authority resolves to a provider owned by another
		// package. Other schemes, an empty authority, an unresolved provider and this app's own
		// provider all give false.
		private bool IsForeignContentUri(Android.Net.Uri uri)
		{
			if (uri.Scheme != Android.Content.ContentResolver.SchemeContent || string.IsNullOrEmpty(uri.Authority))
			{
				return false;
			}
			var provider = PackageManager.ResolveContentProvider(uri.Authority, 0);
			return provider != null && provider.PackageName != PackageName;
		}

		private void ProcessIntentData(Intent intent)
		{
			// A notify extra takes priority over everything else. Otherwise the video extra, then
			// the intent action, choose the action; anything unmatched stays Default.
			var videoIdata = intent.GetStringExtra("video");
			var notifyData = intent.GetStringExtra("notify");
			var doingAction = ApplicationController.Actions.Default;
			ILogger log = Logger.Current;
			Dictionary<string, object> actionDict = new Dictionary<string, object>();

			if (notifyData != null)
			{
				log.LogInfo("Processing push notification");

				var notification = JsonConvert.DeserializeObject<NotificationContract>(notifyData);
				doingAction = ApplicationController.Actions.ShowNotificationData;
				actionDict.Add("notification", notification);
			}
			else
			{
				if (videoIdata != null && videoIdata == "signal")
				{
					var notificationManager = (NotificationManager)GetSystemService(NotificationService);
					// All notifications are cleared before any video signal is handled.
					notificationManager.CancelAll();

					var signal = JsonConvert.DeserializeObject<VideoSignalContract>(intent.GetStringExtra("signal"));
					actionDict.Add("userId", signal.ToUserId);
					actionDict.Add("conferenceId", signal.ConferenceId);
					log = Logger.Current.CreateSubLogger(EventLogName.Video, signal.ConferenceId, signal.FromUserVideoAccount);
					log.LogInfo($"Processing intent signal: {signal.Type}, toOrgUser: {signal.ToUserId}, fromVidAcc: {signal.FromUserVideoAccount}");
					switch (signal.Type)
					{
						case VideoSignalContract.SignalType.AutoAnswer://we're good to connect here so navagate to the start video page//

							// Auto-answer is used only for a user with a stored login; an unknown
							// target user falls back to Home.
							if (Configuration.Current.GetUserLogin(signal.ToUserId) != null)
							{
								doingAction = ApplicationController.Actions.AnswerVideo;
								actionDict.Add(VideoController.VideoDataDictKey, signal);
								// Only the exact string "true" counts as accepted, and only then
								// is the incoming-call notification for that conference cancelled.
								var isAccepted = intent.GetStringExtra("accepted") == "true";
								actionDict.Add(VideoController.AutoAnswerDictKey, isAccepted);
								if (isAccepted)
								{
									var toNotificationId = IncomingCyvimexConnection.GetNotificationId(signal.ConferenceId);
									IncomingCyvimexConnection.CancelNotification(this.ApplicationContext, toNotificationId);
								}
							}
							else
							{
								doingAction = ApplicationController.Actions.Home;
							}

							break;
						case VideoSignalContract.SignalType.AliveStatus:
							{
								// AliveStatus answers only in display-only mode and only when a DB
								// service, a login and a display profile all exist. The action
								// stays Default, so DoAction runs here only for the first intent.
								if (!Configuration.Current.DisplayOnly)
								{
									break;
								}

								var userLogin = Configuration.Current.GetUserLogin(signal.ToUserId);
								var dbUserService = ApplicationController.Instance.GetDBServiceForUser(signal.ToUserId);
								if (dbUserService == null || userLogin == null || userLogin.DisplayProfileId == null)
								{
									break;
								}

								Trace.WriteLine("Sending back video status for 'AliveStatus' push");
								dbUserService.PostDeviceOnlineStatus((Guid)userLogin.DisplayProfileId, Core.Dependentor.Platform.GlobalInstance.VideoPushNotificationPlatform(), Core.Dependentor.Platform.GlobalInstance.IsAppActive, false)
									.ContinueWith((t) => Trace.WriteLine("MainActivity:PostDeviceOnlineStatus faulted"), TaskContinuationOptions.OnlyOnFaulted);
								break;
							}
					}
				}
				else if (intent.Action == Intent.ActionView)
				{
					// The three path checks are independent, but one URI has a single last
					// segment, so at most one of them sets the action.
					if (intent.Data.LastPathSegment == "confirmRegistration")
					{
						var userId = intent.Data.GetQueryParameter("userId");
						var token = intent.Data.GetQueryParameter("token");

						doingAction = ApplicationController.Actions.ConfirmRegistration;
						actionDict.Add("userId", userId);
						actionDict.Add("token", token);
					}
					if (intent.Data.LastPathSegment == "invited")
					{
						var emailaddress = intent.Data.GetQueryParameter("email");
						var token = intent.Data.GetQueryParameter("token");

						doingAction = ApplicationController.Actions.InvitedUser;
						actionDict.Add("email", emailaddress);
						actionDict.Add("token", token);
					}

					if (intent.Data.LastPathSegment == "resetForgottenPassword")
					{
						var userId = intent.Data.GetQueryParameter("userId");
						var token = intent.Data.GetQueryParameter("token");

						doingAction = ApplicationController.Actions.ConfirmResetPassword;
						actionDict.Add("userId", userId);
						actionDict.Add("token", token);
					}
				}
				else if (intent.Action == Intent.ActionSend)
				{
					if (intent.Type != null && intent.Type.StartsWith("image/"))
					{
						doingAction = ApplicationController.Actions.ShareImage;
						try
						{
							var imageUri = (Android.Net.Uri)intent.GetParcelableExtra(Intent.ExtraStream);
							// Only images from other apps' content providers are opened; a missing
							// or non-foreign URI, or any failure while opening it, ends the
							// process.
							if (imageUri != null && IsForeignContentUri(imageUri))
							{
								var content = ContentResolver.OpenInputStream(imageUri);

								actionDict.Add("images", new List<Stream> { content });
							}
							else
							{
								System.Environment.Exit(0);
							}
						}
						catch (Exception)
						{
							System.Environment.Exit(0);
						}
					}
				}
				else if (intent.Action == Intent.ActionSendMultiple)
				{
					if (intent.Type != null && intent.Type.StartsWith("image/"))
					{
						doingAction = ApplicationController.Actions.ShareImage;
						try
						{
							var imageUri = intent.GetParcelableArrayListExtra(Intent.ExtraStream);
							if (imageUri != null)
							{
								// An empty list ends the process. Non-foreign or null entries are
								// skipped, so the list passed on can still be empty.
								if (imageUri.Count == 0)
								{
									System.Environment.Exit(0);
								}

								var images = new List<Stream>();
								foreach (var uri in imageUri)
								{
									if (uri != null && IsForeignContentUri((Android.Net.Uri)uri))
									{
										images.Add(this.ContentResolver.OpenInputStream((Android.Net.Uri)uri));
									}
								}

								actionDict.Add("images", images);
							}
							else
							{
								System.Environment.Exit(0);
							}
						}
						catch (Exception)
						{
							System.Environment.Exit(0);
						}
					}
				}
				else if (intent.Action == Intent.ActionMain)
				{
					doingAction = ApplicationController.Actions.Home;
				}
			}

			// Default actions are dispatched only for the first intent, which gives every launch
			// exactly one initial DoAction.
			if (doingAction != ApplicationController.Actions.Default || firstIntent)
			{
				firstIntent = false;

				log.LogInfo($"Processing intent doing: {doingAction}");
				ApplicationController.Instance.DoAction(doingAction, actionDict);
			}
		}

		private void SetDependencies()
		{
			AndroidDependenciesUtils.SetApplicationDependencies(this.ApplicationContext);

			// The factories capture this activity, which is why OnCreate clears them before a new
			// instance registers its own.
			ScreenControl.Create = () =>
			{
				var screenControl = new ScreenControl_Android();
				screenControl.Initialize(this);
				return screenControl;
			};

			VideoService.WhenExists(vs => vs.VideoEngine.Initialize(this));

			ApplicationState.Create = () => new ApplicationStateController(this);
			Core.Dependentor.AppPermission.Create = () =>
			{
				var ap = new AppPermission(this);
				// The permission events are wired to the instance only at the moment the factory
				// creates it.
				OnPermisionRequested = ap.PersmissionRequestResult;
				OnSettingsPermisionRequested = ap.SettingsPersmissionRequestResult;
				return ap;
			};

			//needs to be set to default when relaunched - doesn't always seem to be the case
			Configuration.Current.DisplayMDM = false;
		}

		private void ClearDependenciesConnectedToThisActivity()
		{
			ScreenControl.Clear();
			ApplicationState.Clear();
			Core.Dependentor.AppPermission.Clear();
		}

		protected override void OnDestroy()
		{
			Trace.WriteLine($"+MainActivity({instanceIdx}) OnDestroy");
			base.OnDestroy();
			Trace.WriteLine($"-MainActivity({instanceIdx}) OnDestroy");
		}

		public override void OnUserInteraction()
		{
			base.OnUserInteraction();
			// Each touch is reported to the window-timeout controller and the screen control; the
			// application locker is skipped in display-only mode.
			WindowTimeoutController.Current.NoteUserInteraction();
			ScreenControl.GlobalInstance.NoteUserInteraction();
			if (!Configuration.Current.DisplayOnly)
			{
				ApplicationLocker.GetInstance().NoteUserInteraction();
			}
		}

		public override void OnBackPressed()
		{
			// Back is ignored while the screen is locked. Otherwise it closes the top timed
			// window, and with desktop view on and no open window it is swallowed.
			if (((ScreenControl_Android)ScreenControl.GlobalInstance).IsScreenLocked) { return; }

			if (!WindowTimeoutController.Current.IsEmpty())
			{
				WindowTimeoutController.Current.CloseTop();
			}
			else if (!Configuration.Current.DesktopView)
			{
				base.OnBackPressed();
			}
		}

		protected override void OnStart()
		{
			Trace.WriteLine($"+MainActivity({instanceIdx}) OnStart");
			base.OnStart();
			if (!acrUserDialogsInited)
			{
				Acr.UserDialogs.UserDialogs.Init(() => this);
				acrUserDialogsInited = true;
			}
			((Platform)Core.Dependentor.Platform.GlobalInstance).AppActiveCounter++;
			Trace.WriteLine($"-MainActivity({instanceIdx}) OnStart");
		}

		protected override void OnStop()
		{
			Trace.WriteLine($"+MainActivity({instanceIdx}) OnStop");
			((Platform)Core.Dependentor.Platform.GlobalInstance).AppActiveCounter--;
			base.OnStop();
			Trace.WriteLine($"-MainActivity({instanceIdx}) OnStop");
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The toolbar home button is handled as a back press and reports the item as
			// unhandled.
			if (item.ItemId == Android.Resource.Id.Home)
			{
				OnBackPressed();
				return false;
			}

			return base.OnOptionsItemSelected(item);
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.VolumeUp || keyCode == Keycode.VolumeDown)
			{
				var result = base.OnKeyDown(keyCode, e);
				//since keycodes not seeming to come over and there is no API to subscribe to whatever is emitting these events (and I can't figure out how to subscribe to the default notification stream directly and not conflict with other phone AP's) we'll just call the function on the audioVolume instance. 
				AudioVolume.GlobalInstance.VolumeChanged();
				return result;
			}
			else
			{
				return base.OnKeyDown(keyCode, e);
			}
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			if (requestCode == 99)
			{
				// Request code 99 reports whether the app may write system settings; before API M
				// this is reported as granted.
				OnSettingsPermisionRequested?.Invoke(this, Build.VERSION.SdkInt >= BuildVersionCodes.M ? Android.Provider.Settings.System.CanWrite(ApplicationContext) : true);
			}

			OnActivityResultAction?.Invoke(requestCode, resultCode, data);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			List<AppPermissionResult> permissionResults = new List<AppPermissionResult>();
			// Results are built only for request code 1 with a handler attached. Any other code
			// still raises the event, with an empty list.
			if (requestCode == 1 && permissions != null && grantResults != null && OnPermisionRequested != null)
			{
				int i = 0;
				foreach (var permission in permissions)
				{
					// Thanks to short-circuiting, i advances only while it is in range. For
					// example, three permissions with two grant results give the third permission
					// Granted = false.
					permissionResults.Add(new AppPermissionResult { Granted = grantResults.Length > i && grantResults[i++] == global::Android.Content.PM.Permission.Granted, PermissionType = AppPermission.GetPermissionTypeByName(permission) });
				}
			}
			OnPermisionRequested?.Invoke(this, permissionResults);
		}
	}
}
