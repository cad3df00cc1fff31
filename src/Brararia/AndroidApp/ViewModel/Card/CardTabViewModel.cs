/*
 * View model for one card tab. For each line model it creates a CardLineViewModel with this tab as
 * parent and chains that line's Subscriptions into the tab's own. It passes the title, the index
 * and the selected field id through to the model. It can also mark fields as focused by name, and
 * after a resume it clears RetainNotifies on the item models.
 */
using EldeNo;
using EldeNo.Model.Card;
using System.Collections.Generic;
using System.Linq;

namespace Brararia.AndroidApp.ViewModel.Card
{
    public class CardTabViewModel : AndroidBaseViewModel
    {
        public CardPageViewModel ParentViewModel;
        readonly CardTabModel _model;
        public string TabTitle => _model.TabTitle.Get();
        public int TabIndex => _model.TabIndex;

        public readonly List<CardLineViewModel> CardLines = new List<CardLineViewModel>();

        public CardTabViewModel(CardPageViewModel parentViewModel, CardTabModel model) : base(model)
        {
            _model = model;
            ParentViewModel = parentViewModel;

            foreach (var cardLineModel in model.CardLineModels)
            {
                var lineModel = new CardLineViewModel(this, cardLineModel);
                CardLines.Add(lineModel);

                lineModel.Subscriptions.BindToParentHandler(Subscriptions);

            }
        }

        public string SelectedFieldId
        {
            get => _model.SelectedFieldId.Get();
            set => _model.SelectedFieldId.Set(value);
        }
        /// <summary>
        /// Goes through every line, so if the same FieldName appears on several lines, the first
        /// match on each of those lines is focused. Nothing is cleared here;
        /// CardPageViewModel.ClearOtherFocusedControlsForCurrentControl handles that.
        /// </summary>
        public void TryToSetFocusToFieldId(string fieldId)
        {
            foreach (var cardLineViewModel in CardLines)
            {
                var cardItems = cardLineViewModel.Items.FirstOrDefault(x => x.FieldName == fieldId);

                if (cardItems != null)
                    cardItems.HasFocus = true;
            }
        }

        public void AndroidOnAfterResumeExecuteRetainNotifies()
        {
            DebugUtil.Log("CardTabViewModel->AndroidOnAfterResumeExecuteRetainNotifies");
            //re-enable retainNotifies after resume to enable FocusChanged events in cardItems onFocus again
            foreach (var cardLineViewModel in _model.CardLineModels)
            {
                // The comparison with true means only items whose RetainNotifies is exactly true
                // are changed; any other value is left as it is.
                foreach (var cardItemModel in cardLineViewModel.ItemModels.Where(x => x.Sfa.RetainNotifies == true))
                {
                    cardItemModel.Sfa.RetainNotifies = false;
                }
            }
        }
    }
}
