/*
 * Maps card item models to view models, and view models to Android views, by testing the runtime
 * type against a fixed list of card item kinds. CreateMatchingViewModel wraps a model first.
 * CreateMatchingView then takes that view model and builds the widget that shows it, so a kind
 * must be covered in both methods to be displayed.
 */
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.ViewLayer.CardPage.SubControls;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo.Model.Card.CardItems;
using System;

namespace Brararia.AndroidApp.ViewLayer.CardPage
{
    public static class CardItemViewFactory
    {
        /// <summary>
        /// A null model, or a kind not listed, falls to the default branch and yields null, so
        /// callers get null rather than an exception for unknown items.
        /// </summary>
        public static CardItemViewModel CreateMatchingViewModel(CardItemModel model)
        {
            switch (model)
            {
                case CardTextModel cardTextModel:
                    return new CardTextViewModel(cardTextModel);

                case CardCheckBoxModel cardCheckBoxModel:
                    return new CardCheckBoxViewModel(cardCheckBoxModel);

                case CardOptionModel cardOptionModel:
                    return new CardOptionViewModel(cardOptionModel);

                case CardPictureModel cardPictureModel:
                    return new CardPictureViewModel(cardPictureModel);

                case CardDateModel cardDateModel:
                    return new CardDateViewModel(cardDateModel);

                case CardDateTimeModel cardDateTimeModel:
                    return new CardDateTimeViewModel(cardDateTimeModel);

                case CardTimeModel cardTimeModel:
                    return new CardTimeViewModel(cardTimeModel);

                case CardSectionModel cardSectionModel:
                    return new CardSectionViewModel(cardSectionModel);

                case CardButtonModel cardButtonModel:
                    return new CardButtonViewModel(cardButtonModel);

                case CardWebViewModel cardWebViewModel:
                    return new CardWebViewViewModel(cardWebViewModel);

                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Only text, check box, option, picture and the three date and time view models get a
        /// view; any other type, including section, button and web view ones, reaches the throw at
        /// the end. The view model must not be null, since IsOnlineField is read first.
        /// </summary>
        public static CardItemView CreateMatchingView(Android.Content.Context context, ViewManager viewManager, CardItemViewModel cardItemViewModel)
        {
            var isOnlineField = cardItemViewModel.IsOnlineField;

            if (cardItemViewModel is CardTextViewModel cardTextViewModel)
            {
                // Only the text view is given the view manager and the online flag; the other
                // views receive just the context.
                return new CardTextView(context, viewManager, isOnlineField, true);
            }

            if (cardItemViewModel is CardCheckBoxViewModel cardCheckBoxViewModel)
            {
                return new CardCheckBoxView(context, true);
            }

            if (cardItemViewModel is CardOptionViewModel cardOptionViewModel)
            {
                return new CardOptionView(context, true);
            }

            // Date, time and combined date-time items all share one view class.
            if (cardItemViewModel is CardDateTimeViewModel || cardItemViewModel is CardTimeViewModel || cardItemViewModel is CardDateViewModel)
            {
                return new CardDateTimeView(context, true);
            }

            if (cardItemViewModel is CardPictureViewModel cardPictureViewModel)
            {
                return new CardPictureView(context, true);
            }

            throw new Exception();
        }
    }
}
