/*
 * Models a card button that runs a configured script when clicked and gives the view its icon and
 * colors. Click picks where the script runs. With a list page and a bound record, the script runs
 * through the page or the record; otherwise it is queued on the page. Every path passes the field
 * name as a quoted parameter. RecordModel is available only after Init has bound a record.
 */
using EldeNo.Dal.Page;
using EldeNo.ComplexDataTypes;
using EldeNo.Model.BrarariaPage;
using System.Collections.Generic;
using EldeNo.Tools;
using System;

namespace EldeNo.Model.Card.CardItems
{
    public class CardButtonModel : CardItemModel, IButtonModelExtension
    {
        private readonly DalButton _dal;

        public CardButtonModel(BrarariaPageModel pageModel, DalButton dal)
            : base(pageModel, dal)
        {
            _dal = dal;
            Icon.Set(dal.Icon);

            RegisterProperties(Icon);
        }

        public void Click()
        {
            // Without action code the button shows an error and runs nothing.
            if (string.IsNullOrEmpty(_dal.ClickActionCode))
            {
                AppModel.Singleton.Dialogs.ShowSimpleError("No action set for this button");
                return;
            }

            // The field name is wrapped in double quotes, so a field named Total is passed as the
            // text "Total" with its quotes.
            var parameters = new Dictionary<string, object>() { { "CurrPageFieldName", "\"" + _dal.FieldName + "\"" } };

            var listPage = this.ParentPage as ListPageModel;

            // With a list page and a record, a selected field that is a CardFieldModel sends the
            // script through the page's valid-state queue using the record position and row id.
            // Any other selection runs it directly on the record. Without a list page or a record,
            // the script is queued on the page, with the parameter dictionary as its single
            // argument.
            if (listPage != null && this.RecordModel != null)
            {
                if (listPage.SelectedField is CardFieldModel)
                {
                    listPage.ListPageRunButtonScriptOnRecordWithValidStateQueue(this.RecordModel.Position, this.RecordModel.RowId, _dal.ClickActionCode, parameters);
                }
                else
                {
                    this.RecordModel.RunScriptOnRecordWithParameter(_dal.ClickActionCode, parameters, false);
                }
            }
            else
            {
                this.ParentPage.EnqueueScriptOnPage(_dal.ClickActionCode, new object[] { parameters });
            }
        }

        /// <summary>
        /// Icon, that can be set by Script
        /// </summary>
        public readonly ModelDependencyProperty<string> Icon = new ModelDependencyProperty<string>(nameof(Icon));

        public string GetIcon()
        {
            return Icon.Get();
        }

        /// <summary>
        /// On a card page, when the button is disabled and Sfa.IconColor is not null, it returns
        /// the disabled icon color from the layout, unless SfaValuePerScriptCall is set, in which
        /// case it keeps the Sfa color. Every other case returns Sfa.IconColor, which may be null.
        /// </summary>
        public BrarariaColor GetIconColor()
        {
            if (ParentPage is CardPageModel && !IsEnabled)
            {
                if (Sfa.IconColor != null)
                {
                    if (!Sfa.IconColor.SfaValuePerScriptCall)
                        return _dal.ButtonIconDisabled;
                    else
                        return Sfa.IconColor;
                }
            }
            return Sfa.IconColor;
        }

        public BrarariaColor ButtonBackgroundHover { get { return _dal.ButtonBackgroundHover; } }
        public BrarariaColor ButtonIconHover { get { return _dal.ButtonIconHover; } }
        public BrarariaColor ButtonTextHover { get { return _dal.ButtonTextHover; } }
        public BrarariaColor ButtonBackgroundPress { get { return _dal.ButtonBackgroundPress; } }
        public BrarariaColor ButtonIconPress { get { return _dal.ButtonIconPress; } }
        public BrarariaColor ButtonTextPress { get { return _dal.ButtonTextPress; } }

        /// <summary>
        /// A closure over the record passed to Init. It stays null until Init runs, and until then
        /// RecordModel returns null.
        /// </summary>
        private Func<RecordDataModel> _getRecordDataModel;

        public void Init(RecordDataModel recordModel)
        {
            _getRecordDataModel = () => recordModel;
        }

        public RecordDataModel RecordModel
        {
            get
            {
                return _getRecordDataModel?.Invoke();
            }
        }

        public string ClickActionCode
        {
            get
            {
                return _dal.ClickActionCode;
            }
        }

        /// <summary>
        /// Destroys the script-settable Icon property after the base cleanup.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            Icon.Destroy();
        }
    }
}
