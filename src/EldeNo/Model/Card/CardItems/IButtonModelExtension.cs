/*
 * Read-only button model: icon and icon colour through getters, a click action code, hover and
 * press colours, and a Click method.
 */
namespace EldeNo.Model.Card.CardItems
{
    using EldeNo.ComplexDataTypes;

    public interface IButtonModelExtension
    {
        string GetIcon();

        BrarariaColor GetIconColor();

        string ClickActionCode { get; }

        BrarariaColor ButtonBackgroundHover { get; }

        BrarariaColor ButtonIconHover { get; }

        BrarariaColor ButtonTextHover { get; }

        BrarariaColor ButtonBackgroundPress { get; }

        BrarariaColor ButtonIconPress { get; }

        BrarariaColor ButtonTextPress { get; }

        void Click();
    }
}
