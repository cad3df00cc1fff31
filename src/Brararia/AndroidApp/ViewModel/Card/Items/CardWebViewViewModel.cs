using System.Collections.Generic;
using EldeNo.Model.Card.CardItems;

namespace Brararia.AndroidApp.ViewModel.Card.Items
{
    /// <summary>
    /// Web view item: the generated HTML file, the JavaScript payload, and the call-back that runs a
    /// script on the record.
    /// </summary>
    public class CardWebViewViewModel : CardItemViewModel
    {
        readonly CardWebViewModel _model;

        public CardWebViewViewModel(CardWebViewModel model) : base(model)
        {
            _model = model;
        }

        public string HtmlFilePath => _model.HtmlFilePath;
        public byte[] WebViewData => _model.WebViewData.Get();
        public double Height => _model.Height;
        public bool WithCaption => _model.WithCaption;

        public void RunScriptOnRecordWithParameter(string actionCode, Dictionary<string, object> additionalScriptVars)
        {
            _model.ParentPage?.RunScriptOnRecordWithParameter(actionCode, additionalScriptVars);
        }
    }
}
