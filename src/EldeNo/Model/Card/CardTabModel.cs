/*
 * Models one tab of a card page. It builds a line model for each layout line and holds the tab
 * title and the selected field id as registered properties. The tab index given by the caller is
 * also written back into the layout tab.
 */
using System.Collections.Generic;
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;
using EldeNo.Tools;

namespace EldeNo.Model.Card
{
    public class CardTabModel : BaseModel
    {
        public readonly CardPageModel Parent;
        public readonly DalTab DalTab;

        public readonly List<CardLineModel> CardLineModels;

        public readonly ModelDependencyProperty<string> TabTitle = new ModelDependencyProperty<string>(nameof(TabTitle));
        /// <summary>
        /// Defaults to an empty string, so reading it before a selection gives "" rather than null.
        /// </summary>
        public readonly ModelDependencyProperty<string> SelectedFieldId = new ModelDependencyProperty<string>(nameof(SelectedFieldId)).SetDefault("");

        public int TabIndex { get; }
        public string TabCode { get; }

        public CardTabModel(CardPageModel parent, DalTab dalTab, int tabIndex)
        {
            Parent = parent;
            DalTab = dalTab;

            TabCode = dalTab.Code;
            // Stores the same index on both the model and the layout tab.
            DalTab.TabIndex = TabIndex = tabIndex;
            CardLineModels = new List<CardLineModel>();
            foreach (var dalLine in DalTab.DalLines)
            {
                var cardLineModel = new CardLineModel(this, dalLine) { Parent = this };
                cardLineModel.Subscriptions.BindToParentHandler(Subscriptions);
                CardLineModels.Add(cardLineModel);
            }

            TabTitle.Set(DalTab.Title);

            RegisterProperties(TabTitle, SelectedFieldId);
        }

        /// <summary>
        /// Destroys each line, which in turn destroys its items, and then empties the list.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            foreach (var line in CardLineModels)
                line.Destroy();
            CardLineModels.Clear();
        }
    }
}
