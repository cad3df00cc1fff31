/*
 * Keeps the state of one TLS connection to the support server: the receive buffer and text
 * decoder, the outgoing queue, and a keep-alive timer. Messages raised through the base class's
 * send event are queued and written one at a time. CanSendNextMessage is cleared before each
 * BeginWrite, so nothing else is written until it is set back and SendNextMessage is called again.
 * The timer fires once, five seconds after InitAliveTimer, and re-arms itself after each tick. It
 * sends Alive when nothing has arrived for more than five seconds. DisposeStateObject stops the
 * timer and closes the stream and socket. ShutdownClient also detaches the event handlers.
 */
using PeltaFen.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Stream = System.IO.Stream;

namespace PeltaFen
{
    internal class StateObject : SslTcpClient
    {
        public StateObject()
        {
            // These subscriptions route base-class sends and shutdown requests to this instance.
            // ShutdownClient removes both.
            SendByteArrayMessageToServerEvent += SendByteArrayMessageToServer;
            ShutdownClientEvent += ShutdownClient;
            CanSendNextMessage = true;
        }

        private const int BufferSize = 2048;

        public byte[] Buffer = new byte[BufferSize];

        public StringBuilder Sb = new StringBuilder();
        /// <summary>
        /// One UTF-8 decoder per connection, so a character split across two reads is decoded whole.
        /// </summary>
        public readonly Decoder Decoder = Encoding.UTF8.GetDecoder();

        private bool _isDisposed;
        private Timer _checkForIsAliveTimer;
        private readonly object _locker = new object();

        public TcpClient Client { get; set; }

        public SslStream SecureStream { get; set; }

        public string ServerName { get; set; }

        public int ServerPort { get; set; }

        public bool CanSendNextMessage { get; set; }

        private Queue<byte[]> MessageQueue { get; } = new Queue<byte[]>();

        public void InitAliveTimer()
        {
            // The period is -1, so the timer fires only once. ProcessTimerCallback re-arms it
            // after each run, which keeps callbacks from overlapping.
            _checkForIsAliveTimer = new Timer(ProcessTimerCallback, null, 5000, -1);
        }

        private void SendByteArrayMessageToServer(object sender, byte[] bytes)
        {
            lock (MessageQueue)
            {
                MessageQueue.Enqueue(bytes);
            }

            SendNextMessage();
        }

        public void SendNextMessage()
        {
            lock (MessageQueue)
            {
                try
                {
                    // Only one write is outstanding at a time. A dequeued null message is dropped
                    // without clearing the flag, and the remaining messages wait for the next
                    // call.
                    if (!CanSendNextMessage || MessageQueue.Count <= 0) return;
                    byte[] bytes = MessageQueue.Dequeue();
                    if (bytes is null) return;
                    CanSendNextMessage = false;
                    SecureStream.BeginWrite(bytes, 0, bytes.Length, SendCallback, this);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    // Any failure to start a write clears the queue and closes the connection, so
                    // queued messages are lost.
                    DisposeStateObject();
                }
            }
        }

        public void DisposeStateObject()
        {
            // Setting _isDisposed under the same lock as the timer callback means a tick that runs
            // afterwards returns without re-arming.
            lock (_locker)
            {
                MessageQueue?.Clear();
                _isDisposed = true;
                _checkForIsAliveTimer?.Dispose();
                _checkForIsAliveTimer = null;
                SecureStream?.Dispose();
                Client?.Dispose();
            }
        }

        public DateTime LastIncomingMessage { get; set; }

        private void ProcessTimerCallback(object data)
        {
            lock (_locker)
            {
                if (_isDisposed)
                {
                    return;
                }
                // If the last message arrived 6 seconds ago, adding 5 seconds gives a time in the
                // past, so Alive is sent. If it arrived 3 seconds ago, nothing is sent. If no
                // message time was ever set, the value is DateTime.MinValue and the first tick
                // sends Alive.
                if (LastIncomingMessage.AddSeconds(5) < DateTime.Now)
                {
                    ProcessMessage.ProcessDataContract(new BaseContract { Request = ContractRequest.Alive }, ProcessMessage.Direction.Outgoing);
                }
                // Re-arms the timer after the check, so the next tick comes five seconds after
                // this one finished, not on a fixed schedule.
                _checkForIsAliveTimer?.Change(5000, -1);
            }
        }

        private void ShutdownClient(object sender, EventArgs e)
        {
            try
            {
                ShutdownClientEvent -= ShutdownClient;
                SendByteArrayMessageToServerEvent -= SendByteArrayMessageToServer;
                // The TLS shutdown is started but not awaited, so disposal follows right away.
                SecureStream?.ShutdownAsync();
                DisposeStateObject();
            }
            catch (Exception x)
            {
                Console.WriteLine(x);
            }
        }

        /// <summary>
        /// Replaces the buffer and empties the text builder. The Decoder is left as it is.
        /// </summary>
        public void ResetMessageBuffer()
        {
            Buffer = new byte[BufferSize];
            Sb.Clear();
        }
    }
}
