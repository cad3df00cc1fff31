/*
 * Declares a card item type whose constructor passes its page model and field to
 * BaseCardDateTimeModel, adding no behavior.
 */
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;

namespace EldeNo.Model.Card.CardItems
{
    public class CardTimeModel : BaseCardDateTimeModel
    {
        public CardTimeModel(BrarariaPageModel pageModel, DalField dal) : base(pageModel, dal) { }
    }
}
