/*
 * Runs one remote login attempt over TCP and reports its outcome through a stored callback.
 * GoRemoteAuthenticate stores the callback, subscribes to three events and switches the connection
 * to online mode. Each of the four reporting paths invokes the callback under _locker and then
 * clears it: the connection-mode error callback, a login result, a connect timeout and a
 * close-other-clients notice. Whichever runs first delivers its result, and later ones find
 * nothing to call.
 */
using System;
using LannoVex;
using LannoVex.BL;
using LannoVex.BL.LoginProcess;
using LannoVex.RemoteManager;
using LannoVex.RemoteManager.TcpClient;
using LannoVex.SQLite;
using LannoVex.UserManagement;
using TCPIPSocketCommunication;

namespace LannoVex.BL.LoginProcess.SubProcesses
{
    internal class RemoteAuthentication
    {
        /// <summary>
        /// Guards the read, invoke and clear of the stored callback, so two handlers cannot both
        /// report a result.
        /// </summary>
        private readonly object _locker = new object();

        private Action<RemoteAuthenticationResult> _callBackRemoteAuthenticationResult;

        internal void GoRemoteAuthenticate(Action<RemoteAuthenticationResult> callBackRemoteAuthenticationResult, bool isInitProcess)
        {
            _callBackRemoteAuthenticationResult = callBackRemoteAuthenticationResult;

            TCPIPSocketCommunication.CommunicationController.Instance.TcpCouldNotConnectTimeoutEvent += HandleTcpCouldNotConnectTimeoutEvent;
            TCPIPSocketCommunication.CommunicationController.Instance.InternalTcpLoginResultEvent += HandleInternalTcpLoginResultEvent;            
            BrarariaTcpClient.CloseCurrentOtherConnectedClientsEvent += TCPClient_CloseCurrentOtherConnectedClientsEvent;
            

            // The connectionError from the mode switch is reported as the Message of a result
            // without Success set.
            TcpConnection.SetConnectionModeForLoginProcess(TcpGeneralConnectionMode.Online, (connectionError) =>
            {
                lock (_locker)
                {
                    BrarariaTcpClient.CloseCurrentOtherConnectedClientsEvent -= TCPClient_CloseCurrentOtherConnectedClientsEvent; //background
                    _callBackRemoteAuthenticationResult?.Invoke(new RemoteAuthenticationResult() { Message = connectionError });
                    _callBackRemoteAuthenticationResult = null;
                }
            });
        }

        private void TCPClient_CloseCurrentOtherConnectedClientsEvent(object sender, CloseCurrentClientListenerArgs e)
        {
            if (LannoVex.Shared.RemoteManager.BrarariaOAuthentication.BrarariaOAuthWebClient.IsCurrentlyRunning)
                return; //otherwise the other connection close may interfere with the OAuth Workflow causing problems in Windows or a freeze on Android

            lock (_locker)
            {
                // A close-other-clients notice is reported as a result with neither Success nor
                // Message set.
                _callBackRemoteAuthenticationResult?.Invoke(new RemoteAuthenticationResult());
                _callBackRemoteAuthenticationResult = null;
            }
        }

        private void HandleInternalTcpLoginResultEvent(object sender, TcpLoginEventArgs e)
        {
            lock (_locker)
            {
                // Only this handler is removed here; the timeout and close-other-clients
                // subscriptions stay attached.
                CommunicationController.Instance.InternalTcpLoginResultEvent -= HandleInternalTcpLoginResultEvent; //background

                // On success, Message carries the payload that CheckUser stores as JSON user
                // properties; on failure only the message is passed on.
                _callBackRemoteAuthenticationResult?.Invoke( e.Success ? new RemoteAuthenticationResult() { Success = e.Success, Message = e.Message } : new RemoteAuthenticationResult() { Message = e.Message });
                _callBackRemoteAuthenticationResult = null;
            }
        }

        private void HandleTcpCouldNotConnectTimeoutEvent(object sender, TcpExceptionEventArgs e)
        {
            lock (_locker)
            {
                CommunicationController.Instance.TcpCouldNotConnectTimeoutEvent -= HandleTcpCouldNotConnectTimeoutEvent; //background
                // The connection is switched to offline before the caller learns of the timeout.
                TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Offline, false, false);

                _callBackRemoteAuthenticationResult?.Invoke(new RemoteAuthenticationResult { Message = e.Message });
                _callBackRemoteAuthenticationResult = null;
            }
        }
    }
}
