// Stand-in for the Android host (Mono.Android Java.Lang, Java.Interop, Java.Util, Java.IO): plain
// .NET objects in place of Java peers.
using System;

namespace Java.Lang
{
	public class Object : IDisposable, Android.Runtime.IJavaObject
	{
		/// <summary>
		/// Each object takes the next number from a process-wide counter, starting at 1, so handles
		/// are distinct and non-zero but refer to nothing. On Android the handle is a JNI reference
		/// to the Java peer.
		/// </summary>
		public IntPtr Handle { get; } = new IntPtr(System.Threading.Interlocked.Increment(ref lastHandle));
		public static implicit operator Object(string value) => value == null ? null : new String(value);
		static long lastHandle;
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		protected virtual void Dispose(bool disposing) { }
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
		public Throwable(string message, System.Exception inner) : base(message, inner) { }
		/// <summary>A .NET exception as a throwable: itself when it is one, else wrapped.</summary>
		public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message, e);
	}
	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}
	public class RuntimeException : Exception
	{
		public RuntimeException() { }
		public RuntimeException(string message) : base(message) { }
	}
	public class SecurityException : RuntimeException { public SecurityException(string message) : base(message) { } }
	public class NullPointerException : RuntimeException { }
	public class IndexOutOfBoundsException : RuntimeException { }

	public class Thread : Object
	{
		public interface IUncaughtExceptionHandler
		{
			void UncaughtException(Thread t, Throwable e);
		}
		public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }

		[ThreadStatic] static Thread current;
		public static Thread CurrentThread() => current ??= new Thread();
	}

	public sealed class String : Object
	{
		readonly string value;
		public String(string value) { this.value = value; }
		public String(byte[] data) { value = System.Text.Encoding.UTF8.GetString(data); }
		public byte[] GetBytes() => System.Text.Encoding.UTF8.GetBytes(value);
		public override string ToString() => value;
	}

	public static class Math
	{
		public static double Abs(double a) => System.Math.Abs(a);
		public static int Abs(int a) => System.Math.Abs(a);
	}

	/// <summary>Class.ForName finds no Java class here, as on a device that lacks it.</summary>
	public sealed class Class : Object
	{
		public static Class ForName(string name) => throw new ClassNotFoundException(name);
		public static Class FromType(Type type) => new Class();
		public Reflect.Method GetMethod(string name, params Class[] parameterTypes) => throw new NoSuchMethodException(name);
	}
	public class ClassNotFoundException : Exception { public ClassNotFoundException(string name) : base(name) { } }
	public class NoSuchMethodException : Exception { public NoSuchMethodException(string name) : base(name) { } }
}

namespace Java.Lang.Reflect
{
	public sealed class Method : Java.Lang.Object
	{
		public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args) => throw new Java.Lang.RuntimeException("no Java methods here");
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; }
	}
	public enum JniManagedPeerStates { None = 0, Activatable = 1, Replaceable = 2 }
	public struct JniObjectReference { }
}

namespace Java.Util
{
	public abstract class TimerTask : Java.Lang.Object
	{
		public abstract void Run();
	}

	/// <summary>Nothing is scheduled on it here, so Cancel has nothing to stop.</summary>
	public class Timer : Java.Lang.Object
	{
		public void Cancel() { }
	}

	public class Locale : Java.Lang.Object
	{
		readonly string language, country;
		public Locale(string language, string country) { this.language = language; this.country = country; }
		public string Language => language;
		public string Country => country;
		public static Locale Default { get; set; } = FromCulture(System.Globalization.CultureInfo.CurrentUICulture);
		internal static Locale FromCulture(System.Globalization.CultureInfo culture)
		{
			// A culture with no name becomes en_GB. Otherwise only the first and last parts are
			// kept, so sr-Latn-RS gives language sr and country RS, and the script that a Java
			// Locale would keep is dropped.
			var parts = (string.IsNullOrEmpty(culture.Name) ? "en-GB" : culture.Name).Split('-');
			return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
		}
		public override string ToString() => string.IsNullOrEmpty(country) ? language : language + "_" + country;
	}

	public enum CalendarField { Year = 1 }

	public class Calendar : Java.Lang.Object
	{
		DateTime time = DateTime.Now;
		public static Calendar Instance => new Calendar();
		public void Add(CalendarField field, int amount) { if (field == CalendarField.Year) time = time.AddYears(amount); }
		public Date Time => new Date(time);
	}

	public class Date : Java.Lang.Object
	{
		public Date(DateTime value) { Value = value; }
		public DateTime Value { get; }
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
		public string AbsolutePath { get; }
	}
	public class IOException : Java.Lang.Exception
	{
		public IOException(string message) : base(message) { }
	}
}
