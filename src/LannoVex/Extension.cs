/*
 * Adds a FindIndex extension that counts the items that come before the first predicate match.
 */
using System;
using System.Collections.Generic;

namespace LannoVex
{
    public static class Extension
    {
        /// <summary>
        /// With no match it returns the item count, so three items give 3.
        /// </summary>
        public static int FindIndex<T>(this IEnumerable<T> items, Predicate<T> predicate)
        {
            var count = 0;

            foreach (var item in items)
            {
                if (predicate(item))
                    break;

                count++;
            }

            return count;
        }
    }
}
