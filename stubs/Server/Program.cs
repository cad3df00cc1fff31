// Stand-in for the business server the app syncs with: starts it from the command line.
using Brararia.Stubs.Server;

// Settings: --address 127.0.0.1 --tcp-port 7020 --http-port 7021 --data <folder with accounts.json, tables.xml, rows.json>
var settings = new StandInSettings { Log = Console.WriteLine };
for (var i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--address": settings.Address = args[i + 1]; break;
        case "--tcp-port": settings.TcpPort = int.Parse(args[i + 1]); break;
        case "--http-port": settings.HttpPort = int.Parse(args[i + 1]); break;
        case "--data": settings.DataDirectory = args[i + 1]; break;
        default: Console.Error.WriteLine("unknown setting " + args[i]); return 1;
    }
}

var server = new StandInServer(settings).Start();
Console.WriteLine($"Stand-in business server on {settings.Address}: TCP {server.TcpPort}, HTTPS {server.HttpPort}. Ctrl+C stops it.");
var stopped = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stopped.Set();
stopped.Wait();
server.Stop();
return 0;
