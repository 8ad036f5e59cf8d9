// Stand-in for the Android host (AndroidX Core, Core.Content, Core.View, Work): permissions that
// the user grants when asked (kept in the data folder), notifications posted to the notification
// manager, file uris, and periodic work run on a thread-pool timer as WorkManager would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		public interface IOnRequestPermissionsResultCallback
		{
			void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
		}

		/// <summary>The user allows what is asked: the permissions are kept as granted and the activity is told.</summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			var editor = Content.ContextCompat.Granted().Edit();
			foreach (var p in permissions)
				editor.PutString(p, "granted");
			editor.Commit();
			Looper.MainLooper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()));
		}

		/// <summary>No request was ever turned down here, so there is no rationale to show.</summary>
		public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
	}

	public class NotificationCompat
	{
		public const int PriorityMax = 2;
		public const string CategoryCall = "call";

		public class Builder : Java.Lang.Object
		{
			readonly Notification notification = new Notification();

			public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

			/// <summary>
			/// SetSmallIcon, SetLargeIcon, SetPriority, SetCategory, SetColor, SetSound, AddAction
			/// and the other setters that only return this are ignored. The Android builder stores
			/// them in the notification.
			/// </summary>
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
			public Builder SetContentTitle(string title) { notification.Title = title; return this; }
			public Builder SetPriority(int pri) => this;
			public Builder SetCategory(string category) => this;
			public Builder SetColorized(bool colorize) => this;
			public Builder SetColor(int argb) => this;
			public Builder SetOngoing(bool ongoing)
			{
				notification.Flags = ongoing ? notification.Flags | NotificationFlags.OngoingEvent : notification.Flags & ~NotificationFlags.OngoingEvent;
				return this;
			}
			public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
			public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority) => this;
			public Builder SetSound(Android.Net.Uri sound) => this;
			public Builder AddAction(int icon, Java.Lang.Object title, PendingIntent intent) => this;
			public Notification Build() => notification;
		}
	}

	public class NotificationManagerCompat
	{
		readonly NotificationManager manager;
		NotificationManagerCompat(NotificationManager manager) { this.manager = manager; }
		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));
		public void Notify(string tag, int id, Notification notification) => manager.Notify(tag, id, notification);
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		internal static ISharedPreferences Granted() => Android.App.Application.Context.GetSharedPreferences("permissions", FileCreationMode.Private);

		public static Permission CheckSelfPermission(Context context, string permission) => Granted().GetString(permission, null) != null ? Permission.Granted : Permission.Denied;
	}

	/// <summary>content://authority/root/path uris for files, which the content resolver opens again.</summary>
	public class FileProvider
	{
		/// <summary>
		/// Any file maps to a uri here, whereas the AndroidX FileProvider throws
		/// IllegalArgumentException for a file outside the paths declared in its XML metadata.
		/// </summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
			Android.Net.Uri.Parse("content://" + authority + "/root" + new Uri(file.AbsolutePath).AbsolutePath);

		internal static string PathOf(Android.Net.Uri uri)
		{
			if (uri.Scheme == "file")
				return uri.Path;
			if (uri.Scheme == "content" && uri.Path.StartsWith("/root/"))
				return uri.Path.Substring("/root".Length);
			throw new FileNotFoundException("No content provider: " + uri);
		}
	}
}

namespace AndroidX.Core.Content.PM
{
	public static class PackageInfoCompat
	{
		public static long GetLongVersionCode(PackageInfo info) => info.LongVersionCode;
	}
}

namespace AndroidX.Core.View
{
	/// <summary>Reads gestures from the motion events that a host dispatches; none arrive by themselves.</summary>
	public class GestureDetectorCompat : Java.Lang.Object
	{
		public GestureDetectorCompat(Context context, Android.Views.GestureDetector.IOnGestureListener listener) { }
		/// <summary>
		/// Always returns false and never calls the listener. The AndroidX detector passes
		/// recognised gestures to the listener and returns whether they were handled.
		/// </summary>
		public bool OnTouchEvent(Android.Views.MotionEvent e) => false;
	}
}

namespace AndroidX.Work
{
	public class WorkerParameters : Java.Lang.Object
	{
		public Guid Id { get; } = Guid.NewGuid();
	}

	public abstract class ListenableWorker : Java.Lang.Object
	{
		protected ListenableWorker(Context context, WorkerParameters workerParams) { ApplicationContext = context.ApplicationContext; Id = workerParams.Id; }
		public Context ApplicationContext { get; }
		public Guid Id { get; }
		public virtual void OnStopped() { }

		public class Result : Java.Lang.Object
		{
			Result(bool success) { Success = success; }
			public bool Success { get; }
			public static Result InvokeSuccess() => new Result(true);
		}
	}

	public abstract class Worker : ListenableWorker
	{
		protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams) { }
		public abstract Result DoWork();
	}

	public enum NetworkType { NotRequired = 0, Connected = 1 }
	public enum ExistingPeriodicWorkPolicy { Keep = 0, Replace = 1 }

	public class Constraints : Java.Lang.Object
	{
		public NetworkType RequiredNetworkType { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly Constraints constraints = new Constraints();
			public Builder SetRequiredNetworkType(NetworkType networkType) { constraints.RequiredNetworkType = networkType; return this; }
			public Constraints Build() => constraints;
		}
	}

	public abstract class WorkRequest : Java.Lang.Object { }

	public class PeriodicWorkRequest : WorkRequest
	{
		public Type WorkerType { get; private set; }
		public TimeSpan RepeatInterval { get; private set; }
		public Constraints Constraints { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly PeriodicWorkRequest request = new PeriodicWorkRequest();
			public static Builder From<T>(TimeSpan repeatInterval) where T : ListenableWorker
			{
				var builder = new Builder();
				builder.request.WorkerType = typeof(T);
				// WorkManager runs periodic work at most every 15 minutes.
				builder.request.RepeatInterval = repeatInterval < TimeSpan.FromMinutes(15) ? TimeSpan.FromMinutes(15) : repeatInterval;
				return builder;
			}
			public Builder SetConstraints(Constraints constraints) { request.Constraints = constraints; return this; }
			public PeriodicWorkRequest Build() => request;
		}
	}

	/// <summary>Runs each unique periodic work once per interval on a pool thread, a new worker each time.</summary>
	public class WorkManager : Java.Lang.Object
	{
		static readonly WorkManager instance = new WorkManager();
		readonly Dictionary<string, Timer> unique = new Dictionary<string, Timer>();
		Context context;

		public static WorkManager GetInstance(Context context)
		{
			instance.context = context.ApplicationContext;
			return instance;
		}

		public void EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy policy, PeriodicWorkRequest request)
		{
			lock (unique)
			{
				if (unique.TryGetValue(uniqueWorkName, out var old))
				{
					if (policy == ExistingPeriodicWorkPolicy.Keep)
						return;
					old.Dispose();
				}
				// The first run comes one full interval after enqueuing, and the network
				// constraint is never checked. WorkManager runs periodic work as soon as its
				// constraints are met and keeps it across process restarts.
				unique[uniqueWorkName] = new Timer(_ => Run(request), null, request.RepeatInterval, request.RepeatInterval);
			}
		}

		void Run(PeriodicWorkRequest request)
		{
			var worker = (Worker)Activator.CreateInstance(request.WorkerType, context, new WorkerParameters());
			try
			{
				// The returned Result is dropped, whereas WorkManager uses it to record success,
				// failure or a retry.
				worker.DoWork();
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Work failed: " + e.Message, request.WorkerType.Name);
			}
		}
	}
}
