/*
 * Base model for an app page: it holds the page's bindable state, turns close, go-home, menu and
 * sync requests into queue commands, and handles the queue commands meant for its PageId. Closing
 * runs in steps. Close sets IsClosing and queues the close commands. The ClosePage handler checks
 * CanClosePage, sets IsClosed and blocks on a semaphore until the platform UI calls OnUiClosed,
 * then disposes the tables of a BrarariaPageModel. A ClosePage that does not succeed clears
 * IsClosing, so the page can be closed again.
 */
using LannoVex.BL;
using EldeNo.AppPropertyManagement;
using EldeNo.CrossPlatformManagers.Helper;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.AppSynchronisation;
using EldeNo.Model.MainMenuPage;
using EldeNo.Model.PageRequest;
using EldeNo.Queueing;
using EldeNo.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EldeNo.Model
{
    public abstract class PageModel : BaseModel
    {
        public enum PageOrientation
        {
            Default = 0,
            Portrait = 1,
            PortraitUp = 2,
            PortraitDown = 3,
            Landscape = 4,
            LandscapeLeft = 5,
            LandscapeRight = 6
        }

        public const string NoScript = "NOSCRIPT";
        public readonly AppModel Parent;

        /// <summary>
        /// Starts at zero, so the ClosePage handler's Wait blocks until OnUiClosed releases it; if
        /// the release comes first, the count is 1 and Wait returns at once.
        /// </summary>
        private readonly SemaphoreSlim _pageCloseSemaphore = new SemaphoreSlim(0);
        /// <summary>
        /// Created only for the main menu page and set to null on Destroy.
        /// </summary>
        public EmergencyFileUploadModel EmergencyFileUploadModel;

        #region isXXXPage 
        public bool HasPageMenu; //MenuPage
        public bool HasPageSort; //SortPage
        public bool HasPageFilter; //FilterPage

        public string PageCode;
        /// <summary>
        /// Taken from a static counter: the first page built gets 1, the next 2, and so on.
        /// </summary>
        public readonly int PageModelInstanceId;
        private static int _pageModelInstanceIdCounter;
        #endregion

        #region ModelDependencyProperties

        /// <summary>
        /// Close sets IsClosing, and a ClosePage command that does not succeed clears it; the
        /// ClosePage handler sets IsClosed just before it waits for the UI.
        /// </summary>
        public readonly ModelDependencyProperty<bool> IsClosing = new ModelDependencyProperty<bool>(new[] { "IsClosing" });
        public readonly ModelDependencyProperty<bool> IsClosed = new ModelDependencyProperty<bool>(new[] { "IsClosed" });

        public readonly ModelDependencyProperty<string> Title = new ModelDependencyProperty<string>(new[] { "Title" });
        public readonly ModelDependencyProperty<Uri> LaunchUri = new ModelDependencyProperty<Uri>(new[] { "LaunchUri" });

        public readonly ModelDependencyProperty<bool> HideSoftKeyboard = new ModelDependencyProperty<bool>(new[] { "HideSoftKeyboard" });
        public readonly ModelDependencyProperty<string> BodyBackgroundImagePath = new ModelDependencyProperty<string>(new[] { "BodyBackgroundImagePath" }).SetDefault("");
        #endregion

        public SimplePageRequestModel SimplePageReqModel = new SimplePageRequestModel();

        private readonly List<AccessoryToExternalExecuteScriptIdentifier> _accessoryToExternalExecuteScriptIdentifiers = new List<AccessoryToExternalExecuteScriptIdentifier>();

        #region Details

        public abstract int ThemeId {get;}
        public PageOrientation Orientation { get; set; }

        public bool HasLoadDataFromRecordModelError { get; set; }

        public bool IsClosedByGoHomeCall { get; set; }

        public int PageId { get; }

        public PageModel(AppModel parent, int pageId, string pageCode, string title, PageOrientation orientation)
        {
            PageModelInstanceId = ++_pageModelInstanceIdCounter;
            Parent = parent;
            Title.SetDefault(title);
            PageId = pageId;
            PageCode = pageCode;

            // Every page registers these properties; BodyBackgroundImagePath is registered only
            // for main menu and login pages.
            RegisterProperties(IsClosing, IsClosed, Title, LaunchUri, HideSoftKeyboard);

            if (this is MainMenuPageModel)
                this.EmergencyFileUploadModel = new EmergencyFileUploadModel();

            if (this is MainMenuPageModel || this is LoginPage.LoginPageModel)
                RegisterProperties(BodyBackgroundImagePath);
            
            this.Orientation = orientation;
        }

        #endregion

        /// <summary>
        /// Option to intialize the Page data,
        /// called when the Page gets created
        /// </summary>
        public virtual void Init(bool isCloneProcess) { }

        public bool NewModelAvailable { get; set; }

        public virtual void Close(bool runTriggers, bool isUserCommand)
        {
            // A repeated call while closing is ignored unless it runs no triggers, is not a user
            // command and a script is running: a script calling Close(false, false) on a closing
            // page queues the commands again, while Close(true, false) does nothing.
            if(IsClosing.Get() && (runTriggers || isUserCommand || AppModel.Singleton.CurrentlyRunningScriptType == Script.ScriptType.None))
                return;

            IsClosing.Set(true);
            // Only queues the commands; the close itself happens later in
            // OnApplicationQueueChanged.
            Parent.Queue.AddQueueCommands((GetCloseCommands(runTriggers, isUserCommand)).ToArray());
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Every page listens to the shared queue and picks out its own commands in the
            // handler.
            Parent.Queue.QueueChanged += OnApplicationQueueChanged;
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            Parent.Queue.QueueChanged -= OnApplicationQueueChanged;
        }

        public void GoHome()
        {
            Parent.Queue.AddQueueCommands(new List<QueueCommand>() { QueueCommand.BuildGoHomePageCommand(PageId, false) }.ToArray());
        }

        /// <summary>
        /// The base page closes with one ClosePage command and ignores runTriggers; derived pages
        /// can return more commands.
        /// </summary>
        protected virtual List<QueueCommand> GetCloseCommands(bool runTriggers, bool isUserCommand)
        {
            return new List<QueueCommand>() { QueueCommand.BuildClosePageCommand(PageId, isUserCommand) };
        }

        /// <summary>
        /// Lets derived pages adjust a command sequence before it is queued; the base returns it
        /// unchanged.
        /// </summary>
        public virtual QueueCommand[] GetValidStateQueue(params QueueCommand[] commands)
        {
            return commands;
        }

        private void OnApplicationQueueChanged(object sender, QueueEventArgs e)
        {
            QueueManager qm = (QueueManager)sender;

            // Commands that fail CanCheckFurtherConditions for this PageId are not handled by this
            // page.
            if (!e.Command.CanCheckFurtherConditions(PageId))
                return;

            switch (e.Command.Type)
            {
                case QueueCommandType.GoHome:
                    qm.ExecuteQueueCommandAsync(e.Command, inlineResult =>
                    {
                        AppModel.Singleton.PageModels.SetAllExistingPagesAreClosedByGoHomeCallAndCloseTopPageModel();
                    }, result =>
                    {
                        DebugUtil.Log($"PageModel->OnApplicationQueueChanged, GoHome Command: result callback reached with ExitedWith:{result.ExitedWith}");
                    });
                    break;
                case QueueCommandType.ClosePage:
                    qm.ExecuteQueueCommandAsync(e.Command, inlineResult =>
                    {
                        DebugUtil.Log($"PageModel->OnApplicationQueueChanged, received ClosePage Command for PageId:{PageId}, PageCode:{PageCode}");
                        // Derived pages can refuse the close through CanClosePage; the refusal
                        // goes back through SetError, and the result callback then clears
                        // IsClosing.
                        if (CanClosePage())
                        {
                            DebugUtil.Log($"PageModel->OnApplicationQueueChanged, ClosePage Command: set IsClosed = true");
                            IsClosed.Set(true);
                            DebugUtil.Log($"PageModel->OnApplicationQueueChanged, ClosePage Command: wait for pageCloseSemaphore");
                            // Blocks the queue command until the UI reports the page closed
                            // through OnUiClosed, so the tables are disposed only after the UI has
                            // closed.
                            this._pageCloseSemaphore.Wait();
                            DebugUtil.Log($"PageModel->OnApplicationQueueChanged, ClosePage Command: pageCloseSemaphore was released");

                            if (this is BrarariaPageModel brarariaPageModel)
                            {
                                if(brarariaPageModel.PageTable != null)
                                {
                                    // Disposing under the PageTable lock waits for RecordDataModel
                                    // work that holds the same lock; the null-conditional calls
                                    // cover a missing source table.
                                    lock (brarariaPageModel.PageTable)
                                    {
                                        brarariaPageModel.PageTable?.Dispose(true);
                                        brarariaPageModel.SourceTable?.Dispose(true);
                                    }
                                }

                            }
                        }
                        else
                            inlineResult.SetError("ClosePage not allowed");
                    }, result =>
                    {
                        // Any result other than success clears IsClosing, so a later Close call is
                        // not ignored.
                        if (result.ExitedWith != QueueCommandResult.ExitWithEnum.Success)
                        {
                            IsClosing.Set(false);
                        }
                        DebugUtil.Log($"PageModel->OnApplicationQueueChanged, ClosePage Command: result callback reached with ExitedWith:{result.ExitedWith}");
                    });
                    break;
                case QueueCommandType.UpdateMainMenuBackgroundImage:
                    
                    qm.ExecuteQueueCommandAsync(e.Command, a =>
                    {
                        // Only the main menu page updates its background path; other pages take
                        // the command without a change.
                        if (this is MainMenuPageModel)
                            BodyBackgroundImagePath.Set(AppPropertyImageCacheHelper.TryToGetPath(Session.GetInstance().dbName, ImageCacheProperty.FileIssue.MainMenu));

                    }, result =>
                    {

                        DebugUtil.Log("PageModel->OnApplicationQueueChanged, UpdateMainMenuBackgroundImage Command: " +
                                          $"result callback reached with ExitedWith:{result.ExitedWith}");
                    }, true);
                    
                    break;

            }
        }

        /// <summary>
        /// OnUiClosed is responsible to report the current page closed state to AppModel, Is called from PlatformSpecific code from the Ui.
        /// </summary>
        public void OnUiClosed()
        {
            DebugUtil.Log($"PageModel->OnUiClosed, called, PageId:{PageId}, PageCode:{PageCode}");
            // The page collection is informed first, and only then is the semaphore released, so
            // the waiting ClosePage handler can go on to dispose the tables.
            Parent.PageModels.PageModelClose(PageId);

            AppModel.Singleton.PageModels.OnPageUiClosed(this);
            DebugUtil.Log($"PageModel->OnUiClosed, set pageCloseSemaphore released");
            this._pageCloseSemaphore.Release();
            DebugUtil.Log($"PageModel->OnUiClosed, finished");
        }

        protected virtual bool CanClosePage()
        {
            return true;
        }

        public virtual void OnReturned()
        {
            DebugUtil.Log($"PageModel->OnReturned");
        }

        #region PostButtonPress Commands

        public void ShowPageMenu()
        {
            // The menu command is queued only while the queue is empty, so a press while other
            // commands are pending is dropped.
            if (AppModel.Singleton.Queue.IsEmpty)
                AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(QueueCommand.BuildPageShowPageMenuCommand(this.PageId)));
        }

        public void ShowSync()
        {
            // List pages deselect their field before the sync command, and other pages queue the
            // sync alone; both sequences go through GetValidStateQueue.
            var listPageModel = this as ListPageModel;
            AppModel.Singleton.Queue.AddQueueCommands(listPageModel != null ? GetValidStateQueue(
                QueueCommand.BuildDeselectFieldCommand(listPageModel.PageId),
                QueueCommand.BuildSyncCommand()) : GetValidStateQueue(QueueCommand.BuildSyncCommand()));
        }

        #endregion

        public void SetAccessoryToExternalExecuteScriptIdentifier(string scriptProtocolId, string actionCode)
        {
            // Lookups compare against the upper-cased id, and Add stores the id upper-cased too.
            // A null id throws.
            var savedScriptExecuteEntry = _accessoryToExternalExecuteScriptIdentifiers.FirstOrDefault(x => x.ScriptProtocolId == scriptProtocolId.ToUpper());
            // An existing entry is updated in place, so ids that differ only in case share one
            // entry: setting abc and then ABC leaves one entry holding the second action code.
            if (savedScriptExecuteEntry != null)
            {
                savedScriptExecuteEntry.ExecuteExternalActionWithCode = actionCode;
                return;
            }
            _accessoryToExternalExecuteScriptIdentifiers.Add(new AccessoryToExternalExecuteScriptIdentifier {ExecuteExternalActionWithCode = actionCode, ScriptProtocolId = scriptProtocolId.ToUpper() });
        }

        public string GetAccessoryToExternalExecuteScriptIdentifier(string scriptProtocolId)
        {
            var savedScriptExecuteEntry = _accessoryToExternalExecuteScriptIdentifiers.FirstOrDefault(x => x.ScriptProtocolId == scriptProtocolId.ToUpper());
            if (savedScriptExecuteEntry == null)
            {
                // Returns an empty string instead of null when no entry matches.
                return "";
            }
            return savedScriptExecuteEntry.ExecuteExternalActionWithCode;
        }

        /// <summary>
        /// Sends a signal to hide softkeyboard
        /// </summary>
        public void SendHideKeyboardSignal()
        {
            HideSoftKeyboard.Set(!HideSoftKeyboard.Get()); //This is ok, because the listerner implement a Has changed if.
        }

        public override void Destroy()
        {
            base.Destroy();
            // Destroys and drops the child models, then removes the queue handler again, guarded
            // against a null Parent or Queue.
            SimplePageReqModel?.Destroy();
            SimplePageReqModel = null;
            EmergencyFileUploadModel?.Destroy();
            EmergencyFileUploadModel = null;
            if (Parent?.Queue != null)
                Parent.Queue.QueueChanged -= OnApplicationQueueChanged;
        }
    }
}
