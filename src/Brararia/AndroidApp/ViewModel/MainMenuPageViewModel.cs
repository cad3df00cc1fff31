/*
 * Exposes a main menu page model to the Android UI as read-only properties, and builds a child
 * view model for emergency file upload from the same model.
 */
using EldeNo.Dal.Menu;
using EldeNo.Model.MainMenuPage;

namespace Brararia.AndroidApp.ViewModel
{
    public class MainMenuPageViewModel : PageViewModel
    {
        public readonly ViewModel.EmergencyFileUpload.EmergencyFileUploadViewModel EmergencyFileUploadViewModel;
        readonly MainMenuPageModel _model;

        public MainMenuPageViewModel(MainMenuPageModel model) : base(model)
        {
            _model = model;

            EmergencyFileUploadViewModel = new ViewModel.EmergencyFileUpload.EmergencyFileUploadViewModel(model);
            // Hands this view model's Subscriptions to the child's BindToParentHandler, tying the
            // child's subscriptions to the parent's.
            EmergencyFileUploadViewModel.Subscriptions.BindToParentHandler(Subscriptions);
        }

        public DalMenu DalMainMenu => _model.DalMainMenu;

        public string CompanyText => _model.CompanyText;

        public string MainMenuSimpleSyncStatus => _model.MainMenuSimpleSyncStatus;

        /// <summary>
        /// Constant true, whatever the model state.
        /// </summary>
        public bool UpdateMainMenuSource => true;

        public bool ActivatePermanentFileLog => _model.ActivatePermanentFileLog.Get();

        public string BodyBackgroundImagePath => _model.BodyBackgroundImagePath.Get();
    }
}
