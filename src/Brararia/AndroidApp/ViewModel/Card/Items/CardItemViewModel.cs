/*
 * Gives card item views one place to read an item's layout, values and colours. Plain values come
 * straight from the item model and its style settings, observable ones are read with Get, and font
 * style and horizontal alignment are mapped to Android's own types. Property names match the
 * model's, so bindings registered by name on this view model find them.
 */
using Android.Graphics;
using Android.Views;
using EldeNo.ComplexDataTypes;
using EldeNo.Dal.Page;
using EldeNo.Model.Card.CardItems;

namespace Brararia.AndroidApp.ViewModel.Card.Items
{
    /// <summary>
    /// View side of a card item: the model's values under the model's names, converted to Android
    /// types (font style, alignment, whole-number sizes).
    /// </summary>
    public abstract class CardItemViewModel : AndroidBaseViewModel
    {
        /// <summary>
        /// The base class gets the same model, which is what the bindings registered on this view
        /// model watch.
        /// </summary>
        readonly CardItemModel _model;

        /// <summary>
        /// The line, row or page the item is shown in.
        /// </summary>
        public AndroidBaseViewModel ParentViewModel { get; set; }

        protected CardItemViewModel(CardItemModel model) : base(model)
        {
            _model = model;
        }

        /// <summary>
        /// Taken from the item's layout definition, so it does not change while the item lives;
        /// list rows match controls to items by this name.
        /// </summary>
        public string FieldName => _model.DalItem.FieldName;
        public string Caption => _model.Caption.Get();
        public bool IsCaptionVisible => _model.IsCaptionVisible.Get();
        public bool IsEnabled => _model.IsEnabled;
        public bool IsVisible => _model.IsVisible;
        public bool DataIsUpToDate => _model.DataIsUpToDate.Get();
        public bool IsOnlineField => _model.DalItem.IsOnlineField;
        public int Width => _model.DalItem.Width;
        /// <summary>
        /// Cast to a whole number, because Android text sizes are set as integers here.
        /// </summary>
        public int FontSize => (int)_model.FontSize;

        public bool HasFocus
        {
            get => _model.HasFocus.Get();
            // Setting goes through the model's SetHasFocus, whereas ReleaseFocus writes the
            // observable directly.
            set => _model.SetHasFocus(value);
        }

        public BrarariaColor LabelColor => _model.LabelColor;
        public BrarariaColor BackgroundColor => _model.BackgroundColor;
        public BrarariaColor TextColor => _model.TextColor;
        public BrarariaColor BodyFieldBorderColor => _model.BodyFieldBorderColor;
        public BrarariaColor ContentBackgroundSelectedColor => _model.ContentBackgroundSelectedColor;
        /// <summary>
        /// From here on the colours come from the item's shared style settings rather than from the
        /// item itself.
        /// </summary>
        public BrarariaColor ContentBackgroundFocusColor => _model.Sfa.ContentBackgroundFocusColor;
        public BrarariaColor ContentTextFocusColor => _model.Sfa.ContentTextFocusColor;
        public BrarariaColor EditableListContentBackground => _model.Sfa.EditableListContentBackground;
        public BrarariaColor EditableListContentBackgroundReadOnly => _model.Sfa.EditableListContentBackgroundReadOnly;
        public BrarariaColor EditableListContentText => _model.Sfa.EditableListContentText;
        public BrarariaColor EditableListContentButtonIcon => _model.Sfa.EditableListContentButtonIcon;
        public BrarariaColor EditableListContentButtonText => _model.Sfa.EditableListContentButtonText;
        public BrarariaColor EditableListContentButtonBackground => _model.Sfa.EditableListContentButtonBackground;

        public TypefaceStyle FontStyle
        {
            get
            {
                switch (_model.FontStyle)
                {
                    case BrarariaFontStyle.Bold:
                        return TypefaceStyle.Bold;
                    case BrarariaFontStyle.Italic:
                        return TypefaceStyle.Italic;
                    case BrarariaFontStyle.BoldItalic:
                        return TypefaceStyle.BoldItalic;
                    // Normal and any style not listed above both map to a plain typeface.
                    default:
                        return TypefaceStyle.Normal;
                }
            }
        }

        public GravityFlags HorizontalContentAlignment
        {
            get
            {
                switch (_model.Sfa.HorizontalContentAlignment)
                {
                    case ElementFieldEnums.HorizontalContentAlignment.Center:
                        return GravityFlags.CenterHorizontal;
                    case ElementFieldEnums.HorizontalContentAlignment.Right:
                        return GravityFlags.Right;
                    default:
                        // Left and any alignment not listed above both map to left gravity.
                        return GravityFlags.Left;
                }
            }
        }

        /// <summary>
        /// Passed on unconverted, unlike the horizontal alignment; the views map it themselves.
        /// </summary>
        public ElementFieldEnums.VerticalContentAlignment VerticalContentAlignment => _model.Sfa.VerticalContentAlignment;

        /// <summary>
        /// Does nothing when the item has no parent page.
        /// </summary>
        public void SendHideSoftKeyboard() => _model.ParentPage?.SendHideKeyboardSignal();

        /// <summary>
        /// Clears only the item's focus flag, without calling SetHasFocus.
        /// </summary>
        public void ReleaseFocus() => _model.HasFocus.Set(false);
    }
}
