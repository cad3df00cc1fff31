namespace LannoVex.RemoteManager
{
    /// <summary>
    /// Provides the connection modes of the tcp-based socket.
    /// </summary>
    public enum TcpGeneralConnectionMode
    {
        /// <summary>
        /// No connection.
        /// </summary>
        Offline = 0,

        /// <summary>
        /// Connected.
        /// </summary>
        Online = 1
    }
}
