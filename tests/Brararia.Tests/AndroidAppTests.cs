using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp;
using Brararia.AndroidApp.ViewLayer.CardPage;
using Brararia.AndroidApp.ViewLayer.ListPage;
using Brararia.AndroidApp.ViewLayer.LoginPage;
using Brararia.AndroidApp.ViewLayer.MainMenu;
using Brararia.AppTranslation;
using EldeNo.Model;
using EldeNo.Model.Card;
using EldeNo.Model.Card.CardItems;
using EldeNo.Queueing;
using LannoVex.UserManagement;
using static Brararia.AppTranslation.StaticTranslationContract;

namespace Brararia.Tests
{
    /// <summary>
    /// The app on the Android stand-in, started once as the launcher starts it (App.OnCreate, then SplashActivity) in a
    /// fresh data folder; the test thread is its UI thread. App.OnCreate builds the process's one AppModel: the app model
    /// of the other tests is set aside meanwhile and put back after; the app's one is unsubscribed from the core's events then.
    /// </summary>
    public sealed class AndroidAppFixture : IDisposable
    {
        static readonly PropertyInfo s_appModel = typeof(AppModel).GetProperty(nameof(AppModel.Singleton));
        readonly AppModel _others = AppModel.Singleton;
        readonly string _tmp = Environment.GetEnvironmentVariable("TMPDIR");
        public readonly List<Exception> Crashes = new List<Exception>();
        /// <summary>The activities and the views shown when the first screen had come up.</summary>
        public readonly List<Activity> StartActivities;
        public readonly List<View> StartScreen;

        public AndroidAppFixture()
        {
            s_appModel.SetValue(null, null);
            var home = TestAccount.NewSession();
            new UserManager(); // the users file follows the new home
            // the device's own temp folder (crash reports)
            Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(home, "cache")).FullName);
            AndroidSystem.DataDir = Path.Combine(home, "android-data");
            AndroidSystem.AssetsDir = Path.Combine(AppContext.BaseDirectory, "Assets");
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (s, e) => Crashes.Add(e.Exception);
            EldeNo.PushwooshNotification.PushwooshRegisterDevice.RegisterUrl = ""; // the start's push registration goes nowhere
            AndroidSystem.Start(typeof(App).Assembly);
            Until(() => AndroidSystem.Foreground is LoginPageActivity);
            StartActivities = AndroidSystem.Activities.ToList();
            StartScreen = Shown(AndroidSystem.Foreground.ContentView).ToList();
        }

        public void Dispose()
        {
            try
            {
                // back to the main menu and logged out there, so the core (session, connection) is left as the other tests expect it
                while (AppModel.Singleton.IsLoggedIn.Get() && AndroidSystem.Foreground is not MainMenuPageActivity)
                {
                    AndroidSystem.Back();
                    Until(() => AppModel.Singleton.Queue.IsEmpty);
                }
                if (AppModel.Singleton.IsLoggedIn.Get())
                {
                    AppModel.Singleton.Queue.AddQueueCommands(QueueCommand.BuildLogoutCommand());
                    Until(() => AppModel.Singleton.Queue.IsEmpty);
                }
            }
            finally
            {
                // its own handlers of the core's events (script requests, page opens) are off
                typeof(AppModel).GetMethod("Unsubscribe", BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes).Invoke(AppModel.Singleton, null);
                s_appModel.SetValue(null, _others);
                Environment.SetEnvironmentVariable("TMPDIR", _tmp);
            }
        }

        /// <summary>Runs the UI queue until the condition holds (at most 60 s) and then for a further 200 ms.</summary>
        public static void Until(Func<bool> condition)
        {
            for (var end = DateTime.UtcNow.AddSeconds(60); !condition();)
            {
                Assert.True(DateTime.UtcNow < end, "timed out; foreground: " + AndroidSystem.Foreground + ", dialogs: " + string.Join(" | ", AndroidSystem.Dialogs.Select(x => x.Message)));
                AndroidSystem.Pump(50);
            }
            for (var end = DateTime.UtcNow.AddMilliseconds(200); DateTime.UtcNow < end;)
                AndroidSystem.Pump(50);
        }

        /// <summary>The view and its descendants that are shown.</summary>
        public static IEnumerable<View> Shown(View view) =>
            view.Visibility != ViewStates.Visible ? Enumerable.Empty<View>()
            : new[] { view }.Concat(view is ViewGroup group ? group.Children.SelectMany(Shown) : Enumerable.Empty<View>());
    }

    public class AndroidAppTests : IClassFixture<AndroidAppFixture>, IClassFixture<StandInServerFixture>
    {
        readonly AndroidAppFixture _app;
        readonly StandInServerFixture _server;

        public AndroidAppTests(AndroidAppFixture app, StandInServerFixture server)
        {
            _app = app;
            _server = server;
        }

        [Fact]
        public void AppStartsWithTheLoginPageInItsAddAccountStage()
        {
            Assert.IsType<LoginPageActivity>(Assert.Single(_app.StartActivities));
            Assert.Equal(new[] { OverridableConstants.SERVER.GetStaticTranslation(), OverridableConstants.USER.GetStaticTranslation(), OverridableConstants.PASSWORD.GetStaticTranslation() },
                _app.StartScreen.OfType<EditText>().Select(x => x.Hint));
            Assert.Contains(_app.StartScreen.OfType<Button>(), x => x.Text == OverridableConstants.LOGIN.GetStaticTranslation());
            Assert.Empty(_app.Crashes);
        }

        /// <summary>
        /// Types into a text field of a card page as the user does (the customer card, opened from the main menu's tile and the
        /// list's row after the first login): the typed value reaches the field's model and, when the field is left, is
        /// validated through the queue into the record.
        /// </summary>
        [Fact]
        public void CardTextFieldWritesTheTypedValueToItsModelAndValidatesItThroughTheQueue()
        {
            // the first login in the add-account stage; the certificate of the stand-in is accepted
            var fields = Screen().OfType<EditText>().ToList();
            fields.Single(x => x.Hint == OverridableConstants.SERVER.GetStaticTranslation()).Type("127.0.0.1");
            AndroidAppFixture.Until(() => true); // the port field comes up for a server address
            Screen().OfType<EditText>().Single(x => x.Hint == "7020").Type(_server.Server.TcpPort.ToString());
            fields.Single(x => x.Hint == OverridableConstants.USER.GetStaticTranslation()).Type("DEMO");
            fields.Single(x => x.Hint == OverridableConstants.PASSWORD.GetStaticTranslation()).Type("demo");
            AndroidSystem.Tap(Screen().OfType<Button>().Single(x => x.Text == OverridableConstants.LOGIN.GetStaticTranslation()));
            var question = OverridableConstants.REMOTE_CERT_NAME_MISMATCH.GetStaticTranslation("127.0.0.1", "CN=Brararia stand-in server");
            AndroidSystem.Tap(Until(() => AndroidSystem.Dialogs.SingleOrDefault(x => x.Message == question)).GetButton((int)Android.Content.DialogButtonType.Positive));
            // the customer card: the main menu's tile, then the list's row
            AndroidSystem.Tap((View)Until(() => Screen<MainMenuPageActivity>().OfType<TextView>().SingleOrDefault(x => x.Text == "Customers")).Parent);
            View row = Until(() => Screen<ListPageActivity>().OfType<TextView>().FirstOrDefault(x => x.Text.EndsWith("Adatum Corporation")));
            while (row.Parent is not AndroidX.RecyclerView.Widget.RecyclerView)
                row = (View)row.Parent;
            AndroidSystem.Tap(row);
            var name = Until(() => Screen<CardPageActivity>().OfType<EditText>().SingleOrDefault(x => x.Text == "Adatum Corporation"));
            var card = (CardPageModel)AppModel.Singleton.PageModels.GetActivePageModel();
            var model = card.GetAllItemModels().OfType<CardTextModel>().Single(x => x.DalItem.FieldName == "Name");

            AndroidSystem.Tap(name);
            name.SelectAll();
            name.Type("Adatum Ltd");
            Assert.Equal(("Adatum Ltd", true), (model.GetTextValue(), model.IsDirty.Get()));
            // the user goes on to the city on the second tab
            AndroidSystem.Tap(Screen().OfType<TextView>().Single(x => x.Text == "Details"));
            AndroidSystem.Tap(Until(() => Screen().OfType<EditText>().SingleOrDefault(x => x.Text == "Seattle")));
            Until(() => !model.IsDirty.Get() && !model.IsValidateInProgress.Get() ? "" : null);
            Assert.Equal("Adatum Ltd", model.Value);
            Assert.Empty(_app.Crashes);
        }

        static List<View> Screen() => AndroidAppFixture.Shown(AndroidSystem.Foreground.ContentView).ToList();

        /// <summary>The shown views of the foreground activity, empty while another activity is in front.</summary>
        static List<View> Screen<T>() where T : Activity => AndroidSystem.Foreground is T ? Screen() : new List<View>();

        static T Until<T>(Func<T> find) where T : class
        {
            T found = null;
            AndroidAppFixture.Until(() => (found = find()) != null);
            return found;
        }
    }
}
