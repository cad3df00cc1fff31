/*
 * Card item for a section, whose collapsed state lives in IsCollapsed. Setting that state always
 * raises a change notification, even when the value stays the same.
 */
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;

namespace EldeNo.Model.Card.CardItems {
    public class CardSectionModel : CardItemModel {
        private readonly DalItem _dal;
        bool _isCollapsed;
        public bool IsCollapsed {
            get => _isCollapsed;
            set {
                _isCollapsed = value;
                NotifyPropertyChanged(nameof(IsCollapsed));
            }
        }


        public CardSectionModel(BrarariaPageModel pageModel, DalItem dal) : base(pageModel, dal) {
            _dal = dal;
        }
    }
}
