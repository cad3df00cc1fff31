/*
 * Base description of one page item placed in a DalLine: data binding, caption, alignment, size,
 * colors and behavior flags, plus a fixed item type.
 */
using EldeNo.ComplexDataTypes;

namespace EldeNo.Dal.Page
{
    /// <summary>
    /// Abstract class - do not use explicitly
    /// </summary>
    public class DalItem
    {
        /// <summary>
        /// Owning line, fixed at construction together with ItemType.
        /// </summary>
        public readonly DalLine Parent;

        public string DataSourceFieldName { get; set; }
        public string FieldName { get; set; }
        public string NavFieldName;
        public string OnEnterNextFieldName { get; set; }
        public string OnEnterScript { get; set; }
        public bool IsReadOnly { get; set; }
        public bool ShowInEditView { get; set; }
        public bool DoNotSelectContentOnFocus { get; set; }
        public bool AddCaption { get; set; }
        public string Caption { get; set; }
        public ElementFieldEnums.HorizontalContentAlignment HorizontalContentAlignment { get; set; }
        public ElementFieldEnums.VerticalContentAlignment VerticalContentAlignment { get; set; }
        public bool Visible { get; set; }
        public int FontSizeInPercent { get; set; }
        public int ImageMaxHeight { get; set; }
        public int ImageMaxWidth { get; set; }
        public ElementFieldEnums.FieldLayout FieldLayout;
        public int Width { get; set; }
        public double Height { get; set; }
        public BrarariaColor BackgroundColor;
        public BrarariaColor LabelColor;
        public BrarariaColor TextColor;
        public int DecimalPrecisionEdit { get; set; }
        public bool Bold { get; set; }
        /// <summary>
        /// Set only by the constructor; DalWebView passes WebView.
        /// </summary>
        public readonly ElementFieldEnums.ItemType ItemType;
        public string ClickActionCode { get; set; }

        /// <summary>
        /// Caption starts as an empty string rather than null; every other setting keeps its type
        /// default until assigned.
        /// </summary>
        public DalItem(DalLine dalLine, ElementFieldEnums.ItemType itemType)
        {
            Caption = "";
            Parent = dalLine;
            ItemType = itemType;
        }

        public bool IsOnlineField { get; set; }

        public bool LinkWithPreviousField { get; set; }

        public bool LineBreakAfterField { get; set; }

        public int ItemIndex { get; set; }

    }
}
