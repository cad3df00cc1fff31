/*
 * Loads the main menu definition, converts it into a DalMenu and exposes it to the UI together
 * with the company text, the sync status and the file log flag. Menu entries report clicks through
 * MainMenuItemModel, which enqueues the entry's action code. RunScriptOnPage first tries the fixed
 * set of system action codes handled locally and hands any other code to the parent's script
 * runner. Errors raised while building the menu are stored and shown once the page has finished
 * opening. A close by user command goes through the queue, either as the menu's own on-close
 * action code or as a logout confirmation, which this page answers through its queue subscription
 * before it calls the base close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brararia;
using Brararia.AppTranslation;
using LannoVex.BL;
using static LannoVex.BL.LoginMainProcess;
using LannoVex.RemoteManager;
using LannoVex.UI;
using LannoVex.UserManagement;
using EldeNo.AppPropertyManagement;
using EldeNo.CrossPlatformManagers;
using EldeNo.Dal.Menu;
using EldeNo.ImportedCode;
using EldeNo.Queueing;
using EldeNo.Script;
using EldeNo.Tools;

namespace EldeNo.Model.MainMenuPage
{
    /// <summary>
    /// Page model for the main menu; it is created by the constructor and again by
    /// CreateUpdatedClone, and it is rebuilt in place by ReloadPage.
    /// </summary>
    public class MainMenuPageModel : OnlinePageModel
    {
        /// <summary>
        /// Null until CreateDalMenu succeeds once. An empty menu or a failed conversion leaves the
        /// previous value, so ThemeId falls back to 1 and Close skips the queued close path while
        /// this is null.
        /// </summary>
        public DalMenu DalMainMenu { get; private set; }

        /// <summary>
        /// Only the latest converter is kept, and Destroy releases that one.
        /// </summary>
        private DalMenuConverter _dalMenuConverter;
        /// <summary>
        /// True only while this page is the active page.
        /// </summary>
        public override bool NeedsModelReload => AppModel.Singleton.PageModels.ActivePageId == PageId;
        public string MainMenuSimpleSyncStatus => AppModel.Singleton.SyncModel.MainMenuSimpleSyncStatus.Get();
        /// <summary>
        /// Written by MainMenuItemModel.EntryClicked just before the action code is enqueued, so
        /// code that runs later can read which section was clicked.
        /// </summary>
        public int LastClickedMenuEntryInSectionIndex { get; set; }

        /// <summary>
        /// Holds the exception message from CreateDalMenu until
        /// ReadyToProcessOnFinishOpenUiManipulation shows it and clears it.
        /// </summary>
        private String ErrorOnCreateDalMenu { get; set; }

        /// <summary>
        /// Starts with the file logging flag as it is when the model is created, and is kept in
        /// step by the LocalFileLogReportActivation action.
        /// </summary>
        public readonly ModelDependencyProperty<bool> ActivatePermanentFileLog = new ModelDependencyProperty<bool>(nameof(ActivatePermanentFileLog)).SetDefault(FileDebugLogger.ActivateFileLogging);

        public string CompanyText
        {
            get
            {
                // The company name is stored as Base64. A value that is not valid Base64 makes
                // Convert.FromBase64String throw, and the property getter passes that exception
                // on.
                var encoded = Convert.FromBase64String(LannoVex.BL.Session.GetInstance().companyName);
                // A zero-length result gives an empty name instead of being decoded.
                var decoded =  encoded.Length > 0 ? Encoding.UTF8.GetString(encoded) :"";
                // The prefix depends on the global logging flag, so toggling logging also raises a
                // change notice for CompanyText.
                return (FileDebugLogger.ActivateFileLogging ? "(Log is active!) " : "") + decoded;
            }
        }


        /// <summary>
        /// Shows an error that was stored while the menu was being built, which may have happened
        /// in the constructor before any UI was open.
        /// </summary>
        public override void ReadyToProcessOnFinishOpenUiManipulation()
        {
            base.ReadyToProcessOnFinishOpenUiManipulation();
            try
            {
                if (!string.IsNullOrEmpty(ErrorOnCreateDalMenu))
                {
                    AppModel.Singleton.Dialogs.ShowSimpleError(ErrorOnCreateDalMenu);
                }
            }
            finally
            {
                // Cleared in finally, so each stored error is shown at most once, even when
                // showing the dialog throws.
                ErrorOnCreateDalMenu = "";
            }
        }


        /// <summary>
        /// Falls back to theme 1 while no menu has been converted.
        /// </summary>
        public override int ThemeId => DalMainMenu?.ThemeId ?? 1;

        /// <summary>
        /// Runs in order: register the file log property, load custom icons if the platform
        /// supplies that delegate, build the menu, then refresh the sync status.
        /// </summary>
        public MainMenuPageModel(AppModel parent, int pageId, string title) :
            base(parent, pageId, "",title,1)
        {
            // Any exception ends the remaining steps silently. CreateDalMenu catches its own
            // errors, so it does not stop the sync status refresh.
            try
            {
                RegisterProperties(ActivatePermanentFileLog);
                PlatformVariables.LoadCustomIcons?.Invoke();
                CreateDalMenu();
                AppModel.Singleton.SyncModel.UpdateMainMenuSimpleSyncStatus();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds DalMainMenu from the stored main menu definition. On failure it records the
        /// message instead of throwing, so callers such as ReloadPage and the language change carry
        /// on.
        /// </summary>
        private void CreateDalMenu()
        {
            try
            {
                var menu = BrarariaMenuUtil.LoadMainMenu();

                // With no definition at all the user is told what to do. The text depends on
                // whether open sending tasks exist, for example a count of 2 asks the user to call
                // support and 0 asks them to log out and renew the database. DalMainMenu is left
                // unchanged.
                if (menu.IsEmpty)
                {
                    AppModel.Singleton.Dialogs.ShowSimpleError(UISystemTableAccess.CalcOpenSendingTasksCount(false) > 0
                        ? "Found no base definition. You have unsynchronized open changes, please call your support for further instructions."
                        : "Found no base definition, please logout and renew your database.");

                    return;
                }

                _dalMenuConverter = new DalMenuConverter(null, "Start");
                DalMainMenu = _dalMenuConverter.ConvertMainMenuToDalModel(menu);

                // Only the first section is checked. FirstOrDefault yields null for an empty
                // section list, the pattern then fails, and RemoveAt is never reached.
                var firstSection = DalMainMenu.Sections.FirstOrDefault();
                if (firstSection is { Entries: null })
                {
                    DalMainMenu.Sections.RemoveAt(0);
                }

                // Copied onto the DalMenu so that Close can queue it when the user closes the
                // page.
                DalMainMenu.OnClosePageActionCode = menu.MainMenuOnClosePageActionCode;

                // The background image is looked up for the current database, then mirrored to the
                // app-wide content background so both show the same image.
                BodyBackgroundImagePath.Set(
                    AppPropertyImageCacheHelper.TryToGetPath(
                        LannoVex.BL.Session.GetInstance().dbName,
                        ImageCacheProperty.FileIssue.MainMenu)
                );

                AppModel.Singleton.ContentBackgroundImagePath.Set(BodyBackgroundImagePath.Get());
            }
            catch (Exception e)
            {
                // Stored rather than shown, because during construction no page is open yet. It is
                // shown later when the page finishes opening.
                ErrorOnCreateDalMenu = e.Message;
                DebugUtil.LogError("MainMenuPageModel->CreateDalMenu, exception:" + e.Message + ", stack:" + e.StackTrace);
            }
        }

        public override void RunScriptOnPage(string actionCode, object[] extendedInfo = null)
        {
            // Delegates to the handling method, which catches and logs every exception.
            RunScriptOnPageWithExceptionHandling(actionCode, extendedInfo);
        }

        public override void RunScriptOnPageWithExceptionHandling(string actionCode, object[] extendedInfo = null, bool hasExceptionHandling = false)
        {
            try
            {
                // System action codes are handled locally and return true. Only unrecognised codes
                // go to the parent's script runner. Exceptions, including the one thrown for
                // RESET_DB or SYNC_DB, are logged here and not passed on.
                if (!CheckForSystemFunctions(actionCode, extendedInfo))
                {
                    Parent.RunScript(actionCode, null, null, null, null, true, ScriptType.Undefined, null, null, false,
                        null);
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError("MainMenuPageModel->RunScriptOnPage, exception:" + e.Message + ", stack:" + e.StackTrace);
            }
        }

        public override void RunScriptOnRecordWithParameter(string actionCode, Dictionary<string, object> additionalScriptVars)
        {
            // Like the page script call, but it forwards the caller's extra script variables and
            // passes false where the page call passes true. It has no exception handling of its
            // own.
            Parent.RunScript(actionCode, null, null, null, null, false, ScriptType.Undefined, null, null, false,
                additionalScriptVars);
        }

        /// <summary>
        /// Returns true for every listed code, even when its extended info does not fit and nothing
        /// is done, and returns false only for unknown codes. A null extendedInfo makes the ?[0]
        /// checks fail quietly. An empty list throws, and the caller catches that.
        /// </summary>
        private bool CheckForSystemFunctions(string actionCode, IReadOnlyList<object> extendedInfo = null)
        {
            switch (actionCode)
            {
                case "ChooseCompany":
                    if (extendedInfo?[0] is SingleCompany)
                    {
                        // After the company is saved, both the menu source and the company text
                        // are flagged for the UI to refresh.
                        new UIUserManagement().SetNewCompanyAndSaveUserSetup((SingleCompany)extendedInfo[0]);
                        NotifyPropertyChanged("UpdateMainMenuSource");
                        NotifyPropertyChanged("CompanyText");
                    }

                    break;
                case "ChangeLanguage":
                    if (extendedInfo?[0] is SingleLanguage)
                    {
                        // The saved language id is turned into a language name for the translation
                        // helper. The menu is then rebuilt so its texts use the new language
                        // before the UI is notified.
                        new UIUserManagement().SetNewLanguageAndSaveUserSetup((SingleLanguage)extendedInfo[0]);
                        AppModel.Singleton.TranslationsHelper.ChangePrimaryAppLanguage(
                                AppModel.Singleton.TranslationsHelper.GetLangName(((SingleLanguage)extendedInfo[0]).Id));
                        CreateDalMenu();
                        NotifyPropertyChanged("UpdateMainMenuSource");
                    }
                    break;

                case "RESET_DB":
                case "SYNC_DB":
                    // These codes are rejected on this page, and the exception ends up in the
                    // caller's log.
                    throw new Exception("RESET_DB or SYNC_DB is invalid in this place");

                case "SyncStatus":
                    Parent.SyncModel.ShowSynchronisationView();
                    break;

                case "Reset":
                    // Asks for confirmation first. On confirm the synchronisation view is opened
                    // before the reset request starts, so its progress is visible.
                    AppModel.Singleton.Dialogs.AddDialog(DialogManager.Dialog.CreateConfirm(
                            DataBaseTextConstant.RESETQUEST,
                            _ =>
                            {
                                Parent.SyncModel.ShowSynchronisationView();
                                Parent.SyncModel.StartResetDbRequest();
                            }));
                    break;

                case "EmergencyExtraction":
                    if (extendedInfo != null)
                    {
                        Action<string> perWhat;
                        // A first element equal to "email" sends the export by email. Any other
                        // value opens the emergency upload view.
                        if (extendedInfo[0].ToString() == "email")
                        {
                            perWhat = obj => EmailManager.SendEmail("  ", "", "",
                                DataBaseTextConstant.EMERGENCYDATAEXPORT,
                                DataBaseTextConstant.EMERGENCYDATAEXPORT_BODY, obj, null);
                        }
                        else
                        {
                            perWhat = EmergencyFileUploadModel.ShowView;
                        }

                        // The first callback receives the produced result and passes it to the
                        // chosen sender. The second callback receives a message that is shown as
                        // info.
                        new UITaskEmergencyExtraction().CreateSendingFileFromOpenSyncDataTasks(obj => { perWhat(obj); },
                            obj =>
                            {
                                // This exact reply is replaced by the no-data text before it is
                                // shown.
                                if (obj == "10000")
                                {
                                    obj = DataBaseTextConstant.EMERGENCYDATAEXPORT_NODATA;
                                }

                                AppModel.Singleton.Dialogs.ShowSimpleInfo(obj);
                            });
                    }

                    break;

                case "Logout":
                    // Calls Close with isUserCommand false, so the override goes straight to
                    // base.Close and skips both the on-close action code and the logout
                    // confirmation.
                    Close(true);
                    break;

                case "BIOMETRICACTIVATELOGIN":
                case "BIOMETRICDEACTIVATELOGIN":
                    // Nothing happens on devices without detected biometrics, or when the matching
                    // platform delegate is null.
                    if (AppModel.Singleton.AuthenticationWithBiometrics.DeviceDetectedBiometric !=
                        AuthenticationWithBiometrics.DetectedBiometric.None)
                    {
                        try
                        {
                            if (actionCode == "BIOMETRICACTIVATELOGIN")
                            {
                                if (AppModel.Singleton.AuthenticationWithBiometrics.ActivateBiometricLogin != null)
                                {
                                    // The instance name is built from the session's user name,
                                    // server name and port. The same three values are used when
                                    // deactivating, so both calls refer to the same entry.
                                    var activated = AppModel.Singleton.AuthenticationWithBiometrics.ActivateBiometricLogin(
                                            LannoVex.BL.Session.GetInstance().UN, LannoVex.BL.Session.GetInstance().pw,
                                            AuthenticationWithBiometrics.BuildInstanceName(
                                                    LannoVex.BL.Session.GetInstance().UN,
                                                    LannoVex.BL.Session.GetInstance().ServerName,
                                                    LannoVex.BL.Session.GetInstance().ServerPort)
                                    );
                                    // The user config is updated only when the platform reports
                                    // success. If that update fails, an exception is thrown and
                                    // caught below, where it is shown as an error dialog.
                                    if (activated && !UserManager.UpdateConfigWithBiometricLoginPassword(
                                            LannoVex.BL.Session.GetInstance().dbName, true))
                                    {
                                        throw new Exception("Biometric:Could not update user.xml");
                                    }
                                }
                            }
                            else
                            {
                                if (AppModel.Singleton.AuthenticationWithBiometrics.DeactivateBiometricLogin != null)
                                {
                                    var deactivated = AppModel.Singleton.AuthenticationWithBiometrics.DeactivateBiometricLogin(
                                            LannoVex.BL.Session.GetInstance().UN,
                                            AuthenticationWithBiometrics.BuildInstanceName(
                                                    LannoVex.BL.Session.GetInstance().UN,
                                                    LannoVex.BL.Session.GetInstance().ServerName,
                                                    LannoVex.BL.Session.GetInstance().ServerPort),
                                            true);
                                    if (deactivated && !UserManager.UpdateConfigWithBiometricLoginPassword(
                                            LannoVex.BL.Session.GetInstance().dbName, false))
                                    {
                                        throw new Exception("Biometric:Could not update user.xml");
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            AppModel.Singleton.Dialogs.ShowSimpleError(e.Message);
                        }
                    }

                    break;

                case "ChangePassword":
                    // Any running synchronisation is cancelled first, because the change itself
                    // ends with a new synchronisation request.
                    Parent.SyncModel.CancelSynchronisationRequest();

                    AppModel.Singleton.Dialogs.AddDialog(
                            DialogManager.Dialog.CreatePasswordRequest(DataBaseTextConstant.PASSWORD,
                                _ =>
                                {
                                    // Reads the input of the dialog that is current when this
                                    // confirm callback runs. The same is done for the new and
                                    // repeated passwords.
                                    var oldPw = AppModel.Singleton.Dialogs.CurrentDialog.Get().InputText;

                                    // The old password is checked against the session before any
                                    // new one is asked for. A wrong value ends the flow.
                                    if (!LannoVex.BL.Session.GetInstance().CheckPasswordIsValid(oldPw))
                                    {
                                        AppModel.Singleton.Dialogs.ShowSimpleError(DataBaseTextConstant.PASSWORDINVALID);
                                        return;
                                    }

                                    AppModel.Singleton.Dialogs.AddDialog(
                                            DialogManager.Dialog.CreatePasswordRequest(DataBaseTextConstant.NEWPASSWORD,
                                                _ =>
                                                {
                                                    var newPw = AppModel.Singleton.Dialogs.CurrentDialog.Get().InputText;

                                                    // The new password must be non-empty and must differ
                                                    // from the old one. Each failure shows its own
                                                    // message and ends the flow.
                                                    if (string.IsNullOrEmpty(newPw))
                                                    {
                                                        AppModel.Singleton.Dialogs.ShowSimpleError(DataBaseTextConstant.PASSWORDCANNOTBEEMTPY);
                                                        return;
                                                    }
                                                    
                                                    if (oldPw == newPw)
                                                    {
                                                        AppModel.Singleton.Dialogs.ShowSimpleError(DataBaseTextConstant.PASSWORDCANNOTBETHESAME);
                                                        return;
                                                    }
                                                    
                                                    try
                                                    {
                                                        var activateFeatureList = new UIUserManagement().GetActivateFeatureList();
                                                        // An optional pattern from the activated feature
                                                        // list is matched case-insensitively. For example,
                                                        // with a pattern that requires eight or more
                                                        // characters, "abc" shows the requirements message
                                                        // and ends the flow.
                                                        if (activateFeatureList.ContainsKey("PasswordRequirements"))
                                                        {
                                                            var regex = activateFeatureList["PasswordRequirements"] as string;

                                                            if (regex != null &&
                                                                !System.Text.RegularExpressions.Regex.IsMatch(newPw, regex,
                                                                    System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                                                            {
                                                                AppModel.Singleton.Dialogs.ShowSimpleError(DataBaseTextConstant.PASSWORDREQUIREMENTS);
                                                                return;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception exception)
                                                    {
                                                        // Reading the feature list or matching the pattern
                                                        // can throw, and the message is shown to the user.
                                                        AppModel.Singleton.Dialogs.ShowSimpleError(exception.Message);
                                                    }

                                                    AppModel.Singleton.Dialogs.AddDialog(
                                                            DialogManager.Dialog.CreatePasswordRequest(DataBaseTextConstant.REPEATNEWPASSWORD,
                                                                _ =>
                                                                {
                                                                    var repeatPassword = AppModel.Singleton.Dialogs.CurrentDialog.Get().InputText;

                                                                    if (string.IsNullOrEmpty(repeatPassword))
                                                                    {
                                                                        AppModel.Singleton.Dialogs.ShowSimpleError(DataBaseTextConstant.PASSWORDCANNOTBEEMTPY);
                                                                        return;
                                                                    }
                                                                    
                                                                    // The repeated entry must equal the new password
                                                                    // exactly.
                                                                    if (repeatPassword != newPw)
                                                                    {
                                                                        AppModel.Singleton.Dialogs.ShowSimpleError(DataBaseTextConstant
                                                                            .PASSWORDSDONOTMATCH);
                                                                        return;
                                                                    }

                                                                    // The new password is stored on the session as a
                                                                    // change request, and a synchronisation is then
                                                                    // started with its view shown.
                                                                    LannoVex.BL.Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin =
                                                                            new RequestPasswordChangeAndCredentialUpdateAfterSuccessfulRemoteLogin(repeatPassword);

                                                                    Parent.SyncModel.ShowSynchronisationView();
                                                                    Parent.SyncModel.StartSynchronisationRequest();
                                                                }));

                                                }));

                                }));

                    break;

                case "LocalFileLogReportActivation":
                    // Flips the global logging flag. The model property is mirrored and
                    // CompanyText is notified, because its prefix depends on the flag.
                    FileDebugLogger.ActivateFileLogging = !FileDebugLogger.ActivateFileLogging;
                    ActivatePermanentFileLog.Set(FileDebugLogger.ActivateFileLogging);
                    NotifyPropertyChanged(nameof(CompanyText));
                    break;

                case "ShowLocalFileLogReport":
                    // Only a string first element opens a report. Anything else is accepted and
                    // ignored.
                    if (extendedInfo?[0] is string)
                    {
                        ExceptionHandling.OpenLocalFileLogReport(extendedInfo[0].ToString());
                    }
                    break;

                case "DeleteLocalFileLogReport":
                    // The callback receives the number of deleted files; for example, 3 shows "3
                    // file/s deleted".
                    FileDebugLogger.CleanUpLogFiles(i =>
                    {
                        AppModel.Singleton.Dialogs.ShowSimpleInfo($"{i} file/s deleted");
                    });
                    break;

                case "EmailLocalFileLogReport":
                    // On success the callback receives the zip file path, which is sent as the
                    // only attachment. An exception is shown instead and no email is sent.
                    FileDebugLogger.ZipAllLogFiles((s, exception)  =>
                    {
                        if (exception != null)
                        {
                            AppModel.Singleton.Dialogs.ShowSimpleError("Error:" + exception.Message);
                            return;
                        }

                        AppModel.Singleton.SendEmail("support@vendor.example", "", "", "Local log reports", "your message", null, new []{s});
                    });
                    break;

                case "ShowLogReport":
                    ExceptionHandling.CreateLogReport(false);
                    break;

                default:
                    // Unknown codes fall through to the parent's script runner.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only a user-initiated close with triggers and a loaded menu is routed through the queue.
        /// Close(true, true) with an on-close code "X" enqueues script X on this page, while an
        /// empty code enqueues a logout confirmation. Every other call closes directly through the
        /// base.
        /// </summary>
        public override void Close(bool runTriggers, bool isUserCommand = false)
        {
            if (runTriggers && isUserCommand && DalMainMenu != null)
            {
                if (!string.IsNullOrEmpty(DalMainMenu.OnClosePageActionCode))
                {
                    AppModel.Singleton.Queue.AddQueueCommands(
                        QueueCommand.BuildRunScriptOnPageCommand(
                            PageId,
                            DalMainMenu.OnClosePageActionCode,
                            null,
                            true));
                }
                else
                {
                    // Handled by Queue_QueueChanged, which asks the user before closing.
                    AppModel.Singleton.Queue.AddQueueCommands(QueueCommand.BuildLogoutConfirmationCommand(PageId, runTriggers, isUserCommand));
                }
            }
            else
            {
                base.Close(runTriggers, isUserCommand);
            }

        }

        protected override List<QueueCommand> GetCloseCommands(bool runTriggers, bool isUserCommand = false)
        {
            var result = base.GetCloseCommands(runTriggers, isUserCommand);
            // The logout command is inserted at index 0, so it runs before every close command
            // from the base.
            result.Insert(0, QueueCommand.BuildLogoutCommand());
            return result;
        }

        /// <summary>
        /// Rebuilds the menu, tells the UI to reload the menu source and refreshes the simple sync
        /// status. A build error is stored for the next finished open.
        /// </summary>
        public override void ReloadPage()
        {
            CreateDalMenu();
            NotifyPropertyChanged("UpdateMainMenuSource");
            AppModel.Singleton.SyncModel.UpdateMainMenuSimpleSyncStatus();
        }

        public override void OnReturned()
        {
            base.OnReturned();
            // The menu is rebuilt whenever the user returns to this page, and the online field
            // request timer is then turned off.
            ReloadPage();
            RemotingBGHelper.DisableOnlineFieldRequestTimer();
        }

        public override OnlinePageModel CreateUpdatedClone()
        {
            // The new instance rebuilds its menu in its constructor, using the same parent, page
            // id and current title.
            return new MainMenuPageModel(Parent, PageId, Title.Get());
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Each handler added here is removed in Unsubscribe. Without that, a replaced or
            // destroyed page would still react to queue and sync changes.
            AppModel.Singleton.Queue.QueueChanged += Queue_QueueChanged;
            AppModel.Singleton.SyncModel.PropertyChanged += SyncModelOnPropertyChanged;
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            AppModel.Singleton.Queue.QueueChanged -= Queue_QueueChanged;
            AppModel.Singleton.SyncModel.PropertyChanged -= SyncModelOnPropertyChanged;
        }

        private void SyncModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the simple sync status is forwarded, under the same name, so bindings to this
            // page's property refresh.
            if (e.PropertyName.Equals("MainMenuSimpleSyncStatus"))
            {
                NotifyPropertyChanged(e.PropertyName);
            }
        }

        private void Queue_QueueChanged(object sender, QueueEventArgs e)
        {
            // The sender is cast to QueueManager, so the event must be raised by the queue
            // manager.
            var queue = (QueueManager) sender;

            // Commands that fail the check for this page id are ignored.
            if (!e.Command.CanCheckFurtherConditions(PageId))
            {
                return;
            }

            if (e.Command.Type == QueueCommandType.LogoutConfirmation)
            {
                // The confirm dialog calls base.Close, not the override, because the override
                // would queue another confirmation. The command parameter carries the runTriggers
                // value that Close put into the command.
                queue.ExecuteQueueCommandAsync(e.Command,
                        (arg) => { AppModel.Singleton.Dialogs.AddDialog(DialogManager.Dialog.CreateConfirm(DataBaseTextConstant.LOGOUTQEST,
                            _ => base.Close((bool)e.Command.Parameter, true))); }, result =>
                        {
                            // Only an error result is shown, and it is shown as an info message.
                            if (result.ExitedWith == QueueCommandResult.ExitWithEnum.Error)
                            {
                                AppModel.Singleton.Dialogs.ShowSimpleInfo(result.Message);
                            }

                        },
                        true);
            }
        }

        public override void Destroy()
        {
            // Releases the file log property and the latest menu converter after the base
            // teardown.
            base.Destroy();
            ActivatePermanentFileLog.Destroy();
            _dalMenuConverter?.Destroy();
        }
    }

    /// <summary>
    /// Stands for one clickable menu entry, bound to its page, its action code and the index of its
    /// section.
    /// </summary>
    public class MainMenuItemModel : BaseModel
    {
        private readonly MainMenuPageModel _parent;
        private readonly string _actionCode;
        private readonly int _sectionIndex;

        public MainMenuItemModel(MainMenuPageModel parent, string actionCode, int sectionIndex = 0)
        {
            _parent = parent;
            _actionCode = actionCode;
            _sectionIndex = sectionIndex;
        }

        public void EntryClicked()
        {
            // The section index is recorded before the action code is enqueued, so it is already
            // set when the queued script runs on the page.
            _parent.LastClickedMenuEntryInSectionIndex = _sectionIndex;
            _parent.EnqueueScriptOnPage(_actionCode, null);
        }
    }
}
