// Stand-in for the Android host (Mono.Android Android.Net, Database, Provider, Util, Text, Media,
// Locations, Hardware, Telecom, Accounts, Webkit, Manifest): uris, cursors, system settings kept in
// the data folder, logging, and device managers that keep what they are told. A machine here has
// no camera, no GPS fix, no ringtone to play and no accounts to pick.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Net
{
	public class Uri : Java.Lang.Object, IParcelable
	{
		readonly System.Uri uri;
		readonly string text;

		Uri(string text)
		{
			this.text = text;
			// A string that is not an absolute uri leaves uri null, so Scheme, Host, Authority and
			// Path give null, while Android still splits relative and opaque strings into parts.
			System.Uri.TryCreate(text, UriKind.Absolute, out uri);
		}

		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
		public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + System.Uri.EscapeDataString(ssp) + (fragment == null ? "" : "#" + System.Uri.EscapeDataString(fragment)));

		public string Scheme => uri?.Scheme;
		public string Host => uri?.Host;
		public string Authority => uri?.Authority;
		public string Path => uri == null ? null : System.Uri.UnescapeDataString(uri.AbsolutePath);
		public string LastPathSegment => Path?.Split('/').LastOrDefault(s => s.Length > 0);

		public string GetQueryParameter(string key)
		{
			foreach (var pair in (uri?.Query ?? "").TrimStart('?').Split('&'))
			{
				var kv = pair.Split('=', 2);
				if (System.Uri.UnescapeDataString(kv[0]) == key)
					return kv.Length > 1 ? System.Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
			}
			return null;
		}

		public override string ToString() => text;
	}
}

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		int Count { get; }
		bool MoveToNext();
		string GetString(int columnIndex);
		int GetColumnIndex(string columnName);
	}

	public class MatrixCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columns;
		readonly List<object[]> rows = new List<object[]>();
		int position = -1;

		public MatrixCursor(string[] columnNames) { columns = columnNames; }

		public RowBuilder NewRow()
		{
			var row = new object[columns.Length];
			rows.Add(row);
			return new RowBuilder(this, row);
		}

		public int Count => rows.Count;
		public bool MoveToNext() => ++position < rows.Count;
		public string GetString(int columnIndex) => rows[position][columnIndex]?.ToString();
		public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

		public class RowBuilder : Java.Lang.Object
		{
			readonly MatrixCursor cursor;
			readonly object[] row;
			internal RowBuilder(MatrixCursor cursor, object[] row) { this.cursor = cursor; this.row = row; }
			public RowBuilder Add(string columnName, Java.Lang.Object value) => Add(columnName, (object)value);
			public RowBuilder Add(string columnName, string value) => Add(columnName, (object)value);
			RowBuilder Add(string columnName, object value)
			{
				var index = cursor.GetColumnIndex(columnName);
				if (index >= 0)
					row[index] = value;
				return this;
			}
		}
	}

	public abstract class ContentObserver : Java.Lang.Object
	{
		protected ContentObserver(Handler handler) { }
		public virtual void OnChange(bool selfChange) { }
	}
}

namespace Android.OS
{
	public class Handler : Java.Lang.Object { }
}

namespace Android.Provider
{
	/// <summary>System and secure settings, kept like preferences in the data folder.</summary>
	public static class Settings
	{
		public const string ActionSettings = "android.settings.SETTINGS";
		public const string ActionSecuritySettings = "android.settings.SECURITY_SETTINGS";
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
		public const string ActionManageWriteSettings = "android.settings.action.MANAGE_WRITE_SETTINGS";

		static ISharedPreferences Store(string table) => Android.App.Application.Context.GetSharedPreferences("settings_" + table, FileCreationMode.Private);

		public static class System
		{
			public const string ScreenBrightness = "screen_brightness";

			/// <summary>This app may write system settings here.</summary>
			public static bool CanWrite(Context context) => true;

			public static int GetInt(ContentResolver cr, string name, int def) => int.TryParse(Store("system").GetString(name, null), out var v) ? v : def;

			public static bool PutInt(ContentResolver cr, string name, int value)
			{
				var ok = Store("system").Edit().PutString(name, value.ToString()).Commit();
				cr.NotifyChange(GetUriFor(name), null);
				return ok;
			}

			public static Android.Net.Uri GetUriFor(string name) => Android.Net.Uri.Parse("content://settings/system/" + name);
		}

		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>The device id is made once, at random, and kept.</summary>
			public static string GetString(ContentResolver resolver, string name)
			{
				var store = Store("secure");
				var value = store.GetString(name, null);
				if (value == null && name == AndroidId)
				{
					value = Guid.NewGuid().ToString("N").Substring(0, 16);
					store.Edit().PutString(name, value).Commit();
				}
				return value;
			}
		}
	}

	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";
	}
}

namespace Android.Util
{
	public static class Log
	{
		public static int Info(string tag, string msg)
		{
			// Android's Log returns the number of bytes written; this stub always returns 0.
			global::System.Diagnostics.Trace.WriteLine(msg, tag);
			return 0;
		}
	}

	[Flags]
	public enum Base64Flags { None = 0, NoPadding = 1, NoWrap = 2 }

	public static class Base64
	{
		/// <summary>
		/// The flags are ignored: output always keeps its padding and never breaks lines, while
		/// Android drops padding under NoPadding and wraps lines unless NoWrap is set.
		/// </summary>
		public static string EncodeToString(byte[] input, Base64Flags flags) => Convert.ToBase64String(input);
		public static byte[] Decode(string str, Base64Flags flags) => Convert.FromBase64String(str);
	}

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

	/// <summary>The screen's size and density; a host may set them before Forms.Init.</summary>
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1280;
		public int HeightPixels { get; set; } = 800;
		public float Density { get; set; } = 1f;
		public float Xdpi { get; set; } = 160f;
		public float Ydpi { get; set; } = 160f;
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes { ClassText = 1, TextFlagCapSentences = 0x4000, TextFlagMultiLine = 0x20000 }

	public static class TextUtils
	{
		public enum TruncateAt { Start, Middle, End, Marquee }
	}

	public interface IKeyListener { }

	public class SpannableString : Java.Lang.Object
	{
		readonly string text;
		public SpannableString(string source) { text = source; }
		public int Length() => text.Length;
		/// <summary>
		/// The span is dropped, so a ForegroundColorSpan set here colours nothing.
		/// </summary>
		public void SetSpan(Java.Lang.Object what, int start, int end, int flags) { }
		public override string ToString() => text;
	}
}

namespace Android.Text.Format
{
	public static class DateFormat
	{
		/// <summary>The system's 12/24 setting ("time_12_24") when one is stored, else the locale's short time pattern.</summary>
		public static bool Is24HourFormat(Context context)
		{
			var setting = Android.Provider.Settings.System.GetInt(context.ContentResolver, "time_12_24", 0);
			return setting != 0 ? setting == 24 : !global::System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains('h');
		}
	}
}

namespace Android.Text.Style
{
	public class ForegroundColorSpan : Java.Lang.Object
	{
		public ForegroundColorSpan(Android.Graphics.Color color) { }
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string Camera = "android.permission.CAMERA";
			public const string GetAccounts = "android.permission.GET_ACCOUNTS";
			public const string RecordAudio = "android.permission.RECORD_AUDIO";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	/// <summary>The framework's own resource ids.</summary>
	public static class Resource
	{
		public static class Attribute
		{
			public const int StateActivated = 16843518;
			public const int StateChecked = 16842912;
			public const int StateEnabled = 16842910;
			public const int StatePressed = 16842919;
		}
		public static class Id
		{
			public const int Home = 16908332;
		}
	}
}

namespace Android.Accounts
{
	public static class AccountManager
	{
		public const string KeyAccountName = "authAccount";
		const string ActionChooseAccount = "android.accounts.action.CHOOSE_ACCOUNT";

		/// <summary>
		/// Every argument is ignored; the intent carries only the choose-account action.
		/// </summary>
		public static Intent NewChooseAccountIntent(Java.Lang.Object selectedAccount, IList<Java.Lang.Object> allowableAccounts, string[] allowableAccountTypes, string descriptionOverrideText, string addAccountAuthTokenType, string[] addAccountRequiredFeatures, Bundle addAccountOptions)
			=> new Intent(ActionChooseAccount);

		public static Intent NewChooseAccountIntent(Java.Lang.Object selectedAccount, IList<Java.Lang.Object> allowableAccounts, string[] allowableAccountTypes, bool alwaysPromptForAccount, string descriptionOverrideText, string addAccountAuthTokenType, string[] addAccountRequiredFeatures, Bundle addAccountOptions)
			=> new Intent(ActionChooseAccount);
	}
}

namespace Android.Telecom
{
	public class PhoneAccountHandle : Java.Lang.Object
	{
		public PhoneAccountHandle(ComponentName componentName, string id, UserHandle userHandle) { ComponentName = componentName; Id = id; }
		public ComponentName ComponentName { get; }
		public string Id { get; }
	}

	[Flags]
	public enum PhoneAccountCapabilities { SelfManaged = 0x800, SupportsVideoCalling = 0x400, VideoCalling = 0x8 }

	public class PhoneAccount : Java.Lang.Object
	{
		public PhoneAccountHandle AccountHandle { get; private set; }
		public string Label { get; private set; }
		public PhoneAccountCapabilities Capabilities { get; private set; }
		public string ShortDescription { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly PhoneAccount account = new PhoneAccount();
			public Builder(PhoneAccountHandle accountHandle, string label) { account.AccountHandle = accountHandle; account.Label = label; }
			public Builder SetCapabilities(PhoneAccountCapabilities capabilities) { account.Capabilities = capabilities; return this; }
			public Builder SetShortDescription(string value) { account.ShortDescription = value; return this; }
			public PhoneAccount Build() => account;
		}
	}

	public class TelecomManager : Java.Lang.Object
	{
		readonly List<PhoneAccount> accounts = new List<PhoneAccount>();
		/// <summary>
		/// An account replaces any earlier one whose handle id matches, comparing the id alone,
		/// whereas Android compares handles by component name and user as well.
		/// </summary>
		public void RegisterPhoneAccount(PhoneAccount account) { lock (accounts) { accounts.RemoveAll(a => a.AccountHandle.Id == account.AccountHandle.Id); accounts.Add(account); } }
	}
}

namespace Android.Webkit
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class JavascriptInterfaceAttribute : Attribute { }
}

namespace Android.Locations
{
	public enum Accuracy { Fine = 1, Coarse = 2, Medium = 2 }
	public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

	public class Criteria : Java.Lang.Object
	{
		public Accuracy Accuracy { get; set; }
	}

	public class Location : Java.Lang.Object { }

	public interface ILocationListener : Android.Runtime.IJavaObject
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Bundle extras);
	}

	/// <summary>One GPS provider, off unless a host switches it on; listeners hear the switch.</summary>
	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		readonly List<ILocationListener> listeners = new List<ILocationListener>();
		bool gpsEnabled;

		public string GetBestProvider(Criteria criteria, bool enabledOnly) => enabledOnly && !gpsEnabled ? null : GpsProvider;
		public bool IsProviderEnabled(string provider) => provider == GpsProvider && gpsEnabled;

		public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
		{
			lock (listeners)
				listeners.Add(listener);
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (listeners)
				listeners.Remove(listener);
		}

		public void SetProviderEnabled(string provider, bool enabled)
		{
			gpsEnabled = enabled;
			List<ILocationListener> current;
			lock (listeners)
				current = listeners.ToList();
			foreach (var l in current)
				Looper.MainLooper.Post(() => { if (enabled) l.OnProviderEnabled(provider); else l.OnProviderDisabled(provider); });
		}
	}
}

namespace Android.Media
{
	public enum Stream { VoiceCall = 0, Ring = 2, Music = 3 }

	[Flags]
	public enum VolumeNotificationFlags { ShowUi = 1, PlaySound = 4 }

	/// <summary>Keeps each stream's volume step between its minimum and maximum.</summary>
	public class AudioManager : Java.Lang.Object
	{
		readonly Dictionary<Stream, int> volumes = new Dictionary<Stream, int> { [Stream.VoiceCall] = 4, [Stream.Ring] = 5, [Stream.Music] = 8 };

		public int GetStreamMaxVolume(Stream streamType) => streamType == Stream.VoiceCall ? 5 : streamType == Stream.Ring ? 7 : 15;
		public int GetStreamMinVolume(Stream streamType) => streamType == Stream.VoiceCall ? 1 : 0;
		public int GetStreamVolume(Stream streamType) { lock (volumes) return volumes[streamType]; }

		public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
		{
			lock (volumes)
				volumes[streamType] = Math.Clamp(index, GetStreamMinVolume(streamType), GetStreamMaxVolume(streamType));
			global::System.Diagnostics.Trace.WriteLine($"AudioManager: {streamType} volume {GetStreamVolume(streamType)} of {GetStreamMaxVolume(streamType)}");
		}
	}

	/// <summary>
	/// Plays nothing (no sound device): it checks the source as Android would (a local file must
	/// exist), and keeps whether it is prepared, playing or looping.
	/// </summary>
	public class MediaPlayer : Java.Lang.Object
	{
		string source;
		bool prepared;

		public bool IsPlaying { get; private set; }
		public bool Looping { get; set; }

		public void SetDataSource(string path)
		{
			if (!path.Contains("://") && !global::System.IO.File.Exists(path))
				throw new Java.IO.IOException("setDataSource failed: " + path);
			source = path;
		}

		public void Prepare()
		{
			if (source == null)
				throw new Java.Lang.RuntimeException("prepare called in state 1");
			prepared = true;
		}

		public void Start()
		{
			if (!prepared)
				throw new Java.Lang.RuntimeException("start called in state 1");
			IsPlaying = true;
		}

		public void Pause() => IsPlaying = false;
		public void Stop() { IsPlaying = false; prepared = false; }
		public void Reset() { Stop(); source = null; }
		/// <summary>
		/// After Release the player can be given a new source and used again, whereas a released
		/// Android player throws IllegalStateException on further calls.
		/// </summary>
		public void Release() => Reset();
	}

	public enum Tone { SupRingtone = 23 }

	/// <summary>Sounds nothing here; it keeps the tone that is on.</summary>
	public class ToneGenerator : Java.Lang.Object
	{
		public ToneGenerator(Stream streamType, int volume) { }
		public Tone? Playing { get; private set; }
		/// <summary>
		/// This always reports success, where Android returns false when the tone cannot start.
		/// </summary>
		public bool StartTone(Tone toneType) { Playing = toneType; return true; }
		public void StopTone() => Playing = null;
		public void Release() => StopTone();
	}

	public enum RingtoneType { Ringtone = 1, Notification = 2 }

	/// <summary>Plays nothing here (no sound device); it only keeps whether it is playing.</summary>
	public class Ringtone : Java.Lang.Object
	{
		public bool IsPlaying { get; private set; }
		public void Play() => IsPlaying = true;
		public void Stop() => IsPlaying = false;
	}

	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Ringtone ? "ringtone" : "notification_sound"));
		/// <summary>
		/// The uri is ignored, so every call gives a fresh silent ringtone.
		/// </summary>
		public static Ringtone GetRingtone(Context context, Android.Net.Uri uri) => new Ringtone();
	}
}

namespace Android.Hardware
{
	public enum CameraFacing { Back = 0, Front = 1 }

	/// <summary>This machine has no camera: there are none to count, and Open fails as on a device without one.</summary>
	public sealed class Camera : Java.Lang.Object
	{
		Camera() { }

		public static int NumberOfCameras => 0;
		public static Camera Open() => throw new Java.Lang.RuntimeException("Fail to connect to camera service");
		public static Camera Open(int cameraId) => Open();
		public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo) => throw new Java.Lang.RuntimeException("Unknown camera ID");

		public Parameters GetParameters() => null;
		public void SetParameters(Parameters parameters) { }
		public void SetPreviewDisplay(Android.Views.ISurfaceHolder holder) { }
		public void SetDisplayOrientation(int degrees) { }
		public void SetFaceDetectionListener(IFaceDetectionListener listener) { }
		public void StartPreview() { }
		public void StopPreview() { }
		public void StartFaceDetection() { }
		public void StopFaceDetection() { }
		public void TakePicture(Java.Lang.Object shutter, IPictureCallback raw, IPictureCallback jpeg) { }
		public void Release() { }

		public class CameraInfo : Java.Lang.Object
		{
			public CameraFacing Facing;
			public int Orientation;
		}

		public class Size : Java.Lang.Object
		{
			public int Width;
			public int Height;
		}

		public class Face : Java.Lang.Object
		{
			public int Id;
			public Android.Graphics.Rect Rect;
		}

		public class Parameters : Java.Lang.Object
		{
			public int MaxNumDetectedFaces => 0;
			public IList<Size> SupportedPreviewSizes { get; } = new List<Size>();
			public IList<Size> SupportedPictureSizes { get; } = new List<Size>();
			public Size PictureSize { get; private set; }
			public void SetPreviewSize(int width, int height) { }
			public void SetPictureSize(int width, int height) => PictureSize = new Size { Width = width, Height = height };
		}

		public interface IFaceDetectionListener
		{
			void OnFaceDetection(Face[] faces, Camera camera);
		}

		public interface IPictureCallback
		{
			void OnPictureTaken(byte[] data, Camera camera);
		}
	}
}
