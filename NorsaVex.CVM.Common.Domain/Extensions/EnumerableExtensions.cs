/*
 * Adds a foreach-style extension that runs an action on each item of a sequence, in enumeration
 * order.
 */
namespace NorsaVex.CVM.Common.Domain.Extensions
{
    using System;
    using System.Collections.Generic;

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each item.
        /// </summary>
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }
    }
}
