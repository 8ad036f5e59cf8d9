/*
 * Helpers for multicast delegates. One splits a delegate into its individual handlers. The
 * InvokeAsync overloads for one to three arguments forward to a generic InvokeAsync, passing a
 * lambda that calls a delegate of that type with the captured arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BRAMETRO.Threading
{
    public static partial class DelegateAsyncExtensions
    {
        public static IEnumerable<TFunc> ToEnumerable<TFunc>(this TFunc action) where TFunc : Delegate
        {
            // Handlers come back in the order they were combined; a single-target delegate gives
            // one item.
            return action.GetInvocationList().Cast<TFunc>();
        }

        public static Task InvokeAsync<T1>(this Func<T1, Task> action, T1 a1)
        {
            return InvokeAsync<Func<T1, Task>>(action, a => a(a1));
        }

        public static Task InvokeAsync<T1, T2>(this Func<T1, T2, Task> action, T1 a1, T2 a2)
        {
            return InvokeAsync<Func<T1, T2, Task>>(action, a => a(a1, a2));
        }

        public static Task InvokeAsync<T1, T2, T3>(this Func<T1, T2, T3, Task> action, T1 a1, T2 a2, T3 a3)
        {
            return InvokeAsync<Func<T1, T2, T3, Task>>(action, a => a(a1, a2, a3));
        }
    }
}
