// Stand-in for the remote-support server: TLS on 127.0.0.1, frames Base64(rawDeflate(JSON)) + "<EOF>".
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brararia.Stubs.Server
{
    /// <summary>
    /// Serves one device connection at a time: sends it support requests and keeps every message the device sends
    /// (answers and its own keep-alives) until they are read. Its certificate is self-signed and made anew at each
    /// start, like the main stand-in's; as the support client accepts no policy error, it is issued for 127.0.0.1 and
    /// put into the current user's trusted roots from Start to Stop.
    /// </summary>
    public class StandInSupportServer
    {
        private readonly X509Certificate2 _certificate;
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly BlockingCollection<JObject> _received = new BlockingCollection<JObject>();
        private readonly SemaphoreSlim _connected = new SemaphoreSlim(0);
        private volatile SslStream _stream;

        public StandInSupportServer()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            using var selfSigned = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            _certificate = X509CertificateLoader.LoadPkcs12(selfSigned.Export(X509ContentType.Pfx), null);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public StandInSupportServer Start()
        {
            using (var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser, OpenFlags.ReadWrite))
                roots.Add(X509CertificateLoader.LoadCertificate(_certificate.RawData));
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return this;
        }

        public void Stop()
        {
            _listener.Stop();
            _stream?.Dispose();
            using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser, OpenFlags.ReadWrite);
            roots.Remove(X509CertificateLoader.LoadCertificate(_certificate.RawData));
        }

        /// <summary>Sends a request (Direction 0) with an optional sub-contract of the named type (e.g. "PeltaFen.DeviceVersionContract")
        /// and returns the device's next message of the same request kind.</summary>
        public JObject Ask(int request, string subContractType = null, object subContract = null)
        {
            if (_stream == null && !_connected.Wait(TimeSpan.FromSeconds(20)))
                throw new TimeoutException("no device connected");
            var json = JsonConvert.SerializeObject(new { Request = request, SubContract = subContract, SubContractTypeName = subContractType, Direction = 0 });
            using (var output = new MemoryStream())
            {
                using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                    deflate.Write(Encoding.UTF8.GetBytes(json));
                _stream.Write(Encoding.UTF8.GetBytes(Convert.ToBase64String(output.ToArray()) + "<EOF>"));
            }
            return Next(request, TimeSpan.FromSeconds(20));
        }

        /// <summary>The device's next message of this request kind (messages of other kinds before it are dropped).</summary>
        public JObject Next(int request, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (_received.TryTake(out var message, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
                if ((int)message["Request"] == request)
                    return message;
            throw new TimeoutException("no answer to request " + request);
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { return; } // stopped
                using (client)
                using (var stream = new SslStream(client.GetStream()))
                {
                    try
                    {
                        stream.AuthenticateAsServer(_certificate);
                        _stream = stream;
                        _connected.Release();
                        var incoming = new StringBuilder();
                        var buffer = new byte[8192];
                        int read, end;
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                            for (incoming.Append(Encoding.ASCII.GetString(buffer, 0, read)); (end = incoming.ToString().IndexOf("<EOF>", StringComparison.Ordinal)) >= 0; incoming.Remove(0, end + 5))
                                using (var reader = new StreamReader(new DeflateStream(new MemoryStream(Convert.FromBase64String(incoming.ToString(0, end))), CompressionMode.Decompress), Encoding.UTF8))
                                    _received.Add(JObject.Parse(reader.ReadToEnd()));
                    }
                    catch (Exception e) when (e is IOException || e is System.Security.Authentication.AuthenticationException || e is ObjectDisposedException) { }
                }
            }
        }
    }
}
