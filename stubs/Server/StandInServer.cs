// Stand-in for the business server the app syncs with: TLS/TCP messaging and HTTPS file transfer as the app speaks them.
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brararia.Stubs.Server
{
    /// <summary>Address, ports (0 = any free port) and the folder of the data files.</summary>
    public class StandInSettings
    {
        public string Address { get; set; } = "127.0.0.1";
        public int TcpPort { get; set; } = 7020;
        public int HttpPort { get; set; } = 7021;
        public string DataDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");
        public Action<string> Log { get; set; } = _ => { };
    }

    /// <summary>
    /// Accounts, the app definition (tables.xml) and its rows (rows.json) come from the data folder. Rows the
    /// devices upload (SYNCDATA packages) are applied to the server's copy, which every INITREQ, SYNCREQ and
    /// RESETREQ is answered with. One lock serialises all work; everything is kept in memory.
    /// </summary>
    public class StandInServer
    {
        private const int ProtocolVersion = 6;
        private readonly StandInSettings _settings;
        private readonly object _gate = new object();
        private readonly X509Certificate2 _certificate;
        private readonly XElement _definition;
        private readonly List<Table> _tables;
        private readonly JArray _accounts;
        private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string> _uploads = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> _supportUploads = new Dictionary<string, byte[]>();
        private readonly List<SslStream> _streams = new List<SslStream>();
        private TcpListener _tcp, _http;

        /// <summary>Test hooks: the next sending task of this sub type is refused (su=false), makes the server drop the connection
        /// instead of answering, or is answered with an ERROR task; the next data file pushed is lost (not served).</summary>
        public volatile string RefuseNext, DropOnNext, FailNext;
        public volatile bool LoseNextFile;
        private volatile bool _stopped;

        private class Table
        {
            public string Name, VirtualName;
            public Dictionary<string, int> Types = new Dictionary<string, int>();
            public Dictionary<string, string> Columns = new Dictionary<string, string>();
            public string[] Keys;
            public List<JObject> Rows = new List<JObject>(), Deleted = new List<JObject>();
        }

        private class Device
        {
            public int DataNo, SystemNo;
            public Connection Connection;
            public JObject DeferredSync;
            public HashSet<int> PendingUploads = new HashSet<int>(), DoneUploads = new HashSet<int>();
            public HashSet<string> Handled = new HashSet<string>();
            public Dictionary<int, (string File, byte[] Content, JObject[] Messages)> Sent = new Dictionary<int, (string, byte[], JObject[])>();
            /// <summary>The process ids of the device's data tasks (T=1) by entry number, for their PROCESSED.</summary>
            public Dictionary<int, string> DataTasks = new Dictionary<int, string>();
        }

        private class Connection
        {
            public SslStream Stream;
            public Device Device;
        }

        public StandInServer(StandInSettings settings)
        {
            _settings = settings;
            var data = settings.DataDirectory;
            _accounts = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(data, "accounts.json")))["accounts"];
            _definition = XElement.Load(Path.Combine(data, "tables.xml"));
            var tableElements = _definition.Descendants("Table").ToList();
            _definition.Descendants("Tables").First().SetAttributeValue("ct", tableElements.Count);
            _tables = tableElements.Select(element =>
            {
                foreach (var (name, value) in new[] { ("version", "1"), ("todo", "0"), ("dataPerCompany", "false") })
                    if (element.Attribute(name) == null) element.SetAttributeValue(name, value);
                var table = new Table { Name = (string)element.Attribute("name"), VirtualName = (string)element.Attribute("tableName") };
                foreach (var column in element.Element("Columns").Elements("Column"))
                {
                    table.Types[(string)column.Attribute("name")] = (int)column.Attribute("type");
                    table.Columns[(string)column.Attribute("fieldName")] = (string)column.Attribute("name");
                }
                table.Keys = element.Element("Columns").Elements("Column").Where(x => (bool?)x.Attribute("isPK") == true).Select(x => (string)x.Attribute("name")).ToArray();
                return table;
            }).ToList();
            foreach (var (tableName, rows) in JObject.Parse(File.ReadAllText(Path.Combine(data, "rows.json"))).Properties().Select(p => (p.Name, p.Value as JArray)).Where(p => p.Item2 != null))
            {
                var table = _tables.First(x => x.VirtualName == tableName);
                foreach (JObject row in rows)
                {
                    var stored = new JObject(table.Keys.Select(key => new JProperty(key, Default(table.Types[key]))));
                    foreach (var field in row.Properties())
                    {
                        var column = table.Columns[field.Name];
                        stored[column] = table.Types[column] != 9 ? Value(table.Types[column], field.Value)
                            : Convert.ToBase64String(((string)field.Value).StartsWith("file:") ? File.ReadAllBytes(Path.Combine(data, ((string)field.Value).Substring(5))) : Encoding.UTF8.GetBytes((string)field.Value));
                    }
                    table.Rows.Add(stored);
                }
            }
            using var rsa = RSA.Create(2048);
            using var selfSigned = new CertificateRequest("CN=Brararia stand-in server", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            _certificate = X509CertificateLoader.LoadPkcs12(selfSigned.Export(X509ContentType.Pfx), null);
        }

        public int TcpPort => ((IPEndPoint)_tcp.LocalEndpoint).Port;
        public int HttpPort => ((IPEndPoint)_http.LocalEndpoint).Port;

        /// <summary>The server's copy of a table (by table name) with field names, e.g. to see what devices uploaded.</summary>
        public List<JObject> Rows(string tableName)
        {
            lock (_gate)
            {
                var table = _tables.First(x => x.VirtualName == tableName);
                return table.Rows.Select(row => new JObject(row.Properties().Select(x => new JProperty(table.Columns.First(c => c.Value == x.Name).Key, x.Value)))).ToList();
            }
        }

        /// <summary>Changes one field of a row of the server's copy (table, key field and field by name), as a user on the server does.</summary>
        public void SetValue(string tableName, string keyField, JToken key, string field, JToken value)
        {
            lock (_gate)
            {
                var table = _tables.First(x => x.VirtualName == tableName);
                string keyColumn = table.Columns[keyField], column = table.Columns[field];
                table.Rows.First(x => JToken.DeepEquals(x[keyColumn], Value(table.Types[keyColumn], key)))[column] = Value(table.Types[column], value);
            }
        }

        /// <summary>Whether a pushed file is still served (devices delete what they downloaded, dc 3).</summary>
        public bool HasFile(string name)
        {
            lock (_gate) return _files.ContainsKey(name);
        }

        /// <summary>A file uploaded to the support upload service (app data or crash report archive) by its name, or null.</summary>
        public byte[] SupportUpload(string name)
        {
            lock (_gate) return _supportUploads.GetValueOrDefault(name);
        }

        public StandInServer Start()
        {
            _tcp = new TcpListener(IPAddress.Parse(_settings.Address), _settings.TcpPort);
            _http = new TcpListener(IPAddress.Parse(_settings.Address), _settings.HttpPort);
            _tcp.Start();
            _http.Start();
            Accept(_tcp, ServeTcp);
            Accept(_http, ServeHttp);
            return this;
        }

        public void Stop()
        {
            _stopped = true;
            _tcp?.Stop();
            _http?.Stop();
            lock (_gate)
                foreach (var stream in _streams)
                    stream.Dispose();
        }

        private void Accept(TcpListener listener, Action<TcpClient> serve)
        {
            new Thread(() =>
            {
                while (!_stopped)
                {
                    try { var client = listener.AcceptTcpClient(); Task.Run(() => serve(client)); }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                    catch (InvalidOperationException) { } // stopped meanwhile
                }
            }) { IsBackground = true }.Start();
        }

        private void ServeTcp(TcpClient client)
        {
            using (client)
            using (var stream = new SslStream(client.GetStream()))
            {
                try
                {
                    lock (_gate) _streams.Add(stream);
                    stream.AuthenticateAsServer(_certificate);
                    var connection = new Connection { Stream = stream };
                    lock (_gate) Write(connection, Message(2000));
                    var decoder = Encoding.UTF8.GetDecoder();
                    var bytes = new byte[8192];
                    var chars = new char[8192];
                    var incoming = new StringBuilder();
                    int read;
                    while ((read = stream.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        incoming.Append(chars, 0, decoder.GetChars(bytes, 0, read, chars, 0));
                        // Client frames: JSON + "<EOS>", or Base64(raw deflate(JSON)) + "<EOSC>".
                        for (int end; (end = incoming.ToString().IndexOf("<EOS", StringComparison.Ordinal)) >= 0 && incoming.Length > end + 4;)
                        {
                            var compressed = incoming[end + 4] == 'C';
                            var body = incoming.ToString(0, end);
                            incoming.Remove(0, end + (compressed ? 6 : 5));
                            try { Handle(connection, JObject.Parse(compressed ? Inflate(Convert.FromBase64String(body)) : body)); }
                            catch (Exception e) when (!(e is IOException)) { _settings.Log("bad message: " + e.Message); }
                        }
                    }
                }
                catch (Exception e)
                {
                    _settings.Log("connection closed: " + e.Message);
                }
                lock (_gate) _streams.Remove(stream);
            }
        }

        private void Handle(Connection connection, JObject message)
        {
            lock (_gate)
            {
                var dc = (int)message["dc"];
                var data = message["dataObj"]?.FirstOrDefault() as JObject;
                if (dc == 2)
                    Write(connection, Message(2));
                else if (dc == 2000)
                    Login(connection, data);
                else if (connection.Device == null)
                    Write(connection, Message(2000));
                else if (dc == 3)
                {
                    _files.Remove((string)message["fln"] ?? "");
                    Write(connection, new JObject { ["dc"] = 3, ["su"] = true, ["eN"] = message["eN"] });
                }
                else if (dc == 10)
                    Write(connection, Message(2005, new JObject { ["su"] = true, ["eN"] = data["ENo"], ["T"] = 10, ["pID"] = data["PID"],
                        ["Msg"] = Base64(OnlineFields(Inflate(Convert.FromBase64String((string)data["Tk"]))).ToString(SaveOptions.DisableFormatting)) }));
                else if (dc == 3000)
                    SendingTask(connection, data);
            }
        }

        private void Login(Connection connection, JObject login)
        {
            var account = _accounts.FirstOrDefault(x => string.Equals((string)x["user"], (string)login["UN"], StringComparison.OrdinalIgnoreCase) && (string)x["password"] == (string)login["PW"]);
            _settings.Log($"login {login["UN"]}: {(account != null ? "accepted" : "refused")}");
            if (account == null)
            {
                Write(connection, Message(2007, new JObject { ["su"] = false, ["Msg"] = Base64("####10004####") }));
                return;
            }
            // A password change comes with the login that the old password passed (NEWPWSETREQUEST: Base64 of the new one).
            if (login["NEWPWSETREQUEST"] != null)
            {
                account["password"] = Text(login["NEWPWSETREQUEST"]);
                _settings.Log($"password of {account["user"]} changed");
            }
            // AGUID is new for every account added on a device, so a re-added account starts afresh.
            var key = ((string)account["user"]).ToUpperInvariant() + "|" + (string)login["DID"] + "|" + (string)login["AGUID"];
            if (!_devices.TryGetValue(key, out var device))
                _devices[key] = device = new Device();
            device.Connection = connection;
            connection.Device = device;
            var languages = (JArray)account["languages"];
            var properties = new JObject
            {
                ["fullname"] = account["fullname"],
                ["protocolVersion"] = ProtocolVersion,
                ["companies"] = new JObject { ["obj"] = new JArray(account["companies"].Select(x => new JObject
                {
                    ["company"] = Base64((string)x["name"]), ["tname"] = Base64((string)x["name"]) + "$", ["isDefault"] = x["isDefault"]
                })) },
                ["languages"] = new JObject { ["obj"] = languages },
                ["langID"] = (languages.FirstOrDefault(x => (bool?)x["IsDefault"] == true) ?? languages.First())["langID"],
                ["bundleVersion"] = 0,
                ["httpServerPort"] = HttpPort
            };
            Write(connection, Message(2001, new JObject { ["su"] = true, ["Msg"] = Base64(new JObject { ["dataObj"] = new JArray(properties) }.ToString(Formatting.None)) }));
        }

        /// <summary>dc 3000: every task is acknowledged (3002); requests and uploaded data are then answered.</summary>
        private void SendingTask(Connection connection, JObject task)
        {
            var device = connection.Device;
            int entryNo = (int)task["ENo"], type = (int)task["T"], linked = (int?)task["LENo"] ?? 0;
            string subType = (string)task["sT"], processId = (string)task["PID"];
            _settings.Log($"task T={type} {subType} {entryNo}");
            if (subType == DropOnNext)
            {
                DropOnNext = null;
                connection.Stream.Dispose();
                return;
            }
            var refused = subType == RefuseNext;
            if (refused)
                RefuseNext = null;
            Write(connection, Message(3002, new JObject { ["su"] = !refused, ["eN"] = entryNo, ["T"] = type, ["pID"] = processId }));
            // A task sent again (no ack seen before a reconnect) is only acknowledged again.
            if (refused || !device.Handled.Add(type + "/" + entryNo))
                return;
            if (subType == FailNext)
            {
                FailNext = null;
                var error = ReceivingTask(++device.SystemNo, 0, 1, 0, "ERROR", processId, entryNo, type, "", "");
                error["dataObj"][0]["D1"] = Base64("The stand-in refused " + subType);
                Push(device, error);
                return;
            }
            if (type == 1)
                device.DataTasks[entryNo] = processId;
            switch (subType)
            {
                case "PROCESSED": // the device has processed a SYNCCOMP: its request is processed
                    if ((int?)task["LETT"] == 1 && device.Sent.TryGetValue(linked, out var completion) && (string)completion.Messages[0]["dataObj"][0]["sT"] == "SYNCCOMP")
                        Processed(device, (int)completion.Messages[0]["dataObj"][0]["lTEN"]);
                    break;
                case "INITREQ": // a new local database: entry numbers start again
                    device.DataNo = device.SystemNo = 0;
                    PushData(device, "TABLEINIT", entryNo, _definition);
                    PushData(device, "SYNCDATA", entryNo, DataFile(false));
                    PushCompletion(device, "INITCOMP", entryNo);
                    Processed(device, entryNo); // answered in full: done with
                    break;
                case "SYNCREQ":
                case "RESETREQ":
                    if (Text(task["Pm"]) == "SENDONLY")
                        break;
                    if (device.PendingUploads.Count > 0)
                        device.DeferredSync = task;
                    else
                        AnswerSync(device, entryNo);
                    break;
                case "SYNCDATA":
                case "GROUPTASK":
                    // Channel 1: the body comes by HTTP, followed by the client's DOAS.
                    if ((int)task["C"] == 1)
                    {
                        if (!device.DoneUploads.Contains(entryNo))
                            device.PendingUploads.Add(entryNo);
                    }
                    else
                        Apply(device, Encoding.UTF8.GetString(Convert.FromBase64String(Inflate(Convert.FromBase64String((string)task["Tk"])))), entryNo, processId);
                    break;
                case "DOAS":
                    if (!_uploads.Remove((string)task["fN"] ?? "", out var content))
                        break;
                    var text = Inflate(Convert.FromBase64String(content));
                    var document = XElement.Parse(text);
                    if (document.Name == "root")
                    {
                        // the GROUPTASK first: the last grouped SYNCDATA's PROCESSED ends a send-only run
                        Processed(device, linked);
                        foreach (var grouped in document.Element("Tasks").Elements("Task"))
                            Apply(device, Encoding.UTF8.GetString(Convert.FromBase64String(grouped.Value)), (int)grouped.Attribute("EntryNo"), (string)grouped.Attribute("ProcessID"));
                    }
                    else
                        Apply(device, text, linked, processId);
                    device.PendingUploads.Remove(linked);
                    device.DoneUploads.Add(linked);
                    if (device.PendingUploads.Count == 0 && device.DeferredSync != null)
                    {
                        AnswerSync(device, (int)device.DeferredSync["ENo"]);
                        device.DeferredSync = null;
                    }
                    break;
                case "REQ_TENTRY_D":
                    if (device.Sent.TryGetValue(linked, out var sent))
                    {
                        if (sent.File != null)
                            _files[sent.File] = sent.Content;
                        foreach (var message in sent.Messages)
                            Push(device, message);
                    }
                    break;
            }
        }

        /// <summary>The answer to an online-field request (Tbl elements naming columns and rows by key): those fields of the server's rows (rTD 4).</summary>
        private XElement OnlineFields(string request)
        {
            var root = new XElement("root");
            foreach (var requested in XElement.Parse(request).Elements("Tbl"))
            {
                var name = Text(Text((string)requested.Attribute("id")));
                var table = _tables.First(x => name == x.VirtualName); // the app names the table as it knows it
                string Column(XElement field) => (string)field.Attribute("id");
                var fields = requested.Elements("fld").Select(Column).ToList();
                var rows = requested.Elements("Row")
                    .Select(key => table.Rows.FirstOrDefault(row => key.Elements("fld").All(x => JToken.DeepEquals(row[Column(x)], Value(table.Types[Column(x)], Text(x.Value))))))
                    .Where(row => row != null)
                    .Select(row => new JObject(table.Keys.Concat(fields).Where(x => row[x] != null).Select(x => new JProperty(x, row[x])).Append(new JProperty("rTD", 4))))
                    .ToList();
                root.Add(new XElement("Data", new XAttribute("ct", rows.Count), new XAttribute("protocolVersion", ProtocolVersion), new XAttribute("tableName", Base64(name)),
                    new JObject { ["data_member"] = Base64(table.Name), ["dataObj"] = new JArray(rows) }.ToString(Formatting.None)));
            }
            return root;
        }

        private void AnswerSync(Device device, int requestEntryNo)
        {
            PushData(device, "SYNCDATA", requestEntryNo, DataFile(true));
            PushCompletion(device, "SYNCCOMP", requestEntryNo);
        }

        /// <summary>A data task (T=1, channel 1) whose body is the file, and the DOAS that names the file.</summary>
        private void PushData(Device device, string subType, int requestEntryNo, XElement body)
        {
            var file = RandomName(30);
            var content = Deflate(Encoding.UTF8.GetBytes(body.ToString(SaveOptions.DisableFormatting)));
            if (LoseNextFile)
                LoseNextFile = false;
            else
                _files[file] = content;
            var processId = RandomName(18);
            var entryNo = ++device.DataNo;
            var messages = new[]
            {
                ReceivingTask(entryNo, 1, 1, 1, subType, processId, requestEntryNo, 1, file, ""),
                ReceivingTask(++device.SystemNo, 0, 1, 0, "DOAS", processId, entryNo, 1, file, "")
            };
            device.Sent[entryNo] = (file, content, messages);
            foreach (var message in messages)
                Push(device, message);
        }

        /// <summary>INITCOMP/SYNCCOMP go on channel 0; their Msg must not be empty or the client waits for a download.</summary>
        private void PushCompletion(Device device, string subType, int requestEntryNo)
        {
            var entryNo = ++device.DataNo;
            var message = ReceivingTask(entryNo, 1, 5, 0, subType, RandomName(18), requestEntryNo, 1, "", Base64(subType));
            device.Sent[entryNo] = (null, null, new[] { message });
            Push(device, message);
        }

        private static JObject ReceivingTask(int entryNo, int type, int status, int channel, string subType, string processId, int linkedEntryNo, int linkedType, string file, string msg)
        {
            return Message(30002, new JObject
            {
                ["su"] = true, ["eN"] = entryNo, ["T"] = type, ["s"] = status, ["c"] = channel, ["sT"] = subType, ["pID"] = processId,
                ["lTEN"] = linkedEntryNo, ["lTT"] = linkedType, ["fN"] = file, ["Msg"] = msg,
                ["Pm"] = "", ["Pm2"] = "", ["Pm3"] = "", ["COMP"] = "", ["D1"] = "", ["D2"] = ""
            });
        }

        private void Push(Device device, JObject message)
        {
            _settings.Log($"push {message["dataObj"][0]["sT"]} {message["dataObj"][0]["eN"]}");
            try { if (device.Connection != null) Write(device.Connection, message); }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { device.Connection = null; }
        }

        /// <summary>Server frames are always Base64(raw deflate(JSON)) + "&lt;EOSC&gt;": plain ASCII.</summary>
        private static void Write(Connection connection, JObject message)
        {
            var frame = Encoding.ASCII.GetBytes(Convert.ToBase64String(Deflate(Encoding.UTF8.GetBytes(message.ToString(Formatting.None)))) + "<EOSC>");
            connection.Stream.Write(frame, 0, frame.Length);
        }

        private static JObject Message(int dc, JObject data = null)
        {
            return new JObject { ["dc"] = dc, ["dataObj"] = new JArray(data ?? new JObject()) };
        }

        /// <summary>The SYNCDATA file: one Data element per table; a sync replaces every row (rTD 1) and deletes removed ones (rTD 2).</summary>
        private XElement DataFile(bool isSync)
        {
            var root = new XElement("root");
            foreach (var table in _tables)
            {
                var rows = table.Rows.Select(x => WithRowToDo(x, isSync ? 1 : 0)).Concat(isSync ? table.Deleted.Select(x => WithRowToDo(x, 2)) : Enumerable.Empty<JObject>()).ToList();
                if (rows.Count > 0)
                    root.Add(new XElement("Data", new XAttribute("ct", rows.Count), new XAttribute("protocolVersion", ProtocolVersion), new XAttribute("t", table.VirtualName),
                        new JObject { ["data_member"] = Base64(table.Name), ["dataObj"] = new JArray(rows) }.ToString(Formatting.None)));
            }
            return root;
        }

        private static JObject WithRowToDo(JObject row, int rowToDo)
        {
            var copy = (JObject)row.DeepClone();
            copy["rTD"] = rowToDo;
            return copy;
        }

        /// <summary>Applies one SysPackage (the client's SYNCDATA body) and answers it with PROCESSED.</summary>
        private void Apply(Device device, string package, int entryNo, string processId)
        {
            foreach (var change in XElement.Parse(package).Elements("SysPackageTransactions"))
            {
                var table = _tables.FirstOrDefault(x => x.Name == (string)change.Element("tableID"));
                if (table == null)
                    continue;
                var key = new JObject(change.Element("pkObj").Elements("col").Select(x => new JProperty((string)x.Attribute("ID"), Value(table.Types[(string)x.Attribute("ID")], x.Value))));
                var row = table.Rows.FirstOrDefault(x => table.Keys.All(k => JToken.DeepEquals(x[k], key[k])));
                var subAction = (int)change.Element("subAction");
                _settings.Log($"apply {subAction} {table.VirtualName} {key.ToString(Formatting.None)}");
                if (subAction == 3 || subAction == 7) // Delete, DeleteAll
                {
                    if (row != null && table.Rows.Remove(row))
                        table.Deleted.Add(key);
                    continue;
                }
                if (subAction == 0 || subAction == 1) // Insert, Modify: the row as the device holds it
                {
                    if (row == null)
                    {
                        table.Rows.Add(row = key);
                        table.Deleted.RemoveAll(x => JToken.DeepEquals(x, key));
                    }
                    // "_ilou" columns only note on the device when it last got an online field
                    foreach (var field in JObject.Parse(change.Element("orgRec").Value).Properties().Where(x => table.Types.ContainsKey(x.Name) && !x.Name.EndsWith("_ilou")))
                        if (table.Types[field.Name] != 9 || (string)field.Value != "")
                            row[field.Name] = table.Types[field.Name] == 9 ? field.Value : Value(table.Types[field.Name], field.Value);
                }
                else if (row != null && (subAction == 2 || subAction == 5 || subAction == 6)) // ModifyAll, SetValue, Validate: one field of a known row
                {
                    var column = (string)change.Element("columnID");
                    var after = change.Element("valueAfter");
                    var bytes = (bool?)after.Attribute("isBase64") == true ? Convert.FromBase64String(after.Value) : Encoding.UTF8.GetBytes(after.Value);
                    if (table.Types.TryGetValue(column, out var type))
                        row[column] = type == 9 ? Convert.ToBase64String(bytes) : Value(type, Encoding.UTF8.GetString(bytes));
                }
            }
            Push(device, ReceivingTask(++device.SystemNo, 0, 1, 0, "PROCESSED", processId, entryNo, 1, "", ""));
        }

        /// <summary>PROCESSED for a data task of the device (a request or a GROUPTASK) that the server has done with.</summary>
        private void Processed(Device device, int entryNo)
        {
            if (device.DataTasks.TryGetValue(entryNo, out var processId))
                Push(device, ReceivingTask(++device.SystemNo, 0, 1, 0, "PROCESSED", processId, entryNo, 1, "", ""));
        }

        /// <summary>A value as the client's SQLite column holds it: dates as ticks, options as int, Boolean, Decimal as double.</summary>
        private static JToken Value(int type, JToken value)
        {
            if (value.Type != JTokenType.String)
                return value;
            var text = (string)value;
            switch (type)
            {
                case 4: case 5: case 14: case 15: case 17:
                    return long.TryParse(text, out var ticks) ? ticks : DateTime.Parse(text, CultureInfo.InvariantCulture).Ticks;
                case 7:
                    return double.Parse(text.Replace(',', '.'), CultureInfo.InvariantCulture);
                case 10:
                    return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                case 11: case 13:
                    return int.Parse(text, CultureInfo.InvariantCulture);
                default:
                    return text;
            }
        }

        private static JToken Default(int type) => type == 10 ? false : type == 11 || type == 13 ? 0 : "";

        /// <summary>One request per connection: GET downloads a served file, POST stores an upload (also the support upload service's); the directory
        /// licence service route always refuses; the push service's device registration route logs the registration.</summary>
        private void ServeHttp(TcpClient client)
        {
            // A request that does not open with a TLS handshake (0x16) is plain HTTP: the directory licence
            // route is reached so, as the client checks the real service's certificate against trusted roots.
            var first = new byte[1];
            using (client)
            using (var stream = client.Client.Receive(first, SocketFlags.Peek) == 1 && first[0] != 0x16 ? (Stream)client.GetStream() : new SslStream(client.GetStream()))
            {
                try
                {
                    (stream as SslStream)?.AuthenticateAsServer(_certificate);
                    var head = new List<byte>();
                    while (head.Count < 4 || head[^1] != '\n' || head[^3] != '\n')
                    {
                        var next = stream.ReadByte();
                        if (next < 0) return;
                        head.Add((byte)next);
                    }
                    var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
                    var request = lines[0].Split(' ');
                    var length = lines.Where(x => x.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Select(x => int.Parse(x.Substring(15).Trim())).FirstOrDefault();
                    var body = new byte[length];
                    for (int done = 0, n; done < length && (n = stream.Read(body, done, length - done)) > 0; done += n) { }
                    (int, byte[]) result;
                    try { result = HandleHttp(request[0], request[1], body); }
                    catch (Exception e) { _settings.Log("http error: " + e.Message); result = (500, Array.Empty<byte>()); }
                    var (status, answer) = result;
                    var header = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\nContent-Length: {answer.Length}\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n");
                    stream.Write(header);
                    stream.Write(answer);
                }
                catch (Exception e) when (e is IOException || e is System.Security.Authentication.AuthenticationException || e is ObjectDisposedException)
                {
                }
            }
        }

        private (int, byte[]) HandleHttp(string method, string target, byte[] body)
        {
            var path = target.Split('?')[0];
            if (path.EndsWith("/PostMobileAppGetInstance", StringComparison.Ordinal))
                return (200, Encoding.UTF8.GetBytes("{\"className\":\"BrarariaBadResult\",\"Message\":\"The directory licence service is not available here\"}"));
            if (path.EndsWith("/json/1.3/registerDevice", StringComparison.Ordinal))
            {
                // the push service (Pushwoosh): an argument error is status_code 210 in an HTTP 200 answer
                var device = JObject.Parse(Encoding.UTF8.GetString(body))["request"];
                // Only application, push_token and hwid are checked, and the registration is only
                // logged, never kept. Pushwoosh itself keeps registered devices so that later
                // pushes reach them, but nothing registered here leads to a push.
                var missing = new[] { "application", "push_token", "hwid" }.FirstOrDefault(x => string.IsNullOrEmpty((string)device?[x]));
                _settings.Log(missing != null ? "push registerDevice refused: no " + missing : $"push registerDevice {device["application"]} hwid {device["hwid"]} token {device["push_token"]}");
                return (200, Encoding.UTF8.GetBytes(missing != null ? "{\"status_code\":210,\"status_message\":\"Argument error: " + missing + "\",\"response\":null}"
                    : "{\"status_code\":200,\"status_message\":\"OK\",\"response\":null}"));
            }
            if (path.EndsWith("/AppData/Upload.aspx", StringComparison.Ordinal))
            {
                // the support upload (app data, crash reports): a form with one file, kept by its name
                var form = Encoding.Latin1.GetString(body);
                var start = form.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
                var at = form.IndexOf("filename=\"", StringComparison.Ordinal) + 10;
                var name = form[at..form.IndexOf('"', at)];
                lock (_gate)
                    _supportUploads[name] = Encoding.Latin1.GetBytes(form[start..form.IndexOf("\r\n" + form[..form.IndexOf('\r')], start, StringComparison.Ordinal)]);
                _settings.Log("http support upload " + name);
                return (200, Encoding.UTF8.GetBytes("{\"success\":true,\"message\":\"" + Base64("stored " + name) + "\"}"));
            }
            var parameters = method == "POST"
                ? JArray.Parse(Inflate(body)).ToDictionary(x => (string)x["parm"], x => (string)x["val"])
                : target.Substring(path.Length).TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('=', 2))
                    .ToDictionary(x => Uri.UnescapeDataString(x[0]), x => Uri.UnescapeDataString(x.Length > 1 ? x[1] : ""));
            lock (_gate)
            {
                if (!_accounts.Any(x => string.Equals((string)x["user"], parameters.GetValueOrDefault("un"), StringComparison.OrdinalIgnoreCase) && (string)x["password"] == parameters.GetValueOrDefault("pw")))
                    return (401, Array.Empty<byte>());
                var name = parameters.GetValueOrDefault("name") ?? "";
                _settings.Log($"http {method} {name}");
                if (method == "POST")
                {
                    _uploads[name] = parameters.GetValueOrDefault("content") ?? "";
                    return (200, Array.Empty<byte>());
                }
                return _files.TryGetValue(name, out var file) ? (200, file) : (404, Array.Empty<byte>());
            }
        }

        private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private static string Text(JToken base64) => Encoding.UTF8.GetString(Convert.FromBase64String((string)base64 ?? ""));

        private static string RandomName(int length) => string.Concat(Enumerable.Range(0, length).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ0123456789"[RandomNumberGenerator.GetInt32(34)]));

        private static byte[] Deflate(byte[] data)
        {
            using var output = new MemoryStream();
            using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                deflate.Write(data, 0, data.Length);
            return output.ToArray();
        }

        private static string Inflate(byte[] data)
        {
            using var reader = new StreamReader(new DeflateStream(new MemoryStream(data), CompressionMode.Decompress), Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
