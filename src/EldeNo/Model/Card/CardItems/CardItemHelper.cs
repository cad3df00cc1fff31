/*
 * Maps a layout item description to the card model that displays it, or to null when no model
 * fits. Launch buttons are tested first. Other fields are matched by FieldLayout, with several
 * text-like layouts sharing CardTextModel. Non-field items are matched by ItemType as a button, a
 * group or a web view.
 */
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;
using System;
using static EldeNo.Dal.Page.ElementFieldEnums;

namespace EldeNo.Model.Card.CardItems
{
    public static class CardItemHelper
    {
        public static CardItemModel GetModel(BrarariaPageModel pageModel, DalItem dalItem)
        {
            // This test comes before the DalField test, so a launch button gets a launch button
            // model whatever its layout.
            if (dalItem is DalLaunchButton dc)
                return new CardLaunchButtonModel(pageModel, dc);
            if (dalItem is DalField)
            {
                DalField dalField = dalItem as DalField;
                switch (dalField.FieldLayout)
                {
                    case FieldLayout.TextField:
                    case FieldLayout.TextArea:
                    case FieldLayout.Decimal:
                    case FieldLayout.LinkedDropDown:
                    case FieldLayout.Integer:
                    case FieldLayout.Phone:
                    case FieldLayout.EMail:
                    case FieldLayout.Url:
                    case FieldLayout.ColorPicker:
                        return new CardTextModel(pageModel, dalField);
                    case FieldLayout.DropDown:
                        return new CardOptionModel(pageModel, dalField);
                    case FieldLayout.Checkbox:
                        return new CardCheckBoxModel(pageModel, dalField);
                    case FieldLayout.Date:
                        return new CardDateModel(pageModel, dalField);
                    case FieldLayout.Time:
                        return new CardTimeModel(pageModel, dalField);
                    case FieldLayout.DateTime:
                        return new CardDateTimeModel(pageModel, dalField);
                    case FieldLayout.Picture:
                        return new CardPictureModel(pageModel, dalField);
                    // A field with a layout not listed here returns null at once and never reaches
                    // the ItemType switch below. CardLineModel skips items that have no model.
                    default:
                        return null;
                }
            }
            switch (dalItem.ItemType)
            {
                case ItemType.Button:
                    // The as casts yield a null layout object if the item is not of the expected
                    // type.
                    return new CardButtonModel(pageModel, dalItem as DalButton);
                case ItemType.Group:
                    return new CardSectionModel(pageModel, dalItem);
                case ItemType.WebView:
                    return new CardWebViewModel(pageModel, dalItem as DalWebView);
            }

            // Item types not matched above produce no model.
            return null;
        }
    }
}
