/*
 * Declares a date-and-time card field with no behaviour of its own, handing the page model and
 * field to BaseCardDateTimeModel.
 */
using EldeNo.Model.BrarariaPage;
using EldeNo.Dal.Page;
using EldeNo.AppPropertyManagement;
using EldeNo.ComplexDataTypes;
using static EldeNo.AppPropertyManagement.AppPropertyManager;

namespace EldeNo.Model.Card.CardItems
{
    public class CardDateTimeModel : BaseCardDateTimeModel
    {
        public CardDateTimeModel(BrarariaPageModel pageModel, DalField dal) : base(pageModel, dal)
        {
        }
    }
}
