using System;
using System.Linq;
using System.Threading.Tasks;

namespace BRAMETRO.Threading
{
    public static partial class DelegateAsyncExtensions
    {
        /// <summary>
        /// Invokes every handler of a multicast async delegate and waits for all of them.
        /// </summary>
        public static Task InvokeAsync<TFunc>(TFunc action, Func<TFunc, Task> invoke) where TFunc : Delegate
        {
            if (action == null) return Task.CompletedTask;
            return action.ToEnumerable().Select(invoke).WhenAll();
        }
    }
}
