using System;
using EldeNo.Script.Sfa;
using EldeNo.Queueing;
using LannoVex.UI;
using EldeNo.Model.BrarariaPage;
using EldeNo.Tools;
using System.Collections.Generic;
using System.Linq;

namespace EldeNo.Model
{
    /// <summary>
    /// Defines a view model for an online page.
    /// This model type is capable of handling most online pages request, like running scripts
    /// or reloading data.
    /// </summary>
    public abstract class OnlinePageModel : PageModel
    {
        /// <summary>
        /// A timestamp of the sync data when this model was created.
        /// </summary>
        private readonly DateTime _modelSyncDataTimeStamp;


# nullable enable
		/// <summary>
		/// If set the page will select the field after opening.
		/// Used primary for search page implementation so that the select field watcher has a filled page.
		/// </summary>
		public EldeNo.Queueing.QueueCommand.QueueParamsPageSelectField SelectOnOpen = new EldeNo.Queueing.QueueCommand.QueueParamsPageSelectField { RowId = -1, Position = -1 };
#nullable restore

        /// <summary>
        /// The SFA collection of this page.
        /// </summary>
        public readonly SfaPageCollection Sfa;

		/// <summary>
		/// Does this page model requires reloading itself?
		/// This happens, for example, after synchronization where application
		/// state might have changed (but wasn't saved directly in the page model).
		/// Overriden to return <c>false</c> for page models that can run those
		/// stable after synchronization.
		/// </summary>
		public virtual bool NeedsModelReload
		{
			get
			{
				var user = new UIUserManagement();
				var lastSync = user.LastInitSyncCompleteMessageDT;
				// Any difference counts, including an earlier timestamp; a sync completed after
				// construction makes the model need a reload.
				return lastSync != _modelSyncDataTimeStamp;
			}
		}

		/// <summary>
		/// Using a parent app model and the page id within that app model, 
		/// creates a new instance.
		/// </summary>
		public OnlinePageModel(AppModel parent,int pageId,string pageCode, string title, int theme = 1, PageModel.PageOrientation orientation = PageModel.PageOrientation.Default)
			: base(parent, pageId, pageCode, title, orientation)
		{
			// Captured once at construction and compared in NeedsModelReload to detect a newer
			// sync.
			_modelSyncDataTimeStamp = new UIUserManagement().LastInitSyncCompleteMessageDT;

			Sfa = new SfaPageCollection(new PageTheme.ColorDefinition(theme), this);
			Sfa.InitValues();
		}

		public abstract OnlinePageModel CreateUpdatedClone();

		public abstract void RunScriptOnPage(string actionCode, object[] extendedInfo = null);

		public abstract void RunScriptOnPageWithExceptionHandling(string actionCode, object[] extendedInfo = null, bool hasExceptionHandling = false);

		public abstract void RunScriptOnRecordWithParameter(string actionCode, Dictionary<string, object> additionalScriptVars);

		public abstract void ReloadPage();

        /// <summary>
        /// Subscribes to the parent queue.
        /// </summary>
        protected override void Subscribe()
		{
			base.Subscribe();

			// Subscribe and Unsubscribe must stay paired, otherwise the queue keeps this model
			// alive and it reacts to commands after leaving.
			Parent.Queue.QueueChanged += this.OnApplicationQueueChanged;
		}

		/// <summary>
		/// Unsubscribes from the parent queue.
		/// </summary>
		protected override void Unsubscribe()
		{
			base.Unsubscribe();

			Parent.Queue.QueueChanged -= this.OnApplicationQueueChanged;
		}

		private void OnApplicationQueueChanged(object sender, QueueEventArgs e)
		{
			var manager = (EldeNo.Queueing.QueueManager)sender;
			// Commands not aimed at this page are ignored, so every subscribed page model sees
			// each command but only the matching one runs it.
			if (!e.Command.CanCheckFurtherConditions(PageId))
			{
				return;
			}

			switch (e.Command.Type)
			{
				case QueueCommandType.RunScriptOnPage:
					// Parameters are copied into locals before the async call so the callback does
					// not read them back from the command.
					var rParams = (QueueCommand.QueueParamsRunScriptOnPage)e.Command.Parameter;
					var actionCode = rParams.ActionCode;
					var extendedInfo = rParams.ExtendedInfo;
					manager.ExecuteQueueCommandAsync(e.Command, (result) =>
					{
						this.RunScriptOnPageWithExceptionHandling(actionCode, extendedInfo);
					}, result =>
					{
						switch (result.ExitedWith)
						{
							case QueueCommandResult.ExitWithEnum.Success:
							case QueueCommandResult.ExitWithEnum.Cancelled:
								break;
							case QueueCommandResult.ExitWithEnum.Error:
								Parent.Dialogs.ShowSimpleError(result.Message);
								break;
						}
					}, true);
					break;
			case QueueCommandType.PageReload:
					manager.ExecuteQueueCommandAsync(e.Command, (result) =>
					{
						this.ReloadPage();
					}, null, false);
					break;

			case QueueCommandType.PageShowPageMenu:
					// List pages get their selected field cleared before the menu change is
					// announced; other pages only get the notification.
					var modelList = AppModel.Singleton.PageModels.GetPageModel(PageId) as ListPageModel;
					if(modelList != null)
					{
						manager.ExecuteQueueCommandAsync(e.Command, obj =>
						{
							modelList.DeselectField();
						}, result =>
						{
							switch (result.ExitedWith)
							{
								case QueueCommandResult.ExitWithEnum.Success:
									NotifyPropertyChanged(e.Command.Type.ToString());
									break;
								case QueueCommandResult.ExitWithEnum.Error:
								case QueueCommandResult.ExitWithEnum.Cancelled:
									break;
							}
						}, true);
					}
					else
					{
						manager.ExecuteQueueCommandAsync(e.Command, (obj) =>
						{
							NotifyPropertyChanged(e.Command.Type.ToString());
						}, (obj) => {}, true);
					}
					break;

				case QueueCommandType.LaunchUriOnPage:
					manager.ExecuteQueueCommandAsync(e.Command, obj =>
					{
						// A parameter that is not a Func<Uri> is skipped without error, and the
						// command still completes.
						var func = e.Command.Parameter as Func<Uri>;
						if (func != null)
						{
							LaunchUri.Set(func());
						}
					}, result =>
					{
					}, true);
					break;

                case QueueCommandType.RunScriptOnRecordWithParameter:
                    // A command with a parameter of another type is dropped without being
                    // executed.
                    if (e.Command.Parameter is QueueCommand.QueueParamsRunScriptOnPageWithParameter)
                    {
                        var queueParam = (QueueCommand.QueueParamsRunScriptOnPageWithParameter)e.Command.Parameter;
                        manager.ExecuteQueueCommandAsync(e.Command, (result) =>
                        {
                            RunScriptOnRecordWithParameter(queueParam.ActionCode, queueParam.Data);
                        }, result =>
                        {
                            if (result.ExitedWith == QueueCommandResult.ExitWithEnum.Error)
                            {
                                // Errors here are shown as an info dialog, unlike RunScriptOnPage,
                                // which shows an error dialog.
                                AppModel.Singleton.Dialogs.ShowSimpleInfo(result.Message);
                            }
                        }, true);
                    }
                    break;
            }
		}

        /// <summary>
        /// Run the onscanRecord() SFA method on the page with the passed data as function argument.
        /// (Could possibly used for more.)
        /// </summary>
        public void EnqueueScriptOnPageWithParameter(string actionCode, object data)
        {
            // While the sync window is visible, scan data is dropped and only logged, not queued
            // for later.
            if (AppModel.Singleton.SyncModel.SynchronisationIsVisible)
            {
                DebugUtil.Log($"{nameof(OnlinePageModel)}->{nameof(EnqueueScriptOnPageWithParameter)} ignored ActionCode:{actionCode} with Parameter:{data}, because sync window is visible");
                return;
            }
            var quotedData = (data?.ToString() ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(
                QueueCommand.BuildRunScriptOnPageWithParameter(PageId, actionCode, new Dictionary<string, object> { { "RunScriptOnRecordData", $"'{quotedData}'" } }, true)));
        }

        /// <summary>
        /// Queue a Run queue command for this page model, with the
        /// action code as passed.
        /// </summary>
        public void EnqueueScriptOnPage(string actionCode, object[]? extendedInfo = null)
		{
			AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(
				QueueCommand.BuildRunScriptOnPageCommand(this.PageId, actionCode, extendedInfo, true)));
		}

		/// <summary>
		/// Run a command on the queue to execute a URI launch command with the
		/// arguments from the passed function as URI.
		/// </summary>
		public void EnqueueLaunchUriOnPage(Func<Uri?> getUri)
		{
			AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(
				QueueCommand.BuildRunLaunchUriOnPageCommand(this.PageId, getUri, true)));
		}

		/// <summary>
		/// Enqueue special UI operations that get processed before the opening sequence of the page
		/// and are always processed, even after changing the pages state.
		/// </summary>
		public virtual void ReadyToProcessOnOpenUIManipulation()
		{
		}

		/// <summary>
		/// Enqueue special UI operations that get processed before the opening sequence of the page.
		/// These are being processed after ReadyToProcessOnOpenUIManipulations and reacts to the state of the page.
		/// </summary>
		public virtual void ReadyToProcessOnFinishOpenUiManipulation()
		{
		}

		public void OnChangeScaling(double scaleFactor)
		{
			// Sent to the application page id rather than this page's id, so the refresh is not
			// limited to this page.
			AppModel.Singleton.Queue.AddQueueCommands(
				GetValidStateQueue(QueueCommand.BuildRefreshPageAfterScalingChangedPageCommand(QueueCommand.APPLICATION_PAGE_ID, scaleFactor)));
		}
	}
}
