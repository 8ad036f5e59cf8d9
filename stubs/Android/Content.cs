// Stand-in for the Android host (Mono.Android Android.Content, Android.Content.PM): contexts,
// intents, broadcasts and shared preferences. Preferences are kept as JSON files under the app's
// data folder (Android.App.Application.DataFolder), so they survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	/// <summary>
	/// Contexts, intents, broadcasts, content providers, shared preferences and package lookups all
	/// run inside this one process. Every Context shares one static list of registered receivers
	/// and one cache of preference objects keyed by file path. SendBroadcast posts to the matching
	/// receivers on the main looper. ContentResolver creates each provider class the first time its
	/// authority is used, and preferences are written out as JSON when an editor commits.
	/// </summary>
	public enum FileCreationMode { Private = 0 }

	public class Context : Java.Lang.Object
	{
		public const string ActivityService = "activity";
		public const string AudioService = "audio";
		public const string KeyguardService = "keyguard";
		public const string LocationService = "location";
		public const string NotificationService = "notification";
		public const string PowerService = "power";
		public const string TelecomService = "telecom";
		public const string UiModeService = "uimode";
		public const string VibratorService = "vibrator";
		public const string WindowService = "window";

		static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
		static readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();

		public virtual Context ApplicationContext => Application.Context;
		public string PackageName => Application.PackageName;
		public PackageManager PackageManager { get; } = new PackageManager();
		public ContentResolver ContentResolver => ContentResolver.Instance;
		public virtual Resources Resources => Resources.System;
		public Resources.Theme Theme { get; } = new Resources.Theme();

		/// <summary>Process-wide managers, one of each, as the system hands them out.</summary>
		public Java.Lang.Object GetSystemService(string name) => SystemServices.Get(name);

		public string GetString(int resId) => Resources.GetString(resId);

		/// <summary>The app's private files folder, under the data folder.</summary>
		public Java.IO.File FilesDir => new Java.IO.File(Path.Combine(Application.DataFolder, "files"));

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			var file = Path.Combine(Application.DataFolder, "shared_prefs", name + ".json");
			lock (preferences)
			{
				if (!preferences.TryGetValue(file, out var prefs))
					preferences[file] = prefs = new SharedPreferences(file);
				return prefs;
			}
		}

		/// <summary>
		/// This returns the same context unchanged, ignoring the override, whereas Android returns
		/// a new context whose resources use the given configuration.
		/// </summary>
		public Context CreateConfigurationContext(Configuration overrideConfiguration) => this;

		/// <summary>
		/// This does not itself throw ActivityNotFoundException for an intent that nothing answers,
		/// as Android does; a request for a result instead comes back canceled.
		/// </summary>
		public virtual void StartActivity(Intent intent) => Activity.Launch(this, intent, -1);

		public void SendBroadcast(Intent intent)
		{
			List<BroadcastReceiver> matching;
			lock (receivers)
				matching = receivers.Where(r => r.filter.Actions.Contains(intent.Action)).Select(r => r.receiver).ToList();
			foreach (var receiver in matching)
				Looper.MainLooper.Post(() => receiver.OnReceive(this, intent));
		}

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (receivers)
				receivers.Add((receiver, filter));
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (receivers)
				receivers.RemoveAll(r => r.receiver == receiver);
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class IntentFilter : Java.Lang.Object
	{
		internal readonly List<string> Actions = new List<string>();
		public IntentFilter(string action) { Actions.Add(action); }
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		public string PackageName { get; }
		public string ClassName { get; }
	}

	[Flags]
	public enum ActivityFlags { NewTask = 0x10000000 }

	public class ActivityNotFoundException : Java.Lang.RuntimeException { }

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = type; }

		public string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }
		public string Type { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public Type Component { get; }
		/// <summary>The app the intent goes to, as a launch intent for another package names it.</summary>
		public string Package { get; private set; }
		public IList<string> Categories { get; } = new List<string>();
		/// <summary>Null until an extra is put, as on Android.</summary>
		public Bundle Extras { get; private set; }

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddCategory(string category) { Categories.Add(category); return this; }
		public Intent SetPackage(string packageName) { Package = packageName; return this; }

		Bundle Put(string name, object value) { (Extras ??= new Bundle()).Put(name, value); return Extras; }
		public Intent PutExtra(string name, string value) { Put(name, value); return this; }
		public Intent PutExtra(string name, int value) { Put(name, value); return this; }
		public Intent PutExtra(string name, IParcelable value) { Put(name, value); return this; }
		public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) { Put(name, value); return this; }

		public string GetStringExtra(string name) => Extras?.GetString(name);
		public int GetIntExtra(string name, int defaultValue) => Extras?.Get(name) is int i ? i : defaultValue;
		public IParcelable GetParcelableExtra(string name) => Extras?.Get(name) as IParcelable;
		public IList<IParcelable> GetParcelableArrayListExtra(string name) => Extras?.Get(name) as IList<IParcelable>;

		public static Intent CreateChooser(Intent target, string title) =>
			new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
	}

	public interface ISharedPreferences
	{
		IDictionary<string, object> All { get; }
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
	}

	/// <summary>One preferences file: string values in a JSON object, written on Commit.</summary>
	class SharedPreferences : ISharedPreferences
	{
		readonly string file;
		readonly Dictionary<string, string> values;

		public SharedPreferences(string file)
		{
			this.file = file;
			values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
		}

		public IDictionary<string, object> All { get { lock (values) return values.ToDictionary(v => v.Key, v => (object)v.Value); } }

		public string GetString(string key, string defValue) { lock (values) return values.TryGetValue(key, out var v) ? v : defValue; }

		public ISharedPreferencesEditor Edit() => new Editor(this);

		class Editor : ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly List<(string key, string value, bool remove)> changes = new List<(string, string, bool)>();
			public Editor(SharedPreferences prefs) { this.prefs = prefs; }

			// A null value removes the key, as Android does.
			public ISharedPreferencesEditor PutString(string key, string value) { changes.Add((key, value, value == null)); return this; }
			public ISharedPreferencesEditor Remove(string key) { changes.Add((key, null, true)); return this; }

			/// <summary>
			/// Commit writes the file synchronously and always reports true; an I/O failure throws
			/// here, whereas Android's commit returns false.
			/// </summary>
			public bool Commit()
			{
				lock (prefs.values)
				{
					foreach (var (key, value, remove) in changes)
					{
						if (remove)
							prefs.values.Remove(key);
						else
							prefs.values[key] = value;
					}
					changes.Clear();
					Directory.CreateDirectory(Path.GetDirectoryName(prefs.file));
					var temp = prefs.file + ".tmp";
					File.WriteAllText(temp, JsonSerializer.Serialize(prefs.values));
					File.Move(temp, prefs.file, true);
				}
				return true;
			}
		}
	}

	/// <summary>Opens file: and content: uris that name files on this machine.</summary>
	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();
		public const string SchemeContent = "content";
		readonly List<(Android.Net.Uri uri, Android.Database.ContentObserver observer)> observers = new List<(Android.Net.Uri, Android.Database.ContentObserver)>();

		public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(AndroidX.Core.Content.FileProvider.PathOf(uri));

		public void RegisterContentObserver(Android.Net.Uri uri, bool notifyForDescendants, Android.Database.ContentObserver observer)
		{
			lock (observers)
				observers.Add((uri, observer));
		}

		/// <summary>Another app's reads and writes of this app's provider (content://AUTHORITY): its provider class answers; permissions are not checked.</summary>
		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
			Provider(uri).Query(uri, projection, selection, selectionArgs, sortOrder);

		public int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs) =>
			Provider(uri).Update(uri, values, selection, selectionArgs);

		readonly Dictionary<string, ContentProvider> providers = new Dictionary<string, ContentProvider>();

		/// <summary>The provider of the uri's authority, made and created once, as the system does on first use.</summary>
		ContentProvider Provider(Android.Net.Uri uri)
		{
			var authority = uri.Host;
			lock (providers)
			{
				if (!providers.TryGetValue(authority, out var provider))
				{
					// An authority that no class declares makes First throw
					// InvalidOperationException, whereas Android's query returns null when no
					// provider is found.
					var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
						.First(t => (Attribute.GetCustomAttribute(t, typeof(ContentProviderAttribute)) as ContentProviderAttribute)?.Authorities.Contains(authority) == true);
					providers[authority] = provider = (ContentProvider)Activator.CreateInstance(type);
					provider.OnCreate();
				}
				return provider;
			}
		}

		public void UnregisterContentObserver(Android.Database.ContentObserver observer)
		{
			lock (observers)
				observers.RemoveAll(o => o.observer == observer);
		}

		/// <summary>Tells the observers of the uri that its content changed (Settings writes call this).</summary>
		public void NotifyChange(Android.Net.Uri uri, Android.Database.ContentObserver observer)
		{
			List<Android.Database.ContentObserver> matching;
			// Only observers registered for exactly the same uri string are told, and
			// notifyForDescendants is ignored; Android also notifies observers of an ancestor uri
			// that were registered for descendants. OnChange runs synchronously on the caller's
			// thread.
			lock (observers)
				matching = observers.Where(o => o.uri.ToString() == uri.ToString()).Select(o => o.observer).ToList();
			foreach (var o in matching)
				o.OnChange(false);
		}
	}

	public class ContentValues : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void Put(string key, bool value) => values[key] = value;
		public void Put(string key, string value) => values[key] = value;
		/// <summary>Reads a bool, or a string that says true or false; anything else throws as a cast would.</summary>
		public bool GetAsBoolean(string key) => values[key] is string s ? bool.Parse(s) : (bool)values[key];
	}

	public abstract class ContentProvider : Java.Lang.Object
	{
		public Context Context => Application.Context;
		public abstract bool OnCreate();
		public abstract Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);
		public abstract int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs);
		public abstract int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs);
		public abstract string GetType(Android.Net.Uri uri);
		public abstract Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ContentProviderAttribute : Attribute
	{
		public ContentProviderAttribute(string[] authorities) { Authorities = authorities; }
		public string[] Authorities { get; }
		public string Name { get; set; }
		public bool Exported { get; set; }
		public bool GrantUriPermissions { get; set; }
		public string ReadPermission { get; set; }
		public string WritePermission { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
	public enum ScreenOrientation { Unspecified = -1, SensorLandscape = 6, SensorPortrait = 7 }
	public enum Permission { Denied = -1, Granted = 0 }
	[Flags]
	public enum PackageInfoFlags { MatchDefaultOnly = 0x10000 }

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public string VersionName { get; internal set; }
		public long LongVersionCode { get; internal set; }
	}

	public class ResolveInfo : Java.Lang.Object { }

	public class ProviderInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
	}

	/// <summary>Knows this app and the packages installed from the store (Install): each gives its launch intent.</summary>
	public class PackageManager : Java.Lang.Object
	{
		static string InstalledFile => Path.Combine(Application.DataFolder, "packages.txt");

		/// <summary>Installs another app, as the store does; it stays installed across runs.</summary>
		public static void Install(string packageName)
		{
			Directory.CreateDirectory(Application.DataFolder);
			File.AppendAllLines(InstalledFile, new[] { packageName });
		}

		static bool Installed(string packageName) => packageName != null && File.Exists(InstalledFile) && File.ReadAllLines(InstalledFile).Contains(packageName);

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			// Only this app's own package is known here, so even a package added by Install throws
			// NameNotFoundException, unlike Android, which returns info for any installed package.
			if (packageName != Application.PackageName)
				throw new NameNotFoundException();
			return new PackageInfo { PackageName = packageName, VersionName = Application.VersionName, LongVersionCode = Application.VersionCode };
		}

		/// <summary>
		/// Android's launch intent names the launcher activity's class and adds the new-task flag;
		/// this one sets only the package.
		/// </summary>
		public Intent GetLaunchIntentForPackage(string packageName) =>
			Installed(packageName) ? new Intent(Intent.ActionMain).AddCategory("android.intent.category.LAUNCHER").SetPackage(packageName) : null;

		/// <summary>
		/// Only the intent's package is checked, so an implicit intent with no package resolves to
		/// an empty list, whereas Android matches action, category and data against installed
		/// activities.
		/// </summary>
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
			Installed(intent.Package) ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();

		/// <summary>Other apps' content providers by authority, and their packages (the gallery the host shares pictures from).</summary>
		public static readonly Dictionary<string, string> ProviderPackages = new Dictionary<string, string>();

		public ProviderInfo ResolveContentProvider(string name, PackageInfoFlags flags) =>
			ProviderPackages.TryGetValue(name, out var package) ? new ProviderInfo { PackageName = package } : null;

		public class NameNotFoundException : Java.Lang.Exception { }
	}
}
