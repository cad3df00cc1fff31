/*
 * Exposes one theme's colors as properties of the nested ColorDefinition, which is bound to a
 * theme id when it is built. Each property is read afresh on every access: it asks
 * AppPropertyManager.Instance for that theme's stored value under a named property and turns it
 * into a BrarariaColor through TranslateThemeColor. Nothing is cached, so a changed property shows
 * up on the next read. Only the tile background differs: it first checks that the property exists
 * and can lower the alpha of an opaque color.
 */
using EldeNo.ComplexDataTypes;
using EldeNo.AppPropertyManagement;

namespace EldeNo
{
    /// <summary>
    /// Serves only as a container for ColorDefinition and has no members of its own.
    /// </summary>
    public class PageTheme
    {
        public class ColorDefinition
        {
            /// <summary>
            /// Fixed at construction, and every lookup below reads this theme's properties, so one
            /// instance never mixes colors from two themes.
            /// </summary>
            readonly int _themeId;

            public ColorDefinition(int themeId)
            {
                _themeId = themeId;
            }

            //Frame
            public BrarariaColor FrameTextColor => GetThemeColor(AppPropertyManager.PropertyName.Frame_Text);
            public BrarariaColor FrameBackgroundColor => GetThemeColor(AppPropertyManager.PropertyName.Frame_Background);
            public BrarariaColor FrameButtonIconColor => GetThemeColor(AppPropertyManager.PropertyName.Frame_ButtonIcon);
            public BrarariaColor FrameButtonIconHoverColor => GetThemeColor(AppPropertyManager.PropertyName.Frame_ButtonIcon_Hover);
            public BrarariaColor FrameButtonIconPressColor => GetThemeColor(AppPropertyManager.PropertyName.Frame_ButtonIcon_Press);
            public BrarariaColor FrameButtonIconDisableColor => GetThemeColor(AppPropertyManager.PropertyName.Frame_ButtonIcon_Disabled);

            //Content
            public BrarariaColor ContentBackgroundColor => GetThemeColor(AppPropertyManager.PropertyName.Content_Background);

            /// <summary>
            /// Unlike the plain properties, this returns null when the theme defines no tile
            /// background, and withAlpha changes only colors that are fully opaque.
            /// </summary>
            public BrarariaColor ContentBackgroundTileColor(bool withAlpha)
            {
                if (AppPropertyManager.Instance.ThemePropertyExists(_themeId, AppPropertyManager.PropertyName.Content_TileBackground))
                {
                    var tileBackground = GetThemeColor(AppPropertyManager.PropertyName.Content_TileBackground);

                    // An opaque color is rebuilt with alpha 204 of 255, about 80%, and its red,
                    // green and blue are kept. For example, opaque (255, 10, 20, 30) becomes (204,
                    // 10, 20, 30). A stored alpha below 255, such as 128, is returned unchanged.
                    if (withAlpha && tileBackground.Alpha == 255)
                    {
                        tileBackground = new BrarariaColor(204, tileBackground.Red, tileBackground.Green, tileBackground.Blue);
                    }

                    return tileBackground;
                }
                else
                {
                    // Callers must check for null here, which the other color properties never
                    // return from this method.
                    return null;
                }
            }

            public BrarariaColor ContentLineSeparatorColor => GetThemeColor(AppPropertyManager.PropertyName.Content_LineSeparator);

            //Body
            public BrarariaColor BodyBackgroundColor => GetThemeColor(AppPropertyManager.PropertyName.Body_Background);

            public BrarariaColor BodyCaptionColor => GetThemeColor(AppPropertyManager.PropertyName.Body_Caption);
            public BrarariaColor BodyBackgroundHoverColor => GetThemeColor(AppPropertyManager.PropertyName.Body_Background_Hover);
            public BrarariaColor BodyButtonIconHoverColor => GetThemeColor(AppPropertyManager.PropertyName.Body_ButtonIcon_Hover);
            public BrarariaColor BodyBackgroundPressColor => GetThemeColor(AppPropertyManager.PropertyName.Body_Background_Press);
            public BrarariaColor BodyTabColor => GetThemeColor(AppPropertyManager.PropertyName.Body_Tab);
            public BrarariaColor BodyGroupColor => GetThemeColor(AppPropertyManager.PropertyName.Body_Group);

            //Menu
            public BrarariaColor MenuBackgroundColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_Background);

            public BrarariaColor MenuHeaderBackgroundColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_Header_Background);
            public BrarariaColor MenuHeaderTextColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_Header_Text);
            public BrarariaColor MenuIconColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_Icon);
            public BrarariaColor MenuTextColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_Text);
            public BrarariaColor MenuBackgroundHoverColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_Background_Hover);
            public BrarariaColor MenuIconHoverColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_Icon_Hover);
            public BrarariaColor MenuTextHoverColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_Text_Hover);
            public BrarariaColor MenuBackgroundPressColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_Background_Press);
            public BrarariaColor MenuIconPressColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_Icon_Press);
            public BrarariaColor MenuTextPressColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_Text_Press);
            public BrarariaColor MenuLineSeparatorColor => GetThemeColor(AppPropertyManager.PropertyName.Menu_LineSeparator);

            //Support methods
            BrarariaColor GetThemeColor(AppPropertyManager.PropertyName propertyName)
            {
                // Runs on every property read. What happens with a missing or malformed stored
                // value is decided inside TranslateThemeColor, because no existence check guards
                // this path.
                return BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(_themeId, propertyName));
            }

        }
    }
}
