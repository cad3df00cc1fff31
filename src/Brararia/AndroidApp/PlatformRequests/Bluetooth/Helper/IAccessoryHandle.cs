/*
 * Contract for one Bluetooth accessory link: set or clear the device, check the connection, and
 * send untyped requests with timeouts.
 */
using Android.Bluetooth;

namespace Brararia.AndroidApp.PlatformRequests.Bluetooth.Helper
{
    public interface IAccessoryHandle
    {
        void SetDisconnectedAccessory(); 
        void SetConnectedAccessory(BluetoothDevice eaAccessory);
        object SendRequest(object command, int sendTimeout, int readTimeout);
        bool IsConnected();
    }
}
