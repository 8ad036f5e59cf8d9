/*
 * Async counterparts of LINQ operators over sequences of tasks. They wait for all tasks, for the
 * first to finish, or for the first result that passes a test, and they flatten the results of
 * task-returning selectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BRAMETRO.Threading
{
    public static class EnumerableTaskExtensions
    {
        public static async Task<IEnumerable<TItem>> WhenAll<TItem>(this IEnumerable<Task<TItem>> itemTasks)
        {
            return await Task.WhenAll(itemTasks);
        }

        public static Task WhenAll(this IEnumerable<Task> itemTasks)
        {
            return Task.WhenAll(itemTasks);
        }

        public static async Task<TItem> WhenAny<TItem>(this IEnumerable<Task<TItem>> itemTasks)
        {
            // The outer await yields whichever task finished first; the inner await returns its
            // result or rethrows its failure.
            return await await Task.WhenAny(itemTasks);
        }

        public static async Task<TItem> WhenFirstOrDefault<TItem>(this IEnumerable<Task<TItem>> itemTasks, Func<TItem, bool> predicate)
        {
            // Tasks are awaited in sequence order, not completion order, so a failing task ahead
            // of the match throws here. A lazily built sequence creates each task only when it is
            // reached.
            foreach (var itemTask in itemTasks)
            {
                var item = await itemTask;
                if (predicate(item)) return item;
            }
            // When no result matches, including on an empty sequence, the method yields default,
            // such as null or 0.
            return default;
        }

        public static async Task<TItem> WhenFirst<TItem>(this IEnumerable<Task<TItem>> itemTasks, Func<TItem, bool> predicate)
        {
            foreach (var itemTask in itemTasks)
            {
                var item = await itemTask;
                if (predicate(item)) return item;
            }
            throw new InvalidOperationException("The source sequence is empty");
        }

        public static async Task<IEnumerable<TResult>> WhenSelectMany<TSource, TResult>(this IEnumerable<TSource> items, Func<TSource, Task<IEnumerable<TResult>>> selector)
        {
            // Every selector task is started before any is awaited, and the results are flattened
            // in source order.
            return (await items.Select(selector).WhenAll()).SelectMany(r => r);
        }

        public static async Task<IEnumerable<TResult>> WhenSelectMany<TSource, TResult>(this IEnumerable<TSource> items, Func<TSource, int, Task<IEnumerable<TResult>>> selector)
        {
            return (await items.Select(selector).WhenAll()).SelectMany(r => r);
        }
    }
}
