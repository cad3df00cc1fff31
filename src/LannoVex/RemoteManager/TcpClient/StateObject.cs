/*
 * Holds the state of one asynchronous TLS connection: socket, SslStream, receive buffer, UTF-8
 * decoder, timers and send flags. Its handlers subscribe to static client events and to the
 * connection manager. The close handler detaches them when its call id matches. The send handler
 * takes the next queued message, frames it and starts an asynchronous write whose callback gets
 * this object. IsCurrentlySending keeps one write in flight at a time.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using LannoVex.Helper;
using static TCPIPSocketCommunication.TCPMessageManager;
using Timer = System.Timers.Timer;

namespace LannoVex.RemoteManager.TcpClient
{
    /// <summary>
    /// State object for reading client data asynchron
    /// </summary>
    class StateObject
    {
        public BrarariaTcpClient MainTcpClientPointer;
        // Client  socket.
        public System.Net.Sockets.TcpClient TcpSocketClient = null;

        // SslStream
        public SslStream TcpSocketSslStream;
        // Receive Message  buffer.
        public byte[] MessageBuffer = new byte[2048];

        public int MessageWasEmpty;

        // Received data String.
        public StringBuilder IncomingDataSb = new StringBuilder();
        /// <summary>
        /// One UTF-8 decoder per connection, so a character split across two reads is decoded whole.
        /// </summary>
        public readonly Decoder IncomingDataDecoder = Encoding.UTF8.GetDecoder();

        public Timer ConnectionTimeoutTimer;
        public CancellationTokenSource BeginConnectCancellationToken;

        public DateTime LastSendMessage = DateTime.Now;
        public DateTime LastReceivedMessage = DateTime.Now;

        public Timer SendMessageTimer;

        /// <summary>
        /// Compared with the id in each close request, so only the matching connection shuts down.
        /// </summary>
        public int CurrentTcpClientCallId;

        public string ErrorMessage = "";

        public int CurrentSendMessageId;

        public bool NeedToAskDlsForServerProperties;

        public Action<string> SetConnectionErrors;

        public string ConnectWithSessionProcessId;
        /// <summary>
        /// A new connection was started
        /// </summary>
        public bool NewTcpClientWasStarted;
        /// <summary>
        /// A message is currently send. Wait until its send. Message server has one thread
        /// </summary>
        public bool IsCurrentlySending;

        public bool IsClosed;

        public void HandelNewTcpClientWasStartedEvent(object sender, EventArgs e)
        {
            NewTcpClientWasStarted = true;
        }
        public void HandleCloseCurrentClientEvent(object sender, CloseCurrentClientListenerArgs e)
        {

            // Close events reach every subscribed connection; those with another call id ignore
            // them.
            if (e.CloseCurrentTcpId != CurrentTcpClientCallId) return;
            Debugger.WriteLine(LoggingType.TcpClient, "Dispose TcpClient Id:{0}", e.CloseCurrentTcpId);
            // The handlers are detached before the client is closed, so no further send or close
            // events reach this object.
            BrarariaTcpClient.CloseCurrentClientEvent -= HandleCloseCurrentClientEvent;
            BrarariaTcpClient.CurrentClientSendMessageEvent -= HandleCurrentClientSendMessageEvent;
            TcpConnectionManager.GetInstance().NewTcpClientWasStartedEvent -= HandelNewTcpClientWasStartedEvent;
            TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.ConnectionClosed, CurrentTcpClientCallId);
            BrarariaTcpClient.CloseTcpClient(this);
                // The timers are disposed after the client is closed.
                ConnectionTimeoutTimer?.Dispose();
                SendMessageTimer?.Dispose();

        }


        public void HandleCurrentClientSendMessageEvent(object sender, EventArgs e)
        {
            try
            {
                if (TcpSocketSslStream == null)
                {
                    Debugger.WriteLine("HandleCurrentClientSendMessageEvent, sslStream is null");
                    return;
                }
                if (!TcpSocketSslStream.IsAuthenticated)
                {
                    Debugger.WriteLine("HandleCurrentClientSendMessageEvent, IsAuthenticated is false");
                    return;
                }
                // Returns before dequeuing, so this handler leaves the message in the queue while
                // a write is in flight.
                if (IsCurrentlySending)
                {
                    Debugger.WriteLine("HandleCurrentClientSendMessageEvent, IsCurrentlySending:{0}", IsCurrentlySending);
                    return;
                }

                // An empty queue ends the handler with nothing sent.
                var nextMessageToSend = TcpConnectionManager.GetInstance().GetMessageToSendFromMessageQueue();
                if (nextMessageToSend == null) return;

                var encodedByteData = TCPIPSocketCommunication.TCPMessageManager.BuildMessageForContract(nextMessageToSend.Dc.Value, nextMessageToSend.Parms);

                Debugger.WriteLine("HandleCurrentClientSendMessageEvent, DC:{0}, MessageId:{1} ", nextMessageToSend.Dc, nextMessageToSend.MessageId);


                // Login messages are left out of the plain-text log.
                if (nextMessageToSend.Dc != DataContract.Login)
                    Debugger.WriteLine("HandleCurrentClientSendMessageEvent:{0}", Encoding.UTF8.GetString(encodedByteData));


                // Framing example: a 120-byte message becomes 125 bytes with "<EOS>" appended. One
                // over 300 bytes is compressed, Base64-encoded and ended with "<EOSC>".
                encodedByteData = encodedByteData.Length > 300
                    ? Encoding.UTF8.GetBytes(
                        Convert.ToBase64String(
                            encodedByteData.CompressByteArrayToByteArray()) + "<EOSC>")
                    : encodedByteData.Concat(
                        Encoding.UTF8.GetBytes("<EOS>")).ToArray();
                // The message id is recorded before the write so the write callback can relate it
                // to this object.
                CurrentSendMessageId = nextMessageToSend.MessageId;

                // Set just before BeginWrite, so a send event arriving during the write returns
                // early.
                IsCurrentlySending = true;
                TcpSocketSslStream.BeginWrite(encodedByteData, 0, encodedByteData.Length,
                    BrarariaTcpClient.WriteCallback, this);

            }

            catch (Exception exception)
            {
                Debugger.WriteLine("HandleCurrentClientSendMessageEvent: exception:{0}", exception.Message);
                // The error is reported with a new StateObject that carries only the call id and
                // the error callback.
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.WriteCallbackError,
                    new StateObject { CurrentTcpClientCallId = CurrentTcpClientCallId, SetConnectionErrors = SetConnectionErrors });
                // Cleared so a later send event can try again after the failure.
                IsCurrentlySending = false;
            }
        }
    }

}
