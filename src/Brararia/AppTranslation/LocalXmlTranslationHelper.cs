/*
 * Keeps an in-memory table of UI texts per numeric language id, built from an XML translation
 * document and patched with locally stored overrides, and resolves constant names against it. Init
 * stores the document loader and the device culture. ProcessLocalStandardLanguageFile then parses
 * the document into the shared static cache and applies overrides from
 * UserManager.LoadLocalTextConstantConfig. The lookups dereference that cache, so Init must
 * succeed first. TryToExtractLocalTranslationTextConstantToConfigFile builds an override set from
 * "ACF Text Constant" rows and passes it to UserManager.WriteLocalTextConstantConfig.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using LannoVex;
using Brararia.AppTranslation;
using Newtonsoft.Json;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.UI;
using LannoVex.UserManagement;

namespace Brararia.AppTranslation
{
    /// <summary>
    /// One TextConstantList per constant name, each holding one text per language id, plus the id
    /// used when a language has no text.
    /// </summary>
    public class TextConstant
    {
        public class TextConstantList
        {
            /// <summary>
            /// Id is a language id as produced by GetLangId or a culture's LCID; V is the text,
            /// already converted by Format to .NET placeholder syntax.
            /// </summary>
            public class TextConstantValues
            {
                public int Id { get; set; }
                public string V { get; set; }
            }

            public string Name { get; set; }
            public List<TextConstantValues> Values { get; set; }

            /// <summary>
            /// Set from StaticTranslationContract.CheckIsProtected while loading the XML;
            /// ProcessLocalTextConstantConfig skips overrides where it is true.
            /// </summary>
            public bool iP { get; set; } //IsProtected

            public TextConstantList()
            {
                Values = new List<TextConstantValues>();
            }

            /// <summary>
            /// Takes the first value whose Id equals langId, else the first with defaultLangCode;
            /// if neither exists, First throws InvalidOperationException. Example: values
            /// {1033:"Yes", 1031:"Ja"} with langId 1036 and default 1033 give "Yes". A null args
            /// returns V unformatted.
            /// </summary>
            public string GetValue(int langId, int defaultLangCode, params object[] args)
            {
                return Values.Any(x => x.Id == langId)
                    ? (args == null ? Values.First(x => x.Id == langId).V : string.Format(Values.First(x => x.Id == langId).V, args))
                    : (args == null ? Values.First(x => x.Id == defaultLangCode).V : string.Format(Values.First(x => x.Id == defaultLangCode).V, args));
            }
        }

        public int DefaultLangCode { get; set; }
        public List<TextConstantList> Constants { get; set; }

        public TextConstant()
        {
            Constants = new List<TextConstantList>();
        }

        /// <summary>
        /// Empties the list in place, so any other reference to the same Constants list sees it
        /// emptied as well.
        /// </summary>
        public void Clear()
        {
            Constants?.Clear();
        }
    }


    public static class LocalXmlTranslationHelper
    {
        private static TextConstant _textConstantCache;
        private static int _initLanguageId;
        private static string _initLanguageCode;
        /// <summary>
        /// Only TranslateXmlTextConstant takes this lock; TranslateXmlTextConstantExist and the
        /// reload path touch the cache without it.
        /// </summary>
        private static readonly object TextConstantLock = new object();

        public const int DefaultLanguage = 1033;
        private static Func<XDocument> _loadXDocumentDelegate;
        private static bool _useInitLanguage;

        public static int GetLanguageId()
        {
            return _initLanguageId;
        }

        public static string GetInitialLanguage => _initLanguageCode;

        /// <summary>
        /// Also sets the session's langID to the culture's LCID, so both LangId branches start
        /// equal. The throw fires only when the cache is still null, as on a first Init whose
        /// loader yields no document. A later Init with a failing loader keeps the earlier cache
        /// and does not throw.
        /// </summary>
        public static void Init(Func<XDocument> loadXDocumentDelegate, CultureInfo cultureInfo)
        {
            _loadXDocumentDelegate = loadXDocumentDelegate;
            _initLanguageCode = cultureInfo.Name;
            _initLanguageId = Session.GetInstance().langID = cultureInfo.LCID;
            ProcessLocalStandardLanguageFile();

            _useInitLanguage = true;

            if (_textConstantCache == null)
            {
                throw new Exception("No Tag Translations found");
            }
        }

        public static void ProcessLocalStandardLanguageFile()
        {
            // An unset delegate or a null document both end in the early return below, leaving the
            // previous cache and language mode untouched.
            var xDocument = _loadXDocumentDelegate?.Invoke();
            if (xDocument == null)
            {
                Debugger.WriteLine(
                    $"LocalXmlTranslationHelper->ProcessLocalStandardLanguageFile, loadXDocumentDelegate could not load local xml file");
                return;
            }
            // The old cache is emptied before parsing, so a parse exception from
            // LoadAllDefaultTextConstant propagates and leaves that emptied cache in place.
            _textConstantCache?.Clear();
            _textConstantCache = LoadAllDefaultTextConstant(xDocument.Root);

            // Each reload switches back to the Init culture, so a caller relying on
            // UseSessionLanguage has to call it again afterwards.
            _useInitLanguage = true;

            if (_textConstantCache == null)
            {
                throw new Exception("No Tag Translations found");
            }

            ProcessLocalTextConstantConfig();
        }

        /// <summary>
        /// Overrides only patch names already in the cache, matched case-sensitively against the
        /// upper-cased names, and never add new constants. Per language Id, an override replaces
        /// the existing text or is appended. Example: cache YES {1033:"Yes"} plus override YES
        /// {1031:"Ja"} leaves YES with both values.
        /// </summary>
        private static void ProcessLocalTextConstantConfig()
        {
            TextConstant localConfig = UserManager.LoadLocalTextConstantConfig();
            if (localConfig == null) {
                return;
            }
            foreach(TextConstant.TextConstantList list in localConfig.Constants) {
                var constantInCache = _textConstantCache.Constants.FirstOrDefault(x => x.Name == list.Name);
                //for IsProtected = true entries we use the value in the aceTextConstant.xml and we cannot overwrite it with a custom value, we instead use the value from the installed language file
                if (constantInCache!=null && constantInCache.iP == false) {
                    foreach(TextConstant.TextConstantList.TextConstantValues textConstantValues in list.Values) {
                        var c = constantInCache.Values.FirstOrDefault(c => c.Id == textConstantValues.Id);
                        if (c != null) {
                            // Override texts get the same Format conversion as XML texts, so
                            // %1-style placeholders work in both.
                            c.V = Format(textConstantValues.V);
                        }
                        else {
                            constantInCache.Values.Add(new TextConstant.TextConstantList.TextConstantValues { Id = textConstantValues.Id, V = Format(textConstantValues.V) });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used to initialize all text-constants to last loaded language e.g. english when app starts
        /// </summary>
        public static void ResetToInitLanguage()
        {
            _useInitLanguage = true;
        }

        /// <summary>
        /// Turns the translation to use the session language
        /// </summary>
        public static void UseSessionLanguage()
        {
            _useInitLanguage = false;
        }

        /// <summary>
        /// Reads the root attribute "default" and every Text descendant's "name" plus its T
        /// children's integer "code". A missing attribute throws NullReferenceException and a
        /// non-numeric code throws FormatException, uncaught here. Example: a Text named yes with
        /// one T of code 1031 and text Ja becomes Name "YES" with value {1031, "Ja"}.
        /// </summary>
        private static TextConstant LoadAllDefaultTextConstant(XElement translationsRoot)
        {
            var allConstants = new TextConstant
            {
                DefaultLangCode = int.Parse(translationsRoot.Attribute("default").Value),
                Constants = translationsRoot.Descendants("Text").Select(text => new TextConstant.TextConstantList
                {
                    Name = text.Attribute("name").Value.ToUpper(),
                    iP = StaticTranslationContract.CheckIsProtected(text.Attribute("name").Value.ToUpper()),
                    Values = text.Descendants("T").Select(T => new TextConstant.TextConstantList.TextConstantValues
                    {
                        Id = int.Parse(T.Attribute("code").Value),
                        V = Format(T.Value)
                    }).ToList()
                }).ToList()
            };
            return allConstants;
        }


        /// <summary>
        /// Formats string replacing new-line escape tags with new-line and keep the {0} value tags but replacing %1 with {0} which is format syntax of .NET
        /// </summary>
        /// <param name="inputString">String to format</param>
        /// <returns></returns>
        private static string Format(string inputString)
        {
            // Only %1 to %5 are converted, and higher numbers stay literal. Example: Sent %1 of %2
            // followed by the two characters backslash and n becomes Sent {0} of {1} with a real
            // line break.
            return (inputString.Contains(@"\n") ? inputString.Replace(@"\n", "\n") : inputString)
                .Replace("%1", "{0}").Replace("%2", "{1}").Replace("%3", "{2}").Replace("%4", "{3}")
                .Replace("%5", "{4}");
        }

        //bg - BGR - Bulgarian
        //cs - CSY - Czech
        //da - DAN - Danish
        //de - DEU - German
        //el - ELL - Greek
        //en - ENU - English
        //es - ESP - Spain
        //et - ETI - Estonian
        //fi - FIN - Finnish
        //fr - FRA - French
        //it - ITA - Italian
        //lt - LTH - Lithuanian
        //nl - NLD - Dutch
        //nn - NON - Norwegian Nynorsk
        //no - NOR - Norwegian Bokmål
        //pl - PLK - Polish
        //pt - PTG - Portugese
        //sv - SVE - Swedish
        //tr - TRK - Turkish
        private static int GetLangId(string lang)
        {
            // Apart from the three-letter Nynorsk code, only the first two characters are compared,
            // so "de-AT" maps like "de"; unknown codes fall back to DefaultLanguage, and a null lang throws.
            if (lang == "non")
                return 2068;
            // On a one-character code, Take(2) yields that character alone, which matches no case
            // and gives DefaultLanguage.
            switch (string.Join("", lang.Take(2).ToArray()))
            {
                case "bg":
                    return 1026;
                case "cs":
                    return 1029;
                case "da":
                    return 1030;
                case "de":
                    return 1031;
                case "el":
                    return 1032;
                case "en":
                    return DefaultLanguage;
                case "es":
                    return 1034;
                case "et":
                    return 1061;
                case "fi":
                    return 1035;
                case "fr":
                    return 1036;
                case "it":
                    return 1040;
                case "lt":
                    return 1063;
                case "nl":
                    return 1043;
                case "nn":
                    return 2068;
                case "no":
                    return 1044;
                case "pl":
                    return 1045;
                case "pt":
                    return 2070;
                case "sv":
                    return 1053;
                case "tr":
                    return 1055;
                default:
                    return DefaultLanguage;
            }
        }

        /// <summary>
        /// Callers must pass upper case, as TranslateTextConstantCode does. A missing name is
        /// logged and returned unchanged; a found one resolves through GetValue with the current
        /// LangId.
        /// </summary>
        public static string TranslateXmlTextConstant(this string constantName, params object[] args)
        {
            lock (TextConstantLock)
            {
                if (_textConstantCache.Constants.Any(x => x.Name == constantName))
                    return _textConstantCache.Constants.FirstOrDefault(x => x.Name == constantName)
                        ?.GetValue(LangId(), _textConstantCache.DefaultLangCode, args);
                Debugger.WriteLine($"could not find constant:{constantName} in LocalXmlTranslation");
                return constantName;
            }
        }

        public static int LangId()
        {
            // Example: Init with a culture of LCID 1031, then UseSessionLanguage while the
            // session's langID is 1036, gives 1036; ResetToInitLanguage brings back 1031.
            return _useInitLanguage ? _initLanguageId : Session.GetInstance().langID;
        }

        public static bool TranslateXmlTextConstantExist(this string constantName)
        {
            // Throws NullReferenceException if no document has been loaded yet.
            return _textConstantCache.Constants.Any(x => x.Name == constantName);
        }

        private class TempLanguageStore
        {
            public string ConstantName { get; set; }
            public string LangCode { get; set; }
            public string Description { get; set; }
        };

        /// <summary>
        /// Does nothing unless the main database is open, and logs and swallows any exception. With
        /// usable session languages, only rows for those language codes are read; otherwise every
        /// General row is read. If no row is found, nothing is written and any earlier config
        /// stays.
        /// </summary>
        internal static void TryToExtractLocalTranslationTextConstantToConfigFile()
        {
            try
            {
                if (!LocalDatabaseSwitch.MainDbIsOpen)
                {
                    return;
                }
                string langFilter = "";
                SessionLanguages filterSessionLanguages = null;
                SessionLanguages sessionLanguages = TryToExtractSessionLanguagesForFilter();
                if (sessionLanguages != null)
                {
                    if (sessionLanguages.obj.Any(x => !string.IsNullOrEmpty(x.LangCode))) //if exist specific languages filter
                    {
                        // Example: session languages with codes de and fr give the string de|fr,
                        // passed as the Language filter.
                        langFilter = string.Join("|", sessionLanguages.obj.Where(x => !string.IsNullOrEmpty(x.LangCode)).Select(x => x.LangCode));
                        filterSessionLanguages = sessionLanguages;
                    }
                }
                TextConstant newTextConstant = new TextConstant();
                using (UITable table = new UITable("ACF Text Constant"))
                {
                    table.SETRANGE("Type", ACFText_TextConstantType.General);
                    if (!string.IsNullOrEmpty(langFilter))
                    {
                        table.SETFILTER("Language", langFilter);
                    }
                    if (table.FINDFIRST())
                    {
                        List<LocalXmlTranslationHelper.TempLanguageStore> langCodeStoreList = new List<LocalXmlTranslationHelper.TempLanguageStore>();
                        do
                        {
                            string code = table.GETVALUE_STRING("Code");
                            // Lower-cased so it fits GetLangId and the lower-cased session-code
                            // comparison below.
                            string langCode = table.GETVALUE_STRING("Language").ToLower();
                            string value = table.GETVALUE_STRING("Value");
                            // Rows with an empty language or value are dropped, so they cannot
                            // blank out a text in the override set.
                            if (!string.IsNullOrEmpty(langCode) && !string.IsNullOrEmpty(value))
                            {
                                langCodeStoreList.Add(new LocalXmlTranslationHelper.TempLanguageStore
                                {
                                    ConstantName = code,
                                    LangCode = langCode,
                                    Description = value,
                                });
                            }
                        }
                        while (table.NEXT(0) != 0);
                        // Writes one entry per OverridableConstants name, even one with no values;
                        // rows for other codes are ignored, and matching uses exact,
                        // case-sensitive equality with the row's Code.
                        foreach (string name in Enum.GetNames(typeof(StaticTranslationContract.OverridableConstants)).ToList())
                        {
                            string constantName = name;

                            TextConstant.TextConstantList gTmp = new TextConstant.TextConstantList
                            {
                                Name = constantName
                            };
                            foreach (LocalXmlTranslationHelper.TempLanguageStore tmp in langCodeStoreList.Where(x => x.ConstantName.Equals(constantName)))
                            {
                                int langId = GetLangId(tmp.LangCode);
                                // A session language with the same code supplies its own LangId in
                                // place of the GetLangId mapping. Example: row language de maps to
                                // 1031 unless the session lists de with another id.
                                SessionLanguages.Language filteredLanguage = filterSessionLanguages?.obj.FirstOrDefault(x => x.LangCode?.ToLower() == tmp.LangCode);
                                if (filteredLanguage != null)
                                {
                                    langId = filteredLanguage.LangId;
                                }

                                TextConstant.TextConstantList.TextConstantValues ttmp = new TextConstant.TextConstantList.TextConstantValues
                                {
                                    Id = langId,
                                    V = tmp.Description,
                                };

                                gTmp.Values.Add(ttmp);
                            }

                            newTextConstant.Constants.Add(gTmp);
                        }
                        langCodeStoreList.Clear();

                        UserManager.WriteLocalTextConstantConfig(newTextConstant);
                    }
                }

            }
            catch (Exception ex)
            {
                Debugger.WriteLine($"DataBaseTextConstant->ExtractLocalTranslationTextConstant, exception:{ex.Message}, stack:{ex.StackTrace}");
            }
        }

        private static SessionLanguages TryToExtractSessionLanguagesForFilter()
        {
            try
            {
                // A null parameter list gives null here; a missing "languages" key gives a default
                // pair whose Value is null. Either way the checks below fail and null is returned.
                var keyValuePair = Session.GetInstance().remoteAuthentificationParms?.FirstOrDefault(x => x.Key == "languages");
                if (keyValuePair is KeyValuePair<string, object> keyValue)
                {
                    if (keyValue.Value is string languagesAsString)
                    {
                        // The value must be a JSON string; malformed JSON throws, is logged below,
                        // and also yields null.
                        return JsonConvert.DeserializeObject<SessionLanguages>(languagesAsString);
                    }
                }
            }
            catch (Exception ex)
            {
                Debugger.WriteLine($"DataBaseTextConstant->TryToExtractSessionLanguages, exception:{ex.Message}, stack:{ex.StackTrace}");
            }

            return null;
        }
    }
}
