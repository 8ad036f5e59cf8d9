// Stand-in for the Android host (the OpenTok Android SDK Com.Opentok.Android, and Firebase,
// Firebase.Messaging). OpenTok: sessions with the same id in this process meet each other; connecting,
// publishing and subscribing are reported through the listeners on the main thread, with no media.
// Firebase: the app registry, and messaging as Google Play services does it: a registration token,
// and the messages sent to it fetched from the push server (a long poll over HTTP) and handed to the
// messaging service the app declares.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Com.Opentok.Android
{
	public class OpentokError : Java.Lang.Object
	{
		readonly int code;
		internal OpentokError(string domain, int code, string message) { ErrorDomain = domain; this.code = code; Message = message; }
		public string ErrorDomain { get; }
		public string Message { get; }
		public int GetErrorCode() => code;
	}

	public class Connection : Java.Lang.Object
	{
		public string ConnectionId { get; } = Guid.NewGuid().ToString();
	}

	public class Stream : Java.Lang.Object
	{
		internal Stream(Session session, Connection connection) { Session = session; Connection = connection; }
		public string StreamId { get; } = Guid.NewGuid().ToString();
		public Session Session { get; }
		public Connection Connection { get; }
	}

	public class Session : Java.Lang.Object
	{
		static readonly Dictionary<string, List<Session>> sessions = new Dictionary<string, List<Session>>();
		readonly Context context;
		readonly List<PublisherKit> publishers = new List<PublisherKit>();
		Connection connection;

		Session(Context context, string sessionId) { this.context = context; SessionId = sessionId; }

		public string SessionId { get; }
		public Connection Connection => connection;

		public event EventHandler<ConnectedEventArgs> Connected;
		public event EventHandler<DisconnectedEventArgs> Disconnected;
		public event EventHandler<ErrorEventArgs> Error;
		public event EventHandler<ConnectionCreatedEventArgs> ConnectionCreated;
		public event EventHandler<ConnectionDestroyedEventArgs> ConnectionDestroyed;
		public event EventHandler<StreamReceivedEventArgs> StreamReceived;
		public event EventHandler<StreamDroppedEventArgs> StreamDropped;

		static void Post(Action action) => Looper.MainLooper.Post(action);

		List<Session> Others()
		{
			lock (sessions)
				return sessions.TryGetValue(SessionId, out var list) ? list.Where(s => s != this).ToList() : new List<Session>();
		}

		/// <summary>Connects, then meets the other sessions with this id and the streams they publish.</summary>
		public void Connect(string token)
		{
			// Any non-empty token connects. The OpenTok SDK checks the token with its server and
			// reports error 1004 for a bad one, whereas here only a null or empty token gets that
			// error.
			if (string.IsNullOrEmpty(token))
			{
				Post(() => Error?.Invoke(this, new ErrorEventArgs(this, new OpentokError("Session", 1004, "Authorization failure"))));
				return;
			}
			connection = new Connection();
			var others = Others();
			lock (sessions)
			{
				if (!sessions.TryGetValue(SessionId, out var list))
					sessions[SessionId] = list = new List<Session>();
				list.Add(this);
			}
			Post(() =>
			{
				Connected?.Invoke(this, new ConnectedEventArgs(this));
				foreach (var other in others)
				{
					ConnectionCreated?.Invoke(this, new ConnectionCreatedEventArgs(this, other.connection));
					other.ConnectionCreated?.Invoke(other, new ConnectionCreatedEventArgs(other, connection));
					foreach (var p in other.PublishedStreams())
						StreamReceived?.Invoke(this, new StreamReceivedEventArgs(this, p));
				}
			});
		}

		IEnumerable<Stream> PublishedStreams()
		{
			lock (publishers)
				return publishers.Select(p => p.Stream).Where(s => s != null).ToList();
		}

		public void Disconnect()
		{
			if (connection == null)
				return;
			foreach (var p in publishers.ToList())
				Unpublish(p);
			var gone = connection;
			connection = null;
			lock (sessions)
				sessions[SessionId].Remove(this);
			Post(() =>
			{
				foreach (var other in Others())
					other.ConnectionDestroyed?.Invoke(other, new ConnectionDestroyedEventArgs(other, gone));
				Disconnected?.Invoke(this, new DisconnectedEventArgs(this));
			});
		}

		public void Publish(PublisherKit publisher)
		{
			if (connection == null)
			{
				Post(() => publisher.RaiseError(new OpentokError("Publisher", 1010, "Session is not connected")));
				return;
			}
			var stream = publisher.Stream = new Stream(this, connection);
			lock (publishers)
				publishers.Add(publisher);
			Post(() =>
			{
				publisher.RaiseStreamCreated(stream);
				foreach (var other in Others())
					other.StreamReceived?.Invoke(other, new StreamReceivedEventArgs(other, stream));
			});
		}

		public void Unpublish(PublisherKit publisher)
		{
			var stream = publisher.Stream;
			lock (publishers)
				if (!publishers.Remove(publisher))
					return;
			publisher.Stream = null;
			Post(() =>
			{
				publisher.RaiseStreamDestroyed(stream);
				foreach (var other in Others())
					other.StreamDropped?.Invoke(other, new StreamDroppedEventArgs(other, stream));
			});
		}

		/// <summary>
		/// Connected is posted whatever the state of the session or the stream, with no media
		/// behind it, unlike the SDK, which connects only to a stream still published in a
		/// connected session.
		/// </summary>
		public void Subscribe(SubscriberKit subscriber) => Post(() => subscriber.RaiseConnected());
		public void Unsubscribe(SubscriberKit subscriber) => Post(() => subscriber.RaiseDisconnected());

		/// <summary>
		/// Pausing and resuming change nothing here. In the SDK they pause and resume the video of
		/// the session's publishers and subscribers.
		/// </summary>
		public void OnPause() { }
		public void OnResume() { }

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			readonly string apiKey, sessionId;
			public Builder(Context context, string apiKey, string sessionId) { this.context = context; this.apiKey = apiKey; this.sessionId = sessionId; }
			/// <summary>
			/// The API key is kept but never used, so any key connects. The SDK sends it with the
			/// session id to the OpenTok server.
			/// </summary>
			public Session Build() => new Session(context, sessionId);
		}

		public class ConnectedEventArgs : EventArgs { public ConnectedEventArgs(Session p0) { P0 = p0; } public Session P0 { get; } }
		public class DisconnectedEventArgs : EventArgs { public DisconnectedEventArgs(Session p0) { P0 = p0; } public Session P0 { get; } }
		public class ErrorEventArgs : EventArgs { public ErrorEventArgs(Session p0, OpentokError p1) { P0 = p0; P1 = p1; } public Session P0 { get; } public OpentokError P1 { get; } }
		public class ConnectionCreatedEventArgs : EventArgs { public ConnectionCreatedEventArgs(Session p0, Connection p1) { P0 = p0; P1 = p1; } public Session P0 { get; } public Connection P1 { get; } }
		public class ConnectionDestroyedEventArgs : EventArgs { public ConnectionDestroyedEventArgs(Session p0, Connection p1) { P0 = p0; P1 = p1; } public Session P0 { get; } public Connection P1 { get; } }
		public class StreamReceivedEventArgs : EventArgs { public StreamReceivedEventArgs(Session p0, Stream p1) { P0 = p0; P1 = p1; } public Session P0 { get; } public Stream P1 { get; } }
		public class StreamDroppedEventArgs : EventArgs { public StreamDroppedEventArgs(Session p0, Stream p1) { P0 = p0; P1 = p1; } public Session P0 { get; } public Stream P1 { get; } }
	}

	public class PublisherKit : Java.Lang.Object
	{
		protected PublisherKit(Context context, string name) { Name = name; View = new global::Android.Views.View(context); }

		public string Name { get; }
		/// <summary>
		/// PublishVideo and PublishAudio are only stored and AudioLevel is never raised, as nothing
		/// is captured. In the SDK, turning these off stops sending video or audio, and audio
		/// levels are reported while publishing.
		/// </summary>
		public bool PublishVideo { get; set; }
		public bool PublishAudio { get; set; }
		/// <summary>Where the camera picture would show; nothing is drawn in it.</summary>
		public global::Android.Views.View View { get; }
		public Stream Stream { get; internal set; }
		/// <summary>
		/// The style is ignored, as nothing is drawn in View. The SDK applies it to the video
		/// rendering.
		/// </summary>
		public void SetStyle(string key, string value) { }

		public event EventHandler<ErrorEventArgs> Error;
		public event EventHandler<StreamCreatedEventArgs> StreamCreated;
		public event EventHandler<StreamDestroyedEventArgs> StreamDestroyed;
		public event EventHandler<AudioLevelEventArgs> AudioLevel;

		internal void RaiseError(OpentokError error) => Error?.Invoke(this, new ErrorEventArgs(this, error));
		internal void RaiseStreamCreated(Stream stream) => StreamCreated?.Invoke(this, new StreamCreatedEventArgs(this, stream));
		internal void RaiseStreamDestroyed(Stream stream) => StreamDestroyed?.Invoke(this, new StreamDestroyedEventArgs(this, stream));

		public class ErrorEventArgs : EventArgs { public ErrorEventArgs(PublisherKit p0, OpentokError p1) { P0 = p0; P1 = p1; } public PublisherKit P0 { get; } public OpentokError P1 { get; } }
		public class StreamCreatedEventArgs : EventArgs { public StreamCreatedEventArgs(PublisherKit p0, Stream p1) { P0 = p0; P1 = p1; } public PublisherKit P0 { get; } public Stream P1 { get; } }
		public class StreamDestroyedEventArgs : EventArgs { public StreamDestroyedEventArgs(PublisherKit p0, Stream p1) { P0 = p0; P1 = p1; } public PublisherKit P0 { get; } public Stream P1 { get; } }
		public class AudioLevelEventArgs : EventArgs { public AudioLevelEventArgs(PublisherKit p0, float p1) { P0 = p0; P1 = p1; } public PublisherKit P0 { get; } public float P1 { get; } }
	}

	public class Publisher : PublisherKit
	{
		Publisher(Context context, string name) : base(context, name) { }

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			string name;
			public Builder(Context context) { this.context = context; }
			public Builder Name(string name) { this.name = name; return this; }
			public Publisher Build() => new Publisher(context, name);
		}
	}

	public class SubscriberKit : Java.Lang.Object
	{
		protected SubscriberKit(Context context, Stream stream) { Stream = stream; View = new global::Android.Views.View(context); }

		public Stream Stream { get; }
		public bool SubscribeToAudio { get; set; }
		public bool SubscribeToVideo { get; set; }
		/// <summary>Where the remote picture would show; nothing is drawn in it.</summary>
		public global::Android.Views.View View { get; }
		public void SetStyle(string key, string value) { }

		public event EventHandler<ConnectedEventArgs> Connected;
		public event EventHandler<ErrorEventArgs> Error;
		public event EventHandler<StreamListenerDisconnectedEventArgs> StreamDisconnected;
		public event EventHandler<SubscriberListenerDisconnectedEventArgs> SubscriberDisconnected;
		/// <summary>
		/// Only Connected and SubscriberDisconnected are ever raised here, never
		/// StreamDisconnected, Error or AudioLevel, which the SDK raises on a lost stream, on
		/// errors and for audio.
		/// </summary>
		public event EventHandler<AudioLevelEventArgs> AudioLevel;

		internal void RaiseConnected() => Connected?.Invoke(this, new ConnectedEventArgs(this));
		internal void RaiseDisconnected() => SubscriberDisconnected?.Invoke(this, new SubscriberListenerDisconnectedEventArgs(this));

		public class ConnectedEventArgs : EventArgs { public ConnectedEventArgs(SubscriberKit p0) { P0 = p0; } public SubscriberKit P0 { get; } }
		public class ErrorEventArgs : EventArgs { public ErrorEventArgs(SubscriberKit p0, OpentokError p1) { P0 = p0; P1 = p1; } public SubscriberKit P0 { get; } public OpentokError P1 { get; } }
		public class StreamListenerDisconnectedEventArgs : EventArgs { public StreamListenerDisconnectedEventArgs(SubscriberKit p0) { P0 = p0; } public SubscriberKit P0 { get; } }
		public class SubscriberListenerDisconnectedEventArgs : EventArgs { public SubscriberListenerDisconnectedEventArgs(SubscriberKit p0) { P0 = p0; } public SubscriberKit P0 { get; } }
		public class AudioLevelEventArgs : EventArgs { public AudioLevelEventArgs(SubscriberKit p0, float p1) { P0 = p0; P1 = p1; } public SubscriberKit P0 { get; } public float P1 { get; } }
	}

	public class Subscriber : SubscriberKit
	{
		Subscriber(Context context, Stream stream) : base(context, stream) { }

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			readonly Stream stream;
			public Builder(Context context, Stream stream) { this.context = context; this.stream = stream; }
			public Subscriber Build() => new Subscriber(context, stream);
		}
	}
}

namespace Firebase
{
	public class FirebaseOptions : Java.Lang.Object
	{
		public string ApplicationId { get; private set; }
		public string ApiKey { get; private set; }
		public string DatabaseUrl { get; private set; }
		public string GcmSenderId { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly FirebaseOptions options = new FirebaseOptions();
			public Builder SetApplicationId(string value) { options.ApplicationId = value; return this; }
			public Builder SetApiKey(string value) { options.ApiKey = value; return this; }
			public Builder SetDatabaseUrl(string value) { options.DatabaseUrl = value; return this; }
			public Builder SetGcmSenderId(string value) { options.GcmSenderId = value; return this; }
			public FirebaseOptions Build() => options;
		}
	}

	/// <summary>The apps initialised in this process; nothing is sent anywhere.</summary>
	public class FirebaseApp : Java.Lang.Object
	{
		public const string DefaultAppName = "[DEFAULT]";
		static readonly List<FirebaseApp> apps = new List<FirebaseApp>();

		FirebaseApp(string name, FirebaseOptions options) { Name = name; Options = options; }
		public string Name { get; }
		public FirebaseOptions Options { get; }

		public static IList<FirebaseApp> GetApps(Context context) { lock (apps) return apps.ToList(); }

		public static FirebaseApp InitializeApp(Context context, FirebaseOptions options)
		{
			lock (apps)
			{
				// A second call throws RuntimeException here, where Firebase throws
				// IllegalStateException with the same message.
				if (apps.Any(a => a.Name == DefaultAppName))
					throw new Java.Lang.RuntimeException("FirebaseApp name " + DefaultAppName + " already exists!");
				var app = new FirebaseApp(DefaultAppName, options);
				apps.Add(app);
				Messaging.FirebaseMessaging.Instance.Start();
				return app;
			}
		}
	}
}

namespace Firebase.Messaging
{
	/// <summary>A push message as delivered: its data pairs.</summary>
	public class RemoteMessage : Java.Lang.Object
	{
		public RemoteMessage(IDictionary<string, string> data) { Data = data; }
		public IDictionary<string, string> Data { get; }
	}

	/// <summary>
	/// The app's messaging registration. Started with the default app: its token is made once and kept
	/// in the data folder; a new one is handed to the messaging service (OnNewToken). Then the messages
	/// sent to the token are fetched from the push server (GET {Server}fcm/{token}, a long poll) and each
	/// is handed to the service (OnMessageReceived) on this worker thread, as Firebase does.
	/// </summary>
	public class FirebaseMessaging : Java.Lang.Object
	{
		public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
		public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
		/// <summary>The push server's address, which a host sets; without it no token is made and no message comes.</summary>
		public static string Server { get; set; }

		/// <summary>
		/// Without Server this task never completes. Firebase instead fails the token task when no
		/// token can be had.
		/// </summary>
		readonly System.Threading.Tasks.TaskCompletionSource<string> token = new System.Threading.Tasks.TaskCompletionSource<string>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
		FirebaseMessagingService service;
		int started;

		/// <summary>Completes once the token is known.</summary>
		public System.Threading.Tasks.Task<string> GetToken() => token.Task;

		internal void Start()
		{
			if (Server != null && Interlocked.Exchange(ref started, 1) == 0)
				new Thread(Run) { IsBackground = true, Name = "FirebaseMessaging" }.Start();
		}

		void Run()
		{
			var file = Path.Combine(Android.App.Application.DataFolder, "firebase_token");
			var known = File.Exists(file) ? File.ReadAllText(file) : null;
			var current = known ?? Guid.NewGuid().ToString("N");
			if (known == null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, current);
			}
			token.TrySetResult(current);
			if (known == null)
				Service()?.OnNewToken(current);
			using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };
			while (true)
			{
				List<Dictionary<string, string>> messages;
				try
				{
					messages = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(http.GetStringAsync(Server.TrimEnd('/') + "/fcm/" + current).Result);
				}
				catch (Exception)
				{
					Thread.Sleep(TimeSpan.FromSeconds(2));
					continue;
				}
				foreach (var data in messages)
				{
					System.Diagnostics.Trace.WriteLine("FirebaseMessaging: message " + string.Join(", ", data.Keys));
					try { Service()?.OnMessageReceived(new RemoteMessage(data)); }
					catch (Exception e) { System.Diagnostics.Trace.WriteLine("FirebaseMessaging: OnMessageReceived threw " + e); }
				}
			}
		}

		/// <summary>The service the app declares for the messaging event, created once (OnCreate on the main thread).</summary>
		FirebaseMessagingService Service()
		{
			if (service != null)
				return service;
			var name = typeof(FirebaseMessagingService).Assembly.GetName().Name;
			var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == name))
				.SelectMany(a => a.GetTypes()).FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract
					&& t.GetCustomAttributes<Android.Content.IntentFilterAttribute>().Any(f => f.Actions.Contains(MessagingEvent)));
			if (type == null)
				return null;
			var created = (FirebaseMessagingService)Activator.CreateInstance(type);
			using (var done = new ManualResetEventSlim())
			{
				Android.OS.Looper.MainLooper.Post(() => { try { created.OnCreate(); } finally { done.Set(); } });
				done.Wait();
			}
			return service = created;
		}
	}

	/// <summary>The base of the app's messaging service, to which FirebaseMessaging hands tokens and messages after OnCreate.</summary>
	public class FirebaseMessagingService : Android.App.Service
	{
		public virtual void OnMessageReceived(RemoteMessage message) { }
		public virtual void OnNewToken(string token) { }
	}
}
