/*
 * Exposes a drop-down field's option texts and selected index for binding, reading and writing
 * both through the option model. Missing options give an empty array.
 */
using EldeNo.Model.Card.CardItems;

namespace Brararia.AndroidApp.ViewModel.Card.Items
{
    /// <summary>
    /// Drop-down field: the option texts and the selected index.
    /// </summary>
    public class CardOptionViewModel : CardFieldViewModel
    {
        readonly CardOptionModel _model;

        public CardOptionViewModel(CardOptionModel model) : base(model)
        {
            _model = model;
        }

        public string[] Options => _model.Options.Get()?.IndexedOptionsArray ?? new string[0];

        public int SelectedIndex
        {
            get => _model.GetSelectedIndex();
            set => _model.SetSelectedIndex(value);
        }

        /// <summary>
        /// An index of -1, or one past the end (such as 2 with two options), shows an empty string
        /// instead of throwing.
        /// </summary>
        public override string DisplayValueString => SelectedIndex >= 0 && SelectedIndex < Options.Length ? Options[SelectedIndex] : string.Empty;
        public override string DisplayListValueString => DisplayValueString;
    }
}
