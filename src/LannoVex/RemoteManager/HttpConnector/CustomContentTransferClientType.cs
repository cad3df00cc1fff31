namespace LannoVex.RemoteManager.HttpConnector
{
    /// <summary>
    /// Provides the Request Modes.
    /// </summary>
    internal enum CustomContentTransferClientType
    {
        /// <summary>
        /// Post Mode.
        /// </summary>
        Post,

        /// <summary>
        /// Get Mode.
        /// </summary>
        Get,
    }
}
