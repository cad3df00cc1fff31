namespace LannoVex.RemoteManager
{
    /// <summary>
    /// Provides the different error state of the tcp-based socket.
    /// </summary>
    /// <remarks>Last changes 2016-03-14</remarks>
    internal enum TcpClientErrorState
    {
        /// <summary>
        /// No error.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Later members count up by one, StartInitError 2001 through SSLAuthenticationAbort 2010,
        /// so no value overlaps TcpClientCurrentState, whose values end at 1012.
        /// </summary>
        GeneralTimeout = 2000,

        /// <summary>
        /// Error in Start Process.
        /// </summary>
        StartInitError,

        /// <summary>
        /// Error in Dns Host Process.
        /// </summary>
        GetDNSHostResolveError,

        /// <summary>
        /// Error in Open Secure Stream.
        /// </summary>
        CreateSSLStreamError,

        /// <summary>
        /// Secure Stream is not Signed.
        /// </summary>
        SSLStreamIsSignedError,

        /// <summary>
        /// Secure Stream is not Encrypted.
        /// </summary>
        SSLStreamIsEncryptedError,

        /// <summary>
        /// Error in Async More Read from Remote.
        /// </summary>
        BeginReadCallbackError,

        /// <summary>
        /// Error in Async Write to Remote.
        /// </summary>
        WriteCallbackError,

        /// <summary>
        /// Error in Async Connection to Remote.
        /// </summary>
        ConnectionCallBackError,

        /// <summary>
        /// Error in Secure Stream Authenification.
        /// </summary>
        AuthenticateAsClient,

        /// <summary>
        /// Secure Stream Authentification is broken.
        /// </summary>
        SSLAuthenticationAbort
    }
}
