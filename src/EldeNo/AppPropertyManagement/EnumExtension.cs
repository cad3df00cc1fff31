/*
 * Extension helpers: one renders a PropertyName member's name with each underscore turned into a
 * dot, the other decodes a whole byte array as UTF-8 and returns null for null.
 */
using System;
using System.Text;

namespace EldeNo.AppPropertyManagement
{
    static class EnumExtension
    {
        public static string GetDotSeparatedName(this AppPropertyManager.PropertyName en)
        {
            return en.ToString().Replace("_", ".");
        }

        public static string GetStringFromBytes(this byte[] val)
        {
            if (val != null)
                return Encoding.UTF8.GetString(val, 0, val.Length);
            else
                return null;
        }
    }
}
