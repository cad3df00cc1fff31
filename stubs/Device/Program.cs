// Stand-in for the device: starts the app and reads the user's commands from a script file or the console.
using Brararia.Stubs.Device;

// Settings: [script file] [--data <the app's own folder; default: brararia-device in the temp folder>]
string script = null, data = Path.Combine(Path.GetTempPath(), "brararia-device");
for (var i = 0; i < args.Length; i++)
    if (args[i] == "--data" && i + 1 < args.Length)
        data = args[++i];
    else
        script = args[i];
// The app keeps its files in its own folder (its home on the device).
Directory.CreateDirectory(Path.Combine(data, "Documents"));
Environment.SetEnvironmentVariable("HOME", data);
Android.App.AndroidSystem.DataDir = Path.Combine(data, "android");
using TextReader commands = script != null ? new StreamReader(script) : Console.In;
DeviceHost.Run(commands, Console.Out);
return 0;
