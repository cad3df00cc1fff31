namespace LannoVex.RemoteManager
{
    /// <summary>
    /// Provides the different state of the tcp-based socket.
    /// </summary>
    /// <remarks>Last changes 2016-03-14</remarks>
    internal enum TcpClientCurrentState
    {
        /// <summary>
        /// Has no State
        /// </summary>
        Stateless = 0,

        /// <summary>
        /// Start Process.
        /// </summary>
        Starting = 1,

        /// <summary>
        /// Start to resolve Host from Dns to get Ip-Address.
        /// </summary>
        GetDNSHostResolveStart = 1,

        /// <summary>
        /// Ip-Address resolved.
        /// </summary>
        GetDNSHostResolveEnd = 2,

        /// <summary>
        /// Start to Connect to EndPoint.
        /// </summary>
        BeginConnect = 3,

        /// <summary>
        /// Aync Connect return.
        /// </summary>
        ConnectCallback = 4,

        /// <summary>
        /// Values are not in step order: from 1002 on they interleave with 6 and 7, and Starting
        /// and GetDNSHostResolveStart share 1, so they compare equal and ToString may give either
        /// name.
        /// </summary>
        EndConnect = 5,

        /// <summary>
        /// Start Create Secure Stream.
        /// </summary>
        StartCreateSSLStream = 1002,

        /// <summary>
        /// End Create Secure Stream.
        /// </summary>
        EndCreateSSLStream = 1003,

        /// <summary>
        /// Start Authentification as Client.
        /// </summary>
        StartAuthenticateAsClient = 1005,

        /// <summary>
        /// Authentifcation is set.
        /// </summary>
        EndAuthenticateAsClient = 6,

        /// <summary>
        /// Start More Connetion.
        /// </summary>
        BeginRead = 7,

        /// <summary>
        /// Read handler is get.
        /// </summary>
        ReadCallback = 1008,

        /// <summary>
        /// Start Write to Remote.
        /// </summary>
        WriteCallbackBegin = 1010,

        /// <summary>
        /// Write is Done.
        /// </summary>
        WriteCallbackEnd = 1011,

        /// <summary>
        /// Connection is Closed
        /// </summary>
        ConnectionClosed = 1012
    }
}
