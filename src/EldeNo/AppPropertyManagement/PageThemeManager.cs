/*
 * Maps a theme option to a theme id: 1 to 10 pass through, and anything else becomes the default 1
 * with IsDefault set.
 */
namespace EldeNo.AppPropertyManagement
{
    public class PageThemeManager
    {
        public const int DefaultThemeId = 1;

        public static BrarariaThemeParseResult ParseBrarariaThemeOption(int optionValue)
        {
            // Both bounds are included. Input 1 and out-of-range input both give id 1, and only
            // IsDefault tells them apart.
            if (optionValue >= 1 && optionValue <= 10)
            {
                return new BrarariaThemeParseResult { ThemeId = optionValue };
            }
            else
            {
                return new BrarariaThemeParseResult { ThemeId = DefaultThemeId, IsDefault = true };
            }
        }

        public class BrarariaThemeParseResult
        {
            public bool IsDefault { get; set; }
            public int ThemeId { get; set; }
        }
    }
}
