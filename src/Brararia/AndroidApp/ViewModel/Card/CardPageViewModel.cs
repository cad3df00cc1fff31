/*
 * Top of the card view model tree: for each tab model on the page it builds a CardTabViewModel,
 * which builds its lines, which build their items. Each level binds its Subscriptions to the level
 * above. The page passes tab selection through to the model, and clears focus across all tabs so
 * that only one field keeps it.
 */
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo;
using EldeNo.Model.Card;
using EldeNo.Queueing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brararia.AndroidApp.ViewModel.Card
{
    public class CardPageViewModel : OnlinePageViewModel
    {
        readonly CardPageModel _model;
        public readonly Dictionary<string, CardTabViewModel> Tabs;
        public CardPageViewModel(CardPageModel model) : base(model)
        {
            _model = model;
            Tabs = new Dictionary<string, CardTabViewModel>();
            foreach (var cardTabModel in model.TabModels)
            {
                // Keys follow the model's TabModels keys. A repeated key would overwrite the
                // earlier tab view model, though the earlier one's subscription binding stays in
                // place.
                Tabs[cardTabModel.Key] = new CardTabViewModel(this, cardTabModel.Value);
                Tabs[cardTabModel.Key].Subscriptions.BindToParentHandler(Subscriptions);
            }
        }

        public int SelectedTab   
        {
            get => _model.SelectedTab.Get();
            set => _model.SelectedTab.Set(value);
        }

        /// <summary>
        /// Reads titles straight from the DAL element rather than from the tab view models. A title
        /// that is null counts as different from "" here.
        /// </summary>
        public bool ShowTabs => _model.DalElement.Tabs.Values.Any(x => x.Title != "");

        public CardTabViewModel GetTabViewModelByTabIndex(int pos)
        {
            // If no tab has that index, FirstOrDefault yields a default KeyValuePair, whose Value
            // is null, so callers must handle null.
            return Tabs.FirstOrDefault(x => x.Value.TabIndex == pos).Value;
        }

        public void ClearOtherFocusedControlsForCurrentControl(string fieldNameWithFocus)
        {
            var allLines = Tabs.Values.SelectMany(x => x.CardLines.Select(c => c.Items));

            // Only the first focused item per line is looked at. A second focused item on the same
            // line keeps its focus.
            foreach (var lineItems in allLines)
            {
                var withFocus = lineItems.FirstOrDefault(x => x.HasFocus);

                // The field that should keep focus is matched by FieldName. For example, with "B"
                // passed in, a focused "A" is cleared and a focused "B" stays.
                if (withFocus != null && withFocus.FieldName != fieldNameWithFocus)
                {
                    withFocus.HasFocus = false;
                }
            }

        }

        public void OnAfterResumeExecuteRetainNotifies()
        {
            _model?.AndroidOnAfterResumeExecuteRetainNotifies();
        }

        /// <summary>
        /// Empty Tabs gives true, because All over no elements is true.
        /// </summary>
        public bool AllTabPageTitlesAreEmpty => Tabs?.Values != null && Tabs.All(x => String.IsNullOrEmpty(x.Value.TabTitle));
    }
}
