/*
 * Two button item types share the IDalButtonBase property set: DalButton is a plain item of type
 * Button, and DalLaunchButton is a DalField, so it also carries field data such as the NAV field
 * name and layout. Both constructors call the Init extension, which fills the hover, press and
 * disabled colors from the page theme, using card variants on card pages and list variants
 * otherwise. Init climbs from the line through its tab and element to the page, so the line passed
 * in must already belong to a tab of an element of a page whose ThemeId is set.
 */
using EldeNo.ComplexDataTypes;
using EldeNo.AppPropertyManagement;
using static EldeNo.AppPropertyManagement.AppPropertyManager;

namespace EldeNo.Dal.Page
{
    public class DalButton : DalItem, IDalButtonBase
    {
        public int RelativeWidth { get; set; }
        public string Icon { get; set; }
        public BrarariaColor IconColor { get; set; }
        public string LinkedBrarariaPage { get; set; }
        public string CustomTableRelation { get; set; }
        public bool IsLaunchButton { get; set; }
        public BrarariaColor ButtonBackgroundHover { get ; set; }
        public BrarariaColor ButtonIconHover { get; set; }
        public BrarariaColor ButtonTextHover { get; set; }
        public BrarariaColor ButtonBackgroundPress { get; set; }
        public BrarariaColor ButtonIconPress { get; set; }
        public BrarariaColor ButtonTextPress { get; set; }
        public BrarariaColor ButtonBackgroundDisabled { get; set; }
        public BrarariaColor ButtonIconDisabled { get; set; }
        public BrarariaColor ButtonTextDisabled { get; set; }

        /// <summary>
        /// The item type is fixed to Button by the base call, and the state colors are filled from
        /// the theme right after the base constructor runs.
        /// </summary>
        public DalButton(DalLine dalLine) : base(dalLine, ElementFieldEnums.ItemType.Button) 
        {
            this.Init(dalLine);
        }
    }

    /// <summary>
    /// Launch buttons are built by the page factory next to e-mail, phone and URL fields, and they
    /// repeat the button property set so they can be styled like any other button.
    /// </summary>
    public class DalLaunchButton : DalField, IDalButtonBase
    {
        public int RelativeWidth { get; set; }
        public string Icon { get; set; }
        public BrarariaColor IconColor { get; set; }
        public string LinkedBrarariaPage { get; set; }
        public string CustomTableRelation { get; set; }
        public bool IsLaunchButton { get; set; }
        public BrarariaColor ButtonBackgroundHover { get ; set; }
        public BrarariaColor ButtonIconHover { get; set; }
        public BrarariaColor ButtonTextHover { get; set; }
        public BrarariaColor ButtonBackgroundPress { get; set; }
        public BrarariaColor ButtonIconPress { get; set; }
        public BrarariaColor ButtonTextPress { get; set; }
        public BrarariaColor ButtonBackgroundDisabled { get; set; }
        public BrarariaColor ButtonIconDisabled { get; set; }
        public BrarariaColor ButtonTextDisabled { get; set; }

        /// <summary>
        /// The base DalField constructor sets the item type to Field, and Init then adds the theme
        /// state colors.
        /// </summary>
        public DalLaunchButton(DalLine dalLine) : base(dalLine) 
        {
            this.Init(dalLine);
        }
    }

    public static class DalButtonBaseExtension
    {
        /// <summary>
        /// Sets all nine hover, press and disabled colors from theme properties; each call reads
        /// the theme value and converts it with TranslateThemeColor.
        /// </summary>
        public static void Init(this IDalButtonBase iDalButtonBase, DalLine dalLine)
        {
            // The line's parent chain leads through tab and element to the page, which provides
            // the theme and page type.
            int themeId = dalLine.Parent.Parent.Parent.ThemeId;
            // Card pages use the card properties; list and web view pages use the list properties.
            bool isCardPage = dalLine.Parent.Parent.Parent.PageType == DalPage.BrarariaPageType.CardPage;
            iDalButtonBase.ButtonBackgroundHover = BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(themeId, isCardPage ? PropertyName.ButtonBackgroundCardHover : PropertyName.ButtonBackgroundListHover));
            iDalButtonBase.ButtonIconHover = BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(themeId, isCardPage ? PropertyName.ButtonIconCardHover : PropertyName.ButtonIconListHover));
            iDalButtonBase.ButtonTextHover = BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(themeId, isCardPage ? PropertyName.ButtonFontCardHover : PropertyName.ButtonFontListHover));
            iDalButtonBase.ButtonBackgroundPress = BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(themeId, isCardPage ? PropertyName.ButtonBackgroundCardPress : PropertyName.ButtonBackgroundListPress));
            iDalButtonBase.ButtonIconPress = BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(themeId, isCardPage ? PropertyName.ButtonIconCardPress : PropertyName.ButtonIconListPress));
            iDalButtonBase.ButtonTextPress = BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(themeId, isCardPage ? PropertyName.ButtonFontCardPress : PropertyName.ButtonFontListPress));
            iDalButtonBase.ButtonBackgroundDisabled = BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(themeId, isCardPage ? PropertyName.ButtonBackgroundCardDisabled : PropertyName.ButtonBackgroundListDisabled));
            iDalButtonBase.ButtonIconDisabled = BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(themeId, isCardPage ? PropertyName.ButtonIconCardDisabled : PropertyName.ButtonIconListDisabled));
            iDalButtonBase.ButtonTextDisabled = BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(themeId, isCardPage ? PropertyName.ButtonFontCardDisabled : PropertyName.ButtonFontListDisabled));
        }
    }
}
