/*
 * View model for a checkbox card field: IsChecked reads and writes the model. Display text is the
 * translated yes or no constant, and text colors depend on whether the field is drawn on a card
 * page.
 */
using EldeNo.Model.Card.CardItems;
using Brararia.AppTranslation;
using EldeNo.ComplexDataTypes;

namespace Brararia.AndroidApp.ViewModel.Card.Items
{
    public class CardCheckBoxViewModel : CardFieldViewModel
    {
        readonly CardCheckBoxModel _model;

        public bool IsChecked
        {
            get => _model.GetIsChecked();
            set => _model.SetIsChecked(value);
        }

        public override string DisplayValueString => IsChecked
                                                            ? DataBaseTextConstant.YES
                                                            : DataBaseTextConstant.NO;

        /// <summary>
        /// The isCardPage flag is passed to the model unchanged; the choice of color is made there.
        /// </summary>
        public BrarariaColor TextDisabledColor(bool isCardPage) => _model.TextDisabledColor(isCardPage);
        public BrarariaColor TextColor(bool isCardPage) => _model.TextColor(isCardPage);

        public CardCheckBoxViewModel(CardCheckBoxModel model) : base(model)
        {
            _model = model;
        }
    }
}
