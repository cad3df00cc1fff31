namespace LannoVex.RemoteManager
{
    /// <summary>
    /// Ranges for TcpConnection.FireUiEvents.
    /// </summary>
    internal static class TcpTask
    {
        /// <summary>connection closed (with an optional error text)</summary>
        public const int StateOfActions = 0;
        /// <summary>step hint for the UI</summary>
        public const int Hints = 3;
        /// <summary>client closed without a reconnect: connect failed (step 1000)</summary>
        public const int ClientClosed = 4;
    }
}
