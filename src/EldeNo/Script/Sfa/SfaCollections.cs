/*
 * Resolves the display attributes of page elements for scripted forms. SfaFieldCollection wraps
 * one DalItem and keeps its enabled, visible, alignment, font, height and color state. SetValue
 * with a null value restores an attribute from the item's definition, while a script value is
 * parsed, and each change goes through NotifyModel so a retained batch or the callback sees it.
 * Its constructor runs InitValues, which first resets every notifying attribute and then fills the
 * theme color fields from the page found four Parent levels above the item. SfaPageCollection only
 * copies page-level colors out of a PageTheme.ColorDefinition when InitValues is called, and
 * ignores SetValue and ResetValues.
 */
using EldeNo.AppPropertyManagement;
using EldeNo.ComplexDataTypes;
using EldeNo.Dal.Page;
using static EldeNo.Dal.Page.ElementFieldEnums;
using EldeNo.Model;
using EldeNo.Script;
using EldeNo.Tools;

namespace EldeNo.Script.Sfa
{
    /// <summary>
    /// Every notifying attribute has a private setter and is assigned only in SetValue, so each
    /// change to one also raises its matching notification.
    /// </summary>
    public class SfaFieldCollection : SfaBaseCollection
    {
        /// <summary>
        /// Must not be null: InitValues, the enabled and height branches, and script-set background
        /// and text colors all read it without a null check, while other branches fall back to
        /// fixed defaults through the null-conditional operator.
        /// </summary>
        private readonly DalItem _dalItem;

        public SfaFieldCollection(DalItem dalItem, BaseNotifyPropertyChanged notifyCallback = null) :
            base(notifyCallback)
        {
            _dalItem = dalItem;
            // Because InitValues runs here, every attribute is set and its notification already
            // sent to the callback before the constructor returns, since RetainNotifies is still
            // false at this point.
            InitValues();
        }

        /// <summary>
        /// Announced under the name IsEnabled, not Enabled.
        /// </summary>
        public bool Enabled { get; private set; }

        public bool EditViewVisible { get; private set; }

        /// <summary>
        /// Announced under the name IsVisible, not Visible.
        /// </summary>
        public bool Visible { get; private set; }

        public BrarariaColor TextColor { get; private set; }

        public BrarariaColor BackgroundColor { get; private set; }

        public BrarariaColor LabelColor { get; private set; }

        public BrarariaColor IconColor { get; private set; }

        public BrarariaFontStyle FontStyle { get; private set; }

        public HorizontalContentAlignment HorizontalContentAlignment { get; private set; }

        public VerticalContentAlignment VerticalContentAlignment { get; private set; }

        /// <summary>
        /// When taken from the item, a defined height of 0 becomes 1 for every layout except
        /// TextArea.
        /// </summary>
        public double Height { get; private set; }

        /// <summary>
        /// Holds the item's FontSizeInPercent by default, or 100 when the item is null; script
        /// values replace it as plain numbers.
        /// </summary>
        public double FontSize { get; private set; }

        #region ColorFields

        /// <summary>
        /// These colors are plain public fields filled only by InitValues and never announced
        /// through NotifyModel. BodyFieldBorderColor is assigned only for a DalField on a list page
        /// and otherwise keeps its default.
        /// </summary>
        public BrarariaColor BodyFieldBorderColor;
        public BrarariaColor ContentBackgroundFocusColor;
        public BrarariaColor ContentTextFocusColor;
        public BrarariaColor ContentBackgroundSelectedColor;
        public BrarariaColor ContentTextSelectedColor;
        public BrarariaColor ContentBackgroundReadonlyColor;
        public BrarariaColor ContentTextReadonlyColor;

        #region ButtonFields

        /// <summary>
        /// Assigned only for the transition button, hyperlink button, assist-edit and lookup
        /// layouts; for other layouts they keep their defaults.
        /// </summary>
        public BrarariaColor AssistButtonBackgroundHover;
        public BrarariaColor AssistButtonIconHover;
        public BrarariaColor AssistButtonBackgroundPress;
        public BrarariaColor AssistButtonIconPress;
        public BrarariaColor AssistButtonIconDisabled;
        public BrarariaColor AssistButtonIcon;

        #endregion

        #region EditableListFields

        /// <summary>
        /// Assigned only when the item's page is a list page.
        /// </summary>
        public BrarariaColor EditableListContentBackground;
        public BrarariaColor EditableListContentBackgroundReadOnly;
        public BrarariaColor EditableListContentText;
        public BrarariaColor EditableListContentTextReadOnly;
        public BrarariaColor EditableListContentButtonText;
        public BrarariaColor EditableListContentButtonTextDisabled;
        public BrarariaColor EditableListContentButtonIcon;
        public BrarariaColor EditableListContentButtonBackground;
        public BrarariaColor EditableListContentButtonIconDisabled;

        #endregion

        #endregion

        /// <summary>
        /// Resets the notifying attributes, then looks up theme colors by the page's ThemeId.
        /// Calling it again repeats both steps and re-sends every attribute notification.
        /// </summary>
        public sealed override void InitValues()
        {
            ResetValues();

            // The page is reached through four Parent hops, so each of those ancestors must exist
            // or this line throws a NullReferenceException.
            var isOnListPage = _dalItem.Parent.Parent.Parent.Parent.PageType == DalPage.BrarariaPageType.ListPage;
            var parentTheme = _dalItem.Parent.Parent.Parent.Parent.ThemeId;

            var field = _dalItem as DalField;
            // field is null for items that are not a DalField; the color lookups below then
            // receive null and always take the theme value.
            if (field != null && isOnListPage)
            {
                BodyFieldBorderColor =
                    BrarariaColor.TranslateThemeColor(
                        AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                            AppPropertyManager.PropertyName.Body_FieldBorder));
            }

            // Focus, selected and readonly colors use the item's own background or text color when
            // it is marked IsDalDefined, and otherwise the theme entry. For example, a field with
            // a defined BackgroundColor gets that color for all three background states.
            ContentBackgroundFocusColor = CheckForPageDefinitionColor(field?.BackgroundColor, () =>
                BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                    AppPropertyManager.PropertyName.Content_Background_Focus)));
            ContentTextFocusColor = CheckForPageDefinitionColor(field?.TextColor, () =>
                BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                    AppPropertyManager.PropertyName.Content_Text_Focus)));
            ContentBackgroundSelectedColor = CheckForPageDefinitionColor(field?.BackgroundColor, () =>
                BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                    AppPropertyManager.PropertyName.Content_Background_Selected)));
            ContentTextSelectedColor = CheckForPageDefinitionColor(field?.TextColor, () =>
                BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                    AppPropertyManager.PropertyName.Content_Text_Selected)));
            ContentBackgroundReadonlyColor = CheckForPageDefinitionColor(field?.BackgroundColor, () =>
                BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                    AppPropertyManager.PropertyName.Content_Background_Readonly)));
            ContentTextReadonlyColor = CheckForPageDefinitionColor(field?.TextColor, () =>
                BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                    AppPropertyManager.PropertyName.Content_Text_Readonly)));

            // List pages also get the editable-list palette, taken straight from the theme with no
            // override from the item.
            if (isOnListPage)
            {
                //Editable List
                EditableListContentBackground =
                    BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                        AppPropertyManager.PropertyName.Content_Background));
                EditableListContentBackgroundReadOnly =
                    BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                        AppPropertyManager.PropertyName.Content_Background_Readonly));
                EditableListContentText =
                    BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                        AppPropertyManager.PropertyName.Content_Text));
                EditableListContentButtonText =
                    BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                        AppPropertyManager.PropertyName.Content_ButtonText));
                EditableListContentButtonTextDisabled =
                    BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                        AppPropertyManager.PropertyName.Content_ButtonText_Disabled));
                EditableListContentButtonIcon =
                    BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                        AppPropertyManager.PropertyName.Frame_ButtonIcon));
                EditableListContentButtonBackground =
                    BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                        AppPropertyManager.PropertyName.Frame_Background));
                EditableListContentButtonIconDisabled =
                    BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                        AppPropertyManager.PropertyName.Content_ButtonIcon_Disabled));

                // Copies the already resolved readonly text color, so it follows the item's
                // defined text color when there is one.
                EditableListContentTextReadOnly = ContentTextReadonlyColor;
            }

            // Layouts not listed here leave the assist-button colors untouched.
            switch (_dalItem.FieldLayout)
            {
                case FieldLayout.TransitionButton:
                case FieldLayout.HyperLinkButton:
                case FieldLayout.AssistEdit:
                case FieldLayout.Lookup:
                    // On a list page the Body_ button entries are used and elsewhere the Content_
                    // ones; the same choice repeats for each of the six colors.
                    AssistButtonBackgroundHover =
                        BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                            isOnListPage
                                ? AppPropertyManager.PropertyName.Body_ButtonBackground_Hover
                                : AppPropertyManager.PropertyName.Content_ButtonBackground_Hover));

                    AssistButtonIconHover =
                        BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                            isOnListPage
                                ? AppPropertyManager.PropertyName.Body_ButtonIcon_Hover
                                : AppPropertyManager.PropertyName.Content_ButtonIcon_Hover));

                    AssistButtonBackgroundPress =
                        BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                            isOnListPage
                                ? AppPropertyManager.PropertyName.Body_ButtonBackground_Press
                                : AppPropertyManager.PropertyName.Content_ButtonBackground_Press));

                    AssistButtonIconPress =
                        BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                            isOnListPage
                                ? AppPropertyManager.PropertyName.Body_ButtonIcon_Press
                                : AppPropertyManager.PropertyName.Content_ButtonIcon_Press));

                    AssistButtonIconDisabled =
                        BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                            isOnListPage
                                ? AppPropertyManager.PropertyName.Body_ButtonIcon_Disabled
                                : AppPropertyManager.PropertyName.Content_ButtonIcon_Disabled));

                    AssistButtonIcon =
                        BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(parentTheme,
                            isOnListPage
                                ? AppPropertyManager.PropertyName.Body_ButtonIcon
                                : AppPropertyManager.PropertyName.Content_ButtonIcon));
                    break;
            }
        }

        /// <summary>
        /// The theme delegate runs only when pageColor is null or not IsDalDefined, so no theme
        /// lookup happens for colors the item defines.
        /// </summary>
        private static BrarariaColor CheckForPageDefinitionColor(BrarariaColor pageColor, System.Func<BrarariaColor> getThemeColor)
        {
            return pageColor?.IsDalDefined == true ? pageColor : getThemeColor();
        }

        /// <summary>
        /// Restores twelve attributes from the item by calling SetValue with a null value. Each
        /// call raises its own notification, so wrapping a reset in RetainNotifies batches them.
        /// The textalign alias is absent because h_align sets the same property.
        /// </summary>
        public override void ResetValues()
        {
            SetValue("textcolor");
            SetValue("backgroundcolor");
            SetValue("labelcolor");
            SetValue("h_align");
            SetValue("v_align");
            SetValue("fontstyle");
            SetValue("fontsize");
            SetValue("visible");
            SetValue("enabled");
            SetValue("iconcolor");
            SetValue("editviewvisible");
            SetValue("height");
        }

        /// <summary>
        /// The name is matched case-insensitively after ToLower, so a null name throws and an
        /// unknown name is ignored with no notification. A null value restores the item's
        /// definition; otherwise the value is parsed, mostly falling back to the current value when
        /// it cannot be read. The last flag is passed on to color parsing and widens the enabled
        /// notifications.
        /// </summary>
        public override void SetValue(string attributeName, object value = null, bool sfaValuePerScriptCall = false)
        {
            switch (attributeName.ToLower())
            {
                case "enabled":
                    // The finally block sends the notifications even when reading the item throws;
                    // the exception still propagates afterwards.
                    try
                    {
                        // Online fields are always disabled, whatever value the script passes.
                        if (_dalItem.IsOnlineField)
                        {
                            Enabled = false;
                        }
                        else if (value == null)
                        {
                            Enabled = !_dalItem.IsReadOnly;
                        }
                        else
                        {
                            // An unreadable value keeps the current state: "no" disables the
                            // field, while "maybe" leaves Enabled as it was.
                            Enabled = SfaValueParser.ParseBoolean(value, Enabled);
                        }
                    }
                    finally
                    {
                        NotifyModel("IsEnabled");

                        // For script calls, the color properties are announced again although this
                        // branch does not change them, so bound views re-read them. For buttons
                        // this also covers the text, label and icon colors.
                        if (sfaValuePerScriptCall)
                        {
                            NotifyModel(nameof(BackgroundColor));

                            if (_dalItem is DalButton)
                            {
                                NotifyModel(nameof(TextColor));
                                NotifyModel(nameof(LabelColor));
                                NotifyModel(nameof(IconColor));
                            }
                        }
                    }
                    break;
                case "h_align":
                case "textalign":
                    // Unlike most attributes, an unrecognized script string resets the alignment
                    // to Left rather than keeping the current one; "textalign" is an alias for
                    // this case.
                    if (value == null)
                        HorizontalContentAlignment = _dalItem?.HorizontalContentAlignment ?? HorizontalContentAlignment.Left;
                    else
                        HorizontalContentAlignment = SfaValueParser.ParseTextAlign(value.ToString(), HorizontalContentAlignment.Left);

                    NotifyModel(nameof(HorizontalContentAlignment));
                    break;
                case "v_align":
                    // Unrecognized strings fall back to Undefined, the same value used when the
                    // item is null.
                    if (value == null)
                        VerticalContentAlignment = _dalItem?.VerticalContentAlignment ?? VerticalContentAlignment.Undefined;
                    else
                        VerticalContentAlignment = SfaValueParser.ParseTextAlign(value.ToString(), VerticalContentAlignment.Undefined);

                    NotifyModel(nameof(VerticalContentAlignment));
                    break;
                case "fontsize":
                    // Script values are parsed as doubles: "120" gives 120, while "big" keeps the
                    // current size.
                    if (value == null)
                        FontSize = _dalItem?.FontSizeInPercent ?? 100;
                    else
                        FontSize = SfaValueParser.ParseFloat(value, FontSize);

                    NotifyModel(nameof(FontSize));
                    break;
                case "fontstyle":
                    // The item carries only a Bold flag, so its default is Bold or Normal; italic
                    // styles can come only from scripts.
                    if (value == null)
                        FontStyle = _dalItem?.Bold == true ? BrarariaFontStyle.Bold : BrarariaFontStyle.Normal;
                    else
                        FontStyle = SfaValueParser.ParseFontStyle(value, FontStyle);

                    NotifyModel(nameof(FontStyle));
                    break;
                case "visible":
                    // A missing item counts as visible.
                    if (value == null)
                        Visible = _dalItem?.Visible ?? true;
                    else
                        Visible = SfaValueParser.ParseBoolean(value, Visible);

                    NotifyModel("IsVisible");
                    break;
                case "editviewvisible":
                    // A missing item leaves the field hidden in the edit view.
                    if (value == null)
                        EditViewVisible = _dalItem?.ShowInEditView ?? false;
                    else
                        EditViewVisible = SfaValueParser.ParseBoolean(value, EditViewVisible);

                    NotifyModel(nameof(EditViewVisible));
                    break;
                case "height":
                    if (value == null)
                    {
                        // TextArea keeps the item's height even when it is 0, while other layouts
                        // turn 0 into 1. For example, a single-line field defined with height 0
                        // gets Height 1.
                        if (_dalItem.FieldLayout == FieldLayout.TextArea)
                            Height = _dalItem.Height;
                        else
                        {
                            Height = _dalItem.Height == 0 ? 1 : _dalItem.Height;
                        }
                    }
                    else
                    {
                        // A script value that is not a number keeps the current height.
                        Height = SfaValueParser.ParseFloat(value, Height);
                    }

                    NotifyModel(nameof(Height));
                    break;
                case "iconcolor":
                    // Only buttons carry an icon color; for any other item this attribute is
                    // ignored and no notification is sent.
                    if (_dalItem is DalButton dalButton)
                    {
                        if (value == null)
                            IconColor = dalButton.IconColor ?? PlatformVariables.ForegroundColor;
                        else
                            IconColor = ConvertColorDefinition(_dalItem, value.ToString(), PlatformVariables.ForegroundColor, sfaValuePerScriptCall);
                        NotifyModel(nameof(IconColor));
                    }
                    break;
                case "labelcolor":
                    // The platform foreground color is both the default and the fallback for
                    // script colors that cannot be resolved.
                    if (value == null)
                        LabelColor = _dalItem?.LabelColor ?? PlatformVariables.ForegroundColor;
                    else
                        LabelColor = ConvertColorDefinition(_dalItem, value.ToString(), PlatformVariables.ForegroundColor, sfaValuePerScriptCall);

                    NotifyModel(nameof(LabelColor));
                    break;
                case "backgroundcolor":
                    // For script values the fallback is the item's own background rather than the
                    // current value, so a name that is not a theme property reverts an earlier
                    // script color to the item's color.
                    if (value == null)
                        BackgroundColor = _dalItem?.BackgroundColor ?? PlatformVariables.BackgroundColor;
                    else
                        BackgroundColor = ConvertColorDefinition(_dalItem, value.ToString(), _dalItem.BackgroundColor, sfaValuePerScriptCall);

                    NotifyModel(nameof(BackgroundColor));
                    break;
                case "textcolor":
                    // As with the background, an unresolved script color falls back to the item's
                    // text color rather than the current value.
                    if (value == null)
                        TextColor = _dalItem?.TextColor ?? PlatformVariables.ForegroundColor;
                    else
                        TextColor = ConvertColorDefinition(_dalItem, value.ToString(), _dalItem.TextColor, sfaValuePerScriptCall);

                    NotifyModel(nameof(TextColor));
                    break;
            }
        }

        /// <summary>
        /// A value containing '#' is handed to FromHex along with the default and the script flag.
        /// Any other text is treated as a theme property name for the page four Parent levels above
        /// the item. A recognized name is looked up and converted with the flag forced to false,
        /// while a missing page or an unknown name returns defaultColor.
        /// </summary>
        private static BrarariaColor ConvertColorDefinition(DalItem dalItem, string val, BrarariaColor defaultColor, bool sfaValuePerScriptCall)
        {
            if (val.Contains("#"))
            {
                return BrarariaColor.FromHex(val, defaultColor, sfaValuePerScriptCall);
            }

            var page = dalItem?.Parent?.Parent?.Parent?.Parent;
            if (page == null)
                return defaultColor;

            return AppPropertyManager.Instance.IsThemeProperty(page.ThemeId, val)
                 ? BrarariaColor.FromHex(AppPropertyManager.Instance.GetThemePropertyValue(page.ThemeId, val), defaultColor, false)
                 : defaultColor;
        }
    }

    /// <summary>
    /// Unlike the field collection, this constructor does not call InitValues, so every color field
    /// stays null until a caller runs it.
    /// </summary>
    public class SfaPageCollection : SfaBaseCollection
    {
        public SfaPageCollection(PageTheme.ColorDefinition colorDefinition,
            BaseNotifyPropertyChanged notifyCallback = null) : base(notifyCallback)
        {
            _colorDefinition = colorDefinition;
        }

        #region ColorFields

        public BrarariaColor FrameTextColor;
        public BrarariaColor FrameBackgroundColor;
        public BrarariaColor FrameButtonIconColor;
        public BrarariaColor FrameButtonIconHoverColor;
        public BrarariaColor FrameButtonIconPressColor;
        public BrarariaColor FrameButtonIconDisableColor;
        public BrarariaColor BodyBackgroundColor;
        public BrarariaColor BodyCaptionColor;
        public BrarariaColor BodyBackgroundHoverColor;
        public BrarariaColor BodyButtonIconHoverColor;
        public BrarariaColor BodyBackgroundPressColor;
        public BrarariaColor BodyTabColor;
        public BrarariaColor BodyGroupColor;
        public BrarariaColor ContentBackgroundColor;
        public BrarariaColor ListWrapBackgroundColor;
        public BrarariaColor ListWrapBackgroundHoverColor;
        public BrarariaColor CardPageSectionBackgroundColor;
        public BrarariaColor ContentLineSeparatorColor;
        public BrarariaColor MenuBackgroundColor;
        public BrarariaColor MenuHeaderBackgroundColor;
        public BrarariaColor MenuHeaderTextColor;
        public BrarariaColor MenuIconColor;
        public BrarariaColor MenuTextColor;
        public BrarariaColor MenuBackgroundHoverColor;
        public BrarariaColor MenuIconHoverColor;
        public BrarariaColor MenuTextHoverColor;
        public BrarariaColor MenuBackgroundPressColor;
        public BrarariaColor MenuIconPressColor;
        public BrarariaColor MenuTextPressColor;
        public BrarariaColor MenuLineSeparatorColor;

        #endregion

        /// <summary>
        /// Must be non-null by the time InitValues runs.
        /// </summary>
        private readonly PageTheme.ColorDefinition _colorDefinition;

        /// <summary>
        /// Copies each color straight from the definition; no notification is raised for any of
        /// these assignments.
        /// </summary>
        public override void InitValues()
        {
            FrameTextColor = _colorDefinition.FrameTextColor;
            FrameBackgroundColor = _colorDefinition.FrameBackgroundColor;
            FrameButtonIconColor = _colorDefinition.FrameButtonIconColor;
            FrameButtonIconHoverColor = _colorDefinition.FrameButtonIconHoverColor;
            FrameButtonIconPressColor = _colorDefinition.FrameButtonIconPressColor;
            FrameButtonIconDisableColor = _colorDefinition.FrameButtonIconDisableColor;
            BodyBackgroundColor = _colorDefinition.BodyBackgroundColor;
            BodyCaptionColor = _colorDefinition.BodyCaptionColor;
            BodyBackgroundHoverColor = _colorDefinition.BodyBackgroundHoverColor;
            BodyButtonIconHoverColor = _colorDefinition.BodyButtonIconHoverColor;
            BodyBackgroundPressColor = _colorDefinition.BodyBackgroundPressColor;
            BodyTabColor = _colorDefinition.BodyTabColor;
            BodyGroupColor = _colorDefinition.BodyGroupColor;
            ContentBackgroundColor = _colorDefinition.ContentBackgroundColor;
            // When a tile color exists, the chained assignments end with ListWrapBackgroundColor
            // holding ContentBackgroundTileColor(true), and with both
            // CardPageSectionBackgroundColor and ListWrapBackgroundHoverColor holding
            // ContentBackgroundTileColor(false). The first value given to
            // CardPageSectionBackgroundColor is overwritten.
            var colorTile = _colorDefinition.ContentBackgroundTileColor(true);
            if (colorTile != null)
            {
                ListWrapBackgroundColor = CardPageSectionBackgroundColor = colorTile;
                CardPageSectionBackgroundColor = ListWrapBackgroundHoverColor =
                    _colorDefinition.ContentBackgroundTileColor(false);
            }
            else
            {
                // Without a tile color, the UseLayoutV2 flag chooses between body-based colors and
                // colors derived from the content background.
                if (!EldeNo.Model.AppModel.UwpLayoutV2.UseLayoutV2)
                {
                    ListWrapBackgroundColor = _colorDefinition.BodyBackgroundColor;
                    ListWrapBackgroundHoverColor = _colorDefinition.BodyBackgroundHoverColor;
                    CardPageSectionBackgroundColor = _colorDefinition.ContentBackgroundColor;
                }
                else
                {
                    var color = _colorDefinition.ContentBackgroundColor;
                    // Builds a new color from the content background's red, green and blue, with
                    // 204 as the first constructor argument. ListWrapBackgroundColor then shares
                    // this same instance.
                    CardPageSectionBackgroundColor = new BrarariaColor(204, color.Red, color.Green, color.Blue);
                    ListWrapBackgroundColor = CardPageSectionBackgroundColor;
                    ListWrapBackgroundHoverColor = _colorDefinition.ContentBackgroundColor;
                }
            }

            ContentLineSeparatorColor = _colorDefinition.ContentLineSeparatorColor;
            MenuBackgroundColor = _colorDefinition.MenuBackgroundColor;
            MenuHeaderBackgroundColor = _colorDefinition.MenuHeaderBackgroundColor;
            MenuHeaderTextColor = _colorDefinition.MenuHeaderTextColor;
            MenuIconColor = _colorDefinition.MenuIconColor;
            MenuTextColor = _colorDefinition.MenuTextColor;
            MenuBackgroundHoverColor = _colorDefinition.MenuBackgroundHoverColor;
            MenuIconHoverColor = _colorDefinition.MenuIconHoverColor;
            MenuTextHoverColor = _colorDefinition.MenuTextHoverColor;
            MenuBackgroundPressColor = _colorDefinition.MenuBackgroundPressColor;
            MenuIconPressColor = _colorDefinition.MenuIconPressColor;
            MenuTextPressColor = _colorDefinition.MenuTextPressColor;
            MenuLineSeparatorColor = _colorDefinition.MenuLineSeparatorColor;
        }

        /// <summary>
        /// Empty: page colors change only through InitValues.
        /// </summary>
        public override void ResetValues()
        {
        }

        /// <summary>
        /// Empty, so any attribute name or value passed by a script is ignored and nothing is
        /// notified.
        /// </summary>
        public override void SetValue(string attributeName, object value = null, bool calledFromSetSfaPerScript = false)
        {
        }
    }
}
