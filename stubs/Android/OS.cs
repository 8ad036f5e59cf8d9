// Stand-in for the Android host (Mono.Android Android.OS): bundles, the build facts, and the main
// thread's queue. Looper.MainLooper is the queue that the host runs: Post from any thread, and
// RunPending or Run on the thread that is to be the main one; that thread's synchronization context
// posts to the queue, as Android's does.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public interface IParcelable { }

	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		internal void Put(string key, object value) => values[key] = value;
		internal object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
		public void PutString(string key, string value) => Put(key, value);
		public void PutInt(string key, int value) => Put(key, value);
		public string GetString(string key) => Get(key) as string;
		public int GetInt(string key) => Get(key) is int i ? i : 0;
	}

	public enum BuildVersionCodes { M = 23, N = 24, NMr1 = 25, O = 26, P = 28, S = 31, Tiramisu = 33 }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>The API level this stand-in reports; a host or test may set another.</summary>
			public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
		}
		public static string Serial => "unknown";
	}

	/// <summary>
	/// The main thread's message queue. Work posted from any thread runs, in order, on the thread
	/// that calls RunPending or Run; that thread is the main thread from its first call on.
	/// </summary>
	public sealed class Looper
	{
		public static Looper MainLooper { get; } = new Looper();

		readonly object gate = new object();
		readonly List<(DateTime due, long seq, Action action)> queue = new List<(DateTime, long, Action)>();
		long seq;
		bool quit;
		Thread thread;

		public Thread Thread => thread;
		/// <summary>True on the main thread, and on any thread while no thread has run the queue yet.</summary>
		public bool IsCurrentThread => thread == null || thread == Thread.CurrentThread;

		public void Post(Action action) => PostDelayed(action, TimeSpan.Zero);

		public void PostDelayed(Action action, TimeSpan delay)
		{
			lock (gate)
			{
				queue.Add((DateTime.UtcNow + delay, seq++, action));
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>Runs the work that is due now (and work it posts that is due at once); returns how many ran.</summary>
		public int RunPending()
		{
			thread ??= Thread.CurrentThread;
			// As on Android's main thread, work awaited there resumes there.
			if (thread == Thread.CurrentThread && !(SynchronizationContext.Current is LooperContext))
				SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
			int count = 0;
			while (TakeDue(out var action))
			{
				Run(action);
				count++;
			}
			return count;
		}

		/// <summary>Runs the queue on the calling thread until Quit is called.</summary>
		public void Run()
		{
			thread ??= Thread.CurrentThread;
			while (true)
			{
				RunPending();
				lock (gate)
				{
					if (quit)
					{
						quit = false;
						return;
					}
					var next = queue.Count == 0 ? Timeout.InfiniteTimeSpan : NextDue() - DateTime.UtcNow;
					if (next == Timeout.InfiniteTimeSpan || next > TimeSpan.Zero)
						Monitor.Wait(gate, next == Timeout.InfiniteTimeSpan ? Timeout.Infinite : (int)Math.Ceiling(next.TotalMilliseconds));
				}
			}
		}

		sealed class LooperContext : SynchronizationContext
		{
			readonly Looper looper;
			public LooperContext(Looper looper) { this.looper = looper; }
			public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}

		public void Quit()
		{
			lock (gate)
			{
				quit = true;
				Monitor.PulseAll(gate);
			}
		}

		DateTime NextDue()
		{
			var due = DateTime.MaxValue;
			foreach (var item in queue)
				if (item.due < due)
					due = item.due;
			return due;
		}

		bool TakeDue(out Action action)
		{
			lock (gate)
			{
				int best = -1;
				var now = DateTime.UtcNow;
				for (int i = 0; i < queue.Count; i++)
					if (queue[i].due <= now && (best < 0 || queue[i].due < queue[best].due || (queue[i].due == queue[best].due && queue[i].seq < queue[best].seq)))
						best = i;
				action = best < 0 ? null : queue[best].action;
				if (best >= 0)
					queue.RemoveAt(best);
				return best >= 0;
			}
		}

		// An exception from posted work goes to the Android raiser first; unhandled, it ends the run as a crash does.
		static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e) when (Runtime.AndroidEnvironment.RaiseThrowable(e))
			{
			}
		}
	}

	public class PowerManager : Java.Lang.Object
	{
		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

		public class WakeLock : Java.Lang.Object
		{
			int held;
			public bool IsHeld => held > 0;
			public void Acquire() => Interlocked.Increment(ref held);
			public void Release() => Interlocked.Decrement(ref held);
		}
	}

	[Flags]
	public enum WakeLockFlags { Full = 0x1a, AcquireCausesWakeup = 0x10000000, OnAfterRelease = 0x20000000 }

	/// <summary>There is no motor here: vibrating does nothing.</summary>
	public class Vibrator : Java.Lang.Object
	{
		public void Vibrate(long milliseconds) { }
		public void Vibrate(VibrationEffect vibe) { }
	}

	public class VibratorManager : Java.Lang.Object
	{
		public Vibrator DefaultVibrator { get; } = new Vibrator();
	}

	public class VibrationEffect : Java.Lang.Object
	{
		public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect();
	}

	public class UserHandle : Java.Lang.Object { }

	public static class Process
	{
		static readonly UserHandle user = new UserHandle();
		public static UserHandle MyUserHandle() => user;
	}

	public class LocaleList : Java.Lang.Object
	{
		readonly Java.Util.Locale[] locales;
		public LocaleList(params Java.Util.Locale[] list) { locales = list; }
		public Java.Util.Locale Get(int index) => locales[index];
	}
}
