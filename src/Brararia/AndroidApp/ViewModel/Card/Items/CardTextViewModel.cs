using System.Windows.Input;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Helper;
using EldeNo.ComplexDataTypes;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.Card;
using EldeNo.Model.Card.CardItems;

namespace Brararia.AndroidApp.ViewModel.Card.Items
{
    /// <summary>
    /// Text field: the text, its input rules from the field definition, and the assist button
    /// that opens the field's mail, phone or web link.
    /// </summary>
    public class CardTextViewModel : CardFieldViewModel
    {
        readonly CardTextModel _model;

        public ICommand LaunchUriCommand { get; }

        public CardTextViewModel(CardTextModel model) : base(model)
        {
            _model = model;
            LaunchUriCommand = new RelayCommand(() => AndroidHelper.OpenUri(_model.LaunchUri.Get()?.ToString()),
                                                () => _model.LaunchUri.Get() != null);
        }

        public string TextValue
        {
            get => _model.GetTextValue();
            set => _model.SetTextValue(value);
        }

        public override string DisplayValueString => TextValue;
        public override string DisplayListValueString => TextValue;

        public bool AllowMultiline => _model.AllowMultiline;
        public bool IsNumeric => _model.IsNumeric;
        public bool IsColorPicker => _model.IsColorPicker;
        public string Icon => _model.Icon;
        public BrarariaColor AssistButtonIcon => _model.AssistButtonIcon;
        public int MaxFieldLength => _model.DalField.MaxFieldLength;
        public bool InputWithCapitalLetters => _model.DalField.InputWithCapitalLetters;
        public bool AutoSelectOnFocus => !_model.DalField.DoNotSelectContentOnFocus;

        /// <summary>
        /// The app definition has no setting that empties a field on focus, so the text is kept.
        /// </summary>
        public bool DeleteOnFocus => false;

        public bool SelfFocusOnEnter() => _model.SelfFocusOnEnter();

        /// <summary>
        /// Enter: on a card page the field's OnEnter script, else the next field; on a list page the list's Enter rule.
        /// </summary>
        public void SelectNextField()
        {
            if (_model.ParentPage is ListPageModel listPageModel)
                listPageModel.SelectFieldInDirectionUi(ListPageModel.SelectFieldDirection.ForEnter);
            else
                (_model.ParentPage as CardPageModel)?.SelectNextFieldOnEnter(_model);
        }

        public void ValidateExplicitInQueueIfNecessary() => _model.ValidateExplicitInQueueIfNecessary();
    }
}
