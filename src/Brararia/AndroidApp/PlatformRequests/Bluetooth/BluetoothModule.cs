/*
 * Connects script code to one kind of Bluetooth accessory and relays ISCONNECTED, CONNECT and
 * SENDREQUEST to it. Request normalises the id and command, then queries the stored handle, runs
 * Connect, or forwards a request string. Connect picks a bonded device by name prefix, runs
 * pairing steps while discovery is on, and hands it to HandleConnectAccessories. That method
 * creates a fresh ApcMain handle and records it in the shared handle list under APCRFID, which
 * DisconnectAllDevicesOnLogout empties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using LannoVex.TL;
using EldeNo;
using Brararia.AndroidApp.PlatformRequests.Bluetooth.Helper;

namespace Brararia.AndroidApp.PlatformRequests.Bluetooth
{
    public class BluetoothModule
    {
        /// <summary>
        /// Holds at most one entry per protocol; Request finds entries by ScriptProtocolId,
        /// HandleConnectAccessories by Protocol.
        /// </summary>
        private readonly List<AccessoryHandles> _accessoryHandles = new List<AccessoryHandles>();

        private BluetoothAdapter Adapter { get; } = BluetoothAdapter.DefaultAdapter;


        public void InitialBluetoothAfterFinishedLaunching()
        { }

        /// <summary>
        /// Devices without the name prefix, and any exception, give false. A new ApcMain is made on
        /// every call, and an existing entry's old handle is disconnected before replacement. The
        /// entry is kept even when connecting fails, so ISCONNECTED later reports false.
        /// </summary>
        private bool HandleConnectAccessories(BluetoothDevice bluetoothDevice)
        {
            try
            {
                if (bluetoothDevice.Name != null &&
                    bluetoothDevice.Name.StartsWith("ZCTTMMobilS"))
                {
                    var protocol = new ApcMain();
                    var accessory = _accessoryHandles.FirstOrDefault(x => x.Protocol == "ZCTTMMobilS");
                    if (accessory == null)
                        _accessoryHandles.Add(
                            new AccessoryHandles()
                            {
                                Protocol = "ZCTTMMobilS",
                                AccessoryHandle = protocol,
                                ScriptProtocolId = "APCRFID"
                            });
                    else
                    {
                        accessory.AccessoryHandle?.SetDisconnectedAccessory();
                        accessory.AccessoryHandle = protocol;
                    }

                    // The handle is stored before it connects, and the result is the handle's own
                    // IsConnected check.
                    protocol.SetConnectedAccessory(bluetoothDevice);
                    return protocol.IsConnected();
                }
            }
            catch (Exception ex)
            {
                DebugUtil.LogError($"BluetoothModule->HandleConnectAccessories, exception:{ex.Message}, stack:{ex.StackTrace}");
            }

            return false;
        }
        /// <summary>
        /// Commands are case-insensitive names of BluetoothRequestCommand, and protocol ids are
        /// case-insensitive as for ACTIONCODE. CONNECT blocks the caller until the connection
        /// attempt finishes.
        /// </summary>
        public object Request(string scriptProtocolId, string command, object parameter, int sendTimeout, int readTimeout)
        {
            if (string.IsNullOrEmpty(scriptProtocolId))
                throw new Exception("scriptProtocolId cannot be empty");
            if (string.IsNullOrEmpty(command))
                throw new Exception("command cannot be empty");

            command = command.ToUpper();
            scriptProtocolId = scriptProtocolId.ToUpper();
            // Both values are upper-cased first, so only ids stored in upper case such as APCRFID
            // match; CONNECT ignores this lookup.
            var accessory = _accessoryHandles.FirstOrDefault(x => x.ScriptProtocolId == scriptProtocolId);

            if (!Enum.IsDefined(typeof(BluetoothRequestCommand), command))
                throw new Exception("unknown command:" + command);

            switch ((BluetoothRequestCommand)Enum.Parse(typeof(BluetoothRequestCommand), command))
            {
                case BluetoothRequestCommand.ISCONNECTED:
                    {
                        return (accessory?.AccessoryHandle?.IsConnected() ?? false);
                    }
                case BluetoothRequestCommand.CONNECT:
                    {
                        // Connect hands back an already completed task, so Wait and Result do not
                        // block on pending work here.
                        var res = Connect(scriptProtocolId);
                        res.Wait();
                        return res.Result;
                    }
                case BluetoothRequestCommand.SENDREQUEST:
                    {
                        if (accessory?.AccessoryHandle == null)
                            throw new Exception("Found no connected accessory");
                        // Only a non-empty string is sent; a parameter of any other type counts as
                        // empty.
                        var dataString = parameter as string;
                        if (!string.IsNullOrEmpty(dataString))
                            return accessory.AccessoryHandle.SendRequest(dataString, sendTimeout, readTimeout);
                        throw new Exception("parameter cannot be empty");
                    }
            }
            // Reached for enum names the switch does not handle.
            throw new Exception("unknown command:" + command);
        }

        /// <summary>
        /// The result is true or false from the connect attempt, or an Exception object returned as
        /// a value rather than thrown (adapter off, no bonded scanner).
        /// </summary>
        private async System.Threading.Tasks.Task<object> Connect(string scriptProtocolId)
        {
            // Every path completes this source before awaiting it, so failures come back as values
            // and the task is finished when Connect returns.
            var taskResult = new System.Threading.Tasks.TaskCompletionSource<object>();
            if (!Adapter.IsEnabled)
            {
                if (!taskResult.TrySetResult(new Exception("is not enabled")))
                    DebugUtil.LogError("BluetoothModule->Connect, could not set value to TaskCompletionSource");
                return await taskResult.Task;
            }
            // Any running discovery is restarted for the attempt; the finally block stops it on
            // every path inside the try, including the early return there.
            if (Adapter.IsDiscovering) Adapter.CancelDiscovery();
            Adapter.StartDiscovery();
            try
            {
                // Only APCRFID is supported; ids arrive here upper-cased by Request.
                switch (scriptProtocolId)
                {
                    case "APCRFID":
                        {
                            // Only bonded devices are searched, and the first with the name prefix
                            // is used.
                            var bluetoothDevice = Adapter.BondedDevices.Where(dev => dev.Name != null &&
                                                                                     dev.Name.StartsWith("ZCTTMMobilS"))
                                .FirstOrDefault();
                            if (bluetoothDevice == null)
                            {
                                if (!taskResult.TrySetResult(new Exception("is not enabled")))
                                    DebugUtil.LogError("BluetoothModule->Connect, could not set value to TaskCompletionSource");
                                return await taskResult.Task;
                            }
                            // Pairing confirmation is cleared, then set, then a bond is requested;
                            // each failure is logged and skipped so the connect attempt still
                            // runs.
                            try
                            { bluetoothDevice.SetPairingConfirmation(false); }
                            catch (Exception ex)
                            { DebugUtil.Log($"BluetoothModule->Connect, could not set value SetPairingConfirmation(false), exception:{ex.Message}"); }
                            try
                            { bluetoothDevice.SetPairingConfirmation(true); }
                            catch (Exception ex)
                            { DebugUtil.Log($"BluetoothModule->Connect, could not set value SetPairingConfirmation(true), exception:{ex.Message}"); }
                            try
                            { bluetoothDevice.CreateBond(); }
                            catch (Exception ex)
                            { DebugUtil.Log($"BluetoothModule->Connect, could not set value CreateBond, exception:{ex.Message}"); }
                            // The boolean from HandleConnectAccessories becomes the result.
                            if (!taskResult.TrySetResult(HandleConnectAccessories(bluetoothDevice)))
                                DebugUtil.LogError("BluetoothModule->Connect, could not set value to TaskCompletionSource");
                            break;
                        }
                    default:
                        {
                            if (!taskResult.TrySetResult(new Exception($"{scriptProtocolId} is not implemented")))
                                DebugUtil.LogError("BluetoothModule->Connect, could not set value to TaskCompletionSource");
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                if (!taskResult.TrySetResult(ex))
                    DebugUtil.LogError("BluetoothModule->Connect-> create interface, could not set value to TaskCompletionSource");
            }
            finally
            { Adapter.CancelDiscovery(); }
            return await taskResult.Task;
        }

        /// <summary>
        /// An exception from any handle is swallowed and skips the rest of the loop and the Clear.
        /// </summary>
        public void DisconnectAllDevicesOnLogout()
        {
            try
            {
                foreach (var accessory in _accessoryHandles)
                {
                    accessory.AccessoryHandle?.SetDisconnectedAccessory();
                }
                _accessoryHandles.Clear();
            }
            catch (Exception)
            {
                //Suppressed
            }
        }
    }
}
