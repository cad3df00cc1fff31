/*
 * Keeps the application's display settings in memory as UTF-8 byte arrays, keyed by the hash of
 * each lower-cased dotted property name, and answers lookups for theme, page and unprefixed
 * properties. LoadProperties rebuilds the store. InitDefaults first writes the built-in page
 * settings, a colour set for each layout and the derived card/list variants. Rows from the "ACF
 * Brararia User Property Value" table then overwrite them through AddOrUpdate. The getters rebuild
 * the same dotted name from MainProperty, LayoutIds and the text from GetDotSeparatedName,
 * lower-case and hash it, and hand the stored bytes to EnumExtension.GetStringFromBytes. Until
 * LoadProperties has run the store is empty, so every getter returns null and both existence
 * checks return false.
 */
using LannoVex.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Xml.XPath;
using LannoVex;
using LannoVex.THC;
using System.Text;
using EldeNo.AppPropertyManagement;

namespace EldeNo.AppPropertyManagement
{
    /// <summary>
    /// Callers reach the class through its static Instance. Every public method reads the one
    /// _appProperties dictionary, and only LoadProperties writes it, through InitDefaults,
    /// AddOrUpdate and AddOrUpdateUrl. Lookups never add keys, so asking for an unknown property
    /// leaves the store unchanged.
    /// </summary>
    public class AppPropertyManager
    {
        /// <summary>
        /// Maps string.GetHashCode of the lower-cased property name to the UTF-8 bytes of its
        /// value, so "Theme.Layout1.Body.FieldBorder" and "theme.layout1.body.fieldborder" reach
        /// the same entry. Only the hash is kept, so the stored names cannot be listed back out of
        /// this dictionary. This initial empty instance is discarded the first time InitDefaults
        /// runs, because that method assigns a fresh dictionary on every load.
        /// </summary>
        private Dictionary<int, byte[]> _appProperties = new Dictionary<int, byte[]>();

        /// <summary>
        /// Static field initializers run in textual order, so this instance is constructed while
        /// CardListThemeDefaults, declared further down, is still null. Construction only creates
        /// the empty dictionary, so this does no harm. If InitDefaults were called from a
        /// constructor, its final loop would enumerate that null map and throw during type
        /// initialization.
        /// </summary>
        public static readonly AppPropertyManager Instance = new AppPropertyManager();
        /// <summary>
        /// Holds the name of the feature switch row. Its text equals the "BLOB_ASYNC" literals in
        /// the switch of AddOrUpdate and in InitDefaults, which are written out in full instead of
        /// reading this constant. The three places therefore have to change together to keep
        /// matching.
        /// </summary>
        private class FeatureProperties
        {
            public const string BlobAsync = "BLOB_ASYNC";
        }






        /// <summary>
        /// Rebuilds the whole store: defaults first, then each database row on top. A row wins over
        /// the default of the same name, and a later row wins over an earlier row with the same
        /// name. The database must already be open; if it is not, the store holds only the
        /// defaults. Exceptions are logged and swallowed, so the rows applied before a failure stay
        /// in place and the caller gets no signal of a partial load. Calling it again reloads from
        /// scratch, because InitDefaults replaces the previous dictionary.
        /// </summary>
        public void LoadProperties()
        {
         
            DebugUtil.Log("AppPropertyManager->LoadProperties, start");
            try
            {
                // Runs before the open check so that the getters see the defaults, not an empty or
                // stale store, even when the database cannot be read. It also sets the BLOB_ASYNC
                // flag on TableHelperCls back to false before any row can set it.
                InitDefaults();

                // This return leaves the method from inside the try block, so the closing "end"
                // log line below is not reached. The log then shows a start entry with no matching
                // end entry.
                if (!UIDataBase.CheckDBIsOpen())
                    return; //This will fail if the DB is not open, meaning that this Call is executed before UIDataEditHandler::CheckOpenDatabase() has been executed.

                // When the table is not in the mapping, the load ends quietly with the defaults
                // only. The same table name is used for this check and for opening the table, so
                // both strings have to change together.
                if (UITable.CheckTableExistInMapping("ACF Brararia User Property Value"))
                {
                    using (UITable property = new UITable("ACF Brararia User Property Value"))
                    {
                        // FINDFIRST returning false means there is no row, and the loop is
                        // skipped. Otherwise the cursor already stands on the first row, and the
                        // loop applies the current row before it advances, so the first row is not
                        // lost. The using block releases the table even when AddOrUpdate throws,
                        // before the exception reaches the catch below.
                        if (property.FINDFIRST())
                        {
                            while (true)
                            {
                                // The Property and Value columns go straight into AddOrUpdate, so
                                // its name rules apply: the key ignores case, and two rows whose
                                // names differ only in case overwrite each other, with the later
                                // row kept. If a column comes back null, AddOrUpdate throws and
                                // the load stops at that row. The rows read before it stay
                                // applied.
                                AddOrUpdate(property.GETVALUE_STRING("Property"), property.GETVALUE_STRING("Value"));
                                // A return of 0 from NEXT is taken as "no further row". Any other
                                // value means the cursor moved and the loop repeats, so the loop
                                // ends only through this check or through an exception.
                                if (property.NEXT() == 0)
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message and stack trace are written to the log. The exception does not
                // reach the caller, and the store keeps whatever defaults and rows were written
                // before the failure.
                DebugUtil.LogError("AppPropertyManager->LoadProperties, exception:" + ex.Message + ", stack:" + ex.StackTrace);
            }
            DebugUtil.Log("AppPropertyManager->LoadProperties, end");
        }

        /// <summary>
        /// Method for theme properties like Theme.Layout1.Body.FieldBorder.
        /// For enum PropertyName  based calls, please use ThemePropertyExists.
        /// </summary>
        /// <param name="themeId"></param>
        /// <param name="issue"></param>
        /// <returns></returns>
        public bool IsThemeProperty(int themeId, string issue)
        {
            // The key is the hash of the lower-cased "Theme.<layout>.<issue>" string, so the
            // lookup ignores case. The issue text must match the stored name exactly apart from
            // case, for example "Body.FieldBorder". Unlike ThemePropertyExists, themeId is cast to
            // LayoutIds as given and is not passed through
            // PageThemeManager.ParseBrarariaThemeOption first.
            var property = _appProperties.ContainsKey(string.Format("{0}.{1}.{2}", MainProperty.Theme, (LayoutIds)themeId, issue).ToLower().GetHashCode());
            // Only the presence of the key is tested. An entry stored with an empty value, such as
            // the ButtonBackground defaults, therefore counts as present. As with the string
            // overload of GetThemePropertyValue, a layout without its own entry is not replaced by
            // Layout1, so this returns false for it.
            return property;
        }

        /// <summary>
        /// Checks whether a theme property given by enum PropertyName exists.
        /// </summary>
        /// <param name="themeId"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public bool ThemePropertyExists(int themeId, PropertyName propertyName)
        {
            // The incoming id is replaced by the ThemeId that
            // PageThemeManager.ParseBrarariaThemeOption returns, and the key is built from that
            // parsed value. IsThemeProperty skips this step, so the two checks can look at
            // different layouts for the same input.
            themeId = PageThemeManager.ParseBrarariaThemeOption(themeId).ThemeId;
            var propertyId = string.Format("{0}.{1}.{2}", MainProperty.Theme, (LayoutIds)themeId, propertyName.GetDotSeparatedName()).ToLower().GetHashCode();
            // Unlike the PropertyName overload of GetThemePropertyValue, there is no fallback
            // here. For a layout without its own entry this returns false, even though that getter
            // would still return the Layout1 value.
            var property = _appProperties.ContainsKey(propertyId);
            return property;
        }


        /// <summary>
        /// Method for theme properties like Theme.Layout1.Body.FieldBorder.
        /// For enum PropertyName  based calls, please use the PropertyName overload.
        /// </summary>
        /// <param name="themeId"></param>
        /// <param name="issue"></param>
        /// <returns></returns>
        public string GetThemePropertyValue(int themeId, string issue)
        {
            // Builds "Theme.<layout>.<issue>", lower-cases and hashes it, then scans the pairs for
            // that key. When nothing matches, FirstOrDefault yields a default KeyValuePair whose
            // Value is null, and the check below turns that into the null result. The id is
            // neither parsed nor replaced by Layout1. InitDefaults relies on this when it copies
            // the card/list variants for each LayoutIds value.
            var property = _appProperties.FirstOrDefault(x => x.Key == string.Format("{0}.{1}.{2}", MainProperty.Theme, (LayoutIds)themeId, issue).ToLower().GetHashCode()).Value;
            if (property == null)
                return null;

            // Values written through the default branch of AddOrUpdate come back lower-cased. For
            // example, the Layout1 FieldBorder default "#3277BB" is held as the bytes of
            // "#3277bb".
            return EnumExtension.GetStringFromBytes(property);
        }

        /// <summary>
        /// Resolves a theme colour with a fallback. It first looks for the entry of the parsed
        /// layout; if that key is absent, it uses the Layout1 entry of the same property. A key
        /// that exists with an empty value is returned as it is and does not trigger the fallback.
        /// Null comes back only when Layout1 also has no entry for the property.
        /// </summary>
        public string GetThemePropertyValue(int themeId, PropertyName propertyName)
        {
            // Parsed the same way as in ThemePropertyExists, so both methods look at the same
            // layout key before this one applies its fallback.
            themeId = PageThemeManager.ParseBrarariaThemeOption(themeId).ThemeId;

            // A parsed id of 0 formats as "Theme.Default...". An id with no LayoutIds member
            // formats as its bare number, so 11 gives "Theme.11...". InitDefaults writes neither
            // form, so such ids reach the Layout1 fallback below unless a database row created the
            // key.
            var propertyId = string.Format("{0}.{1}.{2}", MainProperty.Theme, (LayoutIds)themeId, propertyName.GetDotSeparatedName()).ToLower().GetHashCode();

            // If the property ID is not found, fall back to default theme ID (LayoutIds.Layout1)
            if (!_appProperties.ContainsKey(propertyId))
            {
                // When Layout1 has no entry either, FirstOrDefault finds no pair, and its null
                // Value becomes the null result. The Layout1 name comes from LayoutIds.Layout1, so
                // renaming that member moves the fallback along with every Layout1 lookup.
                var defaultProperty = _appProperties.FirstOrDefault(x => x.Key == string.Format("{0}.{1}.{2}", MainProperty.Theme, (LayoutIds)LayoutIds.Layout1, propertyName.GetDotSeparatedName()).ToLower().GetHashCode()).Value;
                return defaultProperty == null ? null : EnumExtension.GetStringFromBytes(defaultProperty);
            }
            else
            {
                // The ContainsKey check above guarantees this scan finds a pair. The null test
                // only guards against a null value array, and AddOrUpdate and AddOrUpdateUrl never
                // store one, because Encoding.UTF8.GetBytes always returns an array.
                var property = _appProperties.FirstOrDefault(x => x.Key == propertyId).Value;
                return property == null ? null : EnumExtension.GetStringFromBytes(property);
            }
        }

        /// <summary>
        /// Method for page properties like Page.MainMenu.Style.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public string GetPagePropertyValue(PropertyName propertyName)
        {
            // Page keys are "Page.<name>" with no layout part, so a page setting is the same
            // whichever theme is active. The background URL entries keep the case they were stored
            // with; the other page values come back lower-cased, so the "Squared" default for
            // Page.MainMenu.Style is held as "squared".
            var property = _appProperties.FirstOrDefault(x => x.Key == string.Format("{0}.{1}", MainProperty.Page, propertyName.GetDotSeparatedName()).ToLower().GetHashCode()).Value;
            if (property == null)
                return null;

            return EnumExtension.GetStringFromBytes(property);
        }


        /// <summary>
        /// Method for properties without parents
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public string GetPropertyValue(PropertyName propertyName)
        {
            // Reads keys without a Theme or Page prefix, such as Login.ActivateBiometricalLogin
            // from InitDefaults. The exact name "BLOB_ASYNC" never reaches the store, because
            // AddOrUpdate turns it into a flag instead. A null dotted name is replaced by an empty
            // string so that ToLower can still be called.
            var property = _appProperties.FirstOrDefault(x => x.Key == (propertyName.GetDotSeparatedName() ?? "").ToLower().GetHashCode()).Value;
            if (property == null)
                return null;

            return EnumExtension.GetStringFromBytes(property);
        }


        /// <summary>
        /// The single write path for InitDefaults and for database rows, routed by the exact,
        /// case-sensitive property name. The two background URL names go to AddOrUpdateUrl, and
        /// BLOB_ASYNC sets a global flag without being stored. Every other name is stored with a
        /// lower-cased value under the hash of its lower-cased name. An existing key is
        /// overwritten, so the last write for a name wins. A null prop or val makes each branch
        /// throw.
        /// </summary>
        private void AddOrUpdate(string prop, string val)
        {
            // The cases compare exactly, but the stored keys ignore case. A row named
            // "page.login.background.image.url" misses the URL case, falls to default and
            // overwrites the same entry with a lower-cased URL. A row named "blob_async" is stored
            // as an ordinary property and leaves the flag unchanged.
            switch (prop)
            {
                case "Page.Login.Background.Image.URL":
                case "Page.MainMenu.Background.Image.URL":
                    AddOrUpdateUrl(prop, val);
                    break;
                case "BLOB_ASYNC":
                    // Only the exact text "1" turns the flag on; "true", " 1" or any other value
                    // turns it off. The value is not kept in _appProperties, so no getter can read
                    // it back, and the flag lives on TableHelperCls beyond this class.
                    TableHelperCls.BlobColumnHandlingIsActivated = val.Equals("1");
                    break;
                default:
                    // Both the key and the value are lower-cased here. This is why theme colours
                    // and page styles come back in lower case, for example "Tiles" held as
                    // "tiles". The key is the same for any casing of the name.
                    if (_appProperties.ContainsKey(prop.ToLower().GetHashCode()))
                        _appProperties[prop.ToLower().GetHashCode()] = Encoding.UTF8.GetBytes(val.ToLower());
                    else
                        _appProperties.Add(prop.ToLower().GetHashCode(), Encoding.UTF8.GetBytes(val.ToLower()));
                    break;
            }
        }

        /// <summary>
        /// Adds or overwrites under the hash of the lower-cased name, like the default branch of
        /// AddOrUpdate, but keeps the value's case. InitDefaults calls it directly for the empty
        /// URL defaults. AddOrUpdate sends the two exact URL names here, so URLs from the database
        /// are stored as written.
        /// </summary>
        private void AddOrUpdateUrl(string prop, string val)
        {
            if (_appProperties.ContainsKey(prop.ToLower().GetHashCode()))
                _appProperties[prop.ToLower().GetHashCode()] = Encoding.UTF8.GetBytes(val);
            else
                _appProperties.Add(prop.ToLower().GetHashCode(), Encoding.UTF8.GetBytes(val));
        }

        /// <summary>
        /// Builds the defaults in a fixed order: page settings, explicit colours for each layout,
        /// two unprefixed settings, then card/list variants copied from colours already written.
        /// The last step reads the store, so it must stay after the layout blocks; any colour added
        /// after it is not copied. Calling this on its own discards everything loaded from the
        /// database.
        /// </summary>
        private void InitDefaults()
        {
            // A new dictionary instead of a cleared one: the previous instance is dropped whole.
            // Keys from an earlier load, including ones that only a database row had created,
            // therefore disappear.
            _appProperties = new Dictionary<int, byte[]>();

            #region Page

            // Page values pass through the default branch and are lower-cased. The two Serial
            // defaults are "0", which lower-casing leaves unchanged.
            AddOrUpdate("Page.MainMenu.Style", "Squared");
            AddOrUpdate("Page.MainMenu.Type", "Tiles");
            AddOrUpdate("Page.Login.Background.Image.Serial", "0");
            // The URL defaults go straight to AddOrUpdateUrl, the same case-preserving path that
            // the two exact URL names from the database take through AddOrUpdate.
            AddOrUpdateUrl("Page.Login.Background.Image.URL", "");
            AddOrUpdate("Page.MainMenu.Background.Image.Serial", "0");
            AddOrUpdateUrl("Page.MainMenu.Background.Image.URL", "");
            #endregion Page

            #region Theme

            #region Layout1
            // Each layout block writes "Theme.LayoutN.<part>" keys in which LayoutN must equal a
            // LayoutIds member name, because the getters build the key from that enum name. An id
            // cast to a value with no member formats as a number and can never reach a block named
            // differently. Upper-case hex values such as "#DCECFF" are lower-cased when stored.
            AddOrUpdate("Theme.Layout1.Body.Background", "#DCECFF");
            AddOrUpdate("Theme.Layout1.Body.Background.Hover", "#E7F2FF");
            AddOrUpdate("Theme.Layout1.Body.Background.Press", "#E7F2FF");
            // An empty value still creates the key. IsThemeProperty and ThemePropertyExists then
            // report it present, and the PropertyName getter returns it without falling back to
            // Layout1.
            AddOrUpdate("Theme.Layout1.Body.ButtonBackground", "");
            AddOrUpdate("Theme.Layout1.Body.ButtonBackground.Disabled", "#E7F2FF");
            AddOrUpdate("Theme.Layout1.Body.ButtonBackground.Hover", "#E7F2FF");
            AddOrUpdate("Theme.Layout1.Body.ButtonBackground.Press", "#FFFFFF");
            AddOrUpdate("Theme.Layout1.Body.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Body.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout1.Body.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout1.Body.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout1.Body.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Body.ButtonText.Disabled", "#929292");
            AddOrUpdate("Theme.Layout1.Body.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout1.Body.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout1.Body.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Body.FieldBorder", "#3277BB");
            AddOrUpdate("Theme.Layout1.Body.Group", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Body.Tab", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Body.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Content.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout1.Content.Background.Focus", "#FFFFFF");
            AddOrUpdate("Theme.Layout1.Content.Background.Readonly", "#FFFFFF");
            AddOrUpdate("Theme.Layout1.Content.Background.Selected", "#FFFFFF");
            AddOrUpdate("Theme.Layout1.Content.ButtonBackground", "");
            AddOrUpdate("Theme.Layout1.Content.ButtonBackground.Disabled", "#dcecff");
            AddOrUpdate("Theme.Layout1.Content.ButtonBackground.Hover", "#dcecff");
            AddOrUpdate("Theme.Layout1.Content.ButtonBackground.Press", "#dcecff");
            AddOrUpdate("Theme.Layout1.Content.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Content.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout1.Content.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout1.Content.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout1.Content.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Content.ButtonText.Disabled", "#B2B2B2");
            AddOrUpdate("Theme.Layout1.Content.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout1.Content.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout1.Content.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Content.LineSeparator", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Content.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Content.Text.Focus", "#2e75b6");
            AddOrUpdate("Theme.Layout1.Content.Text.Readonly", "#929292");
            AddOrUpdate("Theme.Layout1.Content.Text.Selected", "#2e75b6");
            // The Frame part has ButtonBackground entries only for Hover and Press, with no plain
            // or Disabled one. PropertyName has no Frame button-background members, so these two
            // are readable only through the string-based IsThemeProperty and
            // GetThemePropertyValue.
            AddOrUpdate("Theme.Layout1.Frame.Background", "#2e75b6");
            AddOrUpdate("Theme.Layout1.Frame.ButtonBackground.Hover", "#dcecff");
            AddOrUpdate("Theme.Layout1.Frame.ButtonBackground.Press", "#FFFFFF");
            AddOrUpdate("Theme.Layout1.Frame.ButtonIcon", "#FFFFFF");
            AddOrUpdate("Theme.Layout1.Frame.ButtonIcon.Disabled", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Frame.ButtonIcon.Hover", "#FFFFFF");
            AddOrUpdate("Theme.Layout1.Frame.ButtonIcon.Press", "#000000");
            AddOrUpdate("Theme.Layout1.Frame.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout1.Menu.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout1.Menu.Background.Hover", "#dcecff");
            AddOrUpdate("Theme.Layout1.Menu.Background.Press", "#dcecff");
            AddOrUpdate("Theme.Layout1.Menu.Header.Background", "#2e75b6");
            AddOrUpdate("Theme.Layout1.Menu.Header.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout1.Menu.Icon", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Menu.Icon.Hover", "#252225");
            AddOrUpdate("Theme.Layout1.Menu.Icon.Press", "#252225");
            AddOrUpdate("Theme.Layout1.Menu.LineSeparator", "#252225");
            AddOrUpdate("Theme.Layout1.Menu.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout1.Menu.Text.Hover", "#252225");
            AddOrUpdate("Theme.Layout1.Menu.Text.Press", "#252225");
            // The Style1 to Style4 entries have no PropertyName members either. They are reached
            // only with an issue string such as "Style1.Background" through the string-based
            // methods.
            AddOrUpdate("Theme.Layout1.Style1.Background", "#dcecff");
            AddOrUpdate("Theme.Layout1.Style1.Icon", "#3277BB");
            AddOrUpdate("Theme.Layout1.Style1.Text", "#3277BB");
            AddOrUpdate("Theme.Layout1.Style2.Background", "#dcecff");
            AddOrUpdate("Theme.Layout1.Style2.Icon", "#000000");
            AddOrUpdate("Theme.Layout1.Style2.Text", "#000000");
            AddOrUpdate("Theme.Layout1.Style3.Background", "#dcecff");
            AddOrUpdate("Theme.Layout1.Style3.Icon", "#00b050");
            AddOrUpdate("Theme.Layout1.Style3.Text", "#00b050");
            AddOrUpdate("Theme.Layout1.Style4.Background", "#dcecff");
            AddOrUpdate("Theme.Layout1.Style4.Icon", "#bd3939");
            AddOrUpdate("Theme.Layout1.Style4.Text", "#bd3939");
            #endregion Layout1

            #region Layout10
            // Layout10 sits between Layout1 and Layout2 here. Block order does not matter, because
            // each block writes distinct keys and nothing reads them until the variant loop at the
            // end of this method.
            AddOrUpdate("Theme.Layout10.Body.Background", "#e4e4e4");
            AddOrUpdate("Theme.Layout10.Body.Background.Hover", "#f2f2f2");
            AddOrUpdate("Theme.Layout10.Body.Background.Press", "#f2f2f2");
            AddOrUpdate("Theme.Layout10.Body.ButtonBackground", "");
            AddOrUpdate("Theme.Layout10.Body.ButtonBackground.Disabled", "#e4e4e4");
            AddOrUpdate("Theme.Layout10.Body.ButtonBackground.Hover", "#f2f2f2");
            AddOrUpdate("Theme.Layout10.Body.ButtonBackground.Press", "#f2f2f2");
            AddOrUpdate("Theme.Layout10.Body.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Body.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout10.Body.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout10.Body.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout10.Body.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Body.ButtonText.Disabled", "#929292");
            AddOrUpdate("Theme.Layout10.Body.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout10.Body.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout10.Body.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Body.FieldBorder", "#bcbcbc");
            AddOrUpdate("Theme.Layout10.Body.Group", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Body.Tab", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Body.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Content.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout10.Content.Background.Focus", "#FFFFFF");
            AddOrUpdate("Theme.Layout10.Content.Background.Readonly", "#FFFFFF");
            AddOrUpdate("Theme.Layout10.Content.Background.Selected", "#FFFFFF");
            AddOrUpdate("Theme.Layout10.Content.ButtonBackground", "");
            AddOrUpdate("Theme.Layout10.Content.ButtonBackground.Disabled", "#e4e4e4");
            AddOrUpdate("Theme.Layout10.Content.ButtonBackground.Hover", "#f2f2f2");
            AddOrUpdate("Theme.Layout10.Content.ButtonBackground.Press", "#f2f2f2");
            AddOrUpdate("Theme.Layout10.Content.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Content.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout10.Content.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout10.Content.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout10.Content.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Content.ButtonText.Disabled", "#B2B2B2");
            AddOrUpdate("Theme.Layout10.Content.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout10.Content.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout10.Content.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Content.LineSeparator", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Content.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Content.Text.Focus", "#bcbcbc");
            AddOrUpdate("Theme.Layout10.Content.Text.Readonly", "#929292");
            AddOrUpdate("Theme.Layout10.Content.Text.Selected", "#bcbcbc");
            AddOrUpdate("Theme.Layout10.Frame.Background", "#bcbcbc");
            AddOrUpdate("Theme.Layout10.Frame.ButtonBackground.Hover", "#f2f2f2");
            AddOrUpdate("Theme.Layout10.Frame.ButtonBackground.Press", "#f2f2f2");
            AddOrUpdate("Theme.Layout10.Frame.ButtonIcon", "#000000");
            AddOrUpdate("Theme.Layout10.Frame.ButtonIcon.Disabled", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Frame.ButtonIcon.Hover", "#000000");
            AddOrUpdate("Theme.Layout10.Frame.ButtonIcon.Press", "#000000");
            AddOrUpdate("Theme.Layout10.Frame.Text", "#000000");
            AddOrUpdate("Theme.Layout10.Menu.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout10.Menu.Background.Hover", "#f2f2f2");
            AddOrUpdate("Theme.Layout10.Menu.Background.Press", "#f2f2f2");
            AddOrUpdate("Theme.Layout10.Menu.Header.Background", "#bcbcbc");
            AddOrUpdate("Theme.Layout10.Menu.Header.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout10.Menu.Icon", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Menu.Icon.Hover", "#252225");
            AddOrUpdate("Theme.Layout10.Menu.Icon.Press", "#252225");
            AddOrUpdate("Theme.Layout10.Menu.LineSeparator", "#252225");
            AddOrUpdate("Theme.Layout10.Menu.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout10.Menu.Text.Hover", "#252225");
            AddOrUpdate("Theme.Layout10.Menu.Text.Press", "#252225");
            AddOrUpdate("Theme.Layout10.Style1.Background", "#e4e4e4");
            AddOrUpdate("Theme.Layout10.Style1.Icon", "#bcbcbc");
            AddOrUpdate("Theme.Layout10.Style1.Text", "#bcbcbc");
            AddOrUpdate("Theme.Layout10.Style2.Background", "#e4e4e4");
            AddOrUpdate("Theme.Layout10.Style2.Icon", "#000000");
            AddOrUpdate("Theme.Layout10.Style2.Text", "#000000");
            AddOrUpdate("Theme.Layout10.Style3.Background", "#e4e4e4");
            AddOrUpdate("Theme.Layout10.Style3.Icon", "#00b050");
            AddOrUpdate("Theme.Layout10.Style3.Text", "#00b050");
            AddOrUpdate("Theme.Layout10.Style4.Background", "#e4e4e4");
            AddOrUpdate("Theme.Layout10.Style4.Icon", "#bd3939");
            AddOrUpdate("Theme.Layout10.Style4.Text", "#bd3939");
            #endregion Layout10

            #region Layout2
            AddOrUpdate("Theme.Layout2.Body.Background", "#dcecff");
            AddOrUpdate("Theme.Layout2.Body.Background.Hover", "#E7F2FF");
            AddOrUpdate("Theme.Layout2.Body.Background.Press", "#E7F2FF");
            AddOrUpdate("Theme.Layout2.Body.ButtonBackground", "");
            AddOrUpdate("Theme.Layout2.Body.ButtonBackground.Disabled", "#dcecff");
            AddOrUpdate("Theme.Layout2.Body.ButtonBackground.Hover", "#E7F2FF");
            AddOrUpdate("Theme.Layout2.Body.ButtonBackground.Press", "#E7F2FF");
            AddOrUpdate("Theme.Layout2.Body.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Body.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout2.Body.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout2.Body.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout2.Body.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Body.ButtonText.Disabled", "#929292");
            AddOrUpdate("Theme.Layout2.Body.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout2.Body.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout2.Body.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Body.FieldBorder", "#5b9bd5");
            AddOrUpdate("Theme.Layout2.Body.Group", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Body.Tab", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Body.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Content.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout2.Content.Background.Focus", "#FFFFFF");
            AddOrUpdate("Theme.Layout2.Content.Background.Readonly", "#FFFFFF");
            AddOrUpdate("Theme.Layout2.Content.Background.Selected", "#FFFFFF");
            AddOrUpdate("Theme.Layout2.Content.ButtonBackground", "");
            AddOrUpdate("Theme.Layout2.Content.ButtonBackground.Disabled", "#dcecff");
            AddOrUpdate("Theme.Layout2.Content.ButtonBackground.Hover", "#E7F2FF");
            AddOrUpdate("Theme.Layout2.Content.ButtonBackground.Press", "#E7F2FF");
            AddOrUpdate("Theme.Layout2.Content.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Content.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout2.Content.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout2.Content.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout2.Content.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Content.ButtonText.Disabled", "#B2B2B2");
            AddOrUpdate("Theme.Layout2.Content.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout2.Content.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout2.Content.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Content.LineSeparator", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Content.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Content.Text.Focus", "#5b9bd5");
            AddOrUpdate("Theme.Layout2.Content.Text.Readonly", "#929292");
            AddOrUpdate("Theme.Layout2.Content.Text.Selected", "#5b9bd5");
            AddOrUpdate("Theme.Layout2.Frame.Background", "#5b9bd5");
            AddOrUpdate("Theme.Layout2.Frame.ButtonBackground.Hover", "#E7F2FF");
            AddOrUpdate("Theme.Layout2.Frame.ButtonBackground.Press", "#E7F2FF");
            AddOrUpdate("Theme.Layout2.Frame.ButtonIcon", "#FFFFFF");
            AddOrUpdate("Theme.Layout2.Frame.ButtonIcon.Disabled", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Frame.ButtonIcon.Hover", "#FFFFFF");
            AddOrUpdate("Theme.Layout2.Frame.ButtonIcon.Press", "#000000");
            AddOrUpdate("Theme.Layout2.Frame.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout2.Menu.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout2.Menu.Background.Hover", "#E7F2FF");
            AddOrUpdate("Theme.Layout2.Menu.Background.Press", "#E7F2FF");
            AddOrUpdate("Theme.Layout2.Menu.Header.Background", "#5b9bd5");
            AddOrUpdate("Theme.Layout2.Menu.Header.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout2.Menu.Icon", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Menu.Icon.Hover", "#252225");
            AddOrUpdate("Theme.Layout2.Menu.Icon.Press", "#252225");
            AddOrUpdate("Theme.Layout2.Menu.LineSeparator", "#252225");
            AddOrUpdate("Theme.Layout2.Menu.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout2.Menu.Text.Hover", "#252225");
            AddOrUpdate("Theme.Layout2.Menu.Text.Press", "#252225");
            AddOrUpdate("Theme.Layout2.Style1.Background", "#dcecff");
            AddOrUpdate("Theme.Layout2.Style1.Icon", "#5b9bd5");
            AddOrUpdate("Theme.Layout2.Style1.Text", "#5b9bd5");
            AddOrUpdate("Theme.Layout2.Style2.Background", "#dcecff");
            AddOrUpdate("Theme.Layout2.Style2.Icon", "#000000");
            AddOrUpdate("Theme.Layout2.Style2.Text", "#000000");
            AddOrUpdate("Theme.Layout2.Style3.Background", "#dcecff");
            AddOrUpdate("Theme.Layout2.Style3.Icon", "#00b050");
            AddOrUpdate("Theme.Layout2.Style3.Text", "#00b050");
            AddOrUpdate("Theme.Layout2.Style4.Background", "#dcecff");
            AddOrUpdate("Theme.Layout2.Style4.Icon", "#bd3939");
            AddOrUpdate("Theme.Layout2.Style4.Text", "#bd3939");
            #endregion Layout2

            #region Layout3
            
            AddOrUpdate("Theme.Layout3.Body.Background", "#d0e6da");
            AddOrUpdate("Theme.Layout3.Body.Background.Hover", "#dbffec");
            AddOrUpdate("Theme.Layout3.Body.Background.Press", "#dbffec");
            AddOrUpdate("Theme.Layout3.Body.ButtonBackground", "");
            AddOrUpdate("Theme.Layout3.Body.ButtonBackground.Disabled", "#d0e6da");
            AddOrUpdate("Theme.Layout3.Body.ButtonBackground.Hover", "#dbffec");
            AddOrUpdate("Theme.Layout3.Body.ButtonBackground.Press", "#dbffec");
            AddOrUpdate("Theme.Layout3.Body.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Body.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout3.Body.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout3.Body.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout3.Body.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Body.ButtonText.Disabled", "#929292");
            AddOrUpdate("Theme.Layout3.Body.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout3.Body.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout3.Body.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Body.FieldBorder", "#00b050");
            AddOrUpdate("Theme.Layout3.Body.Group", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Body.Tab", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Body.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Content.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout3.Content.Background.Focus", "#FFFFFF");
            AddOrUpdate("Theme.Layout3.Content.Background.Readonly", "#FFFFFF");
            AddOrUpdate("Theme.Layout3.Content.Background.Selected", "#FFFFFF");
            AddOrUpdate("Theme.Layout3.Content.ButtonBackground", "");
            AddOrUpdate("Theme.Layout3.Content.ButtonBackground.Disabled", "#d0e6da");
            AddOrUpdate("Theme.Layout3.Content.ButtonBackground.Hover", "#dbffec");
            AddOrUpdate("Theme.Layout3.Content.ButtonBackground.Press", "#dbffec");
            AddOrUpdate("Theme.Layout3.Content.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Content.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout3.Content.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout3.Content.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout3.Content.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Content.ButtonText.Disabled", "#B2B2B2");
            AddOrUpdate("Theme.Layout3.Content.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout3.Content.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout3.Content.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Content.LineSeparator", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Content.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Content.Text.Focus", "#00b050");
            AddOrUpdate("Theme.Layout3.Content.Text.Readonly", "#929292");
            AddOrUpdate("Theme.Layout3.Content.Text.Selected", "#00b050");
            AddOrUpdate("Theme.Layout3.Frame.Background", "#00b050");
            AddOrUpdate("Theme.Layout3.Frame.ButtonBackground.Hover", "#dbffec");
            AddOrUpdate("Theme.Layout3.Frame.ButtonBackground.Press", "#dbffec");
            AddOrUpdate("Theme.Layout3.Frame.ButtonIcon", "#FFFFFF");
            AddOrUpdate("Theme.Layout3.Frame.ButtonIcon.Disabled", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Frame.ButtonIcon.Hover", "#FFFFFF");
            AddOrUpdate("Theme.Layout3.Frame.ButtonIcon.Press", "#000000");
            AddOrUpdate("Theme.Layout3.Frame.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout3.Menu.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout3.Menu.Background.Hover", "#dbffec");
            AddOrUpdate("Theme.Layout3.Menu.Background.Press", "#dbffec");
            AddOrUpdate("Theme.Layout3.Menu.Header.Background", "#00b050");
            AddOrUpdate("Theme.Layout3.Menu.Header.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout3.Menu.Icon", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Menu.Icon.Hover", "#252225");
            AddOrUpdate("Theme.Layout3.Menu.Icon.Press", "#252225");
            AddOrUpdate("Theme.Layout3.Menu.LineSeparator", "#252225");
            AddOrUpdate("Theme.Layout3.Menu.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout3.Menu.Text.Hover", "#252225");
            AddOrUpdate("Theme.Layout3.Menu.Text.Press", "#252225");
            AddOrUpdate("Theme.Layout3.Style1.Background", "#d0e6da");
            AddOrUpdate("Theme.Layout3.Style1.Icon", "#00b050");
            AddOrUpdate("Theme.Layout3.Style1.Text", "#00b050");
            AddOrUpdate("Theme.Layout3.Style2.Background", "#d0e6da");
            AddOrUpdate("Theme.Layout3.Style2.Icon", "#000000");
            AddOrUpdate("Theme.Layout3.Style2.Text", "#000000");
            AddOrUpdate("Theme.Layout3.Style3.Background", "#d0e6da");
            AddOrUpdate("Theme.Layout3.Style3.Icon", "#00b050");
            AddOrUpdate("Theme.Layout3.Style3.Text", "#00b050");
            AddOrUpdate("Theme.Layout3.Style4.Background", "#d0e6da");
            AddOrUpdate("Theme.Layout3.Style4.Icon", "#bd3939");
            AddOrUpdate("Theme.Layout3.Style4.Text", "#bd3939");
            #endregion Layout3

            #region Layout4
            AddOrUpdate("Theme.Layout4.Body.Background", "#dfeced");
            AddOrUpdate("Theme.Layout4.Body.Background.Hover", "#dbfcff");
            AddOrUpdate("Theme.Layout4.Body.Background.Press", "#dbfcff");
            AddOrUpdate("Theme.Layout4.Body.ButtonBackground", "");
            AddOrUpdate("Theme.Layout4.Body.ButtonBackground.Disabled", "#dfeced");
            AddOrUpdate("Theme.Layout4.Body.ButtonBackground.Hover", "#dbfcff");
            AddOrUpdate("Theme.Layout4.Body.ButtonBackground.Press", "#dbfcff");
            AddOrUpdate("Theme.Layout4.Body.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Body.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout4.Body.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout4.Body.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout4.Body.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Body.ButtonText.Disabled", "#929292");
            AddOrUpdate("Theme.Layout4.Body.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout4.Body.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout4.Body.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Body.FieldBorder", "#00838e");
            AddOrUpdate("Theme.Layout4.Body.Group", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Body.Tab", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Body.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Content.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout4.Content.Background.Focus", "#FFFFFF");
            AddOrUpdate("Theme.Layout4.Content.Background.Readonly", "#FFFFFF");
            AddOrUpdate("Theme.Layout4.Content.Background.Selected", "#FFFFFF");
            AddOrUpdate("Theme.Layout4.Content.ButtonBackground", "");
            AddOrUpdate("Theme.Layout4.Content.ButtonBackground.Disabled", "#dfeced");
            AddOrUpdate("Theme.Layout4.Content.ButtonBackground.Hover", "#dbfcff");
            AddOrUpdate("Theme.Layout4.Content.ButtonBackground.Press", "#dbfcff");
            AddOrUpdate("Theme.Layout4.Content.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Content.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout4.Content.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout4.Content.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout4.Content.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Content.ButtonText.Disabled", "#B2B2B2");
            AddOrUpdate("Theme.Layout4.Content.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout4.Content.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout4.Content.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Content.LineSeparator", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Content.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Content.Text.Focus", "#00838e");
            AddOrUpdate("Theme.Layout4.Content.Text.Readonly", "#929292");
            AddOrUpdate("Theme.Layout4.Content.Text.Selected", "#00838e");
            AddOrUpdate("Theme.Layout4.Frame.Background", "#00838e");
            AddOrUpdate("Theme.Layout4.Frame.ButtonBackground.Hover", "#dbfcff");
            AddOrUpdate("Theme.Layout4.Frame.ButtonBackground.Press", "#dbfcff");
            AddOrUpdate("Theme.Layout4.Frame.ButtonIcon", "#FFFFFF");
            AddOrUpdate("Theme.Layout4.Frame.ButtonIcon.Disabled", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Frame.ButtonIcon.Hover", "#FFFFFF");
            AddOrUpdate("Theme.Layout4.Frame.ButtonIcon.Press", "#000000");
            AddOrUpdate("Theme.Layout4.Frame.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout4.Menu.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout4.Menu.Background.Hover", "#dbfcff");
            AddOrUpdate("Theme.Layout4.Menu.Background.Press", "#dbfcff");
            AddOrUpdate("Theme.Layout4.Menu.Header.Background", "#00838e");
            AddOrUpdate("Theme.Layout4.Menu.Header.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout4.Menu.Icon", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Menu.Icon.Hover", "#252225");
            AddOrUpdate("Theme.Layout4.Menu.Icon.Press", "#252225");
            AddOrUpdate("Theme.Layout4.Menu.LineSeparator", "#252225");
            AddOrUpdate("Theme.Layout4.Menu.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout4.Menu.Text.Hover", "#252225");
            AddOrUpdate("Theme.Layout4.Menu.Text.Press", "#252225");
            AddOrUpdate("Theme.Layout4.Style1.Background", "#dfeced");
            AddOrUpdate("Theme.Layout4.Style1.Icon", "#00838e");
            AddOrUpdate("Theme.Layout4.Style1.Text", "#00838e");
            AddOrUpdate("Theme.Layout4.Style2.Background", "#dfeced");
            AddOrUpdate("Theme.Layout4.Style2.Icon", "#000000");
            AddOrUpdate("Theme.Layout4.Style2.Text", "#000000");
            AddOrUpdate("Theme.Layout4.Style3.Background", "#dfeced");
            AddOrUpdate("Theme.Layout4.Style3.Icon", "#00b050");
            AddOrUpdate("Theme.Layout4.Style3.Text", "#00b050");
            AddOrUpdate("Theme.Layout4.Style4.Background", "#dfeced");
            AddOrUpdate("Theme.Layout4.Style4.Icon", "#bd3939");
            AddOrUpdate("Theme.Layout4.Style4.Text", "#bd3939");
            #endregion Layout4

            #region Layout5
            AddOrUpdate("Theme.Layout5.Body.Background", "#eee0e0");
            AddOrUpdate("Theme.Layout5.Body.Background.Hover", "#ffdbdb");
            AddOrUpdate("Theme.Layout5.Body.Background.Press", "#ffdbdb");
            AddOrUpdate("Theme.Layout5.Body.ButtonBackground", "");
            AddOrUpdate("Theme.Layout5.Body.ButtonBackground.Disabled", "#eee0e0");
            AddOrUpdate("Theme.Layout5.Body.ButtonBackground.Hover", "#ffdbdb");
            AddOrUpdate("Theme.Layout5.Body.ButtonBackground.Press", "#ffdbdb");
            AddOrUpdate("Theme.Layout5.Body.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Body.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout5.Body.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout5.Body.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout5.Body.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Body.ButtonText.Disabled", "#929292");
            AddOrUpdate("Theme.Layout5.Body.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout5.Body.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout5.Body.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Body.FieldBorder", "#bd3939");
            AddOrUpdate("Theme.Layout5.Body.Group", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Body.Tab", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Body.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Content.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout5.Content.Background.Focus", "#FFFFFF");
            AddOrUpdate("Theme.Layout5.Content.Background.Readonly", "#FFFFFF");
            AddOrUpdate("Theme.Layout5.Content.Background.Selected", "#FFFFFF");
            AddOrUpdate("Theme.Layout5.Content.ButtonBackground", "");
            AddOrUpdate("Theme.Layout5.Content.ButtonBackground.Disabled", "#eee0e0");
            AddOrUpdate("Theme.Layout5.Content.ButtonBackground.Hover", "#ffdbdb");
            AddOrUpdate("Theme.Layout5.Content.ButtonBackground.Press", "#ffdbdb");
            AddOrUpdate("Theme.Layout5.Content.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Content.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout5.Content.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout5.Content.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout5.Content.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Content.ButtonText.Disabled", "#B2B2B2");
            AddOrUpdate("Theme.Layout5.Content.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout5.Content.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout5.Content.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Content.LineSeparator", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Content.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Content.Text.Focus", "#bd3939");
            AddOrUpdate("Theme.Layout5.Content.Text.Readonly", "#929292");
            AddOrUpdate("Theme.Layout5.Content.Text.Selected", "#bd3939");
            AddOrUpdate("Theme.Layout5.Frame.Background", "#bd3939");
            AddOrUpdate("Theme.Layout5.Frame.ButtonBackground.Hover", "#ffdbdb");
            AddOrUpdate("Theme.Layout5.Frame.ButtonBackground.Press", "#ffdbdb");
            AddOrUpdate("Theme.Layout5.Frame.ButtonIcon", "#FFFFFF");
            AddOrUpdate("Theme.Layout5.Frame.ButtonIcon.Disabled", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Frame.ButtonIcon.Hover", "#FFFFFF");
            AddOrUpdate("Theme.Layout5.Frame.ButtonIcon.Press", "#000000");
            AddOrUpdate("Theme.Layout5.Frame.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout5.Menu.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout5.Menu.Background.Hover", "#ffdbdb");
            AddOrUpdate("Theme.Layout5.Menu.Background.Press", "#ffdbdb");
            AddOrUpdate("Theme.Layout5.Menu.Header.Background", "#bd3939");
            AddOrUpdate("Theme.Layout5.Menu.Header.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout5.Menu.Icon", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Menu.Icon.Hover", "#252225");
            AddOrUpdate("Theme.Layout5.Menu.Icon.Press", "#252225");
            AddOrUpdate("Theme.Layout5.Menu.LineSeparator", "#252225");
            AddOrUpdate("Theme.Layout5.Menu.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout5.Menu.Text.Hover", "#252225");
            AddOrUpdate("Theme.Layout5.Menu.Text.Press", "#252225");
            AddOrUpdate("Theme.Layout5.Style1.Background", "#eee0e0");
            AddOrUpdate("Theme.Layout5.Style1.Icon", "#bd3939");
            AddOrUpdate("Theme.Layout5.Style1.Text", "#bd3939");
            AddOrUpdate("Theme.Layout5.Style2.Background", "#eee0e0");
            AddOrUpdate("Theme.Layout5.Style2.Icon", "#000000");
            AddOrUpdate("Theme.Layout5.Style2.Text", "#000000");
            AddOrUpdate("Theme.Layout5.Style3.Background", "#eee0e0");
            AddOrUpdate("Theme.Layout5.Style3.Icon", "#00b050");
            AddOrUpdate("Theme.Layout5.Style3.Text", "#00b050");
            AddOrUpdate("Theme.Layout5.Style4.Background", "#eee0e0");
            AddOrUpdate("Theme.Layout5.Style4.Icon", "#bd3939");
            AddOrUpdate("Theme.Layout5.Style4.Text", "#bd3939");
            #endregion Layout5

            #region Layout6
            AddOrUpdate("Theme.Layout6.Body.Background", "#eddfe7");
            AddOrUpdate("Theme.Layout6.Body.Background.Hover", "#ffdbf0");
            AddOrUpdate("Theme.Layout6.Body.Background.Press", "#ffdbf0");
            AddOrUpdate("Theme.Layout6.Body.ButtonBackground", "");
            AddOrUpdate("Theme.Layout6.Body.ButtonBackground.Disabled", "#eddfe7");
            AddOrUpdate("Theme.Layout6.Body.ButtonBackground.Hover", "#ffdbf0");
            AddOrUpdate("Theme.Layout6.Body.ButtonBackground.Press", "#ffdbf0");
            AddOrUpdate("Theme.Layout6.Body.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Body.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout6.Body.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout6.Body.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout6.Body.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Body.ButtonText.Disabled", "#929292");
            AddOrUpdate("Theme.Layout6.Body.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout6.Body.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout6.Body.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Body.FieldBorder", "#B52476");
            AddOrUpdate("Theme.Layout6.Body.Group", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Body.Tab", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Body.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Content.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout6.Content.Background.Focus", "#FFFFFF");
            AddOrUpdate("Theme.Layout6.Content.Background.Readonly", "#FFFFFF");
            AddOrUpdate("Theme.Layout6.Content.Background.Selected", "#FFFFFF");
            AddOrUpdate("Theme.Layout6.Content.ButtonBackground", "");
            AddOrUpdate("Theme.Layout6.Content.ButtonBackground.Disabled", "#eddfe7");
            AddOrUpdate("Theme.Layout6.Content.ButtonBackground.Hover", "#ffdbf0");
            AddOrUpdate("Theme.Layout6.Content.ButtonBackground.Press", "#ffdbf0");
            AddOrUpdate("Theme.Layout6.Content.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Content.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout6.Content.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout6.Content.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout6.Content.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Content.ButtonText.Disabled", "#B2B2B2");
            AddOrUpdate("Theme.Layout6.Content.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout6.Content.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout6.Content.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Content.LineSeparator", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Content.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Content.Text.Focus", "#B52476");
            AddOrUpdate("Theme.Layout6.Content.Text.Readonly", "#929292");
            AddOrUpdate("Theme.Layout6.Content.Text.Selected", "#B52476");
            AddOrUpdate("Theme.Layout6.Frame.Background", "#B52476");
            AddOrUpdate("Theme.Layout6.Frame.ButtonBackground.Hover", "#ffdbf0");
            AddOrUpdate("Theme.Layout6.Frame.ButtonBackground.Press", "#ffdbf0");
            AddOrUpdate("Theme.Layout6.Frame.ButtonIcon", "#FFFFFF");
            AddOrUpdate("Theme.Layout6.Frame.ButtonIcon.Disabled", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Frame.ButtonIcon.Hover", "#FFFFFF");
            AddOrUpdate("Theme.Layout6.Frame.ButtonIcon.Press", "#000000");
            AddOrUpdate("Theme.Layout6.Frame.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout6.Menu.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout6.Menu.Background.Hover", "#ffdbf0");
            AddOrUpdate("Theme.Layout6.Menu.Background.Press", "#ffdbf0");
            AddOrUpdate("Theme.Layout6.Menu.Header.Background", "#B52476");
            AddOrUpdate("Theme.Layout6.Menu.Header.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout6.Menu.Icon", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Menu.Icon.Hover", "#252225");
            AddOrUpdate("Theme.Layout6.Menu.Icon.Press", "#252225");
            AddOrUpdate("Theme.Layout6.Menu.LineSeparator", "#252225");
            AddOrUpdate("Theme.Layout6.Menu.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout6.Menu.Text.Hover", "#252225");
            AddOrUpdate("Theme.Layout6.Menu.Text.Press", "#252225");
            AddOrUpdate("Theme.Layout6.Style1.Background", "#eddfe7");
            AddOrUpdate("Theme.Layout6.Style1.Icon", "#B52476");
            AddOrUpdate("Theme.Layout6.Style1.Text", "#B52476");
            AddOrUpdate("Theme.Layout6.Style2.Background", "#eddfe7");
            AddOrUpdate("Theme.Layout6.Style2.Icon", "#000000");
            AddOrUpdate("Theme.Layout6.Style2.Text", "#000000");
            AddOrUpdate("Theme.Layout6.Style3.Background", "#eddfe7");
            AddOrUpdate("Theme.Layout6.Style3.Icon", "#00b050");
            AddOrUpdate("Theme.Layout6.Style3.Text", "#00b050");
            AddOrUpdate("Theme.Layout6.Style4.Background", "#eddfe7");
            AddOrUpdate("Theme.Layout6.Style4.Icon", "#bd3939");
            AddOrUpdate("Theme.Layout6.Style4.Text", "#bd3939");
            #endregion Layout6

            #region Layout7
            AddOrUpdate("Theme.Layout7.Body.Background", "#f4e2d4");
            AddOrUpdate("Theme.Layout7.Body.Background.Hover", "#ffebdb");
            AddOrUpdate("Theme.Layout7.Body.Background.Press", "#ffebdb");
            AddOrUpdate("Theme.Layout7.Body.ButtonBackground", "");
            AddOrUpdate("Theme.Layout7.Body.ButtonBackground.Disabled", "#f4e2d4");
            AddOrUpdate("Theme.Layout7.Body.ButtonBackground.Hover", "#ffebdb");
            AddOrUpdate("Theme.Layout7.Body.ButtonBackground.Press", "#ffebdb");
            AddOrUpdate("Theme.Layout7.Body.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Body.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout7.Body.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout7.Body.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout7.Body.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Body.ButtonText.Disabled", "#929292");
            AddOrUpdate("Theme.Layout7.Body.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout7.Body.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout7.Body.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Body.FieldBorder", "#f5801f");
            AddOrUpdate("Theme.Layout7.Body.Group", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Body.Tab", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Body.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Content.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout7.Content.Background.Focus", "#FFFFFF");
            AddOrUpdate("Theme.Layout7.Content.Background.Readonly", "#FFFFFF");
            AddOrUpdate("Theme.Layout7.Content.Background.Selected", "#FFFFFF");
            AddOrUpdate("Theme.Layout7.Content.ButtonBackground", "");
            AddOrUpdate("Theme.Layout7.Content.ButtonBackground.Disabled", "#f4e2d4");
            AddOrUpdate("Theme.Layout7.Content.ButtonBackground.Hover", "#ffebdb");
            AddOrUpdate("Theme.Layout7.Content.ButtonBackground.Press", "#ffebdb");
            AddOrUpdate("Theme.Layout7.Content.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Content.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout7.Content.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout7.Content.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout7.Content.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Content.ButtonText.Disabled", "#B2B2B2");
            AddOrUpdate("Theme.Layout7.Content.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout7.Content.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout7.Content.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Content.LineSeparator", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Content.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Content.Text.Focus", "#f5801f");
            AddOrUpdate("Theme.Layout7.Content.Text.Readonly", "#929292");
            AddOrUpdate("Theme.Layout7.Content.Text.Selected", "#f5801f");
            AddOrUpdate("Theme.Layout7.Frame.Background", "#f5801f");
            AddOrUpdate("Theme.Layout7.Frame.ButtonBackground.Hover", "#ffebdb");
            AddOrUpdate("Theme.Layout7.Frame.ButtonBackground.Press", "#ffebdb");
            AddOrUpdate("Theme.Layout7.Frame.ButtonIcon", "#FFFFFF");
            AddOrUpdate("Theme.Layout7.Frame.ButtonIcon.Disabled", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Frame.ButtonIcon.Hover", "#FFFFFF");
            AddOrUpdate("Theme.Layout7.Frame.ButtonIcon.Press", "#000000");
            AddOrUpdate("Theme.Layout7.Frame.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout7.Menu.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout7.Menu.Background.Hover", "#ffebdb");
            AddOrUpdate("Theme.Layout7.Menu.Background.Press", "#ffebdb");
            AddOrUpdate("Theme.Layout7.Menu.Header.Background", "#f5801f");
            AddOrUpdate("Theme.Layout7.Menu.Header.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout7.Menu.Icon", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Menu.Icon.Hover", "#252225");
            AddOrUpdate("Theme.Layout7.Menu.Icon.Press", "#252225");
            AddOrUpdate("Theme.Layout7.Menu.LineSeparator", "#252225");
            AddOrUpdate("Theme.Layout7.Menu.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout7.Menu.Text.Hover", "#252225");
            AddOrUpdate("Theme.Layout7.Menu.Text.Press", "#252225");
            AddOrUpdate("Theme.Layout7.Style1.Background", "#f4e2d4");
            AddOrUpdate("Theme.Layout7.Style1.Icon", "#f5801f");
            AddOrUpdate("Theme.Layout7.Style1.Text", "#f5801f");
            AddOrUpdate("Theme.Layout7.Style2.Background", "#f4e2d4");
            AddOrUpdate("Theme.Layout7.Style2.Icon", "#000000");
            AddOrUpdate("Theme.Layout7.Style2.Text", "#000000");
            AddOrUpdate("Theme.Layout7.Style3.Background", "#f4e2d4");
            AddOrUpdate("Theme.Layout7.Style3.Icon", "#00b050");
            AddOrUpdate("Theme.Layout7.Style3.Text", "#00b050");
            AddOrUpdate("Theme.Layout7.Style4.Background", "#f4e2d4");
            AddOrUpdate("Theme.Layout7.Style4.Icon", "#bd3939");
            AddOrUpdate("Theme.Layout7.Style4.Text", "#bd3939");
            #endregion Layout7

            #region Layout8
            AddOrUpdate("Theme.Layout8.Body.Background", "#d0e6da");
            AddOrUpdate("Theme.Layout8.Body.Background.Hover", "#dbffec");
            AddOrUpdate("Theme.Layout8.Body.Background.Press", "#dbffec");
            AddOrUpdate("Theme.Layout8.Body.ButtonBackground", "");
            AddOrUpdate("Theme.Layout8.Body.ButtonBackground.Disabled", "#d0e6da");
            AddOrUpdate("Theme.Layout8.Body.ButtonBackground.Hover", "#dbffec");
            AddOrUpdate("Theme.Layout8.Body.ButtonBackground.Press", "#dbffec");
            AddOrUpdate("Theme.Layout8.Body.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Body.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout8.Body.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout8.Body.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout8.Body.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Body.ButtonText.Disabled", "#929292");
            AddOrUpdate("Theme.Layout8.Body.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout8.Body.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout8.Body.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Body.FieldBorder", "#00b050");
            AddOrUpdate("Theme.Layout8.Body.Group", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Body.Tab", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Body.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Content.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout8.Content.Background.Focus", "#FFFFFF");
            AddOrUpdate("Theme.Layout8.Content.Background.Readonly", "#FFFFFF");
            AddOrUpdate("Theme.Layout8.Content.Background.Selected", "#FFFFFF");
            AddOrUpdate("Theme.Layout8.Content.ButtonBackground", "");
            AddOrUpdate("Theme.Layout8.Content.ButtonBackground.Disabled", "#d0e6da");
            AddOrUpdate("Theme.Layout8.Content.ButtonBackground.Hover", "#dbffec");
            AddOrUpdate("Theme.Layout8.Content.ButtonBackground.Press", "#dbffec");
            AddOrUpdate("Theme.Layout8.Content.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Content.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout8.Content.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout8.Content.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout8.Content.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Content.ButtonText.Disabled", "#B2B2B2");
            AddOrUpdate("Theme.Layout8.Content.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout8.Content.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout8.Content.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Content.LineSeparator", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Content.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Content.Text.Focus", "#00b050");
            AddOrUpdate("Theme.Layout8.Content.Text.Readonly", "#929292");
            AddOrUpdate("Theme.Layout8.Content.Text.Selected", "#00b050");
            AddOrUpdate("Theme.Layout8.Frame.Background", "#00b050");
            AddOrUpdate("Theme.Layout8.Frame.ButtonBackground.Hover", "#dbffec");
            AddOrUpdate("Theme.Layout8.Frame.ButtonBackground.Press", "#dbffec");
            AddOrUpdate("Theme.Layout8.Frame.ButtonIcon", "#FFFFFF");
            AddOrUpdate("Theme.Layout8.Frame.ButtonIcon.Disabled", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Frame.ButtonIcon.Hover", "#FFFFFF");
            AddOrUpdate("Theme.Layout8.Frame.ButtonIcon.Press", "#000000");
            AddOrUpdate("Theme.Layout8.Frame.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout8.Menu.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout8.Menu.Background.Hover", "#dbffec");
            AddOrUpdate("Theme.Layout8.Menu.Background.Press", "#dbffec");
            AddOrUpdate("Theme.Layout8.Menu.Header.Background", "#00b050");
            AddOrUpdate("Theme.Layout8.Menu.Header.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout8.Menu.Icon", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Menu.Icon.Hover", "#252225");
            AddOrUpdate("Theme.Layout8.Menu.Icon.Press", "#252225");
            AddOrUpdate("Theme.Layout8.Menu.LineSeparator", "#252225");
            AddOrUpdate("Theme.Layout8.Menu.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout8.Menu.Text.Hover", "#252225");
            AddOrUpdate("Theme.Layout8.Menu.Text.Press", "#252225");
            AddOrUpdate("Theme.Layout8.Style1.Background", "#d0e6da");
            AddOrUpdate("Theme.Layout8.Style1.Icon", "#00b050");
            AddOrUpdate("Theme.Layout8.Style1.Text", "#00b050");
            AddOrUpdate("Theme.Layout8.Style2.Background", "#d0e6da");
            AddOrUpdate("Theme.Layout8.Style2.Icon", "#000000");
            AddOrUpdate("Theme.Layout8.Style2.Text", "#000000");
            AddOrUpdate("Theme.Layout8.Style3.Background", "#d0e6da");
            AddOrUpdate("Theme.Layout8.Style3.Icon", "#00b050");
            AddOrUpdate("Theme.Layout8.Style3.Text", "#00b050");
            AddOrUpdate("Theme.Layout8.Style4.Background", "#d0e6da");
            AddOrUpdate("Theme.Layout8.Style4.Icon", "#bd3939");
            AddOrUpdate("Theme.Layout8.Style4.Text", "#bd3939");
            #endregion Layout8

            #region Layout9
            AddOrUpdate("Theme.Layout9.Body.Background", "#e4e4e4");
            AddOrUpdate("Theme.Layout9.Body.Background.Hover", "#f2f2f2");
            AddOrUpdate("Theme.Layout9.Body.Background.Press", "#f2f2f2");
            AddOrUpdate("Theme.Layout9.Body.ButtonBackground", "");
            AddOrUpdate("Theme.Layout9.Body.ButtonBackground.Disabled", "#e4e4e4");
            AddOrUpdate("Theme.Layout9.Body.ButtonBackground.Hover", "#f2f2f2");
            AddOrUpdate("Theme.Layout9.Body.ButtonBackground.Press", "#f2f2f2");
            AddOrUpdate("Theme.Layout9.Body.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Body.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout9.Body.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout9.Body.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout9.Body.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Body.ButtonText.Disabled", "#929292");
            AddOrUpdate("Theme.Layout9.Body.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout9.Body.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout9.Body.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Body.FieldBorder", "#7c7c7c");
            AddOrUpdate("Theme.Layout9.Body.Group", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Body.Tab", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Body.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Content.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout9.Content.Background.Focus", "#FFFFFF");
            AddOrUpdate("Theme.Layout9.Content.Background.Readonly", "#FFFFFF");
            AddOrUpdate("Theme.Layout9.Content.Background.Selected", "#FFFFFF");
            AddOrUpdate("Theme.Layout9.Content.ButtonBackground", "");
            AddOrUpdate("Theme.Layout9.Content.ButtonBackground.Disabled", "#e4e4e4");
            AddOrUpdate("Theme.Layout9.Content.ButtonBackground.Hover", "#f2f2f2");
            AddOrUpdate("Theme.Layout9.Content.ButtonBackground.Press", "#f2f2f2");
            AddOrUpdate("Theme.Layout9.Content.ButtonIcon", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Content.ButtonIcon.Disabled", "#929292");
            AddOrUpdate("Theme.Layout9.Content.ButtonIcon.Hover", "#252225");
            AddOrUpdate("Theme.Layout9.Content.ButtonIcon.Press", "#252225");
            AddOrUpdate("Theme.Layout9.Content.ButtonText", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Content.ButtonText.Disabled", "#B2B2B2");
            AddOrUpdate("Theme.Layout9.Content.ButtonText.Hover", "#252225");
            AddOrUpdate("Theme.Layout9.Content.ButtonText.Press", "#252225");
            AddOrUpdate("Theme.Layout9.Content.Caption", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Content.LineSeparator", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Content.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Content.Text.Focus", "#7c7c7c");
            AddOrUpdate("Theme.Layout9.Content.Text.Readonly", "#929292");
            AddOrUpdate("Theme.Layout9.Content.Text.Selected", "#7c7c7c");
            AddOrUpdate("Theme.Layout9.Frame.Background", "#7c7c7c");
            AddOrUpdate("Theme.Layout9.Frame.ButtonBackground.Hover", "#f2f2f2");
            AddOrUpdate("Theme.Layout9.Frame.ButtonBackground.Press", "#f2f2f2");
            AddOrUpdate("Theme.Layout9.Frame.ButtonIcon", "#FFFFFF");
            AddOrUpdate("Theme.Layout9.Frame.ButtonIcon.Disabled", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Frame.ButtonIcon.Hover", "#FFFFFF");
            AddOrUpdate("Theme.Layout9.Frame.ButtonIcon.Press", "#000000");
            AddOrUpdate("Theme.Layout9.Frame.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout9.Menu.Background", "#FFFFFF");
            AddOrUpdate("Theme.Layout9.Menu.Background.Hover", "#f2f2f2");
            AddOrUpdate("Theme.Layout9.Menu.Background.Press", "#f2f2f2");
            AddOrUpdate("Theme.Layout9.Menu.Header.Background", "#7c7c7c");
            AddOrUpdate("Theme.Layout9.Menu.Header.Text", "#FFFFFF");
            AddOrUpdate("Theme.Layout9.Menu.Icon", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Menu.Icon.Hover", "#252225");
            AddOrUpdate("Theme.Layout9.Menu.Icon.Press", "#252225");
            AddOrUpdate("Theme.Layout9.Menu.LineSeparator", "#252225");
            AddOrUpdate("Theme.Layout9.Menu.Text", "#4A4A4A");
            AddOrUpdate("Theme.Layout9.Menu.Text.Hover", "#252225");
            AddOrUpdate("Theme.Layout9.Menu.Text.Press", "#252225");
            AddOrUpdate("Theme.Layout9.Style1.Background", "#e4e4e4");
            AddOrUpdate("Theme.Layout9.Style1.Icon", "#7c7c7c");
            AddOrUpdate("Theme.Layout9.Style1.Text", "#7c7c7c");
            AddOrUpdate("Theme.Layout9.Style2.Background", "#e4e4e4");
            AddOrUpdate("Theme.Layout9.Style2.Icon", "#000000");
            AddOrUpdate("Theme.Layout9.Style2.Text", "#000000");
            AddOrUpdate("Theme.Layout9.Style3.Background", "#e4e4e4");
            AddOrUpdate("Theme.Layout9.Style3.Icon", "#00b050");
            AddOrUpdate("Theme.Layout9.Style3.Text", "#00b050");
            AddOrUpdate("Theme.Layout9.Style4.Background", "#e4e4e4");
            AddOrUpdate("Theme.Layout9.Style4.Icon", "#bd3939");
            AddOrUpdate("Theme.Layout9.Style4.Text", "#bd3939");
            #endregion Layout9

            // Stored without a Theme or Page prefix, so GetPropertyValue is the getter that finds
            // this key; GetPagePropertyValue would add "Page." and miss it.
            AddOrUpdate("Login.ActivateBiometricalLogin", "0");
            // Stores nothing in the dictionary. The exact name routes to the flag branch and sets
            // TableHelperCls.BlobColumnHandlingIsActivated to false, so each load starts with the
            // flag off until a database row with the value "1" turns it on.
            AddOrUpdate("BLOB_ASYNC", "0");

            // Each card/list variant starts with its counterpart's default in every layout that has one.
            foreach (LayoutIds layout in Enum.GetValues(typeof(LayoutIds)))
                foreach (var variant in CardListThemeDefaults)
                {
                    // Enum.GetValues yields Default and Layout1 to Layout10. Each counterpart
                    // colour is read with the string overload, which neither parses the id nor
                    // falls back to Layout1. Default has no entries of its own, so it gets no
                    // variants, and a layout without a given counterpart skips that variant. This
                    // runs before the database rows are read, so a stored row for a counterpart
                    // such as Content_Text changes that colour but not the variant copied from its
                    // default.
                    var value = GetThemePropertyValue((int)layout, variant.Value.GetDotSeparatedName());
                    // The copy goes through the default branch of AddOrUpdate again under
                    // "Theme.<layout>.<variant name>", lower-cased once more. An existing key of
                    // that name is overwritten.
                    if (value != null)
                        AddOrUpdate(string.Format("{0}.{1}.{2}", MainProperty.Theme, layout, variant.Key.GetDotSeparatedName()), value);
                }

            #endregion Theme
        }

        /// <summary>
        /// Its member names, not its numbers, enter the keys through string.Format. They produce
        /// the "Theme." and "Page." prefixes that must match the literals in InitDefaults, so
        /// renaming a member breaks every lookup under it.
        /// </summary>
        public enum MainProperty
        {
            Theme = 0,
            Page = 1
        }

        /// <summary>
        /// Also used only by name in keys: casting 3 and formatting it gives "Layout3", 0 gives
        /// "Default", and an undefined value gives its bare number. Default has no block in
        /// InitDefaults, so its colours come from the Layout1 fallback of the PropertyName overload
        /// of GetThemePropertyValue. The members returned by Enum.GetValues also decide which
        /// layouts receive card/list variants.
        /// </summary>
        private enum LayoutIds
        {
            Default = 0,
            Layout1 = 1,
            Layout2 = 2,
            Layout3 = 3,
            Layout4 = 4,
            Layout5 = 5,
            Layout6 = 6,
            Layout7 = 7,
            Layout8 = 8,
            Layout9 = 9,
            Layout10 = 10
        }

        /// <summary>
        /// The key text for each member comes from its GetDotSeparatedName result, and the getter
        /// that reads it adds the prefix. Theme members are looked up under
        /// "Theme.&lt;layout&gt;.", page members under "Page.", and GetPropertyValue uses the name
        /// alone. Nothing ties a member to one getter, so passing it to the wrong one builds a
        /// different key.
        /// </summary>
        public enum PropertyName
        {
            #region Theme

            /// <summary>
            /// The theme members have explicit numbers from 0 to 60. Members added in other regions
            /// therefore do not renumber them.
            /// </summary>
            Frame_Background = 0,
            Frame_Text = 1,
            Frame_ButtonIcon = 2,
            Frame_ButtonIcon_Hover = 3,
            Frame_ButtonIcon_Press = 4,
            Frame_ButtonIcon_Disabled = 5,
            Body_Background = 6,
            Body_Background_Hover = 7,
            Body_Background_Press = 8,
            Body_Text = 9,
            Body_FieldBorder = 10,
            Body_Tab = 11,
            Body_Caption = 12,
            Body_Group = 13,
            Body_ButtonBackground = 14,
            Body_ButtonIcon = 15,
            Body_ButtonText = 16,
            Body_ButtonBackground_Hover = 17,
            Body_ButtonIcon_Hover = 18,
            Body_ButtonText_Hover = 19,
            Body_ButtonBackground_Press = 20,
            Body_ButtonIcon_Press = 21,
            Body_ButtonText_Press = 22,
            Body_ButtonBackground_Disabled = 23,
            Body_ButtonIcon_Disabled = 24,
            Body_ButtonText_Disabled = 25,
            Content_Background = 26,
            /// <summary>
            /// InitDefaults writes no key containing TileBackground for any layout, so this member
            /// finds a value only where a database row supplies one.
            /// </summary>
            Content_TileBackground = 27,
            Content_Text = 28,
            Content_Caption = 29,
            Content_Background_Focus = 30,
            Content_Text_Focus = 31,
            Content_Background_Selected = 32,
            Content_Text_Selected = 33,
            Content_Background_Readonly = 34,
            Content_Text_Readonly = 35,
            Content_ButtonBackground = 36,
            Content_ButtonIcon = 37,
            Content_ButtonText = 38,
            Content_ButtonBackground_Hover = 39,
            Content_ButtonIcon_Hover = 40,
            Content_ButtonText_Hover = 41,
            Content_ButtonBackground_Press = 42,
            Content_ButtonIcon_Press = 43,
            Content_ButtonText_Press = 44,
            Content_ButtonBackground_Disabled = 45,
            Content_ButtonIcon_Disabled = 46,
            Content_ButtonText_Disabled = 47,
            Content_LineSeparator = 48,
            Menu_Background = 49,
            Menu_Header_Background = 50,
            Menu_Header_Text = 51,
            Menu_Icon = 52,
            Menu_Text = 53,
            Menu_Background_Hover = 54,
            Menu_Icon_Hover = 55,
            Menu_Text_Hover = 56,
            Menu_Background_Press = 57,
            Menu_Icon_Press = 58,
            Menu_Text_Press = 59,
            Menu_LineSeparator = 60,

            #endregion Theme

            #region Page

            /// <summary>
            /// The page members continue the explicit numbering after Menu_LineSeparator at 60. The
            /// class documentation ties them to keys such as Page.MainMenu.Style, which
            /// GetPagePropertyValue builds with the Page prefix.
            /// </summary>
            MainMenu_Style = 61,
            MainMenu_Type = 62,
            MainMenu_Background_Image_URL = 63,
            /// <summary>
            /// From here the numbers are implicit, each one more than the previous member.
            /// MainMenu_Background_Image_Serial is 64, Login_Background_Image_URL 65,
            /// Login_Background_Image_Serial 66 and Login_ActivateBiometricalLogin 67. Inserting a
            /// member above shifts every later number, which matters wherever these values are
            /// stored or compared as integers.
            /// </summary>
            MainMenu_Background_Image_Serial,
            Login_Background_Image_URL,
            Login_Background_Image_Serial,
            /// <summary>
            /// Though listed with the page members, its default is stored without the Page prefix.
            /// GetPropertyValue, not GetPagePropertyValue, finds it.
            /// </summary>
            Login_ActivateBiometricalLogin,

            #endregion Page

            #region Card and list variants of theme colours (defaults from their Content_ / Body_ counterparts, see CardListThemeDefaults)

            /// <summary>
            /// The variants continue the implicit numbering: ButtonBackgroundCard is 68, and
            /// TaskCardFieldValueColor, the last, is 101. Each member here has an entry in
            /// CardListThemeDefaults. A member left out of that map gets no default in any layout,
            /// and a member listed there twice makes the map's initializer throw the first time the
            /// class is used.
            /// </summary>
            ButtonBackgroundCard, ButtonBackgroundList, ButtonIconCard, ButtonIconList, ButtonFontCard, ButtonFontList,
            FieldLabelColorCard, FieldLabelColorList, FieldBackgroundColorCard, FieldBackgroundColorList, FieldTextColorCard, FieldTextColorList,
            ButtonBackgroundCardHover, ButtonBackgroundListHover, ButtonIconCardHover, ButtonIconListHover, ButtonFontCardHover, ButtonFontListHover,
            ButtonBackgroundCardPress, ButtonBackgroundListPress, ButtonIconCardPress, ButtonIconListPress, ButtonFontCardPress, ButtonFontListPress,
            ButtonBackgroundCardDisabled, ButtonBackgroundListDisabled, ButtonIconCardDisabled, ButtonIconListDisabled, ButtonFontCardDisabled, ButtonFontListDisabled,
            /// <summary>
            /// These task card members do not follow the Card-to-Content, List-to-Body pattern of
            /// the rows above. In CardListThemeDefaults two of them start from Content colours and
            /// two from Body colours; for example, TaskCardFieldIndicatorColor starts from
            /// Body_ButtonText_Disabled.
            /// </summary>
            TaskCardBoxEmptyTextColor, TaskCardFieldIndicatorColor, TaskCardTextColorGeneral, TaskCardFieldValueColor

            #endregion
        }

        /// <summary>
        /// The card (Content_) and list (Body_) theme colour each variant starts from in every layout.
        /// </summary>
        private static readonly Dictionary<PropertyName, PropertyName> CardListThemeDefaults = new Dictionary<PropertyName, PropertyName>
        {
            { PropertyName.ButtonBackgroundCard, PropertyName.Content_ButtonBackground }, { PropertyName.ButtonBackgroundList, PropertyName.Body_ButtonBackground },
            { PropertyName.ButtonIconCard, PropertyName.Content_ButtonIcon }, { PropertyName.ButtonIconList, PropertyName.Body_ButtonIcon },
            { PropertyName.ButtonFontCard, PropertyName.Content_ButtonText }, { PropertyName.ButtonFontList, PropertyName.Body_ButtonText },
            { PropertyName.FieldLabelColorCard, PropertyName.Content_Caption }, { PropertyName.FieldLabelColorList, PropertyName.Body_Caption },
            { PropertyName.FieldBackgroundColorCard, PropertyName.Content_Background }, { PropertyName.FieldBackgroundColorList, PropertyName.Body_Background },
            { PropertyName.FieldTextColorCard, PropertyName.Content_Text }, { PropertyName.FieldTextColorList, PropertyName.Body_Text },
            { PropertyName.ButtonBackgroundCardHover, PropertyName.Content_ButtonBackground_Hover }, { PropertyName.ButtonBackgroundListHover, PropertyName.Body_ButtonBackground_Hover },
            { PropertyName.ButtonIconCardHover, PropertyName.Content_ButtonIcon_Hover }, { PropertyName.ButtonIconListHover, PropertyName.Body_ButtonIcon_Hover },
            { PropertyName.ButtonFontCardHover, PropertyName.Content_ButtonText_Hover }, { PropertyName.ButtonFontListHover, PropertyName.Body_ButtonText_Hover },
            { PropertyName.ButtonBackgroundCardPress, PropertyName.Content_ButtonBackground_Press }, { PropertyName.ButtonBackgroundListPress, PropertyName.Body_ButtonBackground_Press },
            { PropertyName.ButtonIconCardPress, PropertyName.Content_ButtonIcon_Press }, { PropertyName.ButtonIconListPress, PropertyName.Body_ButtonIcon_Press },
            { PropertyName.ButtonFontCardPress, PropertyName.Content_ButtonText_Press }, { PropertyName.ButtonFontListPress, PropertyName.Body_ButtonText_Press },
            { PropertyName.ButtonBackgroundCardDisabled, PropertyName.Content_ButtonBackground_Disabled }, { PropertyName.ButtonBackgroundListDisabled, PropertyName.Body_ButtonBackground_Disabled },
            { PropertyName.ButtonIconCardDisabled, PropertyName.Content_ButtonIcon_Disabled }, { PropertyName.ButtonIconListDisabled, PropertyName.Body_ButtonIcon_Disabled },
            { PropertyName.ButtonFontCardDisabled, PropertyName.Content_ButtonText_Disabled }, { PropertyName.ButtonFontListDisabled, PropertyName.Body_ButtonText_Disabled },
            { PropertyName.TaskCardBoxEmptyTextColor, PropertyName.Content_Text_Readonly }, { PropertyName.TaskCardFieldIndicatorColor, PropertyName.Body_ButtonText_Disabled },
            { PropertyName.TaskCardTextColorGeneral, PropertyName.Content_Text }, { PropertyName.TaskCardFieldValueColor, PropertyName.Body_Text },
        };
    }
}
