/*
 * Packages an error message as EventArgs data, so exception details can be passed through
 * EventHandler-style events.
 */
using global::System;

using global::System.Collections.Generic;

using global::System.IO;

using global::System.Net;

using global::System.Net.Sockets;

using global::System.Threading;

using global::System.Threading.Tasks;

namespace TCPIPSocketCommunication
{
    public class TcpExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Publicly settable, so any handler can change the text that later handlers see.
        /// </summary>
        public string Message { get; set; }

        public TcpExceptionEventArgs(string message)
        {
            this.Message = message;
        }
    }
}
