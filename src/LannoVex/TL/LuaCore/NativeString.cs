using System;
using System.Globalization;
using System.Text;
using Brararia.AppTranslation;
using LannoVex.Helper;

namespace LannoVex.TL.LuaCore
{
    /// <summary>
    /// STRSUBSTNO and GETTEXT: %1..%10 in the text are replaced by the values.
    /// </summary>
    class NativeString
    {
        public static object StSubStNo(string text, object value1, object value2, object value3, object value4, object value5,
            object value6, object value7, object value8, object value9, object value10)
        {
            return SetFilterHelper.NavSubStringNo(text, value1, value2, value3, value4, value5, value6, value7, value8, value9, value10);
        }

        /// <summary>
        /// GETTEXT(code, ...): the text constant in the session language.
        /// </summary>
        public static object GetText(string constantCode, object value1, object value2, object value3, object value4, object value5,
            object value6, object value7, object value8, object value9, object value10)
        {
            return StSubStNo(constantCode.TranslateTextConstantCode(), value1, value2, value3, value4, value5, value6, value7, value8, value9, value10);
        }
    }

    /// <summary>
    /// FORMAT and the hex/Base64 conversions (text as UTF-8).
    /// </summary>
    class NativeFormat
    {
        /// <summary>
        /// FORMAT(value[, format]): the value as text in the current culture; format is a .NET
        /// format string (e.g. "0.00", "dd.MM.yyyy").
        /// </summary>
        public static string Format(object value, string format)
        {
            if (!string.IsNullOrEmpty(format) && value is IFormattable formattable)
                return formattable.ToString(format, CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
        }

        public static string StringToHex(string text)
        {
            return Convert.ToHexString(Encoding.UTF8.GetBytes(text ?? ""));
        }

        public static string HexToString(string hex)
        {
            return Encoding.UTF8.GetString(Convert.FromHexString(hex ?? ""));
        }

        public static string GetTextFromBase64(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64 ?? ""));
        }

        public static string GetBase64FromText(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));
        }

        public static byte[] GetBytesFromBase64(string base64)
        {
            return Convert.FromBase64String(base64 ?? "");
        }

        public static string GetBase64FromBytes(byte[] bytes)
        {
            return Convert.ToBase64String(bytes ?? new byte[0]);
        }
    }

    class NativeDebug
    {
        /// <summary>
        /// Debug(text, value): writes text and value to the log; returns value.
        /// </summary>
        public static object Debug(string text, object value)
        {
            Debugger.WriteLine(LoggingType.ScriptEngineRunScript, "Script Debug:{0}:{1}", text, value);
            return value;
        }
    }
}
