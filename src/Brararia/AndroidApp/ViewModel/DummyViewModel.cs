using EldeNo.Model;

namespace Brararia.AndroidApp.ViewModel
{
    /// <summary>
    /// View model without own members: it forwards the dialog manager's changes (CurrentDialog) so
    /// a view binding can follow them.
    /// </summary>
    public class DummyViewModel : AndroidBaseViewModel
    {
        public DummyViewModel(DialogManager model) : base(model)
        {
        }
    }
}
