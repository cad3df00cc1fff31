namespace LannoVex.TL
{
    /// <summary>
    /// Byte codes for the BtLE commands used to control the BtLE accessory.
    /// </summary>
    public enum BluetoothRequestCommand
    {
        /// <summary>
        /// IsConnected
        /// </summary>
        ISCONNECTED = 0x00,

        /// <summary>
        /// Connect
        /// </summary>
        CONNECT = 0x01,

        /// <summary>
        /// SendRequest
        /// </summary>
        SENDREQUEST = 0x02,

        /// <summary>
        /// ActionCode
        /// </summary>
        ACTIONCODE = 0x03
    }
}
