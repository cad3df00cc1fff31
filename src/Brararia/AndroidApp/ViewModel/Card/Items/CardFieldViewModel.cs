/*
 * Base for card items that show a record field. It carries the DAL field, the record position and
 * the dirty and border flags. A Reset command calls the model's Reset. A click command runs the
 * field's click script on list pages. Validate sends the parent page's valid-state commands,
 * filtered, to the app-wide queue.
 */
using EldeNo.Dal.Page;
using EldeNo.Model;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.Card.CardItems;
using EldeNo.Queueing;
using EldeNo.Tools;
using EldeNo.Model.Card;
using Brararia.AndroidApp.Bindings;

namespace Brararia.AndroidApp.ViewModel.Card.Items
{
    public abstract class CardFieldViewModel : CardItemViewModel
    {
        readonly CardFieldModel _model;
        public readonly RelayCommand Reset;
        public readonly BrarariaRelayCommand ClickCommand;

        public abstract string DisplayValueString { get; }

        /// <summary>
        /// Clicks only count as enabled when the DAL field has a ClickActionCode.
        /// </summary>
        private bool ClickEventEnabled => !string.IsNullOrEmpty(_model.DalField.ClickActionCode);

        public DalField Dal => _model.DalField;
        public int RecordPos => _model.RecordModel.Position;
        public bool IsDirty => _model.IsDirty.Get();
        /// <summary>
        /// With no setter, this stays null unless a subclass overrides it.
        /// </summary>
        public virtual string DisplayListValueString { get; }
        public bool DrawBorder => _model.DrawBorder.Get();

        public CardFieldViewModel(CardFieldModel model) : base(model)
        {
            _model = model;
            Reset = new RelayCommand(_model.Reset);
            ClickCommand = new BrarariaRelayCommand((p) =>
            {
                // On any other page type the click does nothing, even when it is enabled. The
                // command parameter is passed on as script text through ToString.
                if (_model.ParentPage is ListPageModel)
                    _model.RecordModel.RunScriptOnRecord(p.ToString(), EldeNo.Script.ScriptType.Undefined);
            },
                                                 (obj) => ClickEventEnabled,
                                                 canExecuteChangedRaiseCommand: true);

        }

        public void Validate()
        {
            // Filters the parent page's valid-state queue by the
            // ListPageDeselectAndCloseEditableMiniCard command type before adding it to the shared
            // AppModel queue.
            var cmds = QueueManager.FilterQueueList(_model.ParentPage.GetValidStateQueue(),
                                                                  QueueCommandType.ListPageDeselectAndCloseEditableMiniCard);


            AppModel.Singleton.Queue.AddQueueCommands(cmds);
        }
    }
}
