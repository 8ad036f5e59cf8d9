// Stand-in for the Android host (Mono.Android Android.App): the application, activities with a
// lifecycle that a host drives (PerformCreate, PerformStart, ...), services, notifications and the
// system managers. Activities are started here as Android starts them: a running activity of the
// intent's class gets OnNewIntent, otherwise a new one is created and taken to resumed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	/// <summary>The app as a whole: its context, package facts and data folder, which a host may set before starting.</summary>
	public class Application : ContextWrapper
	{
		static Context context;
		static string dataFolder;

		public static Context Context => context ??= new Application();

		public static string PackageName { get; set; } = "app";
		public static string VersionName { get; set; } = "1.0";
		public static long VersionCode { get; set; } = 1;

		/// <summary>Where preferences, keys and files are kept; by default under the user's local app data.</summary>
		public static string DataFolder
		{
			get => dataFolder ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), PackageName);
			set => dataFolder = value;
		}
	}

	public class ContextWrapper : Context { }

	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	public class Activity : ContextWrapper
	{
		static readonly List<Activity> running = new List<Activity>();
		static int lastTaskId;

		public Intent Intent { get; set; } = new Intent(Intent.ActionMain);
		public Window Window { get; } = new Window();
		public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);
		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
		public int TaskId { get; } = ++lastTaskId;
		public int ThemeResId { get; private set; }
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed { get; private set; }
		public bool ShowWhenLocked { get; private set; }
		public bool TurnScreenOn { get; private set; }
		public bool IsInBackground { get; private set; }
		/// <summary>Stopped (no longer seen) until it is started again.</summary>
		public bool IsStopped { get; private set; }

		// What a host (or the system, for a started activity) calls, in Android's order.
		public void PerformCreate(Bundle savedInstanceState)
		{
			lock (running)
				running.Add(this);
			OnCreate(savedInstanceState);
		}
		public void PerformStart() { IsStopped = false; OnStart(); }
		public void PerformRestart() { IsStopped = false; OnRestart(); OnStart(); }
		public void PerformResume() => OnResume();
		public void PerformPause() => OnPause();
		public void PerformStop() { IsStopped = true; OnStop(); }
		public void PerformDestroy()
		{
			lock (running)
				running.Remove(this);
			IsDestroyed = true;
			OnDestroy();
		}
		public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
		public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
		public virtual void OnWindowFocusChanged(bool hasFocus) { }
		public virtual void OnUserInteraction() { }
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

		/// <summary>With nothing to go back to, Back finishes the activity.</summary>
		public virtual void OnBackPressed() => Finish();

		public void SetTheme(int resid) => ThemeResId = resid;
		public void SetShowWhenLocked(bool showWhenLocked) => ShowWhenLocked = showWhenLocked;
		public void SetTurnScreenOn(bool turnScreenOn) => TurnScreenOn = turnScreenOn;

		public bool MoveTaskToBack(bool nonRoot)
		{
			IsInBackground = true;
			return true;
		}
		internal void MoveToFront() => IsInBackground = false;

		public void StartActivityForResult(Intent intent, int requestCode) => Launch(this, intent, requestCode);

		/// <summary>Finishing pauses, stops and destroys the activity on the main thread.</summary>
		public void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			Looper.MainLooper.Post(() =>
			{
				PerformPause();
				PerformStop();
				PerformDestroy();
			});
		}

		public void FinishAndRemoveTask() => Finish();

		internal static Activity Find(int taskId)
		{
			lock (running)
				return running.FirstOrDefault(a => a.TaskId == taskId);
		}

		/// <summary>Starts what the intent names: an activity class of this app, or else whatever the host answers with.</summary>
		internal static void Launch(Context from, Intent intent, int requestCode)
		{
			if (intent.Component != null && typeof(Activity).IsAssignableFrom(intent.Component))
			{
				Activity existing;
				lock (running)
					existing = running.FirstOrDefault(a => a.GetType() == intent.Component && !a.IsFinishing);
				Looper.MainLooper.Post(() =>
				{
					if (existing != null)
					{
						// A stopped activity is started again before it gets the intent, and resumed after.
						var stopped = existing.IsStopped;
						existing.MoveToFront();
						if (stopped)
							existing.PerformRestart();
						existing.PerformNewIntent(intent);
						if (stopped)
							existing.PerformResume();
						return;
					}
					var activity = (Activity)Activator.CreateInstance(intent.Component);
					activity.Intent = intent;
					activity.PerformCreate(null);
					activity.PerformStart();
					activity.PerformResume();
				});
				return;
			}
			var args = new ActivityRequestedEventArgs(from, intent, requestCode);
			ActivityRequested?.Invoke(null, args);
			// Nothing here answers for another app: a request for a result comes back canceled.
			if (!args.Handled && requestCode >= 0 && from is Activity caller)
				Looper.MainLooper.Post(() => caller.PerformActivityResult(requestCode, Result.Canceled, null));
		}

		/// <summary>Raised for intents that another app would answer (camera, settings, store, chooser); a host may answer them.</summary>
		public static event EventHandler<ActivityRequestedEventArgs> ActivityRequested;
	}

	public class ActivityRequestedEventArgs : EventArgs
	{
		public ActivityRequestedEventArgs(Context from, Intent intent, int requestCode) { From = from; Intent = intent; RequestCode = requestCode; }
		public Context From { get; }
		public Intent Intent { get; }
		/// <summary>-1 when no result was asked for.</summary>
		public int RequestCode { get; }
		/// <summary>Set when the host will answer (for a result, by calling PerformActivityResult on From).</summary>
		public bool Handled { get; set; }
	}

	public abstract class Service : ContextWrapper
	{
		public virtual void OnCreate() { }
		public virtual void OnDestroy() { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public string Label { get; set; }
		public string Theme { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
	}

	public class ActivityManager : Java.Lang.Object
	{
		public void MoveTaskToFront(int taskId, int flags) => Activity.Find(taskId)?.MoveToFront();
	}

	public class UiModeManager : Java.Lang.Object
	{
		/// <summary>A normal (not TV) device unless a host says otherwise.</summary>
		public Content.Res.UiMode CurrentModeType { get; set; } = Content.Res.UiMode.TypeNormal;
	}

	/// <summary>No lock screen here: the device is neither secured nor locked.</summary>
	public class KeyguardManager : Java.Lang.Object
	{
		public bool IsDeviceSecure => false;
		public bool IsKeyguardSecure => false;
		public bool IsDeviceLocked => false;
		public void RequestDismissKeyguard(Activity activity, Java.Lang.Object callback) { }
	}

	public enum NotificationImportance { Default = 3, High = 4 }
	public enum NotificationCategory { Call = 0 }

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
	}

	[Flags]
	public enum NotificationFlags { OngoingEvent = 2, Insistent = 4 }

	public class Notification : Java.Lang.Object
	{
		public NotificationFlags Flags { get; set; }
		public string ChannelId { get; internal set; }
		public string Title { get; internal set; }
		public PendingIntent ContentIntent { get; internal set; }
	}

	/// <summary>Keeps the channels and the notifications that are showing, by tag and id.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
		readonly Dictionary<(string tag, int id), Notification> active = new Dictionary<(string, int), Notification>();

		public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) channels[channel.Id] = channel; }
		public NotificationChannel GetNotificationChannel(string id) { lock (channels) return channels.TryGetValue(id, out var c) ? c : null; }

		public void Notify(string tag, int id, Notification notification) { lock (active) active[(tag, id)] = notification; }
		public void Cancel(string tag, int id) { lock (active) active.Remove((tag, id)); }
		public void CancelAll() { lock (active) active.Clear(); }
		public IReadOnlyList<Notification> ActiveNotifications { get { lock (active) return active.Values.ToList(); } }
	}

	[Flags]
	public enum PendingIntentFlags { OneShot = 0x40000000, CancelCurrent = 0x10000000, Immutable = 0x4000000 }

	public class PendingIntent : Java.Lang.Object
	{
		readonly Context context;
		readonly Intent intent;
		readonly bool broadcast;

		PendingIntent(Context context, Intent intent, bool broadcast) { this.context = context; this.intent = intent; this.broadcast = broadcast; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, false);
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, true);

		/// <summary>Does what it stands for: starts the activity, or delivers the broadcast to its receiver class.</summary>
		public void Send()
		{
			if (!broadcast)
				context.StartActivity(intent);
			else if (intent.Component != null && typeof(BroadcastReceiver).IsAssignableFrom(intent.Component))
				Looper.MainLooper.Post(() => ((BroadcastReceiver)Activator.CreateInstance(intent.Component)).OnReceive(context, intent));
			else
				context.SendBroadcast(intent);
		}
	}

	/// <summary>A dialog that is shown or not; nothing is drawn.</summary>
	public class Dialog : Java.Lang.Object
	{
		bool cancelable = true;
		public bool IsShowing { get; private set; }
		public event EventHandler CancelEvent;
		public void SetCancelable(bool flag) => cancelable = flag;
		public void SetCanceledOnTouchOutside(bool cancel) { }
		public void Show() => IsShowing = true;
		public void Dismiss() => IsShowing = false;
		public void Cancel()
		{
			if (!cancelable)
				return;
			Dismiss();
			CancelEvent?.Invoke(this, EventArgs.Empty);
		}
	}

	public class TimePickerDialog : Dialog
	{
		public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) { }

		public interface IOnTimeSetListener
		{
			void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute);
		}
	}

	/// <summary>The managers that GetSystemService hands out, one of each per process.</summary>
	static class SystemServices
	{
		static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

		public static Java.Lang.Object Get(string name)
		{
			lock (services)
			{
				if (!services.TryGetValue(name, out var service))
					services[name] = service = Create(name);
				return service;
			}
		}

		static Java.Lang.Object Create(string name)
		{
			switch (name)
			{
				case Context.ActivityService: return new ActivityManager();
				case Context.AudioService: return new Media.AudioManager();
				case Context.KeyguardService: return new KeyguardManager();
				case Context.LocationService: return new Locations.LocationManager();
				case Context.NotificationService: return new NotificationManager();
				case Context.PowerService: return new PowerManager();
				case Context.TelecomService: return new Telecom.TelecomManager();
				case Context.UiModeService: return new UiModeManager();
				case Context.VibratorService: return new Vibrator();
				case "vibrator_manager": return new VibratorManager();
				case Context.WindowService: return new WindowManager();
				default: return null;
			}
		}
	}
}
