/*
 * Extension methods that await a task and write any exception's message and stack trace to Trace.
 * LogExceptions rethrows the exception, IgnoreException swallows it, and DefaultOnException
 * returns a fallback result instead. IgnoreUnauthorizedException rethrows only a
 * WebExceptionWithStatus whose status is not Unauthorized and swallows everything else. Because
 * the task is awaited, a faulted task surfaces its first inner exception rather than an
 * AggregateException.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;

namespace DorveRex.Core.Utility
{
	public static class TaskExtensions
	{
		public static async Task LogExceptions(this Task task)
		{
			try
			{
				await task;
			}
			catch (Exception e)
			{
				Trace.WriteLine("Exception encountered in a task. Message: " + e.Message + ", Stack: " + e.StackTrace);
				throw;
			}
		}

		public static async Task<TResult> LogExceptions<TResult>(this Task<TResult> task)
		{
			try
			{
				return await task;
			}
			catch (Exception e)
			{
				Trace.WriteLine("Exception encountered in a task. Message: " + e.Message + ", Stack: " + e.StackTrace);
				throw;
			}
		}

		public static async Task IgnoreException(this Task task)
		{
			try
			{
				await task;
			}
			catch (Exception e)
			{
				Trace.WriteLine("Exception ignored in a task. Message: " + e.Message + ", Stack: " + e.StackTrace);
			}
		}

		public static async Task IgnoreUnauthorizedException(this Task task)
		{
			try
			{
				await task;
			}
			catch (Exception e)
			{
				var es = e as WebExceptionWithStatus;
				// Non-web exceptions leave es null and are swallowed along with Unauthorized ones.
				if (es != null && !(es.StatusCode == HttpStatusCode.Unauthorized))
					throw e;
				Trace.WriteLine("Exception ignored in a task. Message: " + e.Message + ", Stack: " + e.StackTrace);
			}
		}

		/// <summary>
		/// Omitting the fallback returns default(TResult), for example null for reference types or
		/// 0 for int.
		/// </summary>
		public static async Task<TResult> DefaultOnException<TResult>(this Task<TResult> task, TResult resultOnException = default(TResult))
		{
			try
			{
				return await task;
			}
			catch (Exception e)
			{
				Trace.WriteLine("Exception ignored in a task. Message: " + e.Message + ", Stack: " + e.StackTrace);
				return resultOnException;
			}
		}
	}
}
