using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using DorveRex.Core;

namespace DorveRex.Droid
{
	/// <summary>
	/// Keeps the errors of the app in a file in its files folder, with the user actions that led to
	/// them, until they are sent and cleared. As the default Java handler it also stores crashes and
	/// hands them on to the handler it replaced.
	/// </summary>
	public class ErrorHandler : Java.Lang.Thread.IUncaughtExceptionHandler, IErrorReport
	{
		const int KeptActions = 20;

		readonly Java.Lang.Thread.IUncaughtExceptionHandler previousHandler;
		readonly string errorFile;
		readonly Queue<string> actions = new Queue<string>();

		public ErrorHandler(Java.Lang.Thread.IUncaughtExceptionHandler previousHandler, Context context)
		{
			this.previousHandler = previousHandler;
			errorFile = Path.Combine(context.FilesDir.AbsolutePath, "errors.log");
		}

		public void UncaughtException(Java.Lang.Thread t, Java.Lang.Throwable e)
		{
			StoreException(e, "Uncaught exception");
			previousHandler?.UncaughtException(t, e);
		}

		public void UncaughtException(Exception e)
		{
			UncaughtException(Java.Lang.Thread.CurrentThread(), Java.Lang.Throwable.FromException(e));
		}

		/// <summary>
		/// A copy of the stored errors, or null when there are none.
		/// </summary>
		public Stream GetLastErrors()
		{
			lock (actions)
			{
				return File.Exists(errorFile) ? new MemoryStream(File.ReadAllBytes(errorFile)) : null;
			}
		}

		public void ClearErrors()
		{
			lock (actions)
			{
				File.Delete(errorFile);
			}
		}

		public void StoreException(Exception ex, string message)
		{
			lock (actions)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(errorFile));
				File.AppendAllText(errorFile, $"{DateTime.UtcNow:O} {message}{Environment.NewLine}{ex}{Environment.NewLine}Last actions:{Environment.NewLine}{string.Join(Environment.NewLine, actions)}{Environment.NewLine}{Environment.NewLine}");
			}
		}

		public void LogAction(string action)
		{
			lock (actions)
			{
				actions.Enqueue($"{DateTime.UtcNow:O} {action}");
				if (actions.Count > KeptActions)
				{
					actions.Dequeue();
				}
			}
		}
	}
}
