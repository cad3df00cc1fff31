using EldeNo.ComplexDataTypes;
using EldeNo.Model.Card.CardItems;

namespace Brararia.AndroidApp.ViewModel.Card.Items
{
    /// <summary>
    /// Section header of a card tab, drawn in the page's group colour.
    /// </summary>
    public class CardSectionViewModel : CardItemViewModel
    {
        readonly CardSectionModel _model;

        public CardSectionViewModel(CardSectionModel model) : base(model)
        {
            _model = model;
        }

        public BrarariaColor BodyGroupColor => _model.ParentPage.Sfa.BodyGroupColor;
    }
}
