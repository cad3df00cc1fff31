/*
 * Gathers the app's translation entry points behind one instance. Init stores a callback for
 * switching the primary app language, then hands LocalXmlTranslationHelper a loader for the
 * embedded translations XML together with a culture. ChangeLanguage repeats that hand-off with a
 * new culture. The reset and session-language calls, the database field and text-constant
 * translations and the main menu title are each passed straight to static helpers, so all
 * instances reach the same shared state. GetLangName stands alone: a fixed table that turns an
 * integer language code into a culture name and falls back to en-US.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Brararia.AppTranslation;
using LannoVex.UI;
using EldeNo.Tools;
using EldeNo.Translation;

namespace EldeNo
{
	/// <summary>
	/// Holds no translation data itself; its only own state is the callback field, and everything
	/// else is forwarded to static helpers.
	/// </summary>
	public class TranslationHelper
	{
        /// <summary>
        /// Assigned only by Init, so it stays null until then, and ChangePrimaryAppLanguage
        /// tolerates that.
        /// </summary>
        Action<string> _setPrimaryAppLanguageDelegateAction;

        /// <summary>
        /// The callback is stored before the translation file is loaded, and the culture decides
        /// which language LocalXmlTranslationHelper starts from. Calling Init again replaces the
        /// callback and runs the same loading path as ChangeLanguage.
        /// </summary>
        public void Init(Action<string> setPrimaryAppLanguageDelegateAction, CultureInfo cultureInfo)
        {
            _setPrimaryAppLanguageDelegateAction = setPrimaryAppLanguageDelegateAction;
            LoadLocalTranslationFileAndSetLanguageCache(cultureInfo);
        }

        public void ChangePrimaryAppLanguage(string newLanguage)
        {
            // The null-conditional call makes a change before Init, or after Init with a null
            // callback, a silent no-op instead of a NullReferenceException. This only reports the
            // new language to the callback and does not reload translations.
            _setPrimaryAppLanguageDelegateAction?.Invoke(newLanguage);
        }

        /// <summary>
        /// Read from LocalXmlTranslationHelper on every access, so it reflects what that helper
        /// currently holds rather than a value captured at Init.
        /// </summary>
        public string GetInitialLanguage => LocalXmlTranslationHelper.GetInitialLanguage;

        /// <summary>
        /// Forwards to a static member of LocalXmlTranslationHelper, so the effect is shared by
        /// every TranslationHelper instance, not kept per object.
        /// </summary>
        public void ResetToInitLanguage()
        {
            LocalXmlTranslationHelper.ResetToInitLanguage();
        }
        /// <summary>
        /// Like ResetToInitLanguage, this acts on static helper state shared by all instances.
        /// </summary>
        public void UseSessionLanguage()
        {
            LocalXmlTranslationHelper.UseSessionLanguage();
        }

        /// <summary>
        /// Runs the same loading path as Init with the new culture but leaves the stored callback
        /// untouched and never invokes it. A caller that needs both effects must also call
        /// ChangePrimaryAppLanguage.
        /// </summary>
        public void ChangeLanguage(CultureInfo cultureInfo)
        {
            LoadLocalTranslationFileAndSetLanguageCache(cultureInfo);
        }
        /// <summary>
        /// Returns the embedded translations document, or logs and returns null when it can't be
        /// found or parsed, so whatever uses this loader must cope with null.
        /// </summary>
        XDocument LoadTranslationsXDocument()
        {
            try
            {
                // Single throws unless exactly one manifest resource name ends with
                // Translations.xml, so none or two such resources both land in the catch below.
                // GetType() gives the runtime type, so a subclass declared in another assembly
                // searches that assembly's resources instead of this one's.
                var resourceName = GetType().Assembly.GetManifestResourceNames().Single(str => str.EndsWith("Translations.xml"));

                // If the name matched but no stream comes back, XDocument.Load receives null and
                // throws. That exception is caught, as is one from malformed XML.
                return XDocument.Load(GetType().Assembly.GetManifestResourceStream(resourceName));
            }
            catch (Exception e)
            {
                // Every failure, whether lookup, stream or parse, ends in this single log line
                // with message and stack, after which execution falls through to return null.
                DebugUtil.LogError("TranslationHelper->LoadTranslationsXDocument, exception:" + e.Message + ", stack:" + e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// The loader is passed as a method group, not as its result, so the embedded XML is read
        /// only if and when LocalXmlTranslationHelper.Init invokes it.
        /// </summary>
        void LoadLocalTranslationFileAndSetLanguageCache(CultureInfo cultureInfo)
        {
            LocalXmlTranslationHelper.Init(LoadTranslationsXDocument, cultureInfo);
        }

        //DB translation
        public string TranslateDbField(UITable fieldRecord, string columnToTranslate, UITable fallbackRecord, string fallbackColumnNameToTranslate)
        {
            // Hands the record and column, plus a second record and column pair, to
            // DataBaseTranslation.TranslateField; how and when that second pair is used is decided
            // there.
            return DataBaseTranslation.TranslateField(fieldRecord, columnToTranslate, fallbackRecord, fallbackColumnNameToTranslate);
        }

        public string TranslateDbField(UITable fieldRecord, string columnToTranslate)
        {
            // The same forward without a fallback pair.
            return DataBaseTranslation.TranslateField(fieldRecord, columnToTranslate);
        }

        //DB constants
        public string TranslateDbTextConstantCode(string constantCode)
        {
            // Resolves the code through DataBaseTextConstant and returns its result unchanged.
            return DataBaseTextConstant.TranslateTextConstantCode(constantCode);
        }

        public string GetMainMenuTitle()
        {
            // Pure forward; this class adds nothing to the title.
            return DataBaseTranslation.GetMainMenuTitle();
        }

        /// <summary>
        /// Maps an integer language code to a culture name through a fixed switch. C# rejects
        /// duplicate case labels, so each code appears once. The cases are sorted alphabetically by
        /// the returned name, which has no effect on lookup.
        /// </summary>
        public string GetLangName(int langCode)
        {
            // In many entries the code splits as n·1024 plus a language part that is itself a
            // listed code. For example, 1033 = 1·1024 + 9 and 2057 = 2·1024 + 9 both sit under en,
            // whose own code is 9, and 3079 = 3·1024 + 7 gives de-AT under de (7). Later entries
            // show the language part alone does not pick out one name, so a lookup must use the
            // whole code.
            switch (langCode)
            {
                // 127 is the only listed code that yields an empty string rather than a tag, and
                // that differs from the default, so callers can get an empty result as well as the
                // en-US fallback.
                case 127:
                    return "";
                case 54:
                    return "af";
                case 1078:
                    return "af-ZA";
                case 94:
                    return "am";
                case 1118:
                    return "am-ET";
                case 1:
                    return "ar";
                // The ar entries step by 1024 over the language part 1: ar-SA 1025, ar-IQ 2049,
                // ar-EG 3073, up to ar-QA 16385 = 16·1024 + 1.
                case 14337:
                    return "ar-AE";
                case 15361:
                    return "ar-BH";
                case 5121:
                    return "ar-DZ";
                case 3073:
                    return "ar-EG";
                case 2049:
                    return "ar-IQ";
                case 11265:
                    return "ar-JO";
                case 13313:
                    return "ar-KW";
                case 12289:
                    return "ar-LB";
                case 4097:
                    return "ar-LY";
                case 6145:
                    return "ar-MA";
                case 8193:
                    return "ar-OM";
                case 16385:
                    return "ar-QA";
                case 1025:
                    return "ar-SA";
                case 10241:
                    return "ar-SY";
                case 7169:
                    return "ar-TN";
                case 9217:
                    return "ar-YE";
                case 122:
                    return "arn";
                case 1146:
                    return "arn-CL";
                case 77:
                    return "as";
                case 1101:
                    return "as-IN";
                case 44:
                    return "az";
                // Script variants use large multipliers: az-Cyrl 29740 = 29·1024 + 44 and az-Latn
                // 30764 = 30·1024 + 44, both on az's 44. The country-level forms use small ones:
                // az-Cyrl-AZ 2092 = 2·1024 + 44 and az-Latn-AZ 1068 = 1·1024 + 44.
                case 29740:
                    return "az-Cyrl";
                case 2092:
                    return "az-Cyrl-AZ";
                case 30764:
                    return "az-Latn";
                case 1068:
                    return "az-Latn-AZ";
                case 109:
                    return "ba";
                case 1133:
                    return "ba-RU";
                case 35:
                    return "be";
                case 1059:
                    return "be-BY";
                case 2:
                    return "bg";
                case 1026:
                    return "bg-BG";
                case 69:
                    return "bn";
                case 2117:
                    return "bn-BD";
                case 1093:
                    return "bn-IN";
                case 81:
                    return "bo";
                case 1105:
                    return "bo-CN";
                case 126:
                    return "br";
                case 1150:
                    return "br-FR";
                // bs takes 30746 = 30·1024 + 26, the same language part as hr (26) further down,
                // and sr (31770 = 31·1024 + 26) shares it too. So hr, bs and sr can't be told
                // apart by the low part alone.
                case 30746:
                    return "bs";
                case 25626:
                    return "bs-Cyrl";
                case 8218:
                    return "bs-Cyrl-BA";
                case 26650:
                    return "bs-Latn";
                case 5146:
                    return "bs-Latn-BA";
                case 3:
                    return "ca";
                case 1027:
                    return "ca-ES";
                // ca-ES-valencia has three subtags but still fits the split: 2051 = 2·1024 + 3,
                // with ca at 3.
                case 2051:
                    return "ca-ES-valencia";
                case 92:
                    return "chr";
                case 31836:
                    return "chr-Cher";
                case 1116:
                    return "chr-Cher-US";
                case 131:
                    return "co";
                case 1155:
                    return "co-FR";
                case 5:
                    return "cs";
                case 1029:
                    return "cs-CZ";
                case 82:
                    return "cy";
                case 1106:
                    return "cy-GB";
                case 6:
                    return "da";
                case 1030:
                    return "da-DK";
                case 7:
                    return "de";
                case 3079:
                    return "de-AT";
                case 2055:
                    return "de-CH";
                case 1031:
                    return "de-DE";
                case 5127:
                    return "de-LI";
                case 4103:
                    return "de-LU";
                // dsb 31790 = 31·1024 + 46 shares its language part with hsb (46), as does dsb-DE
                // at 2094 = 2·1024 + 46.
                case 31790:
                    return "dsb";
                case 2094:
                    return "dsb-DE";
                case 101:
                    return "dv";
                case 1125:
                    return "dv-MV";
                case 8:
                    return "el";
                case 1032:
                    return "el-GR";
                case 9:
                    return "en";
                // en-029 and es-419 (22538 = 22·1024 + 10) carry a numeric region subtag instead
                // of a two-letter one, while 9225 = 9·1024 + 9 keeps en's language part.
                case 9225:
                    return "en-029";
                case 3081:
                    return "en-AU";
                case 10249:
                    return "en-BZ";
                case 4105:
                    return "en-CA";
                case 2057:
                    return "en-GB";
                case 15369:
                    return "en-HK";
                case 6153:
                    return "en-IE";
                case 16393:
                    return "en-IN";
                case 8201:
                    return "en-JM";
                case 17417:
                    return "en-MY";
                case 5129:
                    return "en-NZ";
                case 13321:
                    return "en-PH";
                case 18441:
                    return "en-SG";
                case 11273:
                    return "en-TT";
                case 1033:
                    return "en-US";
                case 7177:
                    return "en-ZA";
                case 12297:
                    return "en-ZW";
                case 10:
                    return "es";
                case 22538:
                    return "es-419";
                case 11274:
                    return "es-AR";
                case 16394:
                    return "es-BO";
                case 13322:
                    return "es-CL";
                case 9226:
                    return "es-CO";
                case 5130:
                    return "es-CR";
                case 7178:
                    return "es-DO";
                case 12298:
                    return "es-EC";
                case 3082:
                    return "es-ES";
                case 4106:
                    return "es-GT";
                case 18442:
                    return "es-HN";
                case 2058:
                    return "es-MX";
                case 19466:
                    return "es-NI";
                case 6154:
                    return "es-PA";
                case 10250:
                    return "es-PE";
                case 20490:
                    return "es-PR";
                case 15370:
                    return "es-PY";
                case 17418:
                    return "es-SV";
                case 21514:
                    return "es-US";
                case 14346:
                    return "es-UY";
                case 8202:
                    return "es-VE";
                case 37:
                    return "et";
                case 1061:
                    return "et-EE";
                case 45:
                    return "eu";
                case 1069:
                    return "eu-ES";
                case 41:
                    return "fa";
                case 1065:
                    return "fa-IR";
                case 103:
                    return "ff";
                case 31847:
                    return "ff-Latn";
                case 2151:
                    return "ff-Latn-SN";
                case 11:
                    return "fi";
                case 1035:
                    return "fi-FI";
                case 100:
                    return "fil";
                case 1124:
                    return "fil-PH";
                case 56:
                    return "fo";
                case 1080:
                    return "fo-FO";
                case 12:
                    return "fr";
                case 2060:
                    return "fr-BE";
                case 3084:
                    return "fr-CA";
                case 9228:
                    return "fr-CD";
                case 4108:
                    return "fr-CH";
                case 12300:
                    return "fr-CI";
                case 11276:
                    return "fr-CM";
                case 1036:
                    return "fr-FR";
                case 15372:
                    return "fr-HT";
                case 5132:
                    return "fr-LU";
                case 14348:
                    return "fr-MA";
                case 6156:
                    return "fr-MC";
                case 13324:
                    return "fr-ML";
                case 8204:
                    return "fr-RE";
                case 10252:
                    return "fr-SN";
                case 98:
                    return "fy";
                case 1122:
                    return "fy-NL";
                case 60:
                    return "ga";
                case 2108:
                    return "ga-IE";
                // Neutral codes are not all below 127: gd is 145, and co (131), gsw (132), prs
                // (140) and ku (146) also sit above it, so 127 marks no boundary between
                // languages.
                case 145:
                    return "gd";
                case 1169:
                    return "gd-GB";
                case 86:
                    return "gl";
                case 1110:
                    return "gl-ES";
                case 116:
                    return "gn";
                case 1140:
                    return "gn-PY";
                case 132:
                    return "gsw";
                case 1156:
                    return "gsw-FR";
                case 71:
                    return "gu";
                case 1095:
                    return "gu-IN";
                case 104:
                    return "ha";
                case 31848:
                    return "ha-Latn";
                case 1128:
                    return "ha-Latn-NG";
                case 117:
                    return "haw";
                case 1141:
                    return "haw-US";
                case 13:
                    return "he";
                case 1037:
                    return "he-IL";
                case 57:
                    return "hi";
                case 1081:
                    return "hi-IN";
                case 26:
                    return "hr";
                case 4122:
                    return "hr-BA";
                case 1050:
                    return "hr-HR";
                case 46:
                    return "hsb";
                case 1070:
                    return "hsb-DE";
                case 14:
                    return "hu";
                case 1038:
                    return "hu-HU";
                case 43:
                    return "hy";
                case 1067:
                    return "hy-AM";
                case 33:
                    return "id";
                case 1057:
                    return "id-ID";
                case 112:
                    return "ig";
                case 1136:
                    return "ig-NG";
                case 120:
                    return "ii";
                case 1144:
                    return "ii-CN";
                case 15:
                    return "is";
                case 1039:
                    return "is-IS";
                case 16:
                    return "it";
                case 2064:
                    return "it-CH";
                case 1040:
                    return "it-IT";
                case 93:
                    return "iu";
                case 30813:
                    return "iu-Cans";
                case 1117:
                    return "iu-Cans-CA";
                case 31837:
                    return "iu-Latn";
                case 2141:
                    return "iu-Latn-CA";
                case 17:
                    return "ja";
                case 1041:
                    return "ja-JP";
                case 55:
                    return "ka";
                case 1079:
                    return "ka-GE";
                case 63:
                    return "kk";
                case 1087:
                    return "kk-KZ";
                case 111:
                    return "kl";
                case 1135:
                    return "kl-GL";
                case 83:
                    return "km";
                case 1107:
                    return "km-KH";
                case 75:
                    return "kn";
                case 1099:
                    return "kn-IN";
                case 18:
                    return "ko";
                case 1042:
                    return "ko-KR";
                case 87:
                    return "kok";
                case 1111:
                    return "kok-IN";
                // ku-Arab 31890 = 31·1024 + 146 and ku-Arab-IQ 1170 = 1·1024 + 146 show that the
                // language part itself can exceed 127.
                case 146:
                    return "ku";
                case 31890:
                    return "ku-Arab";
                case 1170:
                    return "ku-Arab-IQ";
                case 64:
                    return "ky";
                case 1088:
                    return "ky-KG";
                case 110:
                    return "lb";
                case 1134:
                    return "lb-LU";
                case 84:
                    return "lo";
                case 1108:
                    return "lo-LA";
                case 39:
                    return "lt";
                case 1063:
                    return "lt-LT";
                case 38:
                    return "lv";
                case 1062:
                    return "lv-LV";
                case 129:
                    return "mi";
                case 1153:
                    return "mi-NZ";
                case 47:
                    return "mk";
                case 1071:
                    return "mk-MK";
                case 76:
                    return "ml";
                case 1100:
                    return "ml-IN";
                // The mn forms are mixed. mn-MN (1104 = 1·1024 + 80) has no script subtag, while
                // mn-Cyrl (30800 = 30·1024 + 80) and mn-Mong (31824 = 31·1024 + 80) do. mn-Mong
                // also has two country forms, 2128 and 3152, that is 2 and 3 times 1024 plus 80.
                case 80:
                    return "mn";
                case 30800:
                    return "mn-Cyrl";
                case 1104:
                    return "mn-MN";
                case 31824:
                    return "mn-Mong";
                case 2128:
                    return "mn-Mong-CN";
                case 3152:
                    return "mn-Mong-MN";
                case 124:
                    return "moh";
                case 1148:
                    return "moh-CA";
                case 78:
                    return "mr";
                case 1102:
                    return "mr-IN";
                case 62:
                    return "ms";
                case 2110:
                    return "ms-BN";
                case 1086:
                    return "ms-MY";
                case 58:
                    return "mt";
                case 1082:
                    return "mt-MT";
                case 85:
                    return "my";
                case 1109:
                    return "my-MM";
                // nb (31764 = 31·1024 + 20), nn (30740 = 30·1024 + 20) and no (20) are three
                // neutral names on one language part. nb-NO is 1044 and nn-NO is 2068, again
                // 1·1024 and 2·1024 plus 20.
                case 31764:
                    return "nb";
                case 1044:
                    return "nb-NO";
                case 97:
                    return "ne";
                case 2145:
                    return "ne-IN";
                case 1121:
                    return "ne-NP";
                case 19:
                    return "nl";
                case 2067:
                    return "nl-BE";
                case 1043:
                    return "nl-NL";
                case 30740:
                    return "nn";
                case 2068:
                    return "nn-NO";
                case 20:
                    return "no";
                case 108:
                    return "nso";
                case 1132:
                    return "nso-ZA";
                case 130:
                    return "oc";
                case 1154:
                    return "oc-FR";
                case 114:
                    return "om";
                case 1138:
                    return "om-ET";
                case 72:
                    return "or";
                case 1096:
                    return "or-IN";
                case 70:
                    return "pa";
                case 31814:
                    return "pa-Arab";
                case 2118:
                    return "pa-Arab-PK";
                case 1094:
                    return "pa-IN";
                case 21:
                    return "pl";
                case 1045:
                    return "pl-PL";
                case 140:
                    return "prs";
                case 1164:
                    return "prs-AF";
                case 99:
                    return "ps";
                case 1123:
                    return "ps-AF";
                case 22:
                    return "pt";
                case 1046:
                    return "pt-BR";
                case 2070:
                    return "pt-PT";
                case 134:
                    return "qut";
                case 1158:
                    return "qut-GT";
                case 107:
                    return "quz";
                case 1131:
                    return "quz-BO";
                // quz-BO, quz-EC and quz-PE are 1131, 2155 and 3179, that is 1, 2 and 3 times 1024
                // plus quz's 107.
                case 2155:
                    return "quz-EC";
                case 3179:
                    return "quz-PE";
                case 23:
                    return "rm";
                case 1047:
                    return "rm-CH";
                case 24:
                    return "ro";
                case 2072:
                    return "ro-MD";
                case 1048:
                    return "ro-RO";
                case 25:
                    return "ru";
                case 1049:
                    return "ru-RU";
                case 135:
                    return "rw";
                case 1159:
                    return "rw-RW";
                case 79:
                    return "sa";
                case 1103:
                    return "sa-IN";
                case 133:
                    return "sah";
                case 1157:
                    return "sah-RU";
                case 89:
                    return "sd";
                case 31833:
                    return "sd-Arab";
                case 2137:
                    return "sd-Arab-PK";
                // se (59) anchors a family. se-NO, se-SE and se-FI are 1083, 2107 and 3131, that
                // is 1, 2 and 3 times 1024 plus 59. The neutral sma, smj, smn and sms below are
                // 30720, 31744, 28672 and 29696 plus 59.
                case 59:
                    return "se";
                case 3131:
                    return "se-FI";
                case 1083:
                    return "se-NO";
                case 2107:
                    return "se-SE";
                case 91:
                    return "si";
                case 1115:
                    return "si-LK";
                case 27:
                    return "sk";
                case 1051:
                    return "sk-SK";
                case 36:
                    return "sl";
                case 1060:
                    return "sl-SI";
                case 30779:
                    return "sma";
                case 6203:
                    return "sma-NO";
                case 7227:
                    return "sma-SE";
                case 31803:
                    return "smj";
                case 4155:
                    return "smj-NO";
                case 5179:
                    return "smj-SE";
                case 28731:
                    return "smn";
                case 9275:
                    return "smn-FI";
                case 29755:
                    return "sms";
                case 8251:
                    return "sms-FI";
                case 119:
                    return "so";
                case 1143:
                    return "so-SO";
                case 28:
                    return "sq";
                case 1052:
                    return "sq-AL";
                // sr uses still more multipliers: sr-Cyrl 27674 = 27·1024 + 26 and sr-Latn 28698 =
                // 28·1024 + 26. Each script lists four countries: BA, CS, ME and RS.
                case 31770:
                    return "sr";
                case 27674:
                    return "sr-Cyrl";
                case 7194:
                    return "sr-Cyrl-BA";
                case 3098:
                    return "sr-Cyrl-CS";
                case 12314:
                    return "sr-Cyrl-ME";
                case 10266:
                    return "sr-Cyrl-RS";
                case 28698:
                    return "sr-Latn";
                case 6170:
                    return "sr-Latn-BA";
                case 2074:
                    return "sr-Latn-CS";
                case 11290:
                    return "sr-Latn-ME";
                case 9242:
                    return "sr-Latn-RS";
                case 48:
                    return "st";
                case 1072:
                    return "st-ZA";
                case 29:
                    return "sv";
                case 2077:
                    return "sv-FI";
                case 1053:
                    return "sv-SE";
                case 65:
                    return "sw";
                case 1089:
                    return "sw-KE";
                case 90:
                    return "syr";
                case 1114:
                    return "syr-SY";
                case 73:
                    return "ta";
                case 1097:
                    return "ta-IN";
                case 2121:
                    return "ta-LK";
                case 74:
                    return "te";
                case 1098:
                    return "te-IN";
                case 40:
                    return "tg";
                case 31784:
                    return "tg-Cyrl";
                case 1064:
                    return "tg-Cyrl-TJ";
                case 30:
                    return "th";
                case 1054:
                    return "th-TH";
                case 115:
                    return "ti";
                case 2163:
                    return "ti-ER";
                case 1139:
                    return "ti-ET";
                case 66:
                    return "tk";
                case 1090:
                    return "tk-TM";
                case 50:
                    return "tn";
                case 2098:
                    return "tn-BW";
                case 1074:
                    return "tn-ZA";
                case 31:
                    return "tr";
                case 1055:
                    return "tr-TR";
                case 49:
                    return "ts";
                case 1073:
                    return "ts-ZA";
                case 68:
                    return "tt";
                case 1092:
                    return "tt-RU";
                // tzm-Tfng-MA is 4191 = 4·1024 + 95, on tzm's 95, while tzm-Latn and tzm-Tfng take
                // 31839 and 30815, that is 31 and 30 times 1024 plus 95.
                case 95:
                    return "tzm";
                case 31839:
                    return "tzm-Latn";
                case 2143:
                    return "tzm-Latn-DZ";
                case 30815:
                    return "tzm-Tfng";
                case 4191:
                    return "tzm-Tfng-MA";
                case 128:
                    return "ug";
                case 1152:
                    return "ug-CN";
                case 34:
                    return "uk";
                case 1058:
                    return "uk-UA";
                case 32:
                    return "ur";
                case 2080:
                    return "ur-IN";
                case 1056:
                    return "ur-PK";
                case 67:
                    return "uz";
                case 30787:
                    return "uz-Cyrl";
                case 2115:
                    return "uz-Cyrl-UZ";
                case 31811:
                    return "uz-Latn";
                case 1091:
                    return "uz-Latn-UZ";
                case 42:
                    return "vi";
                case 1066:
                    return "vi-VN";
                case 136:
                    return "wo";
                case 1160:
                    return "wo-SN";
                case 52:
                    return "xh";
                case 1076:
                    return "xh-ZA";
                case 106:
                    return "yo";
                case 1130:
                    return "yo-NG";
                // zgh-Tfng-MA breaks the split: 4096 = 4·1024 + 0, and 0 is not a listed case, so
                // code 0 itself falls to the default.
                case 4096:
                    return "zgh-Tfng-MA";
                // zh's neutral name sits at 30724 = 30·1024 + 4, while the bare language part 4
                // returns zh-Hans rather than zh. zh-Hant is 31748 = 31·1024 + 4.
                case 30724:
                    return "zh";
                case 2052:
                    return "zh-CN";
                case 4:
                    return "zh-Hans";
                case 31748:
                    return "zh-Hant";
                case 3076:
                    return "zh-HK";
                case 5124:
                    return "zh-MO";
                case 4100:
                    return "zh-SG";
                case 1028:
                    return "zh-TW";
                case 53:
                    return "zu";
                case 1077:
                    return "zu-ZA";
                // Reached by any code not listed, including 0 and negatives. The result equals
                // that of case 1033, so a caller can't tell an unknown code from that one by the
                // returned name.
                default:
                    return "en-US";
            }
        }
    }
}
