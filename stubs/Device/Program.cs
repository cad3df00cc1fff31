// Stand-in for the device: starts the app and reads the user's commands from a script file or the console.
using Brararia.Stubs.Device;

// Settings: [script file] [--data <the app's own folder; default: brararia-device in the temp folder>]
// [--upload <URL of the support upload service, e.g. http://127.0.0.1:7021/AppData/Upload.aspx of the server stand-in>]
// [--push <URL of the push service's device registration, e.g. http://127.0.0.1:7021/json/1.3/registerDevice of the server stand-in;
// none: the registration fails, the real service is never called>]
string script = null, data = Path.Combine(Path.GetTempPath(), "brararia-device");
EldeNo.PushwooshNotification.PushwooshRegisterDevice.RegisterUrl = "";
for (var i = 0; i < args.Length; i++)
    if (args[i] == "--data" && i + 1 < args.Length)
        data = args[++i];
    else if (args[i] == "--upload" && i + 1 < args.Length)
        LannoVex.Extensions.HttpFileToBrarariaNavUploader.UploadUrl = args[++i];
    else if (args[i] == "--push" && i + 1 < args.Length)
        EldeNo.PushwooshNotification.PushwooshRegisterDevice.RegisterUrl = args[++i];
    else
        script = args[i];
// The app keeps its files in its own folder (its home, temp and, as on Android, data folder).
Directory.CreateDirectory(Path.Combine(data, "Documents"));
Environment.SetEnvironmentVariable("HOME", data);
Environment.SetEnvironmentVariable("TMPDIR", data);
Android.App.AndroidSystem.DataDir = data;
using TextReader commands = script != null ? new StreamReader(script) : Console.In;
DeviceHost.Run(commands, Console.Out);
return 0;
