/*
 * Acts as the single application model that connects script commands from the GUI bridge to the
 * page models, the command queue and the device managers. Script calls arrive as command strings
 * in Instance_UiDirectUiEvent and are matched against PageScriptCallParameter. Each one is
 * answered at once, handed to the active page's simple request model, or stored as a pending
 * effect: SFA values, web view payloads, page open, close or go home commands, or a theme
 * override. RunScript runs one script at a time under a lock, clears these buffers, runs the
 * script, then carries out the pending page commands and applies the stored SFA and web view data
 * to the record's parent model. Page loading, the main menu, logout and sync run later as queue
 * commands handled in Queue_QueueChanged.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using EldeNo.Tools;
using LannoVex;
using LannoVex.BL;
using LannoVex.RemoteManager;
using LannoVex.SQLite;
using LannoVex.TL;
using LannoVex.UI;
using EldeNo.AppPropertyManagement;
using EldeNo.CrossPlatformManagers;
using static EldeNo.Dal.Page.ElementFieldEnums;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.BrarariaPage.ListPage;
using EldeNo.Model.Card;
using EldeNo.Queueing;
using EldeNo.Script;
using EldeNo.Model.WebView;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using System.Collections.Generic;
using System.Linq;
using EldeNo.Model.MainMenuPage;
using EldeNo.Model.LoginPage;
using Newtonsoft.Json;
using EldeNo.Model.AppSynchronisation;

namespace EldeNo.Model
{
    /// <summary>
    /// Subscribe and Unsubscribe override BaseModel hooks and attach this instance to the queue and
    /// the GUI bridge events. The constructor turns them on after it has built its properties.
    /// </summary>
    public class AppModel : BaseModel, IAppModel
    {
        /// <summary>
        /// Queue_QueueChanged reacts to the QueueChanged event on this queue to load pages, log out
        /// and sync. Its BlockingActionRunning property is one of the inputs of IsUiLocked.
        /// </summary>
        public readonly QueueManager Queue = new QueueManager();
        public readonly DialogManager Dialogs = new DialogManager();
        /// <summary>
        /// Assigned once in the constructor, where it is initialised with the start page before any
        /// properties are registered.
        /// </summary>
        public readonly PageManager PageModels;
        private bool _appIsInForeground;

        public bool AppIsInForeground
        {
            get => _appIsInForeground;
            // Setting true calls RemotingBGHelper.OnAppResume each time, even when the value was
            // already true. Setting false only stores the flag. SyncRunScript and
            // ApplicationGetInfo read it.
            set

            {
                _appIsInForeground = value;
                if (value)
                {
                    RemotingBGHelper.OnAppResume();
                }
            }
        }

        public bool DeveloperMode { get; set; }

        public readonly TranslationHelper TranslationsHelper = new TranslationHelper();
        public readonly Gps GpsManager = new Gps();
        public readonly Network NetworkManager = new Network();
        public readonly Bluetooth BluetoothManager = new Bluetooth();
        public readonly DisplaySleep DisplaySleepManager = new DisplaySleep();
        public readonly AuthenticationWithBiometrics AuthenticationWithBiometrics = new AuthenticationWithBiometrics();

        /// <summary>
        /// These observable properties are registered with the base model in the constructor, so
        /// that listeners can follow their changes.
        /// </summary>
        public readonly ModelDependencyProperty<bool> IsLoggedIn = new ModelDependencyProperty<bool>(nameof(IsLoggedIn));
        public readonly ModelDependencyProperty<bool> LockPageState = new ModelDependencyProperty<bool>(nameof(LockPageState));
        public readonly ModelDependencyProperty<bool> LoginProcessIsLocked = new ModelDependencyProperty<bool>(nameof(LoginProcessIsLocked));
        public readonly ModelDependencyProperty<bool> LoginInProgress = new ModelDependencyProperty<bool>(nameof(LoginInProgress));
        /// <summary>
        /// Filled by ReceiveUri. The URI is only stored and published here; consumers of the
        /// property act on it.
        /// </summary>
        public readonly ModelDependencyProperty<Uri> PendingUri = new ModelDependencyProperty<Uri>(nameof(PendingUri));
        /// <summary>
        /// Built in the constructor rather than here because it depends on
        /// Queue.BlockingActionRunning and on the two lock properties.
        /// </summary>
        public readonly AggregatedModelDependencyProperty<bool> IsUiLocked;
        public bool WindowsLoginPageIsLoaded { get; set; }
        /// <summary>
        /// Set by SendUiSignalToRequestOAuthToken; listeners of the property run the token request.
        /// </summary>
        public readonly ModelDependencyProperty<RemoteOAuthProperties> RequestOAuthToken = new ModelDependencyProperty<RemoteOAuthProperties>(nameof(RequestOAuthToken));
        public readonly ModelDependencyProperty<string> ContentBackgroundImagePath = new ModelDependencyProperty<string>(nameof(ContentBackgroundImagePath)).SetDefault("");
        /// <summary>
        /// Command names that are defined in PageScriptCallParameter but have no case in the
        /// dispatcher. Each name is stored once. The list is shown in an info dialog and emptied at
        /// the end of the next RunScript.
        /// </summary>
        private readonly List<string> _ignoredGetUiEvents = new List<string>();
        /// <summary>
        /// Buffer for one script run: column id, then lowercased SFA key, then value. RunScript
        /// applies it to the record's parent model after the script and clears it in finally.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, object>> _sfaResult = new Dictionary<string, Dictionary<string, object>>();
        /// <summary>
        /// Buffer for one script run: web view control id, then one entry per JavaScript variable
        /// name. RunScript joins the bytes of each control's entries before handing them over.
        /// </summary>
        private readonly Dictionary<string, List<WebViewData>> _webViewData = new Dictionary<string, List<WebViewData>>();
        /// <summary>
        /// Page open, close and go home requests made during a script. They are deferred until
        /// ExecutePendingPageCommands so that they run after the script code has finished.
        /// </summary>
        private readonly List<LuaPageGeneralCommand> _pageCommands = new List<LuaPageGeneralCommand>();
        /// <summary>
        /// -1 means no override. SetTheme stores a value here. The closure queued by PageOpen reads
        /// the field when it executes, so a THEME call anywhere in the same script also applies to
        /// a PAGE_OPEN made earlier in it.
        /// </summary>
        private int _overrideOpenPageTheme = -1;
        public readonly SynchronisationModel SyncModel;

        /// <summary>
        /// Publishes the URI through PendingUri.
        /// </summary>
        public void ReceiveUri(Uri uri)
        {
            PendingUri.Set(uri);
        }

        /// <summary>
        /// Publishes the OAuth properties through RequestOAuthToken.
        /// </summary>
        public void SendUiSignalToRequestOAuthToken(RemoteOAuthProperties remoteOAuthProperties)
        {
            RequestOAuthToken.Set(remoteOAuthProperties);
        }

        /// <summary>
        /// Runs on a background task. It first hides the synchronisation request. For SENDRECVONLY
        /// and SENDONLY it skips the page model refresh, then it runs the success script and
        /// finally updates the main menu sync status.
        /// </summary>
        public void SyncFinished(RemotingEventArgs remotingEventArgs = null)
        {
            TaskUtil.Run(() =>
            {
                SyncModel.HideSynchronisationRequest(false);

                // A null argument or any other sync behaviour takes the else branch, so the page
                // models are refreshed before the script runs.
                if (remotingEventArgs != null && (remotingEventArgs.SyncBehavior == "SENDRECVONLY" || remotingEventArgs.SyncBehavior == "SENDONLY"))
                {
                    //don't have to update list
                    SyncRunScript(true, remotingEventArgs);
                }
                else
                {
                    PageModels.UpdatePageModels();
                    SyncRunScript(true, remotingEventArgs);
                }

                AppModel.Singleton.SyncModel.UpdateMainMenuSimpleSyncStatus();
            });
        }

        /// <summary>
        /// Unlike SyncFinished, this runs on the caller's thread and leaves the synchronisation
        /// request as it is.
        /// </summary>
        public void SyncFailed(RemotingEventArgs remotingEventArgs = null)
        {
            SyncRunScript(false, remotingEventArgs);
        }

        /// <summary>
        /// With null event arguments it returns at once, so the GPS after-sync code below does not
        /// run either. Otherwise it picks the success or the failure script and then runs any GPS
        /// after-sync action code.
        /// </summary>
        private void SyncRunScript(bool isSuccessCall, RemotingEventArgs remotingEventArgs = null, Action runAfterScriptFinished = null)
        {
            //execute success or failure script
            if (remotingEventArgs == null)
            {
                return;
            }

            var successScriptCode = remotingEventArgs.SuccessScriptCode ?? "";
            var failureScriptCode = remotingEventArgs.FailureScriptCode ?? "";
            // True only when the script matching the outcome is non-empty. For example, a success
            // call with empty success code and non-empty failure code runs nothing.
            var scriptExecuted = false;

            if (isSuccessCall)
            {
                if (!string.IsNullOrEmpty(successScriptCode))
                {
                    scriptExecuted = true;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(failureScriptCode))
                {
                    scriptExecuted = true;
                }
            }

            if (scriptExecuted)
            {
                var pageTbl = remotingEventArgs.CurrentTbl;
                var selectedRecordTable = remotingEventArgs.CurrentSelectedRecTbl;
                var srcTable = remotingEventArgs.SrcTblId;
                
                try
                {
                    // No record model is passed, so RunScript returns right after the pending page
                    // commands and applies no SFA or web view data.
                    RunScript(isSuccessCall ? successScriptCode : failureScriptCode, null, pageTbl, selectedRecordTable, srcTable, true, ScriptType.SyncScript, runAfterScriptFinished);
                }
                catch (Exception ex)
                {
                    Dialogs.ShowSimpleError(ex.Message);
                }
            }

            // This runs after both successful and failed syncs, as long as event arguments were
            // given.
            if (!string.IsNullOrEmpty(Singleton.GpsManager.RunActionCodeAfterSync))
            {
                try
                {
                    Singleton.RunScript(Singleton.GpsManager.RunActionCodeAfterSync);
                }
                catch (Exception ex)
                {
                    // In the background the error is dropped, so that no dialog appears while the
                    // app is not visible.
                    if (Singleton.AppIsInForeground)
                    {
                        Singleton.Dialogs.ShowSimpleError(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Set only by Init; it stays null until Init has been called.
        /// </summary>
        public static AppModel Singleton { get; private set; }

        /// <summary>
        /// May be called once per process; a second call throws. The GUI page request flag is
        /// cleared only after the model is built, so the bridge is reopened once the start page and
        /// the subscriptions exist.
        /// </summary>
        public static AppModel Init(Action<string> setPrimaryAppLanguage, CultureInfo cultureInfo, CustomConfigModel customConfigModel)
        {
            if (Singleton != null)
            {
                throw new Exception("Already called Init");
            }
            Singleton = new AppModel(setPrimaryAppLanguage, cultureInfo, customConfigModel);

            LSGUIControllerBridge.Instance.DeactivateGuiPageRequest = false;
            return Singleton;
        }

        /// <summary>
        /// Private so that Init is the only way to create the model. The translations are set up
        /// before the start page is created, and SyncModel is created last.
        /// </summary>
        private AppModel(Action<string> setPrimaryAppLanguage, CultureInfo cultureInfo, CustomConfigModel customConfigModel)
        {

            CurrentlyRunningScriptType = ScriptType.None;
            TranslationsHelper.Init(setPrimaryAppLanguage, cultureInfo);

            PageModels = new PageManager();

            PageModels.Init(PageModelFactory.CreateStartPage(this, customConfigModel));


            RegisterProperties(IsLoggedIn, LoginInProgress, PendingUri, LockPageState, LoginProcessIsLocked, RequestOAuthToken);


            // Recomputed from the three listed sources; it is true when any one of them is true.
            // For example, LockPageState false, BlockingActionRunning true and
            // LoginProcessIsLocked false give true.
            IsUiLocked = new AggregatedModelDependencyProperty<bool>(nameof(IsUiLocked), () => LockPageState.Get() || Queue.BlockingActionRunning.Get() || LoginProcessIsLocked.Get(),LockPageState,Queue.BlockingActionRunning, LoginProcessIsLocked);


            RegisterProperties(IsUiLocked, ContentBackgroundImagePath);

            // Turns on the base model subscriptions, which attach the queue and bridge handlers in
            // Subscribe.
            Subscriptions.SetSubscription(true);

            // Disables the per-script engine recreation with GC call and creates one engine up
            // front. RunScript still creates a fresh engine when its createNewLuaEngine argument
            // is true.
            ModifyLuaScriptExecuteBehavior.CreateNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollect = false;
            
            ModifyLuaScriptExecuteBehavior.CreateNewLuaEngine();
            
            SyncModel = new SynchronisationModel();
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Each handler added here has a matching removal in Unsubscribe. Keep the two lists in
            // step.
            Queue.QueueChanged += Queue_QueueChanged;
            LSGUIControllerBridge.Instance.GUIDirectGETUIEvent += Instance_UiDirectUiEvent;
            LSGUIControllerBridge.Instance.GUIDirectOpenPageEvent += Instance_UiDirectOpenPageEvent;
            LSGUIControllerBridge.Instance.GUIRemotingEvent += Instance_UiRemotingEvent;
            LSGUIControllerBridge.Instance.CoreDirectRequestEvent += Instance_CoreDirectRequestEvent;
        }

        /// <summary>
        /// Forwards sync requests from the bridge to SyncModel. SynchronisationProcess also calls
        /// it directly.
        /// </summary>
        private void Instance_UiRemotingEvent(object sender, RemotingEventArgs e)
        {
            // Ignore events that does not contain SYNC in the event commmand
            if (e.Command != null && !e.Command.Contains("SYNC"))
            {
                return;
            }

            SyncModel.StartSynchronisationRequest(e);
        }

        /// <summary>
        /// Mirrors Subscribe handler for handler.
        /// </summary>
        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            Queue.QueueChanged -= Queue_QueueChanged;
            LSGUIControllerBridge.Instance.GUIDirectGETUIEvent -= Instance_UiDirectUiEvent;
            LSGUIControllerBridge.Instance.GUIDirectOpenPageEvent -= Instance_UiDirectOpenPageEvent;
            LSGUIControllerBridge.Instance.GUIRemotingEvent -= Instance_UiRemotingEvent;
            LSGUIControllerBridge.Instance.CoreDirectRequestEvent -= Instance_CoreDirectRequestEvent;
        }

        private void Instance_CoreDirectRequestEvent(object sender, PageEventArgs args)
        {
            // Only CORE_RUNTIMERSCRIPT is handled, and the command is matched case-insensitively.
            // Any other command, or a Parm0 that is not a non-empty string, is ignored.
            if (Enum.IsDefined(typeof(PageScriptCallParameter), args.Command.ToUpper()) && (PageScriptCallParameter)Enum.Parse(typeof(PageScriptCallParameter), args.Command.ToUpper()) == PageScriptCallParameter.CORE_RUNTIMERSCRIPT)
            {
                if (args.Parm0 is string strCode && !string.IsNullOrEmpty(args.Parm0.ToString()))
                {
                    // Runs with the default arguments: a new engine, an Undefined script type and
                    // no tables.
                    RunScript(args.Parm0.ToString());
                }
            }
        }

        /// <summary>
        /// Main script-to-app dispatcher. The command is uppercased and parsed into
        /// PageScriptCallParameter, and the value left in result is written to args.Result in
        /// finally. The written value is null unless a branch sets one.
        /// </summary>
        private void Instance_UiDirectUiEvent(object sender, PageEventArgs args)
        {
            object result = null;
            var command = args.Command.ToUpper();
            // Set when the active page's SimplePageReqModel takes args. That model then owns
            // args.Result, so finally must not overwrite it.
            var isAnotherSimpleRequest = false;

            // The two internal commands are not logged.
            if (!command.Equals(PageScriptCallParameter.INTERNALEXECUTEPENDINGPAGECOMMANDS.ToString()) && !command.Equals(PageScriptCallParameter.INTERNALCLEARPENDINGPAGECOMMANDS.ToString()))
            {
                DebugUtil.Log($"AppModel-> run ui function, called over Instance UiDirectUiEvent:{command}");
            }
            try
            {
                // Read before the command is checked. A null active page fails only in the
                // branches that use it.
                var activePageModel = PageModels.GetActivePageModel();
                if (!Enum.IsDefined(typeof(PageScriptCallParameter), command))
                {
                    // An unknown command throws to the bridge caller; finally still writes a null
                    // result. Inside a script, RunScript's catch handles it.
                    throw new Exception($"Unknown Command: {command}");
                }

                switch ((PageScriptCallParameter)Enum.Parse(typeof(PageScriptCallParameter), command))
                {
                    case PageScriptCallParameter.INTERNALEXECUTEPENDINGPAGECOMMANDS:
                        // Lets the bridge flush commands that were buffered outside RunScript.
                        ExecutePendingPageCommands();
                        break;

                    case PageScriptCallParameter.INTERNALCLEARPENDINGPAGECOMMANDS:
                        ClearPendingPageCommands();
                        break;

                    case PageScriptCallParameter.RELOAD:
                        PageReload();
                        break;
                    case PageScriptCallParameter.OPEN:
                        // Only adds a pending command. The bool returned by PageOpen is not put
                        // into result, so the script receives null.
                        PageOpen(args.Parm0, args.Parm1, args.Parm2, args.Parm3, args.Parm4, args.Parm5, args.Parm6, args.Parm7, args.Parm8);
                        break;

                    case PageScriptCallParameter.GETDEVICEINFO:
                        result = GetDeviceInfo(args.Parm0);
                        break;

                    case PageScriptCallParameter.GOTOREC:
                        PageGotoRec(args.Parm0, args.Parm1);
                        break;

                    case PageScriptCallParameter.LOCKPAGE:
                        LockPage();
                        break;

                    case PageScriptCallParameter.LOCKPAGESTATUS:
                        result = LockPageStatus();
                        break;

                    case PageScriptCallParameter.ISCARD:
                        result = IsCardPage();
                        break;

                    case PageScriptCallParameter.ISLIST:
                        result = IsListPage();
                        break;

                    case PageScriptCallParameter.GETPAGECODE:
                        result = PageCode();
                        break;

                    case PageScriptCallParameter.EDITMODE:
                        PageEditMode(args.Parm0);
                        break;

                    case PageScriptCallParameter.GOHOME:
                        GoHome();
                        break;

                    case PageScriptCallParameter.SYNC_PROCESS:
                        // Routed through Instance_UiRemotingEvent with the command "SYNC_PROCESS".
                        SynchronisationProcess(args.Parm0, args.Parm1);
                        break;
                    case PageScriptCallParameter.SFA:
                        // Only stores the values; RunScript applies them after the script when a
                        // record model was given.
                        SetSfaValues(args.Parm0, args.Parm1, args.Parm2, args.Parm3);
                        break;

                    case PageScriptCallParameter.CLOSE:
                        PageClose(args.Parm0);
                        break;

                    case PageScriptCallParameter.UNLOCKPAGE:
                        LockPageState.Set(false);
                        break;

                    case PageScriptCallParameter.SETWEBVIEWDATA:
                        result = GenerateAndSetWebViewData(args.Parm0, args.Parm1, args.Parm2, args.Parm3, args.Parm4, args.Parm5, args.Parm6, args.Parm7, args.Parm8);
                        break;

                    // PDF Functions
                    case PageScriptCallParameter.PDF_NEW:
                    case PageScriptCallParameter.PDF_GET:
                    case PageScriptCallParameter.PDF_SET:
                    case PageScriptCallParameter.PDF_RUN:
                        // All four PDF commands share one processor, which receives the uppercased
                        // command name.
                        result = PdfPageCallUtil.Process(command, args.Parm0, args.Parm1, args.Parm2, args.Parm3, args.Parm4, args.Parm5, args.Parm6, args.Parm7, args.Parm8);
                        break;
                    
                    case PageScriptCallParameter.SIGN:
                        // When Parm4 is "SIGNOTEC" the call returns false without starting a
                        // request. Any other value goes to the simple request model.
                        if (args.Parm4 is string && ((string)args.Parm4).Equals("SIGNOTEC"))
                        {
                            result = false;
                        }
                        else
                        {
                            isAnotherSimpleRequest = true;
                            activePageModel.SimplePageReqModel.StartRequest(args);
                        }
                        break;
                    case PageScriptCallParameter.GPS_OFF:
                        Singleton.GpsManager.Off.Invoke();
                        result = true;
                        break;
                    case PageScriptCallParameter.GPS_ON:
                        // Each GPS_ON argument is used only when it has the expected type.
                        // Otherwise the default stays: an empty string or 0.
                        string mostAccurate = "";
                        if (args.Parm0 is string)
                        {
                            mostAccurate = args.Parm0 as string;
                        }

                        double timeInSeconds = 0;
                        // Only a boxed double is accepted. For example, 30.0 gives 30 seconds,
                        // while an int 30 or the string "30" leaves 0.
                        if (args.Parm1 is double )
                        {
                            timeInSeconds = Double.Parse(args.Parm1.ToString());
                        }
                        double distanceFilter = 0;
                        if (args.Parm2 is double )
                        {
                            distanceFilter = Double.Parse(args.Parm2.ToString());
                        }

                        string callbackActionCode = ""; 
                        if (args.Parm3 is string)
                        {
                            callbackActionCode = args.Parm3.ToString();
                        }

                        Singleton.GpsManager.On.Invoke(mostAccurate, timeInSeconds,distanceFilter,callbackActionCode );
                        result = true;
                        break;
                    case PageScriptCallParameter.GPS_GET:
                        // A null Parm0 is passed on as a null key.
                        result = Singleton.GpsManager.Get(args.Parm0?.ToString());
                        break;
                    case PageScriptCallParameter.GET_NETWORK:
                        result = Singleton.NetworkManager.GetNetwork.Invoke();
                        break;
                    case PageScriptCallParameter.IS_MIN_NETWORK:
                        // A non-string Parm0 throws InvalidCastException here. A null or empty one
                        // throws the message below.
                        var minNetwork = (string) args.Parm0;
                        if (string.IsNullOrEmpty(minNetwork)) throw new Exception("parameter is min cannot be empty");
                        result = Singleton.NetworkManager.IsMinimumNetwork.Invoke(minNetwork);
                        break;
                    case PageScriptCallParameter.GET_IMEI:
                        var id = 0;
                        // A null id is treated as 0. Text that is not an integer throws. For
                        // example, "2" gives id 2 and "abc" throws.
                        if (args.Parm0 == null) args.Parm0 = 0;
                        if(!int.TryParse(args.Parm0.ToString(),out id)) throw new Exception("parameter id cannot be empty");
                        result = Singleton.NetworkManager.GetIMEIFromId.Invoke(id);
                        break;

                    case PageScriptCallParameter.CAMERA:
                    case PageScriptCallParameter.BARCODE:
                    case PageScriptCallParameter.IMPORTFILE:
                    case PageScriptCallParameter.EXPORTFILE:
                    case PageScriptCallParameter.OPENFILE:
                    case PageScriptCallParameter.EDITIMAGE:
                    case PageScriptCallParameter.MAPS:
                    case PageScriptCallParameter.URI:
                    case PageScriptCallParameter.URL:
                    case PageScriptCallParameter.TELEPHONE:
                    case PageScriptCallParameter.EMAIL:
                    case PageScriptCallParameter.PLUGIN:
                    case PageScriptCallParameter.SETLANGUAGE:

                        // All of these are completed by the active page's simple request model,
                        // which sets the result itself.
                        isAnotherSimpleRequest = true;
                        activePageModel.SimplePageReqModel.StartRequest(args);
                        break;
                    case PageScriptCallParameter.EMAIL_EXTENDED:
                        // The script adds recipients and attachments to the e-mail and sends it with SEND().
                        result = new BrarariaEmail(args.Parm0?.ToString(), args.Parm1?.ToString(), args.Parm2?.ToString(), args.Parm3?.ToString(), args.Parm4?.ToString(), this);
                        break;

                    case PageScriptCallParameter.GOTOFIELD:
                        // An empty field name throws. The field is then selected on the list row
                        // or on the card page.
                        if (string.IsNullOrEmpty(args.Parm0.ToString())) throw new Exception("Select field cannot be empty");
                        var pageModel = PageModels.GetActivePageModel();
                        if (pageModel != null)
                        {
                            if (pageModel is ListPageModel)
                            {
                                var listPageModel = (ListPageModel)pageModel;
                                if (_currentlyRunningScriptRecordDataModel == null)
                                {
                                    // Returns from the handler, which still writes a null result.
                                    // The record model is only set while RunScript runs with a
                                    // record.
                                    return;
                                }
                                // The field is selected only when the running script's record
                                // belongs to a list row, editing is not Deactivated, and the row
                                // reports the field as selectable.
                                if (_currentlyRunningScriptRecordDataModel.ParentModel is ListPageRowModel2 listPageModelItem && listPageModel.ToggleEditMode.Get() != ListPageEditMode.Deactivated && listPageModelItem.FieldIsSelectable(args.Parm0.ToString()))
                                {

                                    // A page in View mode is switched to Edit before the selection
                                    // is queued. A page already in Edit mode stays in Edit.
                                    if (listPageModel.ToggleEditMode.Get() == ListPageEditMode.View)
                                    {
                                        listPageModel.ToggleEditMode.Set(ListPageEditMode.Edit);
                                    }
                                    // The selection is queued by the row's Position, not by its
                                    // row id.
                                    listPageModel.QueueSelectField(_currentlyRunningScriptRecordDataModel.Position, args.Parm0.ToString());
                                }
                            }
                            else if (pageModel is CardPageModel)
                            {
                                ((CardPageModel)pageModel).SelectField(args.Parm0.ToString());
                            }
                        }
                        break;
                    case PageScriptCallParameter.EXTERNAL:
                        // Parm1 is the request command and Parm0 the script protocol id; both must
                        // be strings. Enum.Parse throws for a command name that is not in
                        // BluetoothRequestCommand.
                        if (args.Parm1 is string)
                        {
                            var command2Upper = args.Parm1.ToString();

                            if (string.IsNullOrEmpty(command2Upper)) throw new Exception("EXTERNAL: command cannot be empty");

                            if (!(args.Parm0 is string)) throw new Exception("EXTERNAL: script protocol id cannot be empty");

                            if ((BluetoothRequestCommand)Enum.Parse(typeof(BluetoothRequestCommand), command2Upper.ToUpper()) == BluetoothRequestCommand.ACTIONCODE)
                            {
                                // ACTIONCODE only registers the uppercased id and the optional
                                // Parm2 code on the active page. No device request is sent.
                                Singleton.PageModels.GetActivePageModel().SetAccessoryToExternalExecuteScriptIdentifier(args.Parm0.ToString().ToUpper(),args.Parm2 == null ? "" : args.Parm2.ToString());
                                result = true;
                            }
                            else
                            {
                                // Both values default to 5000 and are replaced by Convert.ToInt32
                                // of Parm3 and Parm4 when these are given. For example, 3000.0
                                // gives 3000.
                                var timeout = 5000;
                                var retryDelay = 5000;
                                if (args.Parm3 != null)
                                    timeout = Convert.ToInt32(args.Parm3); 
                                
                                if (args.Parm4 != null)
                                    retryDelay = Convert.ToInt32(args.Parm4);

                                result = Singleton.BluetoothManager.Request(args.Parm0?.ToString(),args.Parm1?.ToString(),args.Parm2, timeout,retryDelay);
                            }
                        } else
                        { 
                              throw new Exception("EXTERNAL: command cannot be empty");
                        }
                        break;

                    case PageScriptCallParameter.REMEMBERLOGINPASSWORD:
                        LoginPageModel loginModel = PageModels.GetLoginPageModel();
                        // Without a login page model, this returns early and finally writes a null
                        // result.
                        if (loginModel == null) return;
                        // Only the string form "1" enables storing. For example, "0", 1.0 or null
                        // all disable it.
                        loginModel.SetAllowStoreAccountPassword(args.Parm0 != null && args.Parm0.ToString() == "1");
                        break;
                    case PageScriptCallParameter.THEME:

                        // Sets the theme override that applies to pages opened by this script.
                        SetTheme(args.Parm0);

                        break;
                    case PageScriptCallParameter.REFRESHTHEMES:
                        RefreshThemes();
                        break;
                    case PageScriptCallParameter.EXTERNALAPP:
                        isAnotherSimpleRequest = true;
                        activePageModel.SimplePageReqModel.StartRequest(args);
                        break;
                    case PageScriptCallParameter.PLAY:
                        // Parm1 is cast to bool, so it must be given as a bool.
                        Play(args.Parm0?.ToString(), (bool)args.Parm1);
                        break;
                    default:

                        // These commands are defined but not handled here. They are collected for
                        // the info dialog at the end of RunScript, and the result stays null.
                        if (!_ignoredGetUiEvents.Contains(command)) _ignoredGetUiEvents.Add(command);
                        break;

                }
            }
            finally
            {
                // The result is written even after an exception, unless a simple request model
                // took over args.
                if (isAnotherSimpleRequest == false)
                {
                    args.Result.SetResultValue(result);
                }
            }
        }

        /// <summary>
        /// PageName must be a string, otherwise PageOpen throws. The open is only buffered, and it
        /// runs when pending page commands are next executed.
        /// </summary>
        void Instance_UiDirectOpenPageEvent(object sender, PageRequestEventArgs e)
        {
            PageOpen(e.PageName, e.PageTable, e.SrcTable);
        }

        /// <summary>
        /// Locks the login process, which also locks the UI through IsUiLocked. The rest runs in
        /// the sync background queue at medium priority: it resets the open task counter, queues
        /// the main menu load and show, switches to the session language and starts the background
        /// timer with 2000.
        /// </summary>
        public void OpenMainMenu()
        {
            LoginProcessIsLocked.Set(true);

            TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
            {
                Session.GetInstance().AllOpenTaskMax100Counter = 0;

                var pageId = PageModels.GenerateUniquePageId();

                // Both commands share one page id: the first builds the main menu model and the
                // second shows it. Queue_QueueChanged handles the load.
                Queue.AddQueueCommands(QueueCommand.BuildLoadMainMenuPageModelCommand(pageId), QueueCommand.BuildShowPageWindowCommand(pageId));

                Singleton.TranslationsHelper.UseSessionLanguage();
                Singleton.TranslationsHelper.ChangePrimaryAppLanguage(Singleton.TranslationsHelper.GetLangName(Session.GetInstance().langID));

                RemotingBGHelper.InitBackgroundTimer(2000);
            }, PqMsgPriority.Medium);
        }

        private void Queue_QueueChanged(object sender, QueueEventArgs e)
        {
            var queueManager = (QueueManager)sender;

            // Commands that fail CanCheckFurtherConditions for APPLICATION_PAGE_ID are ignored,
            // and only the four types below are acted on.
            if (!e.Command.CanCheckFurtherConditions(QueueCommand.APPLICATION_PAGE_ID))
            {
                return;
            }

            switch (e.Command.Type)
            {
                case QueueCommandType.LoadBrarariaPageModel:
                {
                    var cmdParams = (QueueCommand.QueueParamsBuildBrarariaPageModel)e.Command.Parameter;

                    // The first callback does the work and the second reacts to the outcome. An
                    // error in the work is reported as an error dialog naming the page code.
                    queueManager.ExecuteQueueCommandAsync(e.Command, commandResult =>
                    {
                        var brarariaPageModel = PageModelFactory.CreateBrarariaPageModel(cmdParams.PageId, cmdParams.PageCode, this, cmdParams.PageTable, cmdParams.SourceTable, cmdParams.OverridePageTheme, cmdParams.Orientation);
                        brarariaPageModel.SelectOnOpen = cmdParams.SelectOnOpen;

                        // List pages do not get OpenWithRowId. Other page types open on the given
                        // row id, which is -1 when PageOpen had no page table.
                        if (!(brarariaPageModel is ListPageModel))
                        {
                            brarariaPageModel.OpenWithRowId = cmdParams.OpenWithRowId;
                        }

                        // The model is added to PageModels before its on-open script runs.
                        PageModels.AddPageModel(brarariaPageModel);
                        brarariaPageModel.RunOnOpenPageScript();
                    }, result =>
                    {
                        if (result.ExitedWith == QueueCommandResult.ExitWithEnum.Error)
                        {
                            Dialogs.ShowSimpleError($"Error loading Page '{cmdParams.PageCode}': {result.Message}");
                        }
                    }, true);
                    break;
                }
                case QueueCommandType.LoadMainMenuModel:
                {
                    var pageId = (int)e.Command.Parameter;

                    queueManager.ExecuteQueueCommandAsync(e.Command, commandResult =>
                    {
                        // App properties are loaded before the main menu model is created. The
                        // image cache is processed only after a successful load.
                        AppPropertyManager.Instance.LoadProperties();
                        PageModels.AddPageModel(new MainMenuPageModel(this, pageId, Singleton.TranslationsHelper.GetMainMenuTitle()));
                    }, async result =>
                    {
                        if (result.ExitedWith == QueueCommandResult.ExitWithEnum.Success)
                        {
                            await AppPropertyImageCacheHelper.ProcessAppProperties();
                        }
                        else if (result.ExitedWith == QueueCommandResult.ExitWithEnum.Error)
                        {
                            Dialogs.ShowSimpleError($"Error loading Page{result.Message}");
                        }
                    }, true);
                    break;
                }
                case QueueCommandType.Logout:
                    // Blocks the queue worker until PrepareLogout calls its success or its error
                    // callback. A captured error is rethrown so that the command ends with Error,
                    // and progress reports are ignored.
                    queueManager.ExecuteQueueCommandAsync(e.Command, commandResult =>
                    {
                        Exception prepareLogoutException = null;
                        var waitHandle = new ManualResetEvent(false);

                        new UIUserManagement().PrepareLogout(() =>
                        {
                            waitHandle.Set();
                        }, progress =>
                        {
                        }, ex =>
                        {
                            prepareLogoutException = ex;
                            waitHandle.Set();
                        });

                        waitHandle.WaitOne();

                        if (prepareLogoutException != null)
                        {
                            throw prepareLogoutException;
                        }
                    }, result =>
                    {
                        // Only a successful logout resets the language to the initial one, turns
                        // GPS off and disconnects Bluetooth devices. An error is shown as info.
                        if (result.ExitedWith == QueueCommandResult.ExitWithEnum.Success)
                        {
                            TranslationsHelper.ResetToInitLanguage();
                            TranslationsHelper.ChangePrimaryAppLanguage(TranslationsHelper.GetInitialLanguage);
                            GpsManager.Off.Invoke();
                            BluetoothManager.DisconnectAllDevicesOnLogout.Invoke();
                        }

                        if (result.ExitedWith == QueueCommandResult.ExitWithEnum.Error)
                        {
                            Dialogs.ShowSimpleInfo(result.Message);
                        }
                    }, true);
                    break;
                case QueueCommandType.Sync:
                    queueManager.ExecuteQueueCommandAsync(e.Command, commandResult =>
                    {
                        // When the user's feature list has "OnSyncActionCode" and the active page
                        // is an online page, that code runs on the page in place of the normal
                        // sync request.
                        var featureList = new UIUserManagement().GetActivateFeatureList();

                        if (featureList.ContainsKey("OnSyncActionCode") && PageModels.GetActivePageModel() is OnlinePageModel onlinePageModel)
                        {
                            onlinePageModel.RunScriptOnPage(featureList["OnSyncActionCode"].ToString(), null);
                            return;
                        }

                        SyncModel.StartSynchronisationRequest(null);
                    }, null, true);
                    break;
            }
        }

        /// <summary>
        /// None outside RunScript. PageReload reads it to skip reloads during OnAfterGetRecord and
        /// OnOpenMenu scripts.
        /// </summary>
        public ScriptType CurrentlyRunningScriptType { get; private set; }

        /// <summary>
        /// The lock runs scripts one at a time across threads. The buffers, the theme override and
        /// the current script fields are single shared instances.
        /// </summary>
        private readonly object _scriptSemaphore = new object();
        private RecordDataModel _currentlyRunningScriptRecordDataModel;

        /// <summary>
        /// Runs the script action.
        /// </summary>
        /// <param name="actionCode">Action code to run</param>
        /// <param name="createNewLuaEngine">if <c>true</c> a new Lua engine is created before the script runs</param>
        /// <param name="runAfterScriptFinished">Action that will be called after the action code has been completed.</param>
        public void RunScript(string actionCode, byte[] actionScript = null, UITable pageTable = null, UITable selectedRecordTable = null, UITable sourceTable = null, bool createNewLuaEngine = true, ScriptType scriptType = ScriptType.Undefined, Action runAfterScriptFinished = null, RecordDataModel recordDataModel = null, bool hasExceptionHandling = false,Dictionary<string,object> additionalScriptVars = null)
        {
            lock (_scriptSemaphore)
            {
                // A disposed table makes the call return silently. No script runs and no dialog is
                // shown.
                if (pageTable != null && pageTable.IsDisposed)
                {
                    return;
                }

                if (selectedRecordTable != null && selectedRecordTable.IsDisposed)
                {
                    return;
                }

                if (sourceTable != null && sourceTable.IsDisposed)
                {
                    return;
                }

                var dirtyColumns = false;
                // -1 means the row pointer was not moved for a record model. The dirty-data update
                // near the end needs the record's RowId to match this value.
                var changedRowId = (long)-1;

                // Set before try so that finally always resets them, even when the script fails.
                CurrentlyRunningScriptType = scriptType;
                _currentlyRunningScriptRecordDataModel = recordDataModel;
                try
                {
                    if (createNewLuaEngine)
                    {
                        ModifyLuaScriptExecuteBehavior.CreateNewLuaEngine();
                    }

                    // reset
                    _sfaResult.Clear();
                    // Clears what was buffered before this call. A pending open from outside a
                    // script is dropped here.
                    _webViewData.Clear();
                    _pageCommands.Clear();
                    _overrideOpenPageTheme = -1;

                    // Positions the selected table on the record. Position -1 maps to 0. When the
                    // record belongs to another table, the pointer is moved only if the row id is
                    // found there. For example, RowId 42 at Position 3 moves the pointer to 3.
                    if (selectedRecordTable != null && recordDataModel != null)
                    {
                        if (recordDataModel.PageTableId() != selectedRecordTable.GetTableId())
                        {
                            if (selectedRecordTable.GetRowPerRowId(recordDataModel.RowId))
                            {
                                selectedRecordTable.SetRowPointerPos(recordDataModel.Position == -1 ? 0 : recordDataModel.Position);
                                changedRowId = selectedRecordTable.RowId;
                            }
                        }
                        else
                        {
                            selectedRecordTable.SetRowPointerPos(recordDataModel.Position == -1 ? 0 : recordDataModel.Position);
                            changedRowId = selectedRecordTable.RowId;
                        }
                    }

                    // run script
                    UiScriptAction.RunScriptAction(actionCode, actionScript, pageTable, selectedRecordTable, sourceTable,additionalScriptVars,this, runAfterScriptFinished, scriptType == ScriptType.OnAfterGetRecord);

                    // Page open, close and home requests run after the script and before the SFA
                    // and web view data are applied.
                    ExecutePendingPageCommands();

                    if (selectedRecordTable != null)
                    {
                        // Read after the script and the page commands, so that edits made by the
                        // script are seen.
                        dirtyColumns = selectedRecordTable.HasDirtyColumns;
                    }

                    if (recordDataModel == null)
                    {
                        // Without a record model the buffered SFA and web view data are not
                        // applied; finally discards them.
                        return;
                    }

                    // The parent is a list row, a card page or neither. The null-conditional calls
                    // below act only on the matching type.
                    var pageModel = recordDataModel.ParentModel as ListPageRowModel2;
                    var cardPageModel = recordDataModel.ParentModel as CardPageModel;

                    // For OnAfterGetRecord scripts, the touched columns are reset first and their
                    // notifications are paused, so that stale SFA values from an earlier record do
                    // not remain.
                    if (_sfaResult.Any() && scriptType == ScriptType.OnAfterGetRecord)
                    {
                        pageModel?.SfaResetValuesAndPauseNotifies(_sfaResult.Select(x => x.Key));
                        cardPageModel?.SfaResetValuesAndPauseNotifies(_sfaResult.Select(x => x.Key));
                    }

                    // Each column and key pair is applied to whichever parent type matched.
                    if (_sfaResult.Any())
                    {
                        foreach (var column in _sfaResult)
                        {
                            foreach (var parm in column.Value)
                            {
                                pageModel?.SetSfa(column.Key, parm.Key, parm.Value);
                                cardPageModel?.SetSfa(column.Key, parm.Key, parm.Value);
                            }
                        }
                    }

                    // The bytes of all variables stored for one control id are joined in the order
                    // they were added. For example, two variables of 10 and 5 bytes give a 15-byte
                    // payload for that control.
                    if (_webViewData.Any())
                    {
                        // WebViewPageModel
                        var webViewPageModel = recordDataModel.ParentModel as WebViewPageModel;

                        foreach (var item in _webViewData)
                        {
                            byte[] data = Array.Empty<byte>();

                            foreach (var webViewDataItem in item.Value)
                            {
                                // The first chunk is taken as it is; later chunks are appended
                                // with Concat.
                                data = data.Length == 0 ? webViewDataItem.Data : data.Concat(webViewDataItem.Data).ToArray();
                            }

                            cardPageModel?.SetWebViewData(item.Key, data);
                            // Called once per control id, whatever that id is. Card pages get the
                            // control id, while a web view page gets only the bytes.
                            webViewPageModel?.SetWebViewData(data);
                        }
                    }

                    // Reloads the record only when the script changed columns on the row that was
                    // positioned for this record. Display notifications are skipped for
                    // OnAfterGetRecord, and the dirty flags are reset afterwards.
                    if (dirtyColumns && recordDataModel.RowId == changedRowId)
                    {
                        recordDataModel.UpdateData(false, scriptType != ScriptType.OnAfterGetRecord);
                        selectedRecordTable.ResetDirtyColumnsAfterProcessed();
                    }

                    // Unpause notifies when ListPageRow.SFA was used
                    if (_sfaResult.Any() && scriptType == ScriptType.OnAfterGetRecord && !Singleton.Queue.PauseQueue)
                    {
                        // Resumes the notifications paused above, unless the queue is paused.
                        pageModel?.SfaExecutePausedNotifies();
                        cardPageModel?.SfaExecutePausedNotifies();
                    }
                }
                catch (Exception ex)
                {
                    // Any script error unlocks the page. It is rethrown to callers that asked for
                    // exception handling; otherwise it is shown as an error dialog.
                    DebugUtil.LogError($"Error in script, exception:{ex.Message}, stack:{ex.StackTrace}");
                    LockPageState.Set(false);

                    if (hasExceptionHandling)
                    {
                        throw;
                    }

                    Dialogs.ShowSimpleError($"Error: {ex.Message}");
                }
                finally
                {
                    // Always empties the per-script buffers and resets the script fields, so that
                    // nothing leaks into the next script.
                    _sfaResult.Clear();
                    _webViewData.Clear();
                    _pageCommands.Clear();
                    _overrideOpenPageTheme = -1;
                    CurrentlyRunningScriptType = ScriptType.None;
                    _currentlyRunningScriptRecordDataModel = null;

                    // Also reports unhandled commands that came through the bridge outside a
                    // script since the last run.
                    if (_ignoredGetUiEvents.Count > 0)
                    {
                        Dialogs.ShowSimpleInfo($"Feature is not available yet: {string.Join(", ", _ignoredGetUiEvents)}");
                    }

                    _ignoredGetUiEvents.Clear();
                }
            }
        }

        /// <summary>
        /// Runs buffered page commands in the order they were added, then empties the list. If a
        /// command throws, the remaining ones are skipped, and RunScript's finally clears the list.
        /// </summary>
        private void ExecutePendingPageCommands()
        {
            if (!_pageCommands.Any())
            {
                return;
            }

            foreach (var pageCommand in _pageCommands)
            {
                DebugUtil.Log($"AppModel->ExecutePendingPageCommand:{pageCommand.PageCommandType}");
                pageCommand.ToDo();
            }

            _pageCommands.Clear();
        }

        /// <summary>
        /// Discards buffered commands without running them.
        /// </summary>
        private void ClearPendingPageCommands()
        {
            _pageCommands.Clear();
        }

        /// <summary>
        /// Open page at top of the stack, Lua command:PAGE_OPEN(pageId[, page_table[, src_table[, selectOnOpen]]])
        /// </summary>
        /// <param name="val0">pageCode - string, obligatory</param>
        /// <param name="val1">Optional - UITable</param>
        /// <param name="val2">Optional - UITable</param>
        /// <param name="val3">Optional - String Select field in opened page</param>
        /// <param name="val4">Optional - String Orientataion</param>
        /// <param name="val5">not in use</param>
        /// <param name="val6">not in use</param>
        /// <param name="val7">not in use</param>
        /// <param name="val8">not in use</param>
        public bool PageOpen(object val0 = null, object val1 = null, object val2 = null, object val3 = null, object val4 = null, object val5 = null, object val6 = null, object val7 = null, object val8 = null)
        {
            string pageCode;
            // Stays -1 unless a page table is given. In that case it takes the table's current row
            // id when this method is called.
            long openWithRowId = -1;

            if (val0 is string)
            {
                // Page codes are uppercased, so "customer" and "CUSTOMER" open the same page. Any
                // value that is not a string throws.
                pageCode = val0.ToString().ToUpper();
            }
            else
            {
                throw new Exception("PageCode cannot be empty");
            }

            UITable openPageTable = null;

            if (val1 is UITable)
            {
                openPageTable = (UITable)val1;
                openWithRowId = openPageTable.RowId;
            }

            UITable openSourceTable = null;

            if (val2 is UITable)
            {
                openSourceTable = (UITable)val2;
            }

            string selectFieldOnOpen = "";
            var selectRowPosOnOpen = -1;
            var selectRowIdOnOpen = (long)-1;

            // A row to select is looked up only when a field name is given and the page table has
            // a current row. Its position is resolved with FindRowPosPerRowId.
            if (val3 is string)
            {
                selectFieldOnOpen = val3.ToString();

                if (openPageTable != null && openPageTable.CurrentRowIsNotNull)
                {
                    selectRowIdOnOpen = openPageTable.RowId;

                    if (selectRowIdOnOpen != -1)
                    {
                        selectRowPosOnOpen = openPageTable.FindRowPosPerRowId(selectRowIdOnOpen);
                    }
                }
            }

            PageModel.PageOrientation orientation = PageModel.PageOrientation.Default;

            if (val4 is string)
            {
                PageModel.PageOrientation result;
                // Matching is case-insensitive. An unknown name keeps the Default orientation.
                if (Enum.TryParse((string)val4, true, out result))
                {
                    orientation = result;
                }
            }

            // Deferred until ExecutePendingPageCommands. The page id is generated only when the
            // command runs, and the theme override is read at that moment.
            _pageCommands.Add(new LuaPageGeneralCommand
            {
                PageCommandType = LuaPageGeneralCommand.PageCommandTypes.Open,
                ToDo = () =>
                {
                    var pageId = PageModels.GenerateUniquePageId();
                    
                    // The load and show commands share the page id, in the same way as the main
                    // menu.
                    Queue.AddQueueCommands(QueueCommand.BuildLoadBrarariaPageModelCommand(pageId, pageCode, openPageTable, openSourceTable, selectFieldOnOpen, selectRowPosOnOpen, selectRowIdOnOpen, _overrideOpenPageTheme,openWithRowId, orientation),
                        QueueCommand.BuildShowPageWindowCommand(pageId));
                }
            });

            return true; 
        }

        /// <summary>
        /// Close page at top of the stack, Lua command: PAGE_CLOSE([save])
        /// </summary>
        /// <param name="val0">optional - boolean say if you need save</param>
        public void PageClose(object val0 = null)
        {
            // A close buffered after an open in the same run would act on the wrong page, so it is
            // refused with an exception.
            if (_pageCommands.Any(x => x.PageCommandType == LuaPageGeneralCommand.PageCommandTypes.Open))
            {
                throw new Exception(PageCloseWarning);
            }

            _pageCommands.Add(new LuaPageGeneralCommand
            {
                PageCommandType = LuaPageGeneralCommand.PageCommandTypes.Close,
                ToDo = () => PageCloseDelegate(val0)
            });
        }

        /// <summary>
        /// Runs when the pending command is executed. It refuses while the queue is still opening a
        /// page, and the save flag defaults to true.
        /// </summary>
        private void PageCloseDelegate(object val0 = null)
        {
            if (Queue.NewPageIsOpening)
            {
                throw new Exception(PageCloseWarning);
            }

            var activePage = PageModels.GetActivePageModel();
            var save = true;
            if (val0 != null)
            {
                // A non-bool value throws InvalidCastException.
                save = (bool)val0;
            }

            activePage.Close(save, false);
        }

        public void SetSfaValues(object val0 = null, object val1 = null, object val2 = null, object val3 =null, object val4=null, object val5=null, object val6=null, object val7=null, object val8=null)
        {
            try
            {
                // Ignored unless the active page is a BrarariaPageModel and both the column id and
                // the key are given. val0 is not used.
                if (!(PageModels.GetActivePageModel() is BrarariaPageModel) || val1 == null || val2 == null) return;

                var columnId = val1.ToString();
                // Keys are lowercased, so a later value for the same key overwrites an earlier
                // one. For example, "Visible" false followed by "visible" true leaves visible =
                // true.
                var key = val2.ToString().ToLower();
                var value = val3;
                if (!_sfaResult.ContainsKey(columnId))
                {
                    _sfaResult[columnId] = new Dictionary<string, object>();
                }
                _sfaResult[columnId][key] = value;
            }
            catch (Exception ex)
            {
                // Errors are only logged; the script goes on.
                DebugUtil.LogError($"AppModel->PAGE_SFA, exception:{ex.Message}");
            }
        }

        // METHODS USED BY LUA
        // Lua Function: PAGE_LOCKSTATUS
        public bool LockPageStatus()
        {
            return LockPageState.Get();
        }
        // Lua Function: PAGE_UNLOCK
        public void UnlockPage()
        {
            LockPageState.Set(false);
        }
        // Lua Function: PAGE_LOCK
        public void LockPage()
        {
            LockPageState.Set(true);
        }
        // Lua Function: GET_DEVICE_INFO
        public object GetDeviceInfo(object val0)
        {
            // Non-string or empty keys throw. Keys are matched case-insensitively, and an unknown
            // key throws.
            if (!(val0 is string)) throw new Exception("missing parameter");

            if (string.IsNullOrEmpty(val0.ToString())) throw new Exception("missing parameter");

            object results;
            switch (val0.ToString().ToUpper())
            {
                case "MODEL":
                    results = Session.GetInstance().DeviceVersionInformation.Model;
                    break;
                case "SCREEN":
                    results = Session.GetInstance().DeviceVersionInformation.Screen;
                    break;
                case "OS":
                    results = Session.GetInstance().DeviceVersionInformation.OS;
                    break;
                case "OS_VERSION":
                    results = Session.GetInstance().DeviceVersionInformation.OSVersion;
                    break;
                case "BRARARIA_VERSION":
                    results = Session.GetInstance().DeviceVersionInformation.BrarariaVersion;
                    break;
                case "BRARARIA_BUILD":
                    results = Session.GetInstance().DeviceVersionInformation.BrarariaBuild;
                    break;
                case "PROTOCOL_VERSION":
                    results = Session.GetInstance().EPRProtocolVersion;
                    break;
                case "LANNOVEX":
                    results = Session.GetInstance().DeviceVersionInformation.LannoVexVersion;
                    break;
                default:
                    throw new Exception("not recognised parameter");
            }
            return results;
        }

        public void PageReload()
        {
            // Skipped while an OnAfterGetRecord or OnOpenMenu script runs, and when the last queue
            // entry is already a reload of the active page. Unlike PageOpen, the reload is queued
            // at once.
            if (CurrentlyRunningScriptType != ScriptType.OnAfterGetRecord && CurrentlyRunningScriptType != ScriptType.OnOpenMenu && !Singleton.Queue.CheckLastEntryIsReloadPageEnqueued(PageModels.ActivePageId))
            {
                Queue.AddQueueCommands(QueueCommand.BuildPageReloadCommand(PageModels.ActivePageId, false));
            }
        }

        // Lua Function: ISCARD
        public bool IsCardPage()
        {
            // False when no page is active.
            return PageModels.GetActivePageModel() is CardPageModel;
        }

        // Lua Function: ISLIST
        public bool IsListPage()
        {
            return PageModels.GetActivePageModel() is ListPageModel;
        }

        // Lua Function PAGE_EDITMODE("0" || "1")
        public void PageEditMode(object val0 = null)
        {
            // Null or empty values throw. Pages that are not list pages are ignored.
            var requestedMode = val0?.ToString();

            if (string.IsNullOrEmpty(requestedMode))
            {
                throw new Exception("parameter cannot be empty");
            }

            if (!(PageModels.GetPageModel(PageModels.ActivePageId) is ListPageModel listPageModel))
            {
                return;
            }

            // "0" moves Edit to View and "1" moves View to Edit. Deactivated pages and other
            // values are left unchanged.
            switch (requestedMode)
            {
                case "0":
                    {
                        if (listPageModel.ToggleEditMode.Get() == ListPageEditMode.Edit)
                        {
                            listPageModel.ToggleEditMode.Set(ListPageEditMode.View);
                        }

                        break;
                    }
                case "1":
                    {
                        if (listPageModel.ToggleEditMode.Get() == ListPageEditMode.View)
                        {
                            listPageModel.ToggleEditMode.Set(ListPageEditMode.Edit);
                        }
                        break;
                    }
            }
        }

        // Lua Function PAGE_GOTO
        // val0 - record table, val1 - optional field to select
        public void PageGotoRec(object val0 = null, object val1 = null)
        {
            // The argument must be a UITable. Its current RowId is the record to show.
            if (!(val0 is UITable curr_tbl))
            {
                throw new Exception("Record cannot be null");
            }

            var pageModel = PageModels.GetActivePageModel();

            if (pageModel == null)
            {
                return;
            }
            // DataBind list page
            if (pageModel is ListPageModel listPageModel)
            {
                var listTable = listPageModel.PageTable;

                if (listTable == null)
                {
                    return;
                }

                // A row that is not in the list's loaded table, such as a freshly inserted one,
                // gives -1 and shows an error.
                var rowPos = listTable.FindRowPosPerRowId(curr_tbl.RowId);

                if (rowPos == -1)
                {
                    Dialogs.ShowSimpleError("cannot display new record");
                }
                else
                {
                    // The optional field is passed on only when it is a string; otherwise an empty
                    // name is used.
                    listPageModel.AddQueueGoToRecCommand(rowPos, curr_tbl.RowId, val1 is string ? val1.ToString() : "");
                }
            }
            else if (pageModel is CardPageModel cardPageModel)
            {
                // Card pages show this error, and other page types are ignored.
                Dialogs.ShowSimpleError("PageGotoRec, this feature is not supported, for CardPage.");
            }
        }

        // Lua Function: PAGE_CODE
        public string PageCode()
        {
            // Null when no page is active.
            return PageModels.GetActivePageModel()?.PageCode;
        }

        // Lua Function: OPERATION_SYNC
        public void SynchronisationProcess(object val0 = null, object val1 = null)
        {
            // The command name passes the SYNC filter in Instance_UiRemotingEvent. Null arguments
            // become empty strings.
            Instance_UiRemotingEvent(this, new RemotingEventArgs("SYNC_PROCESS", val0 != null ? val0.ToString() : "", val1 != null ? val1.ToString() : "", null, null, null));
        }

        // Lua Function: APP_GET
        public object ApplicationGetInfo(object val0 = null)
        {
            string parm0;
            if (val0 is string)
            {
                // Keys are lowercased, so "IsInBackground" matches. That key returns the inverse
                // of AppIsInForeground, and any other key throws.
                parm0 = val0.ToString().ToLower();
            }
            else
            {
                throw new Exception("APP_GET: requested property is null or not a string");
            }

            switch (parm0)
            {
                case "isinbackground":
                    return !Singleton.AppIsInForeground;
            }
            throw new Exception("no parameter found for :" + parm0);
        }

        /// <summary>
        /// Builds a JavaScript call and stores it for the control named by val0. val1 is an
        /// optional variable name, and val2 is either a UITable to serialise with optional column
        /// list val3 or a plain string. Returns false for a disposed table or any other val2.
        /// </summary>
        public bool GenerateAndSetWebViewData(
            object val0 = null, object val1 = null, object val2 = null, object val3 = null, object val4 = null,
            object val5 = null, object val6 = null, object val7 = null, object val8 = null)
        {
            var fieldNameWebViewControlId = "";

            if (val0 is string)
            {
                fieldNameWebViewControlId = val0.ToString();
            }

            // The default variable name is used when val1 is missing or empty.
            var variableNameJs = "webViewData";

            if (val1 is string)
            {
                var customVariableName = val1.ToString();
                if (!string.IsNullOrEmpty(customVariableName))
                {
                    variableNameJs = customVariableName;
                }
            }

            if (val2 is UITable table)
            {
                if (table.IsDisposed)
                {
                    return false;
                }

                // Spaces are removed and the list is split on commas, so "Name, City" becomes Name
                // and City. The table's primary key columns are then added without their "f"
                // characters when not already listed. A non-string val3 leaves the list null.
                var selectedColumnIds = val3 is string ? val3.ToString().Replace(" ", "").Split(',').ToList() : null;

                //Add PK columns by default if they are not selected
                selectedColumnIds?.AddRange(table.GetCurrentPkColumnIds().Where(x => !selectedColumnIds.Contains(x.Replace("f", ""))).Select(x => x.Replace("f", "")));

                var webViewData = new WebViewDataCollection
                {
                    Columns = table.LoadJsonColumnNames(selectedColumnIds).ToList()
                };
                // Both branches store the same call. An empty table produces a collection with
                // columns and no data rows.
                if (table.COUNT() > 0)
                {
                    if (table.FINDFIRST())
                    {
                        // Walks the table from the first record until NEXT(0) returns 0, adding
                        // one JSON row per record.
                        do
                        {
                            webViewData.Data.Add(table.LoadJsonDataFromRecord(webViewData.Columns));
                        } while (table.NEXT(0) != 0);
                    }

                    // The payload is a JavaScript call of the form WebViewDataLoaded("name"
                    // ,json); with the serialised collection.
                    SetWebViewData(fieldNameWebViewControlId, variableNameJs,
                        Encoding.UTF8.GetBytes("WebViewDataLoaded(\"" + variableNameJs + "\" ," + JsonConvert.SerializeObject(webViewData) + ");"));
                }
                else
                {
                    SetWebViewData(fieldNameWebViewControlId, variableNameJs,
                        Encoding.UTF8.GetBytes("WebViewDataLoaded(\"" + variableNameJs + "\" ," + JsonConvert.SerializeObject(webViewData) + ");"));
                }

                return true;
            }

            if (val2 is string)
            {
                // The string is serialised as a JSON string literal, so quotes and backslashes in
                // it are escaped.
                SetWebViewData(fieldNameWebViewControlId, variableNameJs, Encoding.UTF8.GetBytes($"WebViewDataLoaded(\"{variableNameJs}\" ,{JsonConvert.SerializeObject(val2.ToString())});"));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the data of an existing variable for the control, otherwise appends a new one.
        /// Insertion order decides the order of concatenation in RunScript.
        /// </summary>
        private void SetWebViewData(string fieldNameWebViewControlId, string variableNameJs, byte[] data)
        {
            if (_webViewData.ContainsKey(fieldNameWebViewControlId))
            {
                var value = _webViewData[fieldNameWebViewControlId];

                if (value.Any(x => x.VariableNameJs == variableNameJs) == true)
                {
                    value.First(x => x.VariableNameJs == variableNameJs).Data = data;
                }
                else
                {
                    value.Add(new WebViewData { VariableNameJs = variableNameJs, Data = data });
                }
            }
            else
            {
                _webViewData.Add(fieldNameWebViewControlId, new List<WebViewData> { new WebViewData { VariableNameJs = variableNameJs, Data = data } });
            }
        }

        public void GoHome()
        {
            // As with PageClose, going home after an open in the same run is refused.
            if (_pageCommands.Any(x => x.PageCommandType == LuaPageGeneralCommand.PageCommandTypes.Open))
            {
                throw new Exception(GoHomeWarning);
            }

            _pageCommands.Add(new LuaPageGeneralCommand
            {
                PageCommandType = LuaPageGeneralCommand.PageCommandTypes.GoHome,
                ToDo = GoHomeDelegate
            });

        }

        private const string PageCloseWarning = "Script warning: PAGE_CLOSE ignored. You can't call PAGE_CLOSE directly after you called PAGE_OPEN";
        private const string GoHomeWarning = "Script warning: GOHOME ignored. You can't call GOHOME directly after you called PAGE_OPEN";

        /// <summary>
        /// Runs when the pending command is executed, and refuses while a new page is opening.
        /// </summary>
        public void GoHomeDelegate()
        {
            if (Queue.NewPageIsOpening)
            {
                throw new Exception(GoHomeWarning);
            }

            PageModels.GetActivePageModel().GoHome();
        }

        /// <summary>
        /// One static layout instance shared by the whole process.
        /// </summary>
        public static LayoutV2 UwpLayoutV2 = new LayoutV2();

        // Lua Function: EMAIL
        public void SendEmail(string recipient, string cc, string bcc, string subject, string body, Action<object> setResultDelegate, string[] attachments = null)
        {
            // Passes an empty string between the body and the result callback.
            EmailManager.SendEmail(recipient, cc, bcc, subject, body, "", setResultDelegate, attachments);
        }

        /// <summary>
        /// Accepts an int, a double or a numeric string. Doubles are rounded by Convert.ToInt32, so
        /// 2.6 gives 3. Because -1 marks a failed parse, a value of -1 is always rejected.
        /// </summary>
        public void SetTheme(object val)
        {
            var intVal = -1;

            if (val is int intSystem)
            {
                intVal = intSystem;
            }

            if (val is double doubleSystem)
            {
                intVal = Convert.ToInt32(doubleSystem);
            }

            if (val is string stringSystem)
            {
                if (int.TryParse(stringSystem, out var numVal))
                {
                    intVal = numVal;
                }
            }

            if (intVal == -1)
            {
                throw new Exception("SetTheme, could not parse value");
            }

            var theme = PageThemeManager.ParseBrarariaThemeOption(intVal);

            // Only a non-default theme is kept as the override for pages opened by the current
            // script. A value that resolves to the default theme throws.
            if (!theme.IsDefault)
            {
                _overrideOpenPageTheme = intVal;
                return;
            }

            throw new Exception($"SetTheme, could not find theme with value:{intVal}");
        }

        public void RefreshThemes()
        {
            // Reloads the app properties, which is the same call the main menu load makes.
            AppPropertyManager.Instance.LoadProperties();
        }

        public void Play(string soundName, bool waitForFinishedPlaying)
        {
            // The sound name must match an AvailableSounds member exactly. Enum.Parse throws on a
            // null, unknown or differently cased name.
            SoundManager.Play((SoundManager.AvailableSounds)Enum.Parse(typeof(SoundManager.AvailableSounds), soundName), waitForFinishedPlaying);
        }
    }
}
