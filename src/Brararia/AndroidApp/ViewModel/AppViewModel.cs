using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Helper;
using EldeNo.Model;
using EldeNo.Queueing;
using LannoVex;

namespace Brararia.AndroidApp.ViewModel
{
    /// <summary>
    /// Application-wide view model: UI lock, OAuth sign-in requests, and the queue's
    /// ShowPageWindow command, which opens the screen of a loaded page.
    /// </summary>
    public class AppViewModel : AndroidBaseViewModel
    {
        readonly AppModel _model;

        public AppViewModel(AppModel model) : base(model)
        {
            _model = model;
            // Lives as long as the app, so the queue is followed for the whole run.
            _model.Queue.QueueChanged += Queue_QueueChanged;
        }

        public bool IsUiLocked => _model.IsUiLocked.Get();

        public object RequestOAuthToken => _model.RequestOAuthToken.Get();

        /// <summary>
        /// Reader kept for the binding name only; the value is RequestOAuthToken.
        /// </summary>
        public RemoteOAuthProperties GetRequestOAuthToken => _model.RequestOAuthToken.Get();

        void Queue_QueueChanged(object sender, QueueEventArgs e)
        {
            if (e.Command.Type != QueueCommandType.ShowPageWindow || !e.Command.CanCheckFurtherConditions(QueueCommand.APPLICATION_PAGE_ID))
                return;

            var queueManager = (QueueManager)sender;
            var pageId = (int)e.Command.Parameter;
            queueManager.ExecuteQueueCommandAsync(e.Command, result => MvvmHelper.StartActivity(NotificationHelper.LastActivity, pageId), null);
        }
    }
}
