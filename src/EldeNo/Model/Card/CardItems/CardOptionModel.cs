/*
 * Field model for option values. The stored integer is mapped through a NavOptionCollection to a
 * selected index, and that index is mapped back to a value as the DirtyValue that validation
 * checks. User selections mark the field dirty and queue validation.
 */
using EldeNo.ComplexDataTypes;
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;
using EldeNo.Tools;
using System.Collections.Generic;

namespace EldeNo.Model.Card.CardItems {
    public class CardOptionModel : CardFieldModel {
        private int _selectedIndex;
        public readonly ModelDependencyProperty<NavOptionCollection> Options =  new ModelDependencyProperty<NavOptionCollection>(nameof(Options));

        public CardOptionModel(BrarariaPageModel pageModel, DalField dal) : base(pageModel, dal) {
            RegisterProperties(Options);
        }
        public int GetSelectedIndex() {
            return _selectedIndex;
        }
        /// <summary>
        /// A repeat of the current index returns before notifying. Loads pass false, so they
        /// neither dirty the field nor queue a validate.
        /// </summary>
        public void SetSelectedIndex(int value, bool setIsDirty = true) {
            if (_selectedIndex == value) {
                return;
            }
            _selectedIndex = value;
            if (setIsDirty) {
                IsDirty.Set(true);
                ValidateInQueueIfNecessary();
            }
            NotifyPropertyChanged("SelectedIndex");
        }

        public override object DirtyValue => Options.Get().IndexToValue(GetSelectedIndex());

        public override void LoadDataFromRecordModel() {
            base.LoadDataFromRecordModel();
            // A null Value becomes -1; a Value boxed as another type throws InvalidCastException,
            // which Init rewraps as an incompatibility error.
            var intVal = (int?)Value ?? -1; //may contain value
            // Options are built once, from OptionMapping if there is one and otherwise empty;
            // later loads reuse them.
            if (Options.Get() == null && DalField.OptionMapping != null) {
                Options.Set(new NavOptionCollection(DalField.OptionMapping, intVal, null));
            }
            if (Options.Get() == null) {
                Options.Set(new NavOptionCollection(new Dictionary<int, string>(), intVal, null));
            }
            var index = Options.Get().ValueToIndex(intVal);
            SetSelectedIndex(index, false);
        }

        public override void Destroy() {
            base.Destroy();
            Options.Destroy();
        }
    }
}
