/*
 * Drives a Bluetooth RFCOMM link to a scanner accessory. SetConnectedAccessory opens the socket
 * and starts a background listener, SendRequest and IsConnected write ASCII text to it, and
 * SetDisconnectedAccessory closes it. The listener reads newline-terminated lines and, unless the
 * app queue is paused, hands each one on its own thread to the active online page, which enqueues
 * the script registered for ScriptProtocolId with the line as parameter. All methods share the one
 * Socket property, so SetConnectedAccessory must run before the others can do useful work.
 */
using Android.Bluetooth;
using Brararia.AndroidApp.PlatformRequests.Bluetooth.Helper;
using Java.Util;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Brararia.AndroidApp.PlatformRequests.Bluetooth
{
    public class ApcMain: IAccessoryHandle 
    {
        public const string ApcBtScannerDeviceId = "ZCTTMMobilS";
        /// <summary>
        /// Key passed to GetAccessoryToExternalExecuteScriptIdentifier to find which script a
        /// received line should run.
        /// </summary>
        public const string ScriptProtocolId = "APCRFID";
       
        /// <summary>
        /// Service-record UUID that the RFCOMM socket is created against in SetConnectedAccessory.
        /// </summary>
        private const string AndroidUUID = "00001101-0000-1000-8000-00805f9b34fb";

        /// <summary>
        /// Replaced on each connect and read afresh by the listener on every loop pass.
        /// </summary>
        private BluetoothSocket Socket { get; set; }

        public void SetDisconnectedAccessory()
        {
            try
            {
                // Close runs before Dispose, and a failure in either is logged and not rethrown to
                // the caller.
                Socket?.Close();
                Socket?.Dispose();
            }
            catch (Exception e)
            {
                EldeNo.DebugUtil.LogError("Bluetooth->SetDisconnectedAccessory, exception:" + e.Message);
            }
        }

        public void SetConnectedAccessory(BluetoothDevice eaAccessory)
        {
            Socket = eaAccessory.CreateRfcommSocketToServiceRecord(UUID.FromString(AndroidUUID));

            if (Socket == null)
                throw new Exception("Could not create socket from CreateRfcommSocketToServiceRecord");

            // Connect blocks until the link is up or throws. The listener is started only
            // afterwards because its loop ends at once while Socket.IsConnected is false.
            Socket.Connect();

            Task.Factory.StartNew(Listen);
        }

        public bool IsConnected()
        {
            try
            {
                // A local copy means the null and state checks all run against one reference.
                var socket = Socket;

                if (socket == null || !socket.IsConnected || socket.OutputStream == null)
                    return false;

                // Probe write: if the link has dropped, Write throws and the catch returns false,
                // so true means this write succeeded.
                Socket.OutputStream.Write(Encoding.ASCII.GetBytes("E0:" + "\n"));

                return true;
            }
            catch (Exception e)
            {
                EldeNo.DebugUtil.LogError("ApcMain->IsConnected, exception:" + e.Message);
                return false;
            }            
        }

        public object SendRequest(object command, int sendTimeout, int readTimeout)
        {
            try
            {
                EldeNo.DebugUtil.LogError($"ApcMain->SendRequest, command:{command}");

                // A command that is not a string returns false and nothing is written.
                string commandText = command as string;

                if (commandText == null)
                    return false;

                if (Socket.OutputStream == null)
                    throw new Exception("ApcMain, Socket is null");

                // The text is sent as-is, so any terminator the accessory needs must already be in
                // the command. A null Socket throws here and is reported as false.
                Socket.OutputStream.Write(Encoding.ASCII.GetBytes(commandText));

                return true;
            }
            catch (Exception e)
            {
                EldeNo.DebugUtil.LogError("ApcMain->SendRequest, exception:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Loops until the socket reports disconnected or a read throws. Any exception ends reading
        /// and is only logged, so lines stop arriving until the next SetConnectedAccessory.
        /// </summary>
        private async void Listen()
        {
            try
            {
                if (Socket.InputStream == null)
                    return;

                // Passing true as the last argument leaves the socket stream open when the
                // reader is disposed; one reader is kept for all lines, so bytes buffered
                // past a line are read on the next pass.
                using (var sr = new StreamReader(Socket.InputStream, Encoding.ASCII, true, 1024, true))
                {
                    while (Socket.IsConnected)
                    {
                        var line = await sr.ReadLineAsync();
                        EldeNo.DebugUtil.Log("ApcMain->Listen, received data:" + line);


                        // While the work queue is paused only this one line is skipped; the
                        // loop keeps reading further scans.
                        if (EldeNo.Model.AppModel.Singleton.Queue.PauseQueueUi)
                            continue;

                        // Each line gets its own thread so page lookup and enqueueing do not delay
                        // the next read. As a result, lines may be handled out of order.
                        new Thread(() =>
                        {
                            try
                            {
                                // A scan is acted on only while the active page is an
                                // OnlinePageModel. On any other page the line is dropped.
                                var page = EldeNo.Model.AppModel.Singleton.PageModels.GetActivePageModel() as EldeNo.Model.OnlinePageModel;

                                if (page == null)
                                {
                                    EldeNo.DebugUtil.Log("ApcMain->Listen, ActivePageModel is not OnlinePageModel, do nothing with the scan result!");
                                    return;
                                }
                                var script = page.GetAccessoryToExternalExecuteScriptIdentifier(ScriptProtocolId);

                                if (String.IsNullOrEmpty(script))
                                {
                                    EldeNo.DebugUtil.Log("ApcMain->Listen, cannot run script, action code is empty");
                                    return;
                                }

                                EldeNo.DebugUtil.Log("ApcMain->Listen, run script, action code :" + script + ", date:" + line);

                                // For example, a scanned line "ABC123" with script "S1" enqueues
                                // S1 with parameter "ABC123".
                                page.EnqueueScriptOnPageWithParameter(script, line);

                            }
                            catch (Exception e)
                            {
                                EldeNo.DebugUtil.Log("ApcMain->Listen, exception:" + e.Message + ", stack:" + e.StackTrace);
                            }
                        }).Start();
                    }
                }

            }
            catch (Exception e)
            {
                EldeNo.DebugUtil.LogError("ApcMain->Listen, exception:" + e.Message + ", stack:" + e.StackTrace);
            }
        }
    }
}
