using System.Globalization;
using System.Linq;
using System.Threading;
using Brararia.AppTranslation;
using Brararia.Stubs.Server;
using EldeNo;
using EldeNo.Model;
using EldeNo.Model.LoginPage;
using EldeNo.Model.MainMenuPage;
using EldeNo.Queueing;
using LannoVex.DirectoryLicenseService;
using LannoVex.UserManagement;
using LannoVex.Version_Management;
using static Brararia.AppTranslation.StaticTranslationContract;

namespace Brararia.Tests
{
    /// <summary>The server stand-in on loopback, once per test class; its log tells which logins reached it.</summary>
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

    /// <summary>The login page driven as the user drives it, against the stand-in (shared by the login and sync tests).</summary>
    internal static class StandInLogin
    {
        static bool _platformSet;

        /// <summary>
        /// The app model as App.OnCreate builds it (once per process) with what the platform sets: the device information,
        /// the logout delegates, the app in the foreground, and the app view model's part of opening a page window (ShowPageWindow).
        /// </summary>
        internal static AppModel App()
        {
            PlatformVariables.Info ??= new DeviceVersionInformation { OS = "Test", OSVersion = "1", Model = "Test", DeviceName = "Test", DeviceManufacturer = "Test", DeviceId = "ptest", BrarariaVersion = "1.0" };
            PlatformVariables.IsUiThread ??= () => false;
            var app = AppModel.Singleton ?? AppModel.Init(_ => { }, CultureInfo.GetCultureInfo("en-US"), new CustomConfigModel());
            if (!_platformSet)
            {
                _platformSet = true;
                app.GpsManager.Off = () => { };
                app.AppIsInForeground = true;
                app.Queue.QueueChanged += (sender, e) =>
                {
                    if (e.Command.Type == QueueCommandType.ShowPageWindow && e.Command.CanCheckFurtherConditions(QueueCommand.APPLICATION_PAGE_ID))
                        ((QueueManager)sender).ExecuteQueueCommandAsync(e.Command, result => { }, null);
                };
            }
            return app;
        }

        /// <summary>Logs out as the main menu does (Logout command, menu closed) and waits for the login page.</summary>
        internal static void Logout()
        {
            var app = App();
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
        internal static LoginPageModel LoginPage()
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
        internal static List<string> Login(LoginPageModel page, bool acceptCertificate = true)
        {
            var app = App();
            var messages = new List<string>();
            page.LoginButtonClicked();
            var end = DateTime.UtcNow.AddSeconds(90);
            // the page ends the login before it shows the message: over once it is ended and quiet for a second
            for (var quiet = DateTime.UtcNow; DateTime.UtcNow < quiet.AddSeconds(1);)
            {
                Assert.True(DateTime.UtcNow < end, "login did not end; messages: " + string.Join(" | ", messages));
                var dialog = app.Dialogs.CurrentDialog.Get();
                if (app.LoginInProgress.Get() || dialog != null)
                    quiet = DateTime.UtcNow;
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
        internal static LoginPageModel AddAccount(int port, string server, string user, string password)
        {
            var page = LoginPage();
            page.SetAccountForLogin(page.AllLocalUserXmlInfos.Get().Single(x => x.IsAddAccount));
            page.OrganizeVisibleFrameworkElement(LoginPageModel.VisibleLoginSubViewSelection.AddAccount);
            page.LoginServerOrInstance.Set(server);
            page.LoginPort.Set(port.ToString());
            page.LoginUser.Set(user);
            page.LoginPassword.Set(password);
            return page;
        }

        internal static void WaitForMainMenu()
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!(App().PageModels.GetActivePageModel() is MainMenuPageModel))
            {
                Assert.True(DateTime.UtcNow < end, "main menu not opened");
                Thread.Sleep(50);
            }
        }

        /// <summary>First login of DEMO: ends in the main menu with the app definition and data received.</summary>
        internal static LoginPageModel FirstLogin(int port)
        {
            var page = AddAccount(port, "127.0.0.1", "DEMO", "demo");
            var messages = Login(page);
            Assert.Equal(new[] { StaticTranslationContract.GetStaticTranslation(OverridableConstants.REMOTE_CERT_NAME_MISMATCH, "127.0.0.1", "CN=Brararia stand-in server") }, messages);
            WaitForMainMenu();
            return page;
        }
    }
}
