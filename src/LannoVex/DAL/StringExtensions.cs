/*
 * String helpers that check one string against several substrings; one reports whether any of them
 * occurs, the other counts how many occur.
 */
using System.Linq;

namespace LannoVex.DAL
{
    public static class StringExtensions
    {
        public static bool ContainsAny(this string str, params string[] values)
        {
            return !string.IsNullOrEmpty(str) && values.Length > 0 && values.Any(str.Contains);
        }

        /// <summary>
        /// For example, "abc" checked against "a", "b" and "x" returns 2; a null or empty string,
        /// or no values, returns 0.
        /// </summary>
        public static int ContainsAnyWithPriority(this string str, params string[] values)
        {
            if (!string.IsNullOrEmpty(str) && values.Length > 0)
                return values.Count(str.Contains);

            return 0;
        }
    }
}
