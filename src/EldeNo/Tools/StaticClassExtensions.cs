/*
 * Holds two static helpers: a pass-through to Regex.Replace, and a hash that identifies a
 * UITable's current row by its primary-key name=value pairs. The hash helper logs and returns -1
 * on any exception.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using LannoVex.UI;

namespace EldeNo.Tools
{
    public static class StaticClassExtensions
    {
        public static string ReplaceWithRegEx(string input, string pattern, string replacement)
        {
            return Regex.Replace(input, pattern, replacement);
        }

        /// <summary>
        /// Hash of the primary-key values of the table's current row; -1 when there is none.
        /// </summary>
        public static int BuildPkHash(UITable table)
        {
            try
            {
                var pkColumns = table?.GetCurrentPkColumns();
                if (pkColumns == null || pkColumns.Count == 0)
                    return -1;

                // The pairs are joined with the U+001F control character, which is unlikely to
                // appear inside column values.
                var hash = string.Join("\u001f", pkColumns.Select(x => x.columnVirtualName + "=" + Convert.ToString(x.Value))).GetHashCode();
                // -1 is reserved for "no key or error", so a genuine hash of -1 is reported as 0.
                return hash == -1 ? 0 : hash;
            }
            catch (Exception ex)
            {
                DebugUtil.Log("StaticClassExtensions->BuildPkHash, exception:" + ex.Message);
                return -1;
            }
        }
    }
}
