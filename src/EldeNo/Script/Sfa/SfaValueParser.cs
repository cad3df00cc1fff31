/*
 * Converts script-supplied attribute values into booleans, numbers, font styles and alignments,
 * returning the caller's default when a value is not recognized.
 */
using EldeNo.ComplexDataTypes;
using static EldeNo.Dal.Page.ElementFieldEnums;

namespace EldeNo.Script.Sfa
{
    public static class SfaValueParser
    {
        /// <summary>
        /// Null, whitespace and unknown text give defaultValue, and booleans pass through
        /// unchanged. Other values match case-insensitively, so "Yes" and "1" give true, "0" gives
        /// false and "2" gives the default.
        /// </summary>
        public static bool ParseBoolean(object value, bool defaultValue)
        {
            if (value == null)
                return defaultValue;
            if (value is string && string.IsNullOrWhiteSpace((string)value))
                return defaultValue;

            if (value is bool)
                return (bool)value;

            switch (value.ToString().ToLower())
            {
                case "true":
                case "yes":
                case "1":
                    return true;
                case "false":
                case "no":
                case "0":
                    return false;
                default:
                    return defaultValue;
            }
        }

        public static double ParseFloat(object value, double defaultValue)
        {
            // value must be non-null. Parsing follows the current culture's number format, and any
            // failure returns defaultValue.
            return double.TryParse(value.ToString(), out var result) ? result : defaultValue;
        }

        public static BrarariaFontStyle ParseFontStyle(object value, BrarariaFontStyle defaultValue)
        {
            // Names match case-insensitively, and bold_italic maps to BoldItalic; value must be
            // non-null.
            switch (value.ToString().ToLower())
            {
                case "bold":
                    return BrarariaFontStyle.Bold;
                case "normal":
                    return BrarariaFontStyle.Normal;
                case "italic":
                    return BrarariaFontStyle.Italic;
                case "bold_italic":
                    return BrarariaFontStyle.BoldItalic;
            }

            return defaultValue;
        }

        /// <summary>
        /// The overload is chosen by the type of the default. "center" is valid for both overloads,
        /// while "top" here returns the default. fontAlign must be non-null.
        /// </summary>
        public static HorizontalContentAlignment ParseTextAlign(string fontAlign,
            HorizontalContentAlignment defaultAlign)
        {
            switch (fontAlign.ToLower())
            {
                case "left":
                    return HorizontalContentAlignment.Left;
                case "center":
                    return HorizontalContentAlignment.Center;
                case "right":
                    return HorizontalContentAlignment.Right;
            }

            return defaultAlign;
        }

        /// <summary>
        /// Accepts top, center and bottom in any case; left or right return the default.
        /// </summary>
        public static VerticalContentAlignment ParseTextAlign(string fontAlign, VerticalContentAlignment defaultAlign)
        {
            switch (fontAlign.ToLower())
            {
                case "top":
                    return VerticalContentAlignment.Top;
                case "center":
                    return VerticalContentAlignment.Center;
                case "bottom":
                    return VerticalContentAlignment.Bottom;
            }

            return defaultAlign;
        }
    }
}
