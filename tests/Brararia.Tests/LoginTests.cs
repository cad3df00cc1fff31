using System.IO;
using System.Linq;
using Brararia.AppTranslation;
using EldeNo.Model.LoginPage;
using LannoVex.BL;
using LannoVex.UI;
using static Brararia.AppTranslation.StaticTranslationContract;
using static Brararia.Tests.StandInLogin;

namespace Brararia.Tests
{
    /// <summary>
    /// The login jobs as the login page runs them (LoginPageModel.LoginButtonClicked -> LoginMainProcess.RunLoginProcess):
    /// adding an account against the stand-in, the direct (local) login, the account list and its actions, and the error paths.
    /// The dialogs the page raises are answered as the app's UI answers them.
    /// </summary>
    public class LoginTests : IClassFixture<StandInServerFixture>, IDisposable
    {
        readonly StandInServerFixture _server;

        public LoginTests(StandInServerFixture server)
        {
            _server = server;
        }

        public void Dispose() => Logout();

        LoginPageModel AddAccount(string server, string user, string password) => StandInLogin.AddAccount(_server.Server.TcpPort, server, user, password);

        /// <summary>The session's company (kept Base64 as the server sends it).</summary>
        static string Company() => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Session.GetInstance().companyName));

        static string DbFile(string dbName) => Path.Combine(LannoVex.SQLite.DatabasePathBuilding.DatabaseFilePath, dbName + ".db3");

        LoginPageModel FirstLogin() => StandInLogin.FirstLogin(_server.Server.TcpPort);

        [Fact]
        public void AddAccountLogsInReceivesTheAppAndOpensTheMainMenu()
        {
            FirstLogin();

            Assert.True(App().IsLoggedIn.Get());
            Assert.True(EldeNo.ImportedCode.BrarariaMenuUtil.CheckAcfMenuTableExistsAndHasEntries());
            var account = new UIUserManagement().GetAllInstances().Single();
            Assert.Equal(("Demo User", $"demo:127.0.0.1:{_server.Server.TcpPort}", Session.GetInstance().dbName), (account.FullName, account.Instance, account.DbName));
            Assert.Equal(("CRONUS", 1033, "demo"), (Company(), Session.GetInstance().langID, Session.GetInstance().BrarariaInternalUser));
        }

        /// <summary>
        /// The received app definition gives the card's Name a font colour that does not parse and City a green one: the page
        /// still loads (as opening the card does), Name gets the red fallback, City is defined by the configuration.
        /// </summary>
        [Fact]
        public void APageWithAnUnparsableFontColourLoadsWithTheRedFallback()
        {
            var data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "brararia-tests", Guid.NewGuid().ToString("n"))).FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data")))
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            var rows = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(data, "rows.json")));
            foreach (var (name, colour) in new[] { ("Name", "#FFF"), ("City", "#00AA00") })
                rows["ACF Brararia Page Element Field"].Single(x => (string)x["Brararia Page Code"] == "CUSTCARD" && (string)x["Field Name"] == name)["Field Font Color"] = colour;
            File.WriteAllText(Path.Combine(data, "rows.json"), rows.ToString());
            var server = new Stubs.Server.StandInServer(new Stubs.Server.StandInSettings { TcpPort = 0, HttpPort = 0, DataDirectory = data }).Start();
            try
            {
                StandInLogin.FirstLogin(server.TcpPort);
                var items = EldeNo.Dal.DalFactory.LoadDalPage("CUSTCARD", -1).Elements.Values.SelectMany(x => x.Tabs.Values).SelectMany(x => x.DalLines).SelectMany(x => x.DalItems).ToList();
                var nameColour = items.Single(x => x.NavFieldName == "Name").TextColor;
                var cityColour = items.Single(x => x.NavFieldName == "City").TextColor;
                Assert.Equal((EldeNo.ComplexDataTypes.BrarariaColor.ConstRed.ArgbInt, true, false), (nameColour.ArgbInt, nameColour.IsFallback, nameColour.IsDalDefined));
                Assert.Equal((unchecked((int)0xFF00AA00), false, true), (cityColour.ArgbInt, cityColour.IsFallback, cityColour.IsDalDefined));
            }
            finally
            {
                Logout();
                server.Stop();
            }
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
            Assert.Equal((dbName, "Demo User", "CRONUS"), (Session.GetInstance().dbName, Session.fullname, Company()));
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

            Logout();
            page.OrganizeDirectLoginWindow();
            var account = page.AllLocalUserXmlInfos.Get().Single(x => x.ExistLocal);
            var oldDb = account.DbName;
            Assert.True(File.Exists(DbFile(oldDb)));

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
            // the database files are deleted by a background task
            Assert.True(System.Threading.SpinWait.SpinUntil(() => !File.Exists(DbFile(oldDb)), 5000));
            Assert.True(File.Exists(DbFile(renewed.DbName)));

            // remove: database and users-file entry are deleted
            Logout();
            page.OrganizeDirectLoginWindow();
            page.EditAccount(new object[] { "remove", page.AllLocalUserXmlInfos.Get().Single(x => x.ExistLocal) });
            confirm = App().Dialogs.CurrentDialog.Get();
            Assert.True(confirm.YesButton != null, confirm.Message);
            confirm.YesButton.SetAsAnswer(App().Dialogs, confirm);
            Assert.Empty(users.GetAllInstances());
            Assert.DoesNotContain(page.AllLocalUserXmlInfos.Get(), x => x.ExistLocal);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => !File.Exists(DbFile(renewed.DbName)), 5000));
        }

        [Fact]
        public void FailedLoginsEndInTheirMessageAndStoreNoAccount()
        {
            // wrong password: the server refuses (####10004####)
            var messages = Login(AddAccount("127.0.0.1", "DEMO", "wrong"));
            Assert.Equal(StaticTranslationContract.GetStaticTranslation(OverridableConstants.REMOTE_WRONG_USER_OR_PASSWORD), messages.Last());
            Assert.Empty(new UIUserManagement().GetAllInstances());

            // an empty field leaves the login button off
            Assert.False(AddAccount("127.0.0.1", "DEMO", "").ActivateLoginBtn.Get());

            // no server at the address (the sync window that the login opens may show the same error before the login page)
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            var page = AddAccount("127.0.0.1", "DEMO", "demo");
            page.LoginPort.Set(((System.Net.IPEndPoint)closed.LocalEndpoint).Port.ToString());
            closed.Stop();
            messages = Login(page);
            Assert.StartsWith(StaticTranslationContract.GetStaticTranslation(OverridableConstants.CONNECT_FAILED) + Environment.NewLine, messages.Last());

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
