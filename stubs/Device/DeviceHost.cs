// Stand-in for the device: plays the Android system and the user's hand for the app, one typed command a line.
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Bluetooth;
using Android.Locations;
using Android.Provider;
using Android.Views;
using Android.Widget;
using ZXing.Mobile;

namespace Brararia.Stubs.Device
{
    /// <summary>
    /// Starts the app (its [Application] class, then the MainLauncher activity), runs the UI queue on the calling thread
    /// and prints the screen whenever it changed. Commands (X = a view's id name, text or hint, or "X>" the first text field
    /// after X, or a view type name; "quoted" when it has spaces; while a dialog is open, its views and buttons):
    /// screen | tap X | next X | long X [ms] | type X text | select X item | back |
    /// menu [title] (none: the home button) | draw X x,y x,y ... | slide X n (a seek bar to n) | scan [text] (none: cancel) | gps lat lon |
    /// camera file | file path (chosen in a file picker) | pair name | bt name line | js method arg... (the page's JavaScript calls an object the app exposed to
    /// the web view) | token (the push service refreshes the push token) | wait ms | wait text | quit. A line starting with # is a comment.
    /// </summary>
    public static class DeviceHost
    {
        static readonly Dictionary<int, string> IdNames = typeof(Brararia.AndroidApp.App).Assembly.GetTypes()
            .Where(t => t.Name == "Id" && t.DeclaringType?.Name == "Resource")
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).Where(f => f.FieldType == typeof(int))
            .GroupBy(f => (int)f.GetValue(null)).ToDictionary(g => g.Key, g => g.First().Name);

        public static void Run(TextReader commands, TextWriter screen)
        {
            screen = TextWriter.Synchronized(screen);
            AndroidSystem.ToastShown += text => screen.WriteLine("toast: " + text);
            AndroidSystem.ExternalActivityStarted += intent => screen.WriteLine("other app: " + intent.Action + " " + intent.Data
                + string.Concat(new[] { Android.Content.Intent.ExtraSubject, Android.Content.Intent.ExtraText }.Select(intent.GetStringExtra).Where(x => x != null).Select(x => " | " + x)));
            MobileBarcodeScanner.ScanRequested += () => screen.WriteLine("scanner open");
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (_, e) => screen.WriteLine("crash: " + e.Exception);
            // the app's error log, as logcat shows it
            EldeNo.DebugUtil.NewLogEntryQueued += (_, entry) =>
            {
                var text = Encoding.UTF8.GetString(entry);
                if (text.IndexOf("Error", 0, Math.Min(text.Length, 40)) >= 0)
                    screen.WriteLine("log: " + text);
            };
            AndroidSystem.Start(typeof(Brararia.AndroidApp.App).Assembly);
            string shown = null;
            for (string line; ; )
            {
                Settle();
                if (Screen() is var now && now != shown)
                    screen.Write(shown = now);
                if ((line = commands.ReadLine()?.Trim()) == null || line == "quit")
                    return;
                if (line.Length == 0 || line.StartsWith('#'))
                    continue;
                screen.WriteLine("> " + line);
                try { Do(line, screen); }
                catch (Exception e) { screen.WriteLine("! " + e.Message); }
            }
        }

        /// <summary>Runs the UI queue until it is quiet for 100 ms (at most 2 s).</summary>
        static void Settle()
        {
            for (var end = DateTime.UtcNow.AddSeconds(2); DateTime.UtcNow < end && AndroidSystem.Pump(100) > 0;) { }
        }

        static void Do(string line, TextWriter screen)
        {
            var (verb, rest) = Split(line);
            var (target, arg) = Split(rest);
            switch (verb)
            {
                case "screen": screen.Write(Screen()); break;
                case "tap":
                    for (var v = Find(rest); v != null && !AndroidSystem.Tap(v); v = v.Parent as View) { }
                    break;
                case "long":
                    // long X ms: the finger held on X for ms (a gesture X times itself)
                    if (int.TryParse(arg, out var hold))
                    {
                        AndroidSystem.LongPress(Find(target), hold);
                        break;
                    }
                    for (var v = Find(rest); v != null && !AndroidSystem.LongPress(v) && !v.Clickable; v = v.Parent as View) { }
                    break;
                case "type":
                    var field = (EditText)Find(target);
                    AndroidSystem.Tap(field);
                    field.SelectAll();
                    field.Type(Unquote(arg).Replace("\\n", "\n"));
                    break;
                case "select":
                    // the spinner itself, or the item it shows
                    var shownView = Find(target);
                    while (shownView is not Spinner)
                        shownView = (View)shownView.Parent;
                    var spinner = (Spinner)shownView;
                    var index = spinner.Items.ToList().IndexOf(Unquote(arg));
                    spinner.SetSelection(index >= 0 ? index : int.Parse(arg));
                    break;
                case "next": // an icon without text: the view shown right after X
                    var screenViews = Shown(AndroidSystem.Foreground.ContentView).ToList();
                    AndroidSystem.Tap(screenViews[screenViews.IndexOf(Find(rest)) + 1]);
                    break;
                case "back": AndroidSystem.Back(); break;
                case "menu":
                    var item = rest.Length == 0 ? null : AndroidSystem.Menu.Items.First(i => i.Title == Unquote(rest));
                    if (item?.ActionView != null)
                        AndroidSystem.Tap(item.ActionView);
                    else
                        AndroidSystem.ChooseMenuItem(item);
                    break;
                case "draw":
                    AndroidSystem.Stroke(Find(target), arg.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                        .Select(p => p.Split(',')).Select(p => (float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture))).ToList());
                    break;
                case "slide": ((SeekBar)Find(target)).Progress = int.Parse(arg); break;
                case "scan": MobileBarcodeScanner.Feed(rest.Length == 0 ? null : Unquote(rest)); break;
                case "gps":
                    LocationManager.SetLocation(new Location(LocationManager.GpsProvider) { Latitude = double.Parse(target, CultureInfo.InvariantCulture), Longitude = double.Parse(arg, CultureInfo.InvariantCulture) });
                    break;
                case "camera":
                    var output = (Android.Net.Uri)AndroidSystem.ExternalIntent.Extras.GetParcelable(MediaStore.ExtraOutput);
                    File.Copy(Unquote(rest), output.Path, true);
                    AndroidSystem.ExternalResult(Result.Ok, null);
                    break;
                case "file":
                    // the file the user chose in the other app (a file picker, or where a saved file goes)
                    AndroidSystem.ExternalResult(Result.Ok, new Android.Content.Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(Unquote(rest))))));
                    break;
                case "pair": BluetoothAdapter.DefaultAdapter.AddBondedDevice(Unquote(rest)); break;
                case "bt":
                    BluetoothAdapter.DefaultAdapter.BondedDevices.First(d => d.Name == Unquote(target)).Socket.Receive(Unquote(arg));
                    break;
                case "js":
                    var call = Shown(AndroidSystem.Foreground.ContentView).OfType<Android.Webkit.WebView>().First().JavascriptInterfaces.Values
                        .SelectMany(o => o.GetType().GetMethods().Select(m => (o, m))).First(c => c.m.Name == target);
                    call.m.Invoke(call.o, Regex.Matches(arg, "\"[^\"]*\"|\\S+").Select(m => (object)Unquote(m.Value)).ToArray());
                    break;
                case "token": Plugin.FirebasePushNotification.FirebasePushNotificationManager.RefreshToken(); break;
                case "wait":
                    if (int.TryParse(rest, out var ms))
                        for (var end = DateTime.UtcNow.AddMilliseconds(ms); DateTime.UtcNow < end;) AndroidSystem.Pump(50);
                    else
                        for (var end = DateTime.UtcNow.AddSeconds(60); !Screen().Contains(Unquote(rest)); AndroidSystem.Pump(50))
                            if (DateTime.UtcNow > end) throw new TimeoutException("not shown: " + rest);
                    break;
                default: throw new ArgumentException("unknown command " + verb);
            }
        }

        /// <summary>The first word (or "quoted words") and the rest of the line.</summary>
        static (string first, string rest) Split(string text)
        {
            var m = Regex.Match(text, "^(\"[^\"]*\"|\\S*)\\s*(.*)$");
            return (Unquote(m.Groups[1].Value), m.Groups[2].Value);
        }

        static string Unquote(string text) => text.Length > 1 && text[0] == '"' && text[^1] == '"' ? text[1..^1] : text;

        /// <summary>The shown view by id name, else by text or hint, else by type name: in the open dialog, else in the foreground activity.</summary>
        static View Find(string name)
        {
            name = Unquote(name);
            var dialog = AndroidSystem.Dialog;
            var views = (dialog != null ? dialog.Buttons.Values.Append(dialog.ContentView) : new[] { AndroidSystem.Foreground?.ContentView })
                .Where(v => v != null).SelectMany(Shown).ToList();
            if (name.Length > 1 && name.EndsWith('>'))
                return views.Skip(views.IndexOf(Find(name[..^1])) + 1).OfType<EditText>().First();
            var view = views.FirstOrDefault(v => IdNames.TryGetValue(v.Id, out var n) && n == name)
                ?? views.FirstOrDefault(v => v is TextView t && (t.DisplayText == name || t.Hint == name))
                ?? views.FirstOrDefault(v => v is TextView t && (Loose(t.DisplayText) == Loose(name) || Loose(t.Hint) == Loose(name)))
                ?? views.FirstOrDefault(v => v.GetType().Name == name)
                ?? throw new ArgumentException("no view " + name);
            return view.Enabled ? view : throw new ArgumentException(name + " is disabled");
        }

        static string Loose(string text) => text?.Trim().TrimEnd(':').Trim().ToLowerInvariant();

        static IEnumerable<View> Shown(View view) =>
            view.Visibility != ViewStates.Visible ? Enumerable.Empty<View>() : view is ViewGroup g ? g.Children.SelectMany(Shown).Prepend(view) : new[] { view };

        /// <summary>The foreground activity's view tree, its options menu, the open dialog and another app in front.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            var activity = AndroidSystem.Foreground;
            text.AppendLine("== " + (activity?.GetType().Name ?? "(no activity)") + (string.IsNullOrEmpty(activity?.Title) ? "" : " \"" + activity.Title + "\""));
            if (activity?.ContentView != null)
                Tree(text, activity.ContentView, 1);
            if (AndroidSystem.Menu?.Items.Where(i => i.IsVisible).Select(i => i.Title + (i.IsEnabled ? "" : " (disabled)")).ToList() is { Count: > 0 } items)
                text.AppendLine("menu: " + string.Join(" | ", items));
            if (AndroidSystem.Dialog is Dialog dialog)
            {
                text.AppendLine("-- dialog: " + dialog.Title + (string.IsNullOrEmpty(dialog.Message) ? "" : " | " + dialog.Message));
                if (dialog.ContentView != null)
                    Tree(text, dialog.ContentView, 1);
                text.AppendLine("buttons: " + string.Join(" | ", dialog.Buttons.Values.Select(b => b.Text)));
            }
            if (AndroidSystem.ExternalIntent is { } other)
                text.AppendLine("other app in front: " + other.Action + " (back: cancel)");
            return text.ToString();
        }

        /// <summary>One line a view (type, #id name, "text" or (hint), state); layouts with neither id nor text are left out, their children not.</summary>
        static void Tree(StringBuilder text, View view, int depth)
        {
            var line = view.GetType().Name + (IdNames.TryGetValue(view.Id, out var name) ? " #" + name : "");
            if (view is Android.Webkit.WebView web && web.Url?.StartsWith("file://") == true && File.Exists(web.Url[7..]))
                line += " \"" + Regex.Replace(Regex.Replace(File.ReadAllText(web.Url[7..]), "<[^>]*>", " "), "\\s+", " ").Trim() + "\""
                    + (web.LastScript == null ? "" : " js: " + web.LastScript[..Math.Min(web.LastScript.Length, 120)]);
            if (view is TextView t)
                line += t.DisplayText.Length > 0 ? " \"" + t.DisplayText + "\"" : string.IsNullOrEmpty(t.Hint) ? "" : " (" + t.Hint + ")";
            line += (view is CompoundButton { Checked: true } ? " [x]" : "") + (view.Enabled ? "" : " disabled")
                + (view.Visibility == ViewStates.Visible ? "" : " " + view.Visibility.ToString().ToLowerInvariant());
            bool anonymous = view is ViewGroup && name == null && view is not AdapterView and not Android.Webkit.WebView;
            if (anonymous && view.Visibility != ViewStates.Visible)
                return;
            if (!anonymous)
                text.Append(' ', 2 * depth).AppendLine(line);
            if (view is ViewGroup g && view.Visibility == ViewStates.Visible)
                foreach (var child in g.Children)
                    Tree(text, child, anonymous ? depth : depth + 1);
        }
    }
}
