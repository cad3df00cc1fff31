/*
 * Drives the login page: it keeps the stored accounts, the demo accounts and an optional
 * add-account row in one list, fills the login fields from the selected account, and runs a login
 * or a reset login over the TCP communication controller. Picking an account (from the list, a
 * pending URI or the last active instance) goes through SetAccountForLogin, which fills the bound
 * fields and the branding. LoginButtonClicked leads to LoginProcess, which subscribes either the
 * reset handler or the normal process-message handler, plus the login-result and certificate
 * handlers, and then starts the core login. Those handlers set the parent's LoginInProgress,
 * LoginProcessIsLocked and IsLoggedIn flags and open the main menu once initialization completes.
 * _isLocalDbLogin, _deleteDbNameAfterInitComplete and IsResetRequest carry state from one step of
 * a login to the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Brararia;
using Brararia.AppTranslation;
using LannoVex;
using LannoVex.BL;
using LannoVex.SQLite;
using LannoVex.TaskManagement.Helper;
using LannoVex.UI;
using EldeNo.ImportedCode;
using EldeNo.Tools;
using TCPIPSocketCommunication;
using File = System.IO.File;

namespace EldeNo.Model.LoginPage
{
    /// <summary>
    /// Page model bound by the login view. It exposes observable properties for the fields, the
    /// sub-view visibility and the branding colours, and it handles the events of the login run.
    /// </summary>
    public class LoginPageModel : PageModel
    {
        /// <summary>
        /// The four sub-views of the login page. OrganizeVisibleFrameworkElement shows exactly one
        /// of them at a time.
        /// </summary>
        public enum VisibleLoginSubViewSelection
        {
            About,
            AddAccount,
            Login,

            Overview
        }

        /// <summary>
        /// Copied from ExistLocal of the selected account. When true, LoginProcess locks the
        /// parent's login process, and the failure handlers release that lock again.
        /// </summary>
        private bool _isLocalDbLogin;
        /// <summary>
        /// These flags are copied from the login page config in the constructor and are fixed for
        /// the model's lifetime.
        /// </summary>
        public readonly bool HideQrCodeButton;
        public readonly bool HideAddAccount;
        public readonly bool HideDeleteAccount;
        public readonly bool HideAddAccountHelpButton;
        /// <summary>
        /// When true, an account built from a pending URI and the reset confirmation show the bare
        /// user name instead of the full name.
        /// </summary>
        public readonly bool OnUrlRequestSetUsernameForFullname;
        private readonly CustomConfigModel _customConfigModel;

        private bool _allowStoreAccountPassword;
        /// <summary>
        /// Name of a local database to delete once the next initialization completes. A confirmed
        /// reset sets it to the current DbName, and it is cleared at each login start, after
        /// completion and on cancel.
        /// </summary>
        private string _deleteDbNameAfterInitComplete;

        /// <summary>
        /// Database of the selected account. SetAccountForLogin sets it, and it is passed to the
        /// login and used for branding.
        /// </summary>
        public string DbName { get; set; }

        /// <summary>
        /// Switches to the account list. Through the Overview case this also restores the default
        /// branding and clears any pending reset request.
        /// </summary>
        public void ManageAccountClicked()
        {
            OrganizeVisibleFrameworkElement(VisibleLoginSubViewSelection.Overview);
        }

        /// <summary>
        /// Plain properties filled by GetDefaultBranding. DefaultLabelIconTextForegroundHexColor
        /// colours the entries returned by PrepareLocalUserXmlInfoExtendedForUiOutput.
        /// </summary>
        public string DefaultBtnHoverForegroundHexColor { get; set; }
        public string DefaultBtnHoverBGHexColor { get; set; }
        public string DefaultBtnPressedBGHexColor { get; set; }
        public string DefaultLabelIconTextForegroundHexColor { get; set; }
        public string DefaultTextBackgroundHexColor { get; set; }

        /// <summary>
        /// While this is false, no password is kept in or restored from _dbLoginPasswordStorage.
        /// </summary>
        internal void SetAllowStoreAccountPassword(bool val)
        {
            _allowStoreAccountPassword = val;
        }

        internal bool GetAllowStoreAccountPassword()
        {
            return _allowStoreAccountPassword;
        }

        /// <summary>
        /// Each return to this page rebuilds the account list and preselects the last active
        /// account.
        /// </summary>
        public override void OnReturned()
        {
            base.OnReturned();
            OrganizeDirectLoginWindow();
        }

        /// <summary>
        /// Hides every sub-view but the selected one and sets the title text and navigation buttons
        /// for it. The Login case keeps the IssueText that SetAccountForLogin wrote (the account's
        /// full name).
        /// </summary>
        public void OrganizeVisibleFrameworkElement(VisibleLoginSubViewSelection visibleLoginSubViewSelection)
        {
            switch (visibleLoginSubViewSelection)
            {
                case VisibleLoginSubViewSelection.About:
                    LoginViewVisibility.Set(false);
                    AccountListVisibility.Set(false);
                    AddAccountViewVisibility.Set(false);
                    AboutViewVisibility.Set(true);
                    IssueText.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract
                        .OverridableConstants.ABOUT));
                    NavigationAccountOverview_ButtonVisibility.Set(true);
                    NavigationAboutView_ButtonVisibility.Set(false);
                    break;
                case VisibleLoginSubViewSelection.AddAccount:
                    LoginViewVisibility.Set(false);
                    AccountListVisibility.Set(false);
                    AboutViewVisibility.Set(false);
                    AddAccountViewVisibility.Set(true);
                    IssueText.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract
                        .OverridableConstants.NEW_ACCOUNT));
                    NavigationAccountOverview_ButtonVisibility.Set(true);
                    NavigationAboutView_ButtonVisibility.Set(false);
                    break;
                case VisibleLoginSubViewSelection.Login:
                    AddAccountViewVisibility.Set(false);
                    AccountListVisibility.Set(false);
                    AboutViewVisibility.Set(false);
                    LoginViewVisibility.Set(true);
                    NavigationAccountOverview_ButtonVisibility.Set(true);
                    NavigationAboutView_ButtonVisibility.Set(false);
                    break;
                // The overview is not tied to any account, so the branding of the previous
                // selection is replaced with the default.
                case VisibleLoginSubViewSelection.Overview:
                    LoginViewVisibility.Set(false);
                    AboutViewVisibility.Set(false);
                    AddAccountViewVisibility.Set(false);
                    AccountListVisibility.Set(true);
                    IssueText.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                        .MANAGE_ACCOUNTS));
                    SetDefaultBranding();
                    NavigationAccountOverview_ButtonVisibility.Set(false);
                    NavigationAboutView_ButtonVisibility.Set(true);
                    break;
            }

            // Every view switch cancels a pending reset. Callers that want a reset must set
            // IsResetRequest after calling this method, as the "renew" action does.
            IsResetRequest.Set(false);
        }

        public override int ThemeId => 1;

        /// <summary>
        /// Holds either a host name (containing "." or ":") or a bare instance name. That
        /// difference decides port visibility, name normalization and the InstanceName passed to
        /// the login.
        /// </summary>
        public readonly ModelDependencyProperty<string> LoginServerOrInstance =
            new ModelDependencyProperty<string>(nameof(LoginServerOrInstance)).SetDefault("");

        /// <summary>
        /// Keeps the host part of the account's Instance even when LoginServerOrInstance has been
        /// replaced by the InstanceName.
        /// </summary>
        public readonly ModelDependencyProperty<string> LoginServerForBiometricLogin =
            new ModelDependencyProperty<string>(nameof(LoginServerForBiometricLogin)).SetDefault("");

        public readonly ModelDependencyProperty<string> LoginPort =
            new ModelDependencyProperty<string>(nameof(LoginPort)).SetDefault("");

        public readonly ModelDependencyProperty<bool>
            LoginPortVisibility = new ModelDependencyProperty<bool>(nameof(LoginPortVisibility)).SetDefault(false);

        public readonly ModelDependencyProperty<string> LoginUser =
            new ModelDependencyProperty<string>(nameof(LoginUser)).SetDefault("");

        public readonly ModelDependencyProperty<string> LoginPassword =
            new ModelDependencyProperty<string>(nameof(LoginPassword)).SetDefault("");

        public readonly ModelDependencyProperty<bool>
            BiometricLoginActivated = new ModelDependencyProperty<bool>(nameof(BiometricLoginActivated)).SetDefault(false);

        public readonly ModelDependencyProperty<bool> AccountListVisibility =
            new ModelDependencyProperty<bool>(nameof(AccountListVisibility));

        public readonly ModelDependencyProperty<bool> AddAccountViewVisibility =
            new ModelDependencyProperty<bool>(nameof(AddAccountViewVisibility));

        public readonly ModelDependencyProperty<bool> LoginViewVisibility =
            new ModelDependencyProperty<bool>(nameof(LoginViewVisibility));

        public readonly ModelDependencyProperty<bool> AboutViewVisibility =
            new ModelDependencyProperty<bool>(nameof(AboutViewVisibility));

        /// <summary>
        /// When true at login start, LoginProcess subscribes the reset handler instead of the
        /// normal login handler.
        /// </summary>
        public readonly ModelDependencyProperty<bool>
            IsResetRequest = new ModelDependencyProperty<bool>(nameof(IsResetRequest));

        public readonly ModelDependencyProperty<bool> NavigationAccountOverview_ButtonVisibility =
            new ModelDependencyProperty<bool>(nameof(NavigationAccountOverview_ButtonVisibility));

        public readonly ModelDependencyProperty<bool> NavigationAboutView_ButtonVisibility =
            new ModelDependencyProperty<bool>(nameof(NavigationAboutView_ButtonVisibility));

        public readonly ModelDependencyProperty<string> IssueText =
            new ModelDependencyProperty<string>(nameof(IssueText)).SetDefault("");

        /// <summary>
        /// Enables the login button only when server, user and password are all non-empty.
        /// SetAccountForLogin and CheckForActivateLoginButton update it.
        /// </summary>
        public readonly ModelDependencyProperty<bool> ActivateLoginBtn = new ModelDependencyProperty<bool>(nameof(ActivateLoginBtn));

        /// <summary>
        /// Rebuilt by CreateDemoAccounts on each BuildAccountData.
        /// AddDemoAccountEndEmptyRowForCreateOwnOne matches stored accounts against it by Instance.
        /// </summary>
        private List<LocalUserXmlInfoExtended> DemoAccountUserXmlInfos { get; set; } = new List<LocalUserXmlInfoExtended>();

        /// <summary>
        /// The list shown in the account overview: stored accounts, demo accounts and, unless
        /// hidden, the add-account row.
        /// </summary>
        public readonly ModelDependencyProperty<List<LocalUserXmlInfoExtended>> AllLocalUserXmlInfos =
            new ModelDependencyProperty<List<LocalUserXmlInfoExtended>>(nameof(AllLocalUserXmlInfos));

        public readonly ModelDependencyProperty<bool> CurrentSelectionIsNotAnDemoAccount =
            new ModelDependencyProperty<bool>(nameof(CurrentSelectionIsNotAnDemoAccount));

        public readonly ModelDependencyProperty<string> LogoPathOrBase64String =
            new ModelDependencyProperty<string>(nameof(LogoPathOrBase64String)).SetDefault("");

        public readonly ModelDependencyProperty<int>
            LogoHeight = new ModelDependencyProperty<int>(nameof(LogoHeight));

        public readonly ModelDependencyProperty<int>
            LogoWidth = new ModelDependencyProperty<int>(nameof(LogoWidth));

        public readonly ModelDependencyProperty<string> HeaderBGHexColor =
            new ModelDependencyProperty<string>(nameof(HeaderBGHexColor)).SetDefault("");
        
        public readonly ModelDependencyProperty<string> RootBGHexColor =
            new ModelDependencyProperty<string>(nameof(RootBGHexColor)).SetDefault("");

        public readonly ModelDependencyProperty<string> GeneralUiControlTextForegroundHexColor =
            new ModelDependencyProperty<string>(nameof(GeneralUiControlTextForegroundHexColor)).SetDefault("");

        public readonly ModelDependencyProperty<string> PasswordTextForegroundHexColor =
            new ModelDependencyProperty<string>(nameof(PasswordTextForegroundHexColor)).SetDefault("");

        public readonly ModelDependencyProperty<string> PasswordBGHexColor =
            new ModelDependencyProperty<string>(nameof(PasswordBGHexColor)).SetDefault("");

        public readonly ModelDependencyProperty<string> LoginBtnPressedBGHexColor =
            new ModelDependencyProperty<string>(nameof(LoginBtnPressedBGHexColor)).SetDefault("");

        public readonly ModelDependencyProperty<string> LoginBtnPressedForegroundHexColor =
            new ModelDependencyProperty<string>(nameof(LoginBtnPressedForegroundHexColor)).SetDefault("");

        public readonly ModelDependencyProperty<string> LoginBtnHoverForegroundHexColor =
            new ModelDependencyProperty<string>(nameof(LoginBtnHoverForegroundHexColor)).SetDefault("");

        public readonly ModelDependencyProperty<string> LoginBtnHoverBGHexColor =
            new ModelDependencyProperty<string>(nameof(LoginBtnHoverBGHexColor)).SetDefault("");
        
        /// <summary>
        /// Remembered passwords keyed "user:server:port" as typed in the login fields. The list
        /// rebuild looks them up with the lower-cased Instance of each non-demo account.
        /// </summary>
        private readonly Dictionary<string, string> _dbLoginPasswordStorage = new Dictionary<string, string>();

        /// <summary>
        /// _customConfigModel and the Hide flags are assigned before BuildAccountData, because
        /// CreateDemoAccounts reads the config and the list rebuild reads HideAddAccount.
        /// </summary>
        public LoginPageModel(AppModel parent, int pageId, string pageCode, string title, CustomConfigModel customConfigModel)
            : base(parent, pageId, pageCode, title, PageOrientation.Default)
        {
            Title.Set(title);
            _customConfigModel = customConfigModel;

            // Applies the default colours before any property is registered or any account is
            // selected.
            SetDefaultBranding();
            RegisterProperties(LoginServerOrInstance, LoginServerForBiometricLogin, LoginPort, LoginPortVisibility, LoginUser,
                LoginPassword,BiometricLoginActivated,
                AccountListVisibility, AddAccountViewVisibility, LoginViewVisibility, AboutViewVisibility,
                IsResetRequest, NavigationAccountOverview_ButtonVisibility, NavigationAboutView_ButtonVisibility,
                IssueText, AllLocalUserXmlInfos,
                LogoPathOrBase64String, LogoHeight, LogoWidth, HeaderBGHexColor,
                RootBGHexColor,
                GeneralUiControlTextForegroundHexColor, PasswordTextForegroundHexColor, PasswordBGHexColor,
                LoginBtnPressedBGHexColor, LoginBtnPressedForegroundHexColor, LoginBtnHoverForegroundHexColor,
                LoginBtnHoverBGHexColor, ActivateLoginBtn, CurrentSelectionIsNotAnDemoAccount);

            HideQrCodeButton = customConfigModel.LoginPageConfig.HideQrCodeButton;
            HideAddAccount = customConfigModel.LoginPageConfig.HideAddAccount;
            HideDeleteAccount = customConfigModel.LoginPageConfig.HideDeleteAccount;
            HideAddAccountHelpButton = customConfigModel.LoginPageConfig.HideAddAccountHelpButton;
            OnUrlRequestSetUsernameForFullname = customConfigModel.LoginPageConfig.OnUrlRequestSetUsernameForFullname;
            BuildAccountData();
        }

        /// <summary>
        /// Runs after server, port, user or password changes. It returns early and leaves the
        /// button state as it is when user, password or server is empty; otherwise it enables the
        /// button, because all three lengths are then non-zero.
        /// </summary>
        private void CheckForActivateLoginButton(object sender,
            AfterModelDependencyPropertyChangedEventArgs<string> e)
        {
            if (string.IsNullOrEmpty(LoginUser.Get()) || string.IsNullOrEmpty(LoginPassword.Get()))
                return;

            var serverOrInstance = LoginServerOrInstance.Get();

            if (string.IsNullOrEmpty(serverOrInstance))
                return;

            if (!serverOrInstance.Contains("."))
                ActivateLoginBtn.Set(serverOrInstance.Length != 0 && LoginUser.Get().Length != 0 &&
                                     LoginPassword.Get().Length != 0);
            else if (!string.IsNullOrEmpty(LoginServerOrInstance.Get()))
                ActivateLoginBtn.Set(LoginServerOrInstance.Get().Length != 0 && LoginUser.Get().Length != 0 &&
                                     LoginPassword.Get().Length != 0);
            else
                ActivateLoginBtn.Set(false);
        }

        /// <summary>
        /// Use this method to prepare the LocalUserXmlInfoExtended data for the UI output
        /// </summary>
        public List<LocalUserXmlInfoExtended> PrepareLocalUserXmlInfoExtendedForUiOutput
        {
            get
            {
                var allLocalUserXmlInfo = AllLocalUserXmlInfos.Get();
                foreach (var localUserXmlInfoExtended in allLocalUserXmlInfo)
                {
                    localUserXmlInfoExtended.TextColor = DefaultLabelIconTextForegroundHexColor;
                }

                return allLocalUserXmlInfo;
            }
        }

        /// <summary>
        /// Hooks field validation and watches the parent for a pending URI. The final
        /// CheckPendingUri handles a URI that was set before this page subscribed.
        /// </summary>
        protected override void Subscribe()
        {
            base.Subscribe();

            LoginServerOrInstance.AfterPropertyChanged += CheckForActivateLoginButton;
            LoginServerOrInstance.AfterPropertyChanged += CheckIsInstanceOrServerName;

            LoginPort.AfterPropertyChanged += CheckForActivateLoginButton;
            LoginUser.AfterPropertyChanged += CheckForActivateLoginButton;
            LoginPassword.AfterPropertyChanged += CheckForActivateLoginButton;
            Parent.PropertyChanged += AppModel_PropertyChanged;

            CheckPendingUri();
        }

        /// <summary>
        /// Detaches the page handlers and the normal login, certificate and login-result handlers
        /// from the communication controller, then clears its login listeners.
        /// </summary>
        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            Parent.PropertyChanged -= AppModel_PropertyChanged;
            
            LoginServerOrInstance.AfterPropertyChanged -= CheckForActivateLoginButton;
            LoginServerOrInstance.AfterPropertyChanged -= CheckIsInstanceOrServerName;
            LoginPort.AfterPropertyChanged -= CheckForActivateLoginButton;
            LoginUser.AfterPropertyChanged -= CheckForActivateLoginButton;
            LoginPassword.AfterPropertyChanged -= CheckForActivateLoginButton;
            TCPIPSocketCommunication.CommunicationController.Instance.TcpProcessMessageEvent -=
                Instance_TcpProcessMessageEventRemoteOrLocalLoginProcess;
            TCPIPSocketCommunication.CommunicationController.Instance.TcpValidateServerCertificateEvent -=
                Instance_TcpValidateServerCertificateEvent;
            TCPIPSocketCommunication.CommunicationController.Instance.TcpLoginResultEvent -=
                Instance_TcpLoginResultEvent;
            CommunicationController.Instance.ClearLoginListeners();
        }

        /// <summary>
        /// The port field appears only for host names. For example "SRV1" hides it, while
        /// "srv.example" or "srv:7020" shows it.
        /// </summary>
        private void CheckIsInstanceOrServerName(object sender,
            AfterModelDependencyPropertyChangedEventArgs<string> e)
        {
            if (string.IsNullOrEmpty(LoginServerOrInstance.Get()))
            {
                LoginPortVisibility.Set(false);
                return;
            }
          
            LoginPortVisibility.Set(LoginServerOrInstance.Get().Contains(".") || LoginServerOrInstance.Get().Contains(":"));
        }

        /// <summary>
        /// Reacts only to the parent's PendingUri property, which CheckPendingUri consumes.
        /// </summary>
        private void AppModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Parent.PendingUri.DefaultName)
                CheckPendingUri();
        }

        private void CheckPendingUri()
        {
            var uri = Parent.PendingUri.Get();

            if (uri == null) return;

            Parent.PendingUri.Set(null);

            TaskUtil.Run(async () =>
            {
                // The work waits 800 ms on a background task, then requires this page to be the
                // active one; otherwise it only shows the logout-required error.
                await Task.Delay(800);

                if (Parent.PageModels.ActivePageId != PageId)
                {
                    Parent.Dialogs.ShowSimpleError(
                        StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                            .LOGOUT_REQUIRED));
                    return;
                }

                try
                {
                    var host = uri.Host;

                    if (string.IsNullOrEmpty(host))
                        throw new Exception("host cannot be null");

                    var port = uri.Port;

                    if (port == 0)
                        throw new Exception("Port cannot be null");

                    // UserInfo is split at ":" into user and optional password. Without a ":" the
                    // password becomes "".
                    var userinfo = uri.UserInfo.Split(':');
                    var userName = userinfo[0];

                    if (string.IsNullOrEmpty(userName))
                        throw new Exception("userName cannot be null");

                    // "%5C" is a URL-encoded backslash. A "DOMAIN%5Cuser1" name becomes
                    // "user1@DOMAIN"; any other part count keeps the name unchanged.
                    if (userName.Contains("%5C"))
                    {
                        var domainNamePair = userName.Split(new[] {"%5C"}, StringSplitOptions.RemoveEmptyEntries);

                        if (domainNamePair.Length == 2)
                        {
                            userName = $"{domainNamePair[1]}@{domainNamePair[0]}";
                        }
                    }

                    var passWord = userinfo.Length > 1 ? userinfo[1] : "";

                    // For user "user1", host "srv.example" and port 7020, the Instance is
                    // "user1:srv.example:7020". A dotted host is matched against the end of a
                    // stored Instance, ignoring case; a bare host is matched against InstanceName.
                    var instance = $"{userName}:{host}:{port}";
                    var userXmlInfo = host.Contains(".")
                        ? AllLocalUserXmlInfos.Get().FirstOrDefault(x =>
                            x.Instance.ToLower().EndsWith(instance.ToLower()))
                        : AllLocalUserXmlInfos.Get().FirstOrDefault(x => x.InstanceName?.ToLower() == host.ToLower());
                    // A new entry's full name is the whole Instance for a dotted host and
                    // "user:host" otherwise, unless the config asks for the user name alone.
                    var fullname = host.Contains(".") ? instance : $"{userName}:{host}";
                    userXmlInfo ??= new LocalUserXmlInfoExtended
                    {
                        Instance = instance,
                        FullName = OnUrlRequestSetUsernameForFullname ? userName : fullname,
                    };

                    SetAccountForLogin(userXmlInfo);
                    OrganizeVisibleFrameworkElement(VisibleLoginSubViewSelection.Login);

                    // With no password in the URI, the login view is left filled in for the user
                    // to finish.
                    if (!string.IsNullOrEmpty(passWord))
                    {
                        LoginPassword.Set(passWord);
                        LoginButtonClicked();
                    }
                }
                catch (Exception ex)
                {
                    Parent.Dialogs.ShowSimpleError(ex.Message);
                }
            });
        }

        /// <summary>
        /// Rebuilds the list from the stored instances (null entries dropped, ordered by FullName),
        /// then adds the demo accounts and the add-account row.
        /// </summary>
        private void BuildAccountData()
        {
            AllLocalUserXmlInfos.Set(TransformCoreLocalUserXmlInfo(new UIUserManagement().GetAllInstances().Where(x =>
                x != null).ToList()));
            CreateDemoAccounts();
            AddDemoAccountEndEmptyRowForCreateOwnOne();
        }

        /// <summary>
        /// orginisiert die Erstanzeige des LoginFensters
        /// </summary>        
        public void OrganizeDirectLoginWindow()
        {
            BuildAccountData();
            var currentSelectedAccount = AllLocalUserXmlInfos?.Get().FirstOrDefault(x => x.LastActiveInstance);
            StartDirectLoginWindow = currentSelectedAccount != null;

            if (currentSelectedAccount != null)
                SetAccountForLogin(currentSelectedAccount);
        }

        /// <summary>
        /// Stored instances in "user:host:port" form that are removed from the account list
        /// whenever any of them is present.
        /// </summary>
        private static readonly string[] OldDemoLogins = new[]
        {
            "sales_en:legacy-a.example:7022",
            "sales_de:legacy-a.example:7022",
            "service_en:legacy-a.example:7022",
            "service_de:legacy-a.example:7022",
            "sales_en:legacy-b.example:7022",
            "sales_de:legacy-b.example:7022",
            "service_en:legacy-b.example:7022",
            "service_de:legacy-b.example:7022",
            "sales_en:legacy-b.example:7020",
            "sales_de:legacy-b.example:7020",
            "service_en:legacy-b.example:7020",
            "service_de:legacy-b.example:7020",
        };

        /// <summary>
        /// Wraps each core entry in the extended type and sorts the result by FullName.
        /// </summary>
        private static List<LocalUserXmlInfoExtended> TransformCoreLocalUserXmlInfo(IEnumerable<LocalUserXmlInfo> coreResults)
        {
            return
                (from x in (from x in coreResults select LocalUserXmlInfoExtended.Transform(x))
                    orderby x.FullName
                    select x).ToList();
        }

        /// <summary>
        /// Merges demo accounts and remembered passwords into AllLocalUserXmlInfos and appends the
        /// add-account row, then raises a change notification. With no stored accounts, the list
        /// becomes just the demo accounts sorted by FullName.
        /// </summary>
        private void AddDemoAccountEndEmptyRowForCreateOwnOne()
        {
            var localUserXmlInfosFromDb = AllLocalUserXmlInfos.Get();

            if (!localUserXmlInfosFromDb.Any())
            {
                localUserXmlInfosFromDb =
                    (from x in DemoAccountUserXmlInfos.Where(x => x != null) orderby x.FullName select x).ToList();
            }
            else
            {
                // Entries listed in OldDemoLogins are removed one by one. When an entry is not
                // present, FirstOrDefault returns null and Remove(null) returns false without
                // changing the list.
                var containsOldDemoEntry = localUserXmlInfosFromDb.Any(x => OldDemoLogins.ToList().Any(old => old == x.Instance));

                if (containsOldDemoEntry)
                {
                    foreach (var oldDemoAccountInstanceName in OldDemoLogins)
                    {
                        _ = localUserXmlInfosFromDb.Remove(localUserXmlInfosFromDb.FirstOrDefault(x =>
                            x.Instance == oldDemoAccountInstanceName));
                    }
                }

                // Missing demo accounts are added, unsorted at the end, only if the user already
                // has at least one demo account or old entries were removed. A list holding only
                // the user's own accounts gets no demo accounts.
                if (localUserXmlInfosFromDb.Any(x =>
                        DemoAccountUserXmlInfos.ToList().Any(xx => xx.Instance == x.Instance)) || containsOldDemoEntry)
                {
                    foreach (var missingDemoAccountUserXmlInfo in DemoAccountUserXmlInfos.Where(demoAccountInfo =>
                        localUserXmlInfosFromDb.All(x => x.Instance != demoAccountInfo.Instance)))
                    {
                        localUserXmlInfosFromDb.Add(missingDemoAccountUserXmlInfo);
                    }
                }

                // Stored entries that match a demo Instance are flagged as demo and get the demo
                // password, so they log in without typing one.
                foreach (var db in localUserXmlInfosFromDb.Where(accountInfo =>
                             DemoAccountUserXmlInfos.Any(x => x.Instance == accountInfo.Instance)))
                {
                    db.IsDemoAccount = true;
                    db.Password = "demo";
                }
            }

            if (_allowStoreAccountPassword)
            {
                foreach (var local in localUserXmlInfosFromDb.Where(x => !x.IsDemoAccount))
                {
                    var lowerStored = local.Instance.ToLower();
                    if (_dbLoginPasswordStorage.ContainsKey(lowerStored))
                        local.Password = _dbLoginPasswordStorage[lowerStored];
                }
            }

            // The row's Instance "::7020" splits into empty user, empty server and port 7020, so
            // selecting it clears the fields and leaves the login button disabled.
            if (!HideAddAccount)
            {
                localUserXmlInfosFromDb.Add(new LocalUserXmlInfoExtended
                {
                    FullName = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                        .NEW_ACCOUNT),
                    Instance = "::7020",
                    IsAddAccount = true
                });
            }

            AllLocalUserXmlInfos.Set(localUserXmlInfosFromDb);
            NotifyPropertyChanged(nameof(AllLocalUserXmlInfos));
        }

        /// <summary>
        /// Expects an object[] of { action, account }; any other parameter is ignored. "remove"
        /// works only when deletion is not hidden, and "renew" asks for confirmation before
        /// preparing a reset login.
        /// </summary>
        public void EditAccount(object transferParameter)
        {
            if (!(transferParameter is object[] objArr))
                return;

            var action = objArr[0].ToString();
            var selectedAccount = (LocalUserXmlInfoExtended)objArr[1];

            switch (action)
            {
                case "remove" when !HideDeleteAccount:
                {
                    var title = "";

                    if (string.IsNullOrEmpty(selectedAccount.InstanceName))
                    {
                        var instanceName =
                            string.IsNullOrEmpty(selectedAccount.Instance) ? "" : selectedAccount.Instance;

                        var hostTuple = instanceName.Split(':');

                        if (hostTuple.Length != 0)
                        {
                            var userName = hostTuple.FirstOrDefault();

                            if (!string.IsNullOrEmpty(userName))
                                instanceName = userName + "@" + instanceName.Replace(userName + ":", "");
                        }

                        title = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                                    .REMOVE_ACCOUNT_MESSAGE, selectedAccount.FullName) + Environment.NewLine +
                                instanceName;
                    }
                    else
                    {
                        title = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                                    .REMOVE_ACCOUNT_MESSAGE, selectedAccount.FullName) + Environment.NewLine +
                                selectedAccount.InstanceName;
                    }

                    // Only on confirmation does the code turn off biometric login for the account,
                    // delete its database and rebuild the list, including the demo accounts and
                    // the add-account row.
                    AppModel.Singleton.Dialogs.AddDialog(DialogManager.Dialog.CreateConfirm(title,
                        (a) =>
                        {
                            if (selectedAccount.BiometricLoginActivated) 
                                AppModel.Singleton.AuthenticationWithBiometrics.DeactivateBiometricLogin(selectedAccount.UserName, selectedAccount.Instance, false);
                            
                            new UIUserManagement().DeleteSelectedDb(selectedAccount.DbName);
                            var allLocal = new UIUserManagement().GetAllInstances();
                            AllLocalUserXmlInfos.Set(TransformCoreLocalUserXmlInfo(allLocal).Where(x => x != null).ToList());
                            AddDemoAccountEndEmptyRowForCreateOwnOne();
                        }
                        , null
                    ));
                    break;
                }
                case "renew":
                    AppModel.Singleton.Dialogs.AddDialog(DialogManager.Dialog.CreateConfirm(
                        StaticTranslationContract.GetStaticTranslation(
                            StaticTranslationContract.OverridableConstants.RESETQUEST,
                            OnUrlRequestSetUsernameForFullname
                                ? selectedAccount.UserName
                                : selectedAccount.FullName),
                        (a) =>
                        {
                            SetAccountForLogin(selectedAccount);
                            OrganizeVisibleFrameworkElement(VisibleLoginSubViewSelection.Login);
                            IsResetRequest.Set(true);
                            NotifyPropertyChanged(nameof(IsResetRequest));
                        }, null));
                    break;
            }
        }

        /// <summary>
        /// Collects up to six built-in demo accounts from translation keys with suffix 1 to 6, then
        /// the configured demo entries. Demo Instances are lower-cased so they match stored entries
        /// in the list merge.
        /// </summary>
        private void CreateDemoAccounts()
        {
            DemoAccountUserXmlInfos = new List<LocalUserXmlInfoExtended>();

            if (!_customConfigModel.DemoAccountConfig.DoNotUseBrarariaDemoAccounts)
            {
                for (var index = 1; index < 7; index++)
                {
                    var fullName =
                        StaticTranslationContract.GetDynamicTranslation<StaticTranslationContract.ProtectedConstants>(
                            $"{StaticTranslationContract.ProtectedConstants.ACCOUNT_STORE_DEMO}{index}");

                    // A lookup result containing "constant not found" means that numbered demo
                    // slot is not defined, so it is skipped.
                    if (fullName.Contains("constant not found"))
                        continue;
                    
                    DemoAccountUserXmlInfos.Add(
                        new LocalUserXmlInfoExtended
                        {
                            FullName = fullName,
                            Instance =
                                StaticTranslationContract.GetDynamicTranslation<StaticTranslationContract.ProtectedConstants
                                    >($"{StaticTranslationContract.ProtectedConstants.ACCOUNT_STORE_DEMO}{index}_CREDENTIALS").ToLower(),
                            IsDemoAccount = true,
                            Password = "demo"
                        });
                }
            }

            if (!_customConfigModel.DemoAccountConfig.DemoAccountEntryConfigs.Any()) return;

            foreach (var demoAccountEntryConfig in _customConfigModel.DemoAccountConfig.DemoAccountEntryConfigs)
            {
                // Uses the translation for the current language and falls back to the entry with
                // LangId 1033. An entry without a name, an instance or a password is skipped.
                var demoAccountEntryTranslationConfig = demoAccountEntryConfig.DemoAccountEntryTranslationConfigs
                    .FirstOrDefault(x => x.LangId.Equals(LocalXmlTranslationHelper.LangId()));

                demoAccountEntryTranslationConfig ??= demoAccountEntryConfig.DemoAccountEntryTranslationConfigs
                    .FirstOrDefault(x => x.LangId.Equals(1033));

                var demoAccount = demoAccountEntryTranslationConfig;

                if (demoAccount == null || string.IsNullOrEmpty(demoAccount.FullName) ||
                    string.IsNullOrEmpty(demoAccountEntryConfig.Instance) ||
                    string.IsNullOrEmpty(demoAccountEntryConfig.Password)) continue;
                
                DemoAccountUserXmlInfos.Add(
                    new LocalUserXmlInfoExtended()
                    {
                        FullName = demoAccount.FullName,
                        Instance = demoAccountEntryConfig.Instance.ToLower(),
                        IsDemoAccount = true,
                        Password = demoAccountEntryConfig.Password
                    });
            }
        }

        /// <summary>
        /// Set by OrganizeDirectLoginWindow to whether a last active account was found.
        /// </summary>
        public bool StartDirectLoginWindow { get; private set; }
        public bool DeactivateOrganizeDirectLoginWindowOnLoginPageViewLoaded { get; internal set; }

        /// <summary>
        /// setzt die Instanz-/usernamelogindaten und das Passwort in die Logindialogfelder
        /// </summary>
        public void SetAccountForLogin(LocalUserXmlInfoExtended currentSelectedAccount)
        {
            var split = currentSelectedAccount.Instance.Split(':');
            LoginUser.Set(split[0]);
            LoginServerOrInstance.Set(split[1]);
            LoginServerForBiometricLogin.Set(split[1]);
            // A named instance replaces the host in the visible server field. The biometric field
            // keeps the host.
            if (!string.IsNullOrEmpty(currentSelectedAccount.InstanceName))
                LoginServerOrInstance.Set(currentSelectedAccount.InstanceName);

            LoginPort.Set(split[2]);
            IssueText.Set(currentSelectedAccount.FullName);
            LoginPassword.Set(string.IsNullOrEmpty(currentSelectedAccount.Password)
                ? ""
                : currentSelectedAccount.Password);
            CurrentSelectionIsNotAnDemoAccount.Set(!currentSelectedAccount.IsDemoAccount);

            // The button state is computed here directly and notified, because the Set calls above
            // may leave fields unchanged, and an unchanged field would not re-run the change
            // handlers.
            _isLocalDbLogin = currentSelectedAccount.ExistLocal;
            ActivateLoginBtn.Set(LoginServerOrInstance.Get().Length != 0 && LoginUser.Get().Length != 0 &&
                                 LoginPassword.Get().Length != 0);
            DbName = currentSelectedAccount.DbName;
            NotifyPropertyChanged(nameof(ActivateLoginBtn));
            NotifyPropertyChanged(nameof(IssueText));

            // The selected database's branding is applied, or the default when there is none.
            SetBrandingInformationBasedOnSelectedDb(currentSelectedAccount.DbName);
            BiometricLoginActivated.Set(currentSelectedAccount.BiometricLoginActivated);
        }

        /// <summary>
        /// Ignored while a login is running. A bare instance name is upper-cased and stripped of
        /// everything but A-Z, 0-9 and "-", so "my inst_1" becomes "MYINST1"; host names pass
        /// through unchanged.
        /// </summary>
        public void LoginButtonClicked()
        {
            if (Parent.LoginInProgress.Get()) return;
            _deleteDbNameAfterInitComplete = "";

            if (!string.IsNullOrEmpty(LoginServerOrInstance.Get()) && !LoginServerOrInstance.Get().Contains(".") &&
                !LoginServerOrInstance.Get().Contains(":"))
            {
                LoginServerOrInstance.Set(
                    Regex.Replace(LoginServerOrInstance.Get().ToUpper(), @"[^A-Z0-9-]", ""));
            }

            LoginProcess();
        }

        /// <summary>
        /// Asks the user whether to accept a server certificate and passes the answer back through
        /// the event args. Only the name-mismatch and untrusted-root cases get a message; any other
        /// Range shows an empty confirm text.
        /// </summary>
        private void Instance_TcpValidateServerCertificateEvent(object sender, TcpValidateServerCertificateEventArgs e)
        {
            var message = "";

            switch (e.Range)
            {
                case "RemoteCertificateNameMismatch":
                    message = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                        .REMOTE_CERT_NAME_MISMATCH, Session.GetInstance().ServerName, e.Issuer);
                    break;
                case "UntrustedRoot":
                    message = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                        .REMOTE_CERT_UNTRUSTED_ROOT, e.Issuer);
                    break;
            }

            AppModel.Singleton.Dialogs.AddDialog(DialogManager.Dialog.CreateConfirm(message,
                (d) => { e.SetConfirmationValue(true); }, (d) => { e.SetConfirmationValue(false); }));
        }

        /// <summary>
        /// Handles the first completed initialization of a reset login. It detaches itself and then
        /// starts a second login, which replaces the local database.
        /// </summary>
        private void Instance_TcpProcessMessageEventResetRequestLogin(object sender,
            TcpProcessMessageEventArgs e)
        {
            if (e.SubType == "INITCOMP" && !e.isTaskStart && !e.IsError)
            {
                Session.GetInstance().IsInitProcess = false;
                TCPIPSocketCommunication.CommunicationController.Instance.TcpProcessMessageEvent -=
                    Instance_TcpProcessMessageEventResetRequestLogin;

                // Closes the current database, marks it for deletion after the next completed init
                // and logs in again. IsResetRequest is cleared first, so LoginProcess subscribes
                // the normal handler this time.
                void CloseDbAndStartNewInitDb()
                {
                    try
                    {
                        UIDataBase.CloseDB();
                        _deleteDbNameAfterInitComplete = DbName;
                        Parent.LoginProcessIsLocked.Set(false);
                        _isLocalDbLogin = false;
                        IsResetRequest.Set(false);
                        LoginProcess(true);
                    }
                    catch (Exception ex)
                    {
                        AppModel.Singleton.Dialogs.ShowSimpleError(ex.Message);
                    }
                }

                // Unsent tasks in the local database need confirmation before the reset. Declining
                // keeps the current database and opens the main menu as a normal login.
                if (UISystemTableAccess.CalcOpenSendingTasksCount() > 0)
                {
                    Parent.LoginProcessIsLocked.Set(false);
                    AppModel.Singleton.Dialogs.AddDialog(DialogManager.Dialog.CreateConfirm(
                        StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                            .RESET_OPENTASKS),
                        (d) => { CloseDbAndStartNewInitDb(); }, (d) =>
                        {
                            Parent.IsLoggedIn.Set(true);
                            Parent.OpenMainMenu();
                            Parent.LoginInProgress.Set(false);
                        }));
                }
                else
                {
                    CloseDbAndStartNewInitDb();
                }
            }
        }

        /// <summary>
        /// Runs one login attempt: it blocks until the previous session is logged out, re-registers
        /// the event handlers and hands a LoginParameter to the core. Any exception before the
        /// handoff ends the attempt with an error dialog and clears LoginInProgress.
        /// </summary>
        private void LoginProcess(bool isResetRequestProcess = false)
        {
            Parent.LoginInProgress.Set(true);
            SendHideKeyboardSignal();
            LogoutForNewLoginProcess();
            // Listeners from an earlier attempt are cleared before re-subscribing, so each handler
            // fires once for this attempt.
            CommunicationController.Instance.ClearLoginListeners();

            if (IsResetRequest.Get())
            {
                CommunicationController.Instance.TcpProcessMessageEvent +=
                    Instance_TcpProcessMessageEventResetRequestLogin;
            }
            else
                CommunicationController.Instance.TcpProcessMessageEvent +=
                    Instance_TcpProcessMessageEventRemoteOrLocalLoginProcess;

            CommunicationController.Instance.TcpLoginResultEvent += Instance_TcpLoginResultEvent;
            CommunicationController.Instance.TcpValidateServerCertificateEvent +=
                Instance_TcpValidateServerCertificateEvent;

            try
            {
                var serverOrInstance = LoginServerOrInstance.Get().ToLower();
                var port = LoginPort.Get();

                // An empty port defaults to 7020 and is written back to the field. A non-numeric
                // port throws into the catch below.
                if (string.IsNullOrEmpty(port))
                {
                    port = "7020";
                    LoginPort.Set(port);
                }

                var portInt = 0;

                if (!int.TryParse(port, out portInt))
                {
                    throw new Exception("Login Port value is not parseable");
                }

                Parent.SyncModel.BindCore();

                // A login into an existing local database locks the parent's login process. The
                // failure and cancel handlers release the lock.
                if (_isLocalDbLogin)
                    Parent.LoginProcessIsLocked.Set(true);

                LoginMainProcess.RunLoginProcess(new LoginParameter
                {
                    UserName = LoginUser.Get().ToLower(),
                    Password = LoginPassword.Get(),
                    ServerName = serverOrInstance.EndsWith(".")
                        ? serverOrInstance.Remove(serverOrInstance.Length - 1, 1)
                        : serverOrInstance,
                    ServerNameOrgForUserXml = serverOrInstance,
                    DeviceId = PlatformVariables.Info.DeviceId,
                    ServerPort = portInt,
                    DeviceVersionInfos = PlatformVariables.Info,
                    DbName = DbName,
                    IsResetRequestProcess = isResetRequestProcess,
                    InstanceName = LoginServerOrInstance.Get().Contains(".") || LoginServerOrInstance.Get().Contains(":") ? "" : LoginServerOrInstance.Get(),
                    OAuthVal = Session.GetInstance().CurrentOAuthValues
                });
            }
            catch (Exception ex)
            {
                Parent.LoginInProgress.Set(false);
                AppModel.Singleton.Dialogs.ShowSimpleError(ex.Message);
            }
        }

        /// <summary>
        /// A successful result is left to the process-message handler, which finishes on INITCOMP.
        /// A failed database upgrade of a local login only shows the error and writes a crash
        /// report; the in-progress flag and the lock stay as they are.
        /// </summary>
        private void Instance_TcpLoginResultEvent(object sender, TcpLoginEventArgs e)
        {
            if (e.Success) return;

            if (_isLocalDbLogin && !e.Success && e.IsDbUpgrade)
            {
                AppModel.Singleton.Dialogs.ShowSimpleError(e.Message);
                if (e.LoginException != null)
                    ExceptionHandling.CreateCrashReport(e.LoginException, "TcpLoginResultEvent");
                return;
            }

            if (_isLocalDbLogin)
                Parent.LoginProcessIsLocked.Set(false);

            Parent.IsLoggedIn.Set(false);
            Parent.SyncModel.HideSynchronisationRequest();

            Parent.LoginInProgress.Set(false);

            if (string.IsNullOrEmpty(e.Message))
                return;

            // Core messages carry numeric markers that are translated. An empty message just ends
            // the attempt without a dialog.
            AppModel.Singleton.Dialogs.ShowSimpleError(TranslateCoreMessage(e.Message, 0));
        }

        /// <summary>
        /// Normal login handler for every process message. An error with text aborts the attempt
        /// and switches the connection offline; a completed init (not a task start, not an error)
        /// finishes the login; a cancelled sync releases the lock and the flags.
        /// </summary>
        private void Instance_TcpProcessMessageEventRemoteOrLocalLoginProcess(object sender,
            TcpProcessMessageEventArgs e)
        {
            if (e.IsError && !string.IsNullOrEmpty(e.Message))
            {
                if (_isLocalDbLogin)
                    Parent.LoginProcessIsLocked.Set(false);

                Parent.IsLoggedIn.Set(false);
                Parent.SyncModel.HideSynchronisationRequest();

                AppModel.Singleton.Dialogs.ShowSimpleError(e.Message);

                Parent.LoginInProgress.Set(false);

                LannoVex.RemoteManager.TcpConnection.SetConnectionMode(LannoVex.RemoteManager.TcpGeneralConnectionMode.Offline, true);
            }

            if (e.SubType == TaskHelperObjects.TaskSubTypeIncoming.INITCOMP.ToString() && !e.isTaskStart && !e.IsError)
            {
                var menuError = false;
                Exception exc = null;

                // Initialization counts as failed when the menu table is missing, is empty, or the
                // check itself throws. The exception text is appended to the dialog.
                try
                {
                    menuError = !BrarariaMenuUtil.CheckAcfMenuTableExistsAndHasEntries();
                }
                catch (Exception exception)
                {
                    menuError = true;
                    exc = exception;
                }

                if (menuError)
                {
                    Parent.IsLoggedIn.Set(false);
                    Parent.SyncModel.HideSynchronisationRequest();
                    AppModel.Singleton.Dialogs.ShowSimpleError(
                        "Initialization cannot be completed because no data has been received. Typical reasons could be an incorrect setup of the synchronization packages or missing delta scripts in Dynamics. Please contact your system admin." +
                        (exc != null ? ", exception:" + exc.Message : ""));
                    Parent.LoginInProgress.Set(false);
                    LannoVex.RemoteManager.TcpConnection.SetConnectionMode(LannoVex.RemoteManager.TcpGeneralConnectionMode.Offline, true);
                    return;
                }
                else
                {
                    Parent.IsLoggedIn.Set(true);
                    Parent.SyncModel.HideSynchronisationRequest();
                    Parent.OpenMainMenu();
                    Parent.LoginInProgress.Set(false);

                    // Once logged in, the handler detaches itself. A database marked during a
                    // reset is deleted only now, after the new one has initialized, and the
                    // account list is rebuilt.
                    TCPIPSocketCommunication.CommunicationController.Instance.TcpProcessMessageEvent -=
                        Instance_TcpProcessMessageEventRemoteOrLocalLoginProcess;
                    if (!string.IsNullOrEmpty(_deleteDbNameAfterInitComplete))
                    {
                        new UIUserManagement().DeleteSelectedDb(_deleteDbNameAfterInitComplete);
                        AllLocalUserXmlInfos.Set(
                            TransformCoreLocalUserXmlInfo(new UIUserManagement().GetAllInstances()));
                        AddDemoAccountEndEmptyRowForCreateOwnOne();
                    }

                    _deleteDbNameAfterInitComplete = "";
                }
            }

            if (e.CancelSync)
            {
                if (_isLocalDbLogin)
                    Parent.LoginProcessIsLocked.Set(false);

                Parent.LoginInProgress.Set(false);
                _deleteDbNameAfterInitComplete = "";
            }

            DebugUtil.Log("SubType: " + e.SubType);
        }

        /// <summary>
        /// Maps a "####code####" marker in the core message to a translated text. The checks are
        /// independent, so when several markers occur the last matching check wins: a message with
        /// both ####10001#### and ####10004#### yields the wrong-user-or-password text.
        /// </summary>
        private static string TranslateCoreMessage(string message, int addedMessage)
        {
            string resultMessage = null;
            if (message.Contains("####10000####"))
                // 10000
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_WRONG_MESSAGE_TYPE);

            if (message.Contains("####10001####"))
                // 10001
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_NOT_AUTHENTICATED);

            if (message.Contains("####10002####"))
                // 10002
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_CAN_NOT_FIND_USER);

            if (message.Contains("####10003####"))
                // 10003
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_CAN_NOT_FIND_USER);

            if (message.Contains("####10004####"))
                // 10004
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_WRONG_USER_OR_PASSWORD);

            if (message.Contains("####10005####")) // 10005
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_HAS_BEEN_DENIED_BY_NAV);

            if (message.Contains("####100000####")) // 100000
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_DATABASE_NOT_READY);

            if (message.Contains("####100001####") ||
                message.Contains("####100500####") ||
                message.Contains("####100501####")) // 100001, 100500, 100501
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_NO_COMPANIES_AVAILABLE);

            if (message.Contains("####100002####")) // 100002
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_MAX_FAILED_LOGINS);

            if (message.Contains("####100003####")) // 100003
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_WRONG_PASSWORD);

            if (message.Contains("####100004####")) // 100004
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_DEVICE_IS_NOT_ONLINE);

            if (message.Contains("####100010####")) // 100010
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_CREATE_USER_CONF_ERROR);

            if (message.Contains("####100011####")) // 100011
                resultMessage = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                    .REMOTE_SAVE_USER_IN_CONF_ERROR);

            if (message.Contains("####10007####")) // 10007
                resultMessage = "Wrong server";

            if (message.Contains("####20009####")) // 20009
                resultMessage =
                    "OAuth2 could not be initialized because the Azure Tenant ID does not exist in the App Service. Please contact Brararia Support for assistance.";

            // Without a known marker, the result is the generic connect-failed text followed by a
            // newline and the raw message.
            resultMessage ??= StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants
                .CONNECT_FAILED) + Environment.NewLine + message;
            
            // A non-zero addedMessage is appended as digits. The only call here passes 0.
            if (addedMessage != 0)
                resultMessage += addedMessage;

            return resultMessage;
        }

        /// <summary>
        /// Blocks the calling thread until PrepareLogout reports success or an error. The progress
        /// callback does nothing.
        /// </summary>
        private static void LogoutForNewLoginProcess()
        {
            var waitHandle = new System.Threading.ManualResetEvent(false);
            var uiUserManagement = new UIUserManagement();
            uiUserManagement.PrepareLogout(() =>
                {
                    // <-- goodPath
                    waitHandle.Set();
                },
                (a) =>
                {
                    // <-- nextStepPercent
                },
                (ex) => // <-- errorOccured
                {
                    waitHandle.Set();
                    throw ex;
                }
            );
            waitHandle.WaitOne();
        }
        
        /// <summary>
        /// Returns the configured default branding, or the built-in colours when no config exists,
        /// with every empty field filled from the same built-in values. Logo sizes go through
        /// int.Parse, so "" becomes "400"/"58" while a non-numeric value throws. It also refreshes
        /// the Default* colour properties.
        /// </summary>
        public Branding GetDefaultBranding()
        {
            var b = _customConfigModel?.DefaultBrandingConfig ?? new Branding
            {
                Startmenu_logo_height = 58.ToString(),
                Startmenu_logo_width = 400.ToString(),
                Startmenu_logo = "",
                Startmenu_field_bg_color = "#F5F5F5",
                Startmenu_text_color = "#F5F5F5",
                Startmenu_field_color = "#000000",
                Startmenu_top_bg_color = "#FFFFFF",
                Startmenu_bottom_bg_color = "#5F9CD3",
                Startmenu_btn_press_bg_color = "#f57f1f",
                Startmenu_btn_press_text_color = "#ffffff",
                Startmenu_btn_hover_bg_color = "#8fbae0",
                Startmenu_btn_hover_text_color = "#ffffff"
            };
            b.Startmenu_top_bg_color =
                string.IsNullOrEmpty(b.Startmenu_top_bg_color) ? "#FFFFFF" : b.Startmenu_top_bg_color;
            b.Startmenu_bottom_bg_color =
                string.IsNullOrEmpty(b.Startmenu_bottom_bg_color) ? "#5F9CD3" : b.Startmenu_bottom_bg_color;
            b.Startmenu_text_color =
                string.IsNullOrEmpty(b.Startmenu_text_color) ? "#F5F5F5" : b.Startmenu_text_color;
            b.Startmenu_field_color =
                string.IsNullOrEmpty(b.Startmenu_field_color) ? "#000000" : b.Startmenu_field_color;
            b.Startmenu_field_bg_color =
                string.IsNullOrEmpty(b.Startmenu_field_bg_color) ? "#F5F5F5" : b.Startmenu_field_bg_color;
            b.Startmenu_btn_press_bg_color =
                string.IsNullOrEmpty(b.Startmenu_btn_press_bg_color) ? "#f57f1f" : b.Startmenu_btn_press_bg_color;
            b.Startmenu_btn_press_text_color = string.IsNullOrEmpty(b.Startmenu_btn_press_text_color)
                ? "#ffffff"
                : b.Startmenu_btn_press_text_color;
            b.Startmenu_btn_hover_bg_color =
                string.IsNullOrEmpty(b.Startmenu_btn_hover_bg_color) ? "#8fbae0" : b.Startmenu_btn_hover_bg_color;
            b.Startmenu_btn_hover_text_color = string.IsNullOrEmpty(b.Startmenu_btn_hover_text_color)
                ? "#ffffff"
                : b.Startmenu_btn_hover_text_color;
            b.Startmenu_logo_width = (string.IsNullOrEmpty(b.Startmenu_logo_width)
                ? 400
                : int.Parse(b.Startmenu_logo_width)).ToString();
            b.Startmenu_logo_height = (string.IsNullOrEmpty(b.Startmenu_logo_height)
                ? 58
                : int.Parse(b.Startmenu_logo_height)).ToString();


            DefaultBtnHoverForegroundHexColor = b.Startmenu_btn_hover_text_color;
            DefaultBtnHoverBGHexColor = b.Startmenu_btn_hover_bg_color;
            DefaultBtnPressedBGHexColor = b.Startmenu_btn_hover_text_color;
            DefaultLabelIconTextForegroundHexColor = b.Startmenu_text_color;
            DefaultTextBackgroundHexColor = b.Startmenu_field_bg_color;

            return b;
        }

        /// <summary>
        /// Also clears the login background image, which is set only for a database-specific
        /// branding.
        /// </summary>
        private void SetDefaultBranding()
        {
            SetBranding(GetDefaultBranding());
            BodyBackgroundImagePath.Set("");
        }

        /// <summary>
        /// Uses the branding stored with the given database together with its cached login
        /// background image. The final SetDefaultBranding also runs when no branding is found or
        /// the lookup throws; the exception is only logged.
        /// </summary>
        private void SetBrandingInformationBasedOnSelectedDb(string dbName)
        {
            if (string.IsNullOrEmpty(dbName))
                SetDefaultBranding();
            else
                try
                {
                    var branding = UIUserManagement.GetDbBrandingInformation(dbName);
                    if (branding != null)
                    {
                        SetBranding(branding);
                        BodyBackgroundImagePath.Set(EldeNo.AppPropertyManagement.AppPropertyImageCacheHelper
                            .TryToGetPath(
                                dbName, EldeNo.AppPropertyManagement.ImageCacheProperty.FileIssue.Login));
                    
                        return;
                    }
                }
                catch (Exception e)
                {
                    DebugUtil.LogError($"{nameof(EldeNo)}.{nameof(Model)}.{nameof(LoginPage)}->{nameof(SetBrandingInformationBasedOnSelectedDb)}, exception:" + e.Message);
                }

            SetDefaultBranding();
        }

        /// <summary>
        /// Copies a branding into the bound properties and fills each empty field with the same
        /// built-in default as GetDefaultBranding. Non-numeric logo sizes throw from int.Parse.
        /// </summary>
        private void SetBranding(Branding branding)
        {
            HeaderBGHexColor.Set(string.IsNullOrEmpty(branding.Startmenu_top_bg_color) ? "#FFFFFF" : branding.Startmenu_top_bg_color);
            RootBGHexColor.Set(string.IsNullOrEmpty(branding.Startmenu_bottom_bg_color) ? "#5F9CD3" : branding.Startmenu_bottom_bg_color);
            GeneralUiControlTextForegroundHexColor.Set(string.IsNullOrEmpty(branding.Startmenu_text_color) ? "#F5F5F5" : branding.Startmenu_text_color);
            PasswordTextForegroundHexColor.Set(string.IsNullOrEmpty(branding.Startmenu_field_color) ? "#000000" : branding.Startmenu_field_color);
            PasswordBGHexColor.Set(string.IsNullOrEmpty(branding.Startmenu_field_bg_color) ? "#F5F5F5" : branding.Startmenu_field_bg_color);
            LoginBtnPressedBGHexColor.Set(string.IsNullOrEmpty(branding.Startmenu_btn_press_bg_color) ? "#f57f1f" : branding.Startmenu_btn_press_bg_color);
            LoginBtnPressedForegroundHexColor.Set(string.IsNullOrEmpty(branding.Startmenu_btn_press_text_color) ? "#ffffff" : branding.Startmenu_btn_press_text_color);
            LoginBtnHoverBGHexColor.Set(string.IsNullOrEmpty(branding.Startmenu_btn_hover_bg_color) ? "#8fbae0" : branding.Startmenu_btn_hover_bg_color);
            LoginBtnHoverForegroundHexColor.Set(string.IsNullOrEmpty(branding.Startmenu_btn_hover_text_color) ? "#ffffff" : branding.Startmenu_btn_hover_text_color);
            LogoWidth.Set(string.IsNullOrEmpty(branding.Startmenu_logo_width) ? 400 : int.Parse(branding.Startmenu_logo_width));
            LogoHeight.Set(string.IsNullOrEmpty(branding.Startmenu_logo_height) ? 58 : int.Parse(branding.Startmenu_logo_height));
            LogoPathOrBase64String.Set(string.IsNullOrEmpty(branding.Startmenu_logo) ? "" : branding.Startmenu_logo);
        }

        /// <summary>
        /// Does nothing unless storing is allowed. Otherwise it stores the typed password under
        /// "user:server:port" from the fields, or removes that key when storeLastLogin is false.
        /// </summary>
        public void AddCurrentAccountToDbLoginPasswordStorage(bool storeLastLogin)
        {
            if (!_allowStoreAccountPassword)
                return;

            if (storeLastLogin)
            {
                var key = LoginUser.Get() + ":" + LoginServerOrInstance.Get() + ":" + LoginPort.Get();

                if (!_dbLoginPasswordStorage.ContainsKey(key))
                    _dbLoginPasswordStorage.Add(
                        LoginUser.Get() + ":" + LoginServerOrInstance.Get() + ":" + LoginPort.Get(),
                        LoginPassword.Get());
                else
                    _dbLoginPasswordStorage[key] = LoginPassword.Get();
            }
            else
            {
                var key = LoginUser.Get() + ":" + LoginServerOrInstance.Get() + ":" + LoginPort.Get();

                if (_dbLoginPasswordStorage.ContainsKey(key))
                    _dbLoginPasswordStorage.Remove(key);
            }
        }
    }
}
