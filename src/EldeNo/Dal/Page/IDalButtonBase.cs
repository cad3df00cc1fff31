/*
 * Settable button definition: relative width, icon and icon colour, linked page, table relation
 * and launch flag, plus colours for each state.
 */
namespace EldeNo.Dal.Page
{
    using EldeNo.ComplexDataTypes;

    public interface IDalButtonBase
    {
        int RelativeWidth { get; set; }

        string Icon { get; set; }

        BrarariaColor IconColor { get; set; }

        string LinkedBrarariaPage { get; set; }

        string CustomTableRelation { get; set; }

        bool IsLaunchButton { get; set; }

		/// <summary>
		/// Nine state colours: background, icon and text, each for hover, press and disabled.
		/// </summary>
		BrarariaColor ButtonBackgroundHover { get; set; }
        BrarariaColor ButtonIconHover { get; set; }
        BrarariaColor ButtonTextHover { get; set; }

        BrarariaColor ButtonBackgroundPress { get; set; }
        BrarariaColor ButtonIconPress { get; set; }
        BrarariaColor ButtonTextPress { get; set; }

        BrarariaColor ButtonBackgroundDisabled { get; set; }
        BrarariaColor ButtonIconDisabled { get; set; }
        BrarariaColor ButtonTextDisabled { get; set; }
    }
}
