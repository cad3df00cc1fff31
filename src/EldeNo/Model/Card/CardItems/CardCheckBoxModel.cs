
/*
 * Keeps the ticked state of a card check box field and exposes it to the base class as DirtyValue.
 * The state is loaded from the record value without counting as an edit, while later changes
 * through SetIsChecked mark the field dirty, call ValidateInQueueIfNecessary and raise
 * "IsChecked". The text colours are read from the theme of the object four parents above the
 * field.
 */
using EldeNo;
using EldeNo.AppPropertyManagement;
using EldeNo.ComplexDataTypes;
using EldeNo.Dal;
using EldeNo.Dal.Page;
using EldeNo.Model.Card.CardItems;

using EldeNo.Model.BrarariaPage;
using static EldeNo.AppPropertyManagement.AppPropertyManager;


namespace EldeNo.Model.Card.CardItems
{
    public class CardCheckBoxModel : CardFieldModel
    {
        bool _isChecked;

        public CardCheckBoxModel(BrarariaPageModel pageModel, DalField dal) : base(pageModel, dal)
        {
        }

        public bool GetIsChecked()
        {
            return _isChecked;
        }

        /// <summary>
        /// Setting the same value does nothing and raises no notice. Loading passes false for
        /// setIsDirty so that reading a record is not taken as a user edit.
        /// </summary>
        public void SetIsChecked(bool value, bool setIsDirty = true)
        {
            if (_isChecked != value)
            {
                _isChecked = value;
                if (setIsDirty)
                {
                    IsDirty.Set(true);
                    ValidateInQueueIfNecessary();
                }
                NotifyPropertyChanged("IsChecked");
            }
        }

        public override object DirtyValue
        {
            get { return GetIsChecked(); }
        }

        public override void LoadDataFromRecordModel()
        {
            base.LoadDataFromRecordModel();
            // Null counts as unticked; any other type than a boxed bool throws when unboxed.
            SetIsChecked(Value != null && (bool)Value, false);
        }

        /// <summary>
        /// A card page uses the empty-box text colour, and anything else uses the field indicator
        /// colour.
        /// </summary>
        public BrarariaColor TextDisabledColor(bool isCardPage)
        {
            return EldeNo.ComplexDataTypes.BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(DalField.Parent.Parent.Parent.Parent.ThemeId, isCardPage ? PropertyName.TaskCardBoxEmptyTextColor : PropertyName.TaskCardFieldIndicatorColor));
        }

        public BrarariaColor TextColor(bool isCardPage)
        {
            return EldeNo.ComplexDataTypes.BrarariaColor.TranslateThemeColor(AppPropertyManager.Instance.GetThemePropertyValue(DalField.Parent.Parent.Parent.Parent.ThemeId, isCardPage ? PropertyName.TaskCardTextColorGeneral : PropertyName.TaskCardFieldValueColor));
        }
    }
}
