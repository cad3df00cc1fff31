/*
 * Wraps one CustomContentTransferClient reference in a settable property.
 */
namespace LannoVex.RemoteManager.HttpConnector
{
    internal class CustomUserState
    {
        public CustomContentTransferClient ContentTransferClient { get; set; }
    }
}
