/*
 * Opens a TCP connection, wraps it in an SslStream, authenticates as a client and then reads
 * continuously. Incoming text is split on the "<EOF>" marker, and each complete message goes to
 * ProcessMessage.ProcessIncomingMessage. One StateObject carries the client, stream, buffers and
 * decoder through the chain ConnectCallback, AuthenticateAsClientCallback and ReadCallback. Each
 * starting step waits up to 10 seconds on its wait handle, and errors are written to the console.
 * Outgoing bytes go through SendByteArrayMessageToServerEvent, and SendCallback completes each
 * write.
 */
using LannoVex.Version_Management;
using System;
using System.Collections;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PeltaFen
{
    class SslTcpClient
    {
        static Hashtable certificateErrors = new Hashtable();
        internal static EventHandler<byte[]> SendByteArrayMessageToServerEvent;
        internal static EventHandler ShutdownClientEvent;

        /// <summary>
        /// Accepts the server certificate only when SslStream reports no policy errors, so a name
        /// mismatch or chain problem fails authentication.
        /// </summary>
        static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        internal static string ClientId = "YOUR_CLIENT_ID";

        /// <summary>
        /// Only raises the event; nothing is sent unless a handler is attached.
        /// </summary>
        internal static void SendMessageToServer(byte[] bytes)
        {
            SendByteArrayMessageToServerEvent?.Invoke(null, bytes);
        }

        /// <summary>
        /// ShutdownClientEvent is raised first, before the new client exists. The connect wait is
        /// capped at 10 seconds, then Connected is checked; failures are written to the console and
        /// not rethrown.
        /// </summary>
        public static void RunSupport(string serverName, int serverPort)
        {
            try
            {
                ShutdownClientEvent?.Invoke(null, EventArgs.Empty);

                TcpClient client = new TcpClient();
                client.BeginConnect(serverName, serverPort, new AsyncCallback(ConnectCallback), new StateObject()
                {
                    Client = client,
                    ServerName = serverName,
                    ServerPort = serverPort
                }).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10));

                if (!client.Connected)
                    throw new Exception("Failed to connect.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Runs when the connect completes. Wraps the network stream in an SslStream that uses
        /// ValidateServerCertificate and starts client authentication against ServerName, again
        /// waiting up to 10 seconds.
        /// </summary>
        private static void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                if (ar.AsyncState == null)
                    return;

                if (!(ar.AsyncState is StateObject))
                    return;

                StateObject state = (StateObject)ar.AsyncState;
                // EndConnect throws here if the connect failed, which ends the chain in the catch
                // below.
                state.Client.EndConnect(ar);


                SslStream sslStream = new SslStream(state.Client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                state.SecureStream = sslStream;

                sslStream.BeginAuthenticateAsClient(state.ServerName, new AsyncCallback(AuthenticateAsClientCallback), state).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10));

                if (!state.SecureStream.IsAuthenticated)
                    throw new Exception("Failed to Authenticate.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public static void EndSupport()
        {
            ShutdownClientEvent?.Invoke(null, EventArgs.Empty);
        }

        private static void AuthenticateAsClientCallback(IAsyncResult ar)
        {
            try
            {
                if (ar.AsyncState == null)
                    return;

                if (!(ar.AsyncState is StateObject))
                    return;

                StateObject state = (StateObject)ar.AsyncState;



                state.SecureStream.EndAuthenticateAsClient(ar);
                // After the handshake the alive timer starts and the first read is issued; from
                // then on ReadCallback schedules each further read itself.
                state.InitAliveTimer();

                state.SecureStream.BeginRead(state.Buffer, 0, state.Buffer.Length, new AsyncCallback(ReadCallback), state).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10));

                if (!state.SecureStream.IsAuthenticated)
                    throw new Exception("Failed to read.");

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

        }

        private static void ReadCallback(IAsyncResult ar)
        {
            try
            {
                if (ar.AsyncState == null)
                    return;

                if (!(ar.AsyncState is StateObject))
                    return;

                var content = "";
                StateObject state = (StateObject)ar.AsyncState;
                int read = state.SecureStream.EndRead(ar);

                // A read of zero bytes means the peer closed the stream, and returning without
                // BeginRead ends the read loop.
                if (read <= 0)
                    return;
                state.LastIncomingMessage = DateTime.Now;

                // The state's Decoder keeps partial multi-byte characters between reads, so a
                // character split across two reads is decoded once it is complete.
                Decoder decoder = state.Decoder;
                char[] chars = new char[decoder.GetCharCount(state.Buffer, 0, read)];
                int charCount = decoder.GetChars(state.Buffer, 0, read, chars, 0);
                state.Sb.Append(chars, 0, charCount); //write into the main buffer
                Console.WriteLine("Read {0} bytes from socket. \n Data : {1}", content.Length, content);

                content = state.Sb.ToString();

                int marker;
                // For example, Sb holding "A<EOF>B<EOF>C" yields "A<EOF>" and then "B<EOF>", while
                // "C" stays buffered until a later read completes it; 5 is the length of "<EOF>".
                while ((marker = content.IndexOf("<EOF>", StringComparison.Ordinal)) > -1)
                {
                    // The text up to and including the marker is handed over, and the buffer then
                    // keeps only what follows it.
                    string message = content.Substring(0, marker + 5);
                    ProcessMessage.ProcessIncomingMessage(message);
                    Console.WriteLine("Read {0} bytes from socket. \n Data : {1}", message.Length, message);
                    // The buffer is reset and only the remainder is put back, so each loop pass
                    // searches text that starts after the last handled message.
                    state.ResetMessageBuffer();
                    content = content.Substring(marker + 5);
                    state.Sb.Append(content);
                }

                // The next read is scheduled only after every complete message in the buffer has
                // been handled.
                state.SecureStream.BeginRead(state.Buffer, 0, state.Buffer.Length, new AsyncCallback(ReadCallback), state);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

        }

        /// <summary>
        /// Completes a write started elsewhere with this callback, then sets CanSendNextMessage and
        /// calls SendNextMessage, so the next send starts only after the previous write has
        /// finished.
        /// </summary>
        internal static void SendCallback(IAsyncResult ar)
        {
            try
            {
                if (ar.AsyncState == null)
                    return;

                if (!(ar.AsyncState is StateObject))
                    return;

                StateObject state = (StateObject)ar.AsyncState;
                state.SecureStream.EndWrite(ar);

                state.CanSendNextMessage = true;

                state.SendNextMessage();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
