/*
 * Declares a date card field that adds nothing to BaseCardDateTimeModel and only passes the page
 * model and field on.
 */
using EldeNo.Model.BrarariaPage;
using EldeNo.Dal.Page;
using EldeNo.ComplexDataTypes;
using EldeNo.AppPropertyManagement;
using static EldeNo.AppPropertyManagement.AppPropertyManager;

namespace EldeNo.Model.Card.CardItems
{
    public class CardDateModel : BaseCardDateTimeModel
    {
        public CardDateModel(BrarariaPageModel pageModel, DalField dal) : base(pageModel, dal)
        {
        }
    }
}
