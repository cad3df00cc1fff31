using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Brararia.AppTranslation;
using Brararia.Stubs.Server;
using EldeNo;
using EldeNo.Model;
using EldeNo.Model.LoginPage;
using EldeNo.Model.MainMenuPage;
using EldeNo.Queueing;
using LannoVex;
using LannoVex.BL;
using LannoVex.DirectoryLicenseService;
using LannoVex.UI;
using LannoVex.UserManagement;
using LannoVex.Version_Management;
using static Brararia.AppTranslation.StaticTranslationContract;

namespace Brararia.Tests
{
    /// <summary>The server stand-in on loopback, once for the login tests; its log tells which logins reached it.</summary>
    public sealed class StandInServerFixture : IDisposable
    {
        public readonly List<string> Log = new List<string>();
        public readonly StandInServer Server;

        public StandInServerFixture()
        {
            Server = new StandInServer(new StandInSettings { TcpPort = 0, HttpPort = 0, Log = line => { lock (Log) Log.Add(line); } }).Start();
            // the directory licence service is the stand-in's refusing route
            ServiceHttpClient.ServiceUrl = "http://127.0.0.1:" + Server.HttpPort;
        }

        public int Logins(string answer)
        {
            lock (Log) return Log.Count(x => x.StartsWith("login ") && x.EndsWith(answer));
        }

        public void Dispose() => Server.Stop();
    }

    /// <summary>
    /// The login jobs as the login page runs them (LoginPageModel.LoginButtonClicked -> LoginMainProcess.RunLoginProcess):
    /// adding an account against the stand-in, the direct (local) login, the account list and its actions, and the error paths.
    /// The dialogs the page raises are answered as the app's UI answers them.
    /// </summary>
    public class LoginTests : IClassFixture<StandInServerFixture>
    {
        readonly StandInServerFixture _server;

        public LoginTests(StandInServerFixture server)
        {
            _server = server;
        }

        static bool _platformSet;

        /// <summary>
        /// The app model as App.OnCreate builds it (once per process) with what the platform sets: the device information,
        /// the logout delegates, and the app view model's part of opening a page window (ShowPageWindow).
        /// </summary>
        static AppModel App()
        {
            PlatformVariables.Info ??= new DeviceVersionInformation { OS = "Test", OSVersion = "1", Model = "Test", DeviceName = "Test", DeviceManufacturer = "Test", DeviceId = "ptest", BrarariaVersion = "1.0" };
            PlatformVariables.IsUiThread ??= () => false;
            var app = AppModel.Singleton ?? AppModel.Init(_ => { }, CultureInfo.GetCultureInfo("en-US"), new CustomConfigModel());
            if (!_platformSet)
            {
                _platformSet = true;
                app.GpsManager.Off = () => { };
                app.Queue.QueueChanged += (sender, e) =>
                {
                    if (e.Command.Type == QueueCommandType.ShowPageWindow && e.Command.CanCheckFurtherConditions(QueueCommand.APPLICATION_PAGE_ID))
                        ((QueueManager)sender).ExecuteQueueCommandAsync(e.Command, result => { }, null);
                };
            }
            return app;
        }

        /// <summary>Logs out as the main menu does (Logout command, menu closed) and waits for the login page.</summary>
        static void Logout()
        {
            var app = App();
            if (app.PageModels.GetActivePageModel() is LoginPageModel)
                return;
            app.Queue.AddQueueCommands(QueueCommand.BuildLogoutCommand());
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!app.Queue.IsEmpty)
            {
                Assert.True(DateTime.UtcNow < end, "logout did not end");
                Thread.Sleep(50);
            }
            while (!(app.PageModels.GetActivePageModel() is LoginPageModel))
                app.PageModels.PageModelClose(app.PageModels.ActivePageId);
        }

        /// <summary>A fresh app home (users file and databases) with the login page on top.</summary>
        static LoginPageModel LoginPage()
        {
            var app = App();
            foreach (var dialog in Enumerable.Repeat(0, 20).Select(_ => app.Dialogs.CurrentDialog.Get()).TakeWhile(x => x != null))
                (dialog.DismissButton ?? dialog.NoButton).SetAsAnswer(app.Dialogs, dialog);
            Logout();
            TestAccount.NewSession();
            new UserManager(); // the users file follows the new home
            var page = app.PageModels.GetLoginPageModel();
            page.OrganizeDirectLoginWindow();
            return page;
        }

        /// <summary>
        /// Runs the login as the button does and waits until it is over, answering the dialogs as the user does: the
        /// certificate question with acceptCertificate, messages with OK. Returns the messages shown.
        /// </summary>
        static List<string> Login(LoginPageModel page, bool acceptCertificate = true)
        {
            var app = App();
            var messages = new List<string>();
            page.LoginButtonClicked();
            var end = DateTime.UtcNow.AddSeconds(90);
            while (app.LoginInProgress.Get() || app.Dialogs.CurrentDialog.Get() != null)
            {
                Assert.True(DateTime.UtcNow < end, "login did not end; messages: " + string.Join(" | ", messages));
                var dialog = app.Dialogs.CurrentDialog.Get();
                if (dialog == null)
                {
                    Thread.Sleep(50);
                    continue;
                }
                messages.Add(dialog.Message);
                (dialog.Type == DialogManager.DialogType.Confirm ? (acceptCertificate ? dialog.YesButton : dialog.NoButton) : dialog.DismissButton).SetAsAnswer(app.Dialogs, dialog);
            }
            return messages;
        }

        /// <summary>The new-account row filled in as the user types it.</summary>
        LoginPageModel AddAccount(string server, string user, string password)
        {
            var page = LoginPage();
            page.SetAccountForLogin(page.AllLocalUserXmlInfos.Get().Single(x => x.IsAddAccount));
            page.OrganizeVisibleFrameworkElement(LoginPageModel.VisibleLoginSubViewSelection.AddAccount);
            page.LoginServerOrInstance.Set(server);
            page.LoginPort.Set(_server.Server.TcpPort.ToString());
            page.LoginUser.Set(user);
            page.LoginPassword.Set(password);
            return page;
        }

        static void WaitForMainMenu()
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!(App().PageModels.GetActivePageModel() is MainMenuPageModel))
            {
                Assert.True(DateTime.UtcNow < end, "main menu not opened");
                Thread.Sleep(50);
            }
        }

        /// <summary>First login of DEMO: ends in the main menu with the app definition and data received.</summary>
        LoginPageModel FirstLogin()
        {
            var page = AddAccount("127.0.0.1", "DEMO", "demo");
            var messages = Login(page);
            Assert.Equal(new[] { StaticTranslationContract.GetStaticTranslation(OverridableConstants.REMOTE_CERT_NAME_MISMATCH, "127.0.0.1", "CN=Brararia stand-in server") }, messages);
            WaitForMainMenu();
            return page;
        }

        [Fact]
        public void AddAccountLogsInReceivesTheAppAndOpensTheMainMenu()
        {
            FirstLogin();

            Assert.True(App().IsLoggedIn.Get());
            Assert.True(EldeNo.ImportedCode.BrarariaMenuUtil.CheckAcfMenuTableExistsAndHasEntries());
            var account = new UIUserManagement().GetAllInstances().Single();
            Assert.Equal(("Demo User", $"demo:127.0.0.1:{_server.Server.TcpPort}", Session.GetInstance().dbName), (account.FullName, account.Instance, account.DbName));
            Assert.Equal(("CRONUS", 1033, "demo"), (System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Session.GetInstance().companyName)), Session.GetInstance().langID, Session.GetInstance().BrarariaInternalUser));
        }

        [Fact]
        public void DirectLoginOpensTheStoredAccountWithoutTheServer()
        {
            FirstLogin();
            var dbName = Session.GetInstance().dbName;
            var page = App().PageModels.GetLoginPageModel();
            Logout();
            var logins = _server.Logins("accepted");

            page.OrganizeDirectLoginWindow();
            Assert.True(page.StartDirectLoginWindow);
            page.LoginPassword.Set("demo");
            Assert.Empty(Login(page));
            WaitForMainMenu();

            Assert.Equal(logins, _server.Logins("accepted"));
            Assert.Equal((dbName, "Demo User", "CRONUS"), (Session.GetInstance().dbName, Session.fullname, System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Session.GetInstance().companyName))));
            Assert.True(EldeNo.ImportedCode.BrarariaMenuUtil.CheckAcfMenuTableExistsAndHasEntries());
        }

        [Fact]
        public void AccountListLanguageRenewAndRemove()
        {
            FirstLogin();
            var page = App().PageModels.GetLoginPageModel();
            var users = new UIUserManagement();

            // company and language come from the login reply; the chosen language is kept in the account
            Assert.Equal(new[] { "CRONUS" }, users.GetAvailableCompanies().Select(x => x.VirtualName));
            Assert.Equal(new[] { "ENU", "DEU" }, users.GetAvailableLanguages().Select(x => x.Code));
            Assert.True(users.SetNewLanguageAndSaveUserSetup(users.GetAvailableLanguages().Single(x => x.Code == "DEU")));
            Assert.Equal(1031, Session.GetInstance().langID);

            page.OrganizeDirectLoginWindow();
            var account = page.AllLocalUserXmlInfos.Get().Single(x => x.ExistLocal);
            var oldDb = account.DbName;

            // renew: the account is initialised again into a new database, the old one is deleted
            page.EditAccount(new object[] { "renew", account });
            var confirm = App().Dialogs.CurrentDialog.Get();
            confirm.YesButton.SetAsAnswer(App().Dialogs, confirm);
            Assert.True(page.IsResetRequest.Get());
            page.LoginPassword.Set("demo");
            Login(page);
            WaitForMainMenu();
            var renewed = users.GetAllInstances().Single();
            Assert.NotEqual(oldDb, renewed.DbName);
            Assert.False(File.Exists(LannoVex.FileManager.FileManagement.GetPrivateDeviceFolder(oldDb + ".db3")));

            // remove: database and users-file entry are deleted
            Logout();
            page.OrganizeDirectLoginWindow();
            page.EditAccount(new object[] { "remove", page.AllLocalUserXmlInfos.Get().Single(x => x.ExistLocal) });
            confirm = App().Dialogs.CurrentDialog.Get();
            confirm.YesButton.SetAsAnswer(App().Dialogs, confirm);
            Assert.Empty(users.GetAllInstances());
            Assert.DoesNotContain(page.AllLocalUserXmlInfos.Get(), x => x.ExistLocal);
            Assert.False(File.Exists(LannoVex.FileManager.FileManagement.GetPrivateDeviceFolder(renewed.DbName + ".db3")));
        }

        [Fact]
        public void FailedLoginsEndInTheirMessageAndStoreNoAccount()
        {
            // wrong password: the server refuses (####10004####)
            var messages = Login(AddAccount("127.0.0.1", "DEMO", "wrong"));
            Assert.Equal(StaticTranslationContract.GetStaticTranslation(OverridableConstants.REMOTE_WRONG_USER_OR_PASSWORD), messages.Last());
            Assert.Empty(new UIUserManagement().GetAllInstances());

            // the user refuses the server's certificate
            messages = Login(AddAccount("127.0.0.1", "DEMO", "demo"), acceptCertificate: false);
            Assert.StartsWith(StaticTranslationContract.GetStaticTranslation(OverridableConstants.CONNECT_FAILED) + Environment.NewLine + "The remote certificate was rejected", messages.Last());
            Assert.Empty(new UIUserManagement().GetAllInstances());

            // an instance name is looked up in the directory licence service, which refuses it
            messages = Login(AddAccount("my inst_1", "DEMO", "demo"));
            Assert.Equal(StaticTranslationContract.GetStaticTranslation(OverridableConstants.CONNECT_FAILED) + Environment.NewLine
                + "The directory licence service is not available here: \"MYINST1\"!", messages.Last());
            Assert.Empty(new UIUserManagement().GetAllInstances());
        }
    }
}
