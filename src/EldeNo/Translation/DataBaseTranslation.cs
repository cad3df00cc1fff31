/*
 * Formats and parses numbers in the session language and looks up admin-maintained translations of
 * page and field captions stored in the database. Number handling builds a culture from the
 * session language id and falls back to en-US when that fails. Caption translation builds a lookup
 * key from the record's table-specific fields and the caption number taken from the column's real
 * name, then reads the "ACF Multilanguage" table for the session language code. The public
 * TranslateField overloads supply fallbacks when no translation row is found.
 */
using System;
using System.Globalization;
using LannoVex.BL;
using LannoVex.SQLite;
using LannoVex.UI;
using EldeNo.Model;

namespace EldeNo.Translation
{
    //localized SQLite DB Fields that brararia admins will translate from within the DB
    public class DataBaseTranslation
    {
        /// <summary>
        /// Column name that maps to the fixed caption number 50000 instead of one derived from a
        /// real column.
        /// </summary>
        public const string BRARARIA_PAGE_ELEMENT_FIELD_CAPTION_HACK = "APEF Field Caption";

        public static NumberFormatInfo GetCurrentNumberFormatInfo()
        {
            try
            {
                return new CultureInfo(Session.GetInstance().langID).NumberFormat;
            }
            catch
            {
                //en-US
                return new CultureInfo(1033).NumberFormat;
            }
        }

        /// <summary>
        /// For example 1234.5 with 2 digits gives "1,234.50" under en-US.
        /// </summary>
        public static string FormatNumber(double value, int digits)
        {
            return value.ToString("N" + digits, GetCurrentNumberFormatInfo());
        }

        /// <summary>
        /// Strips ':' and ';', and treats null, empty, a lone sign or separator, or a sign plus
        /// separator as 0. Any other text Double.Parse cannot read throws.
        /// </summary>
        public static double ParseNumber(string value)
        {
            if (value == null) return 0;

            value = value.Replace(":", "").Replace(";", "");
            if (string.IsNullOrEmpty(value) || value == "-" || value == "+" || value == "." || value == ","
                || value == "+." || value == "+," || value == "-." || value == "-,")
            {
                return 0;
            }

            var numberFormat = GetCurrentNumberFormatInfo();
            return Double.Parse(value, numberFormat);
        }

        /// <summary>
        /// Falls back to the record's raw column value only when no translation row exists; an
        /// unsupported table yields an empty string, which is returned as is.
        /// </summary>
        public static string TranslateField(UITable fieldRecord, string columnToTranslate)
        {
            return TranslateFieldWithoutFallback(fieldRecord, columnToTranslate) 
                   ?? fieldRecord.GETVALUE(columnToTranslate).ToString();
        }
        
        /// <summary>
        /// Without a translation, returns the fallback column's caption, an empty string when the
        /// fallback column name is empty, or the column name itself when the caption is null.
        /// </summary>
        public static string TranslateField(UITable fieldRecord, string columnToTranslate,
            UITable fallbackRecord, string fallbackColumnNameToTranslate)
        {
            var translatedValue = TranslateFieldWithoutFallback(fieldRecord, columnToTranslate);
            if (translatedValue != null) return translatedValue;
            
            var fallbackValue =
                fallbackColumnNameToTranslate == string.Empty ? string.Empty
                : fallbackRecord.GETCOLUMNCAPTION(fallbackColumnNameToTranslate);

            return fallbackValue ?? fallbackColumnNameToTranslate;
        }

        // Returns null if no translation could be found
        private static string TranslateFieldWithoutFallback(UITable rec, string columnToTranslate)
        {
            // The real table number is part of the translation key together with the values
            // collected below.
            int tableNo = rec.GetRealTableNo();

            string brarariaPageCode = "";
            string code = "";
            int lineNo = 0;
            int entryNo = 0;
            string fieldName = "";

            string tablename = rec.GetTableName();
            // Each supported table fills a different subset of the key parts; parts it does not
            // use keep their "" or 0 defaults.
            switch (tablename)
            {
                case "ACF Brararia Page":
                    brarariaPageCode = rec.GETVALUE_STRING("Code");
                    break;
                case "ACF Brararia Page Element":
                    brarariaPageCode = rec.GETVALUE_STRING("Brararia Page Code");
                    lineNo = rec.GETVALUE_INT("Line No.");
                    break;
                case "ACF Brararia Page Element Tab":
                    brarariaPageCode = rec.GETVALUE_STRING("Brararia Page Code");
                    lineNo = rec.GETVALUE_INT("Brararia Page Element Line No.");
                    code = rec.GETVALUE_STRING("Code");
                    break;
                case "ACF Brararia Page Element Field":
                    brarariaPageCode = rec.GETVALUE_STRING("Brararia Page Code");
                    lineNo = rec.GETVALUE_INT("Brararia Page Element Line No.");
                    code = rec.GETVALUE_STRING("Code");
                    fieldName = rec.GETVALUE_STRING("Field Name");
                    break;
                case "ACF Brararia Page Element Menu":
                    brarariaPageCode = rec.GETVALUE_STRING("Brararia Page Code");
                    lineNo = rec.GETVALUE_INT("Brararia Page Element Line No.");
                    entryNo = rec.GETVALUE_INT("Entry No.");
                    break;
                case "ACF Virtual Field":
                    brarariaPageCode = rec.GETVALUE_STRING("Virtual Table Code");
                    code = rec.GETVALUE_STRING("Code");
                    break;
                default:
                    return string.Empty;
            }


            string captionNo;
            if (columnToTranslate.Equals(BRARARIA_PAGE_ELEMENT_FIELD_CAPTION_HACK))
            {
                captionNo = "50000";
            }
            else
            {
                // The caption number is the real column name without its first character, for
                // example "F12" gives 12; a non-numeric rest makes Convert.ToInt32 throw.
                string columnName = rec.GetRealColumnName(columnToTranslate);
                captionNo = columnName.Substring(1, columnName.Length - 1);
            }

            int captionNoInt = Convert.ToInt32(captionNo);

            string langCode = Session.GetInstance().langCode;

            using (var rsMultiLang = new UITable("ACF Multilanguage"))
            {
                if (rsMultiLang.GET(tableNo, brarariaPageCode, lineNo, code, entryNo, fieldName, captionNoInt, langCode, null, null, null, null, null, null, null, null, null,null, null, null))
                {
                    // The variable for the table name is reused to carry the translated value out
                    // of the using block.
                    tablename = rsMultiLang.GETVALUE("Value").ToString();
                }
                else
                {
                    return null;
                }
            }

            return tablename;
        }

        /// <summary>
        /// Returns the description of the first menu record whose description is not empty, or
        /// "Menu" when there is none.
        /// </summary>
        public static string GetMainMenuTitle()
        {
            using (var rec = new UITable("ACF Menu"))
            {
                rec.SETFILTER("Description", "<>''");
                if (rec.FINDFIRST())
                {
                    return rec.GETVALUE_STRING("Description");
                }
            }

            return "Menu";
        }
    }
}
