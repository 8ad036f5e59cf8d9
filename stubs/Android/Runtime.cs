// Stand-in for the Android host (Mono.Android Android.Runtime): the binding attributes, the
// resource designer hooks and the Java exception raiser, for code that runs as plain .NET here.
using System;

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public static class Extensions
	{
		/// <summary>Java peers are .NET objects here, so the cast is a plain one.</summary>
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class => (TResult)(object)instance;
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	/// <summary>Names the app's Resource class; Resources finds resource names through it.</summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
		public string FullName { get; }
		public bool IsApplication { get; set; }
	}

	/// <summary>Resource ids are the designer's own constants here, so there is nothing to update.</summary>
	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
		public Exception Exception { get; }
		public bool Handled { get; set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		/// <summary>Offers an exception that escaped main-thread work to the handlers; true when one handled it.</summary>
		internal static bool RaiseThrowable(Exception exception)
		{
			var args = new RaiseThrowableEventArgs(exception);
			UnhandledExceptionRaiser?.Invoke(null, args);
			return args.Handled;
		}
	}
}
