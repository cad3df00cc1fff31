/*
 * Opens and runs a TLS-protected TCP connection to the server whose host and ports are held in
 * Session, optionally refreshing those values through ServiceHttpClient first. StartTcpClient
 * leads to StartClient, which builds one StateObject per attempt, resolves the host, arms a 10
 * second connection timer and calls BeginConnect on a pool task. ConnectCallback then wraps the
 * socket in an SslStream and starts client authentication, and OnAuthenticateAsClient checks
 * signing and encryption, starts reading and starts a 5 second send timer. ReadCallback collects
 * decoded text until an end marker arrives, splits it into packages for ProcessServerMessage and
 * re-arms the read, while WriteCallback completes sends. Each callback first runs
 * CheckCurrentClient so that a superseded StateObject stops, all failures are handed to
 * TcpConnectionManager.SetTcpErrorState, and CloseTcpClient tears a StateObject down; the two
 * bad-message counters are static and shared by every connection.
 */
using LannoVex.BL;
using LannoVex.BL.LoginProcess;
using LannoVex.DirectoryLicenseService;
using LannoVex.DL;
using LannoVex.Helper;
using LannoVex.RemoteManager.HttpConnector;
using LannoVex.SQLite;
using LannoVex.TaskManagement;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Helper;
using LannoVex.TaskManagement.Sub_Processes;
using LannoVex.UserManagement;
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using TCPIPSocketCommunication;
using Debugger = LannoVex.Debugger;
using TcpClient = System.Net.Sockets.TcpClient;
using Timer = System.Timers.Timer;

namespace LannoVex.RemoteManager.TcpClient
{
    /**
     * The TcpClient provides methods for receiving and sending of data.
     * 
     * In addition special logic such as for synchronization operations is provided.
     * The TcpClient uses a timer class to check for new database changes every 5 sec. which must be transferred to the server.
     * The TcpClient also uses a timer class to verify that no timeouts occur. The timer logic of the TcpClient shuts down the connection to server if no message was send or received within 15 seconds.
     * 
     * The following logic explains how TcpClient "Opens" a new connection:
     *  step 1)
     *      a. First the method TcpConnection.StartConnectionAndSendMessage or an instance of the object TcpTask is called.
     *      b. The TcpConnectionManager is called which takes over the logic to "Open" a new TcpClient instance.
     *      c. If the current instance of TcpClient needs to be restarted the old instance will be deleted first and
     *         the TcpClient static event called CloseCurrentClientEvent will be called.
     *      d. The method StartClient creates a new instance of StateObject.
     *      e. The TcpClient constructor creates the new instance of TcpClient.
     *  step 2)
     *      a. The next step is to find the matching host and IP for the Brararia server.
     *      b. Once the Host and the IP are determined the TcpClient asynchronously connects via Ethernet to the Brararia server.
     *      c. When the connection to server is established the next step is to login the user or to register a new user.
     *      d. The timer for verifying that no timeout occurs is started
     *      e. The header message which was used to start the TcpClient will be send to the server
     * step 3)
     *      The TcpClient is ready for sending and receiving messages which will be parsed and executed on the server.
     */

    internal class BrarariaTcpClient : TCPMessageManager
    {
        /// <summary>
        /// Message for every exception that marks a StateObject as no longer the active connection;
        /// the catch blocks copy it into ErrorMessage before reporting the error state.
        /// </summary>
        private const string TcpClientIsNotValid = "TcpClient is not anymore valid";

        /// <summary>
        /// Counts packages that contain a JSON key marker but do not start with '{'. It is static,
        /// so one counter serves all connections; it is reset after a successful authentication and
        /// again when it reaches 20 in ReadCallback.
        /// </summary>
        private static long _wrongJsonMessageCounter;
        /// <summary>
        /// Counts packages whose Base64 decoding or decompression threw. It follows the same static
        /// sharing and reset rules as the JSON counter.
        /// </summary>
        private static long _wrongBase64MessageCounter;
        /// <summary>
        /// Raised by FireSendMessageTcpClientEvent. Each StateObject created in StartClient
        /// subscribes its HandleCurrentClientSendMessageEvent here.
        /// </summary>
        public static event EventHandler<EventArgs> CurrentClientSendMessageEvent;
        /// <summary>
        /// StartClient adds the handler of each new StateObject. Because the event is static, a
        /// raise reaches every StateObject that is still subscribed, and the
        /// CloseCurrentClientListenerArgs carry the call id that the handlers can match against.
        /// </summary>
        public static event EventHandler<CloseCurrentClientListenerArgs> CloseCurrentClientEvent;
        /// <summary>
        /// Raised by FireCloseCurrentClientEvent before CloseCurrentClientEvent, so these listeners
        /// are notified first.
        /// </summary>
        public static event EventHandler<CloseCurrentClientListenerArgs> CloseCurrentOtherConnectedClientsEvent;
        /// <summary>
        /// Raised on every tick of the 5 second send timer, before any connection check, with a
        /// null sender.
        /// </summary>
        public static event EventHandler<EventArgs> CheckCurrentActionsEvent;

        /// <summary>
        /// Null-checks the delegate before invoking it, so a tick with no subscribers does nothing.
        /// </summary>
        private static void FireCheckCurrentActionsEvent(EventArgs e)
        {
            if (CheckCurrentActionsEvent != null)
                CheckCurrentActionsEvent(null, e);
        }

        /// <summary>
        /// Notifies the other-connection listeners first and then the current-client listeners.
        /// When no current-client listener exists, it tells TcpConnectionManager directly that the
        /// connection with the args' call id is closed, so that state still moves to
        /// ConnectionClosed.
        /// </summary>
        internal static void FireCloseCurrentClientEvent(CloseCurrentClientListenerArgs e)
        {
            if (CloseCurrentOtherConnectedClientsEvent != null)
                CloseCurrentOtherConnectedClientsEvent(null, e);

            if (CloseCurrentClientEvent != null)
            {
                CloseCurrentClientEvent?.Invoke(null, e);
            }
            else
            {
                //try to handle directly by TcpConnectionManager
                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.ConnectionClosed, e.CloseCurrentTcpId);
                Debugger.WriteLine(LoggingType.TcpClient, "No listener for CloseCurrentClientEvent");
            }
        }

        /// <summary>
        /// Instance variant that raises only CloseCurrentClientEvent. Unlike the static method
        /// above, it has no fallback to TcpConnectionManager when nobody listens.
        /// </summary>
        internal void FireCloseClientEvent(CloseCurrentClientListenerArgs e)
        {
            CloseCurrentClientEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Static relay to CurrentClientSendMessageEvent with a null sender; nothing happens when
        /// there are no subscribers.
        /// </summary>
        internal static void FireSendMessageTcpClientEvent(EventArgs e)
        {
            CurrentClientSendMessageEvent?.Invoke(null, e);
        }

        /// <summary>
        /// When an instance name is set, the server properties may be refreshed before connecting.
        /// During the init process a failed refresh is shown to the UI and aborts the start.
        /// Outside init it refreshes only on request, and a failure is only logged, so the current
        /// Session host and ports are used. With an empty instance name it goes straight to
        /// StartClient.
        /// </summary>
        internal void StartTcpClient(int currentTcpClientCallId, string connWithSessionProcessId, Action<string> setConnectionErrors, bool needToAskDlsForServerProperties = false)
        {
            if(!string.IsNullOrEmpty(Session.GetInstance().InstanceName))
            {
                // In the init process the refresh is mandatory and runs without the flag for
                // updating the database and user record.
                if(Session.GetInstance().IsInitProcess)
                {
                    try
                    {
                        ResolveAndLoadServiceInstance();
                    }
                    catch(Exception dlsException)
                    {
                        // Passes the exception message to the UI event and then returns, so
                        // StartClient is never reached and no connection attempt is made.
                        TcpConnection.FireUiEvents(4,0,dlsException.Message);
                        Debugger.WriteLine(LoggingType.TcpClient, "BrarariaTcpClient->StartTcpClient dls exception:" + dlsException.Message + ", stack:" + dlsException.StackTrace);
                        return;
                    }
                }
                 
                else
                {
                    try
                    {
                        // NeedToAskDlsForServerProperties is set by the error paths below when a
                        // connect attempt failed with an instance name present or the connection
                        // was refused, so a restart can ask for fresh properties.
                        if(needToAskDlsForServerProperties == true)
                            ResolveAndLoadServiceInstance(true);
                    }
                    catch(Exception dlsException)
                    {
                        // The failure is swallowed here on purpose of the flow: StartClient still
                        // runs with whatever server values Session already held.
                        Debugger.WriteLine("BrarariaTcpClient->StartTcpClient dls exception:" + dlsException.Message + ", stack:" + dlsException.StackTrace);
                    }

                }
                
                
            }

            StartClient(currentTcpClientCallId, connWithSessionProcessId, setConnectionErrors);
        }

        /// <summary>
        /// Copies the URL, TCP port, HTTP port and instance name from the resolved instance into
        /// Session and notes whether any of them differed. For example, with the same URL,
        /// Session.ServerPort 5000 and instance.TcpPort 5001, the port check sets the flag; the
        /// later checks are skipped because the flag is already true, but all values are still
        /// overwritten. Synchronization values and the user record are updated only when something
        /// changed and the caller asked for it.
        /// </summary>
        private static void ResolveAndLoadServiceInstance(bool shouldUpdateDbAndUserXmlIfChangesAreAvailable = false)
        {
            TcpConnection.FireUiEvents(3,10,"");
            var dlsClient = new ServiceHttpClient(Session.GetInstance().InstanceName);
            var instance = dlsClient.ResolveAndLoadServiceInstance();

            // Each comparison is done before the matching Session value is overwritten; swapping
            // the order would always report no change.
            bool changesAreAvailable = Session.GetInstance().ServerName != instance.Url;
            Session.GetInstance().ServerName = instance.Url;
            if (!changesAreAvailable && Session.GetInstance().ServerPort != instance.TcpPort)
                changesAreAvailable = true;
            Session.GetInstance().ServerPort = instance.TcpPort;
            if (!changesAreAvailable && Session.GetInstance().HttpServerPort != instance.HttpPort)
                changesAreAvailable = true;
            Session.GetInstance().HttpServerPort = instance.HttpPort;
            if (!changesAreAvailable && Session.GetInstance().InstanceName != instance.InstanceName)
                changesAreAvailable = true;
            Session.GetInstance().InstanceName = instance.InstanceName;
            // Both conditions are needed, so the init path, which passes false, never updates the
            // database or the user record even if values changed.
            if (changesAreAvailable && shouldUpdateDbAndUserXmlIfChangesAreAvailable)
            {
                DbMainProcess.UpdateSynchronizationValues();
                UserManager.UpdateInstance(Session.GetInstance().dbName,instance.InstanceName,instance.Url,instance.TcpPort);
            }
        }

        /// <summary>
        /// Builds the per-attempt StateObject, subscribes it to the static events and starts an
        /// asynchronous connect. Errors raised synchronously here, such as DNS failure or an empty
        /// address list, are caught below and reported as StartInitError with the server-property
        /// refresh flag set when an instance name exists.
        /// </summary>
        private void StartClient(int currentTcpClientCallId, string connWithSessionProcessId, Action<string> setConnectionErrors)
        {
            #region [setup statObject]
            Debugger.WriteLine(LoggingType.TcpClient, "BrarariaTcpClient.StartClient #1");
            // The start event is fired before this StateObject subscribes to it further down, so
            // only previously subscribed StateObjects receive it, not the new one.
            TcpConnectionManager.GetInstance().FireNewTcpClientWasStartedEvent();
            // The StateObject carries all per-connection data and is passed as AsyncState through
            // every callback. Its cancellation source is shared with the connection timeout timer.
            StateObject currentConnectionState = new StateObject
            {
                CurrentTcpClientCallId = currentTcpClientCallId,
                SetConnectionErrors = setConnectionErrors,
                ConnectWithSessionProcessId = connWithSessionProcessId,
                MainTcpClientPointer = this,
                BeginConnectCancellationToken = new CancellationTokenSource()
            };
            // The state is set to Starting here and again inside the try block; both use the same
            // call id.
            TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.Starting, currentConnectionState.CurrentTcpClientCallId);
            #endregion [setup statObject]

            //Session has produced a connection error, so we wait 1 seconds.
            //In this time hopefully a connection is successfully recovered
            if (Session.GetInstance().SessionExtension.CurrentErrorCount > 0 && Session.GetInstance().SessionExtension.HoldTcpConnection)
                Thread.Sleep(1000);

            #region [register event handlers]
            // These subscriptions are made before the try block, so they exist even when the
            // connect attempt fails immediately.
            CloseCurrentClientEvent += currentConnectionState.HandleCloseCurrentClientEvent;
            CurrentClientSendMessageEvent += currentConnectionState.HandleCurrentClientSendMessageEvent;
            TcpConnectionManager.GetInstance().NewTcpClientWasStartedEvent += currentConnectionState.HandelNewTcpClientWasStartedEvent;
            #endregion [register event handlers]

            #region [try start TcpClient asynchronously inside try catch statement]
            try
            {
                // Repeats the Starting state inside the guarded region before DNS work begins.
                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.Starting, currentTcpClientCallId);

                #region [connect to remote server]

                
                #region [resolve hostName]
                // Resolution runs synchronously on the calling thread. An unresolvable host makes
                // Dns.GetHostEntry throw, and the general catch reports it as StartInitError.
                var hostName = Session.GetInstance().ServerName;
                Debugger.WriteLine(LoggingType.TcpClient, "GetHostEntry for: " + hostName);
                var ipHostInfo = Dns.GetHostEntry(hostName);
                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.GetDNSHostResolveEnd, currentTcpClientCallId);

                //set the current hostName which will be validated in case a new SSL-Certificate was deployed
                if (Session.GetInstance().sslCertificateConfirmationSettings == null)
                    Session.GetInstance().sslCertificateConfirmationSettings = new CertificateSettings();
                // The certificate settings are created on demand and receive the host name before
                // TLS starts, so certificate validation in the SslStream callback sees the current
                // host.
                Session.GetInstance().sslCertificateConfirmationSettings.RootName = hostName;

                // Only the first resolved address is used. An empty list leads to the exception
                // below, which the general catch reports.
                var hostIpAdress = ipHostInfo.AddressList.FirstOrDefault();
                if (hostIpAdress == null)
                {
                    Debugger.WriteLine(LoggingType.TcpClient, "GetHostEntry for: " + hostName + ", was not successful. Send UiException: Hostname Or Address is not reachable");
                    throw new Exception("Hostname Or Address is not reachable");
                }

                #endregion [resolve hostName]

                #region [connect TcpClient]

                // An IPv6 socket with DualMode can connect to both IPv6 and IPv4 addresses, so
                // whichever address family DNS returned first works. NoDelay disables Nagle
                // batching so small messages go out immediately.
                currentConnectionState.TcpSocketClient = new System.Net.Sockets.TcpClient(AddressFamily.InterNetworkV6)
                {
                    NoDelay = true,
                    Client =
                    {
                        DualMode = true
                    }
                };
                Debugger.WriteLine(LoggingType.TcpClient, $"GetHostEntry for: {hostName}, success. Take first entry with AddressFamily: {hostIpAdress.AddressFamily} and {hostIpAdress} in order to connect TcpClient.");
                Debugger.WriteLine(LoggingType.TcpClient, $"Connecting to: {hostIpAdress}");

                // Short 1 second timeouts apply only during setup. OnAuthenticateAsClient raises
                // all of them to 60 seconds once authentication succeeds.
                currentConnectionState.TcpSocketClient.ReceiveTimeout = currentConnectionState.TcpSocketClient.Client.ReceiveTimeout = 1000;
                currentConnectionState.TcpSocketClient.SendTimeout = currentConnectionState.TcpSocketClient.Client.SendTimeout = 1000;

                // The timer is created only when the StateObject has none. CloseTcpClient sets it
                // back to null.
                if (currentConnectionState.ConnectionTimeoutTimer == null)
                {
                    // If the connect, the SslStream setup and the authentication have not finished
                    // within 10 seconds, the handler reports GeneralTimeout and cancels the token.
                    // Cancelling only keeps the Task.Run delegate from starting if it has not
                    // started yet; it does not abort a BeginConnect already in progress.
                    currentConnectionState.ConnectionTimeoutTimer = new Timer(10000);
                    currentConnectionState.ConnectionTimeoutTimer.Elapsed += (sender, e) =>
                    {
                        // System.Timers.Timer repeats by default, so the handler stops it first;
                        // without this the timeout would be reported again every 10 seconds.
                        currentConnectionState.ConnectionTimeoutTimer.Stop();

                        currentConnectionState.ErrorMessage = "Remote connection timeout";
                        TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.GeneralTimeout, currentConnectionState);
                        currentConnectionState.BeginConnectCancellationToken?.Cancel();
                    };  //method is executed in TCP-Thread
                }
                currentConnectionState.ConnectionTimeoutTimer.Start();

                // BeginConnect is issued from a pool task. Exceptions it throws synchronously are
                // caught inside the task, because they would not reach the catch blocks of this
                // method.
                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.BeginConnect, currentTcpClientCallId);
                // Create a task on the existing scheduler
                Task.Run(() =>
                {
                    try
                    {
                        // ConnectCallback receives the StateObject as AsyncState and continues the
                        // connection there.
                        currentConnectionState.TcpSocketClient.BeginConnect(hostIpAdress, Session.GetInstance().ServerPort, ConnectCallback, currentConnectionState);
                    }
                    catch(Exception e)
                    {
                        currentConnectionState.ErrorMessage = e.Message;
                        // The refresh flag is set only when an instance name exists, because there
                        // is no service instance to resolve otherwise.
                        currentConnectionState.NeedToAskDlsForServerProperties = !string.IsNullOrEmpty(Session.GetInstance().InstanceName);
                        
                        TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.StartInitError, currentConnectionState);
                        Debugger.WriteLine("StartClientNew exception:{0}, stack:{1}", e.Message, e.StackTrace);
                    }
                    
                }, currentConnectionState.BeginConnectCancellationToken.Token);
                ;
                #endregion [connect TcpClient]

                #endregion [connect to remote server]
            }
            catch (AggregateException ae)
            {
                // This catch applies only if an AggregateException reaches the outer try. Handle
                // returns true for each inner exception, so none is rethrown and each one is
                // reported separately as StartInitError.
                Debugger.WriteLine(LoggingType.TcpClient, "Caught aggregate exception-Task.Wait behavior");
                ae.Handle(ex =>
                {
                    currentConnectionState.ErrorMessage = ex.Message;
                    currentConnectionState.NeedToAskDlsForServerProperties = !string.IsNullOrEmpty(Session.GetInstance().InstanceName);
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.StartInitError, currentConnectionState);
                    Debugger.WriteLine(LoggingType.TcpClient, "Exception:{0}, stack:{1}", ex.Message, ex.StackTrace);
                    return true;
                });
            }
            catch (Exception e)
            {
                // Covers DNS failures, the empty address list and timer or socket setup errors.
                // The StateObject stays subscribed to the static events.
                currentConnectionState.ErrorMessage = e.Message;
                currentConnectionState.NeedToAskDlsForServerProperties = !string.IsNullOrEmpty(Session.GetInstance().InstanceName);
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.StartInitError, currentConnectionState);
                Debugger.WriteLine(LoggingType.TcpClient, "Exception:{0}, stack:{1}", e.Message, e.StackTrace);
            }
            #endregion [try start TcpClient asynchronously inside try catch statement]
        }


        #region Tcp-Callback-Methods
        //This callback method will be called after the TcpClient connection is established. It starts the task for login process.
        private static void ConnectCallback(IAsyncResult ar)
        {
            // Runs on an I/O thread when the connect attempt completes, whether it succeeded or
            // failed; EndConnect decides which.
            Debugger.WriteLine(LoggingType.TcpClient, "ConnectCallback #1");

            // A null result, an incomplete result or a missing StateObject or socket ends the
            // callback silently, without setting any error state.
            if (ar == null)
                return;

            if (!ar.IsCompleted)
                return;

            var currentConnectionState = ar.AsyncState as StateObject;

            if (currentConnectionState?.TcpSocketClient == null)
                return;

            try
            {
                #region [finalize initialization and open connection]
                #region [check TcpClient]
                // Checked before EndConnect, so a closed or superseded StateObject throws and is
                // reported instead of going on to set up TLS.
                CheckCurrentClient(currentConnectionState);
                #endregion [check TcpClient]

                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.ConnectCallback, currentConnectionState.CurrentTcpClientCallId);

                #region [Finalize the pending asynchronous connection request with end connect]
                Debugger.WriteLine(LoggingType.TcpClient, "Connecting the server. #1");
                // When the underlying socket is already gone, the timeout timer is stopped and any
                // error from stopping it is ignored; EndConnect below still runs.
                if (currentConnectionState.TcpSocketClient.Client == null)
                    try
                    {
                        currentConnectionState.ConnectionTimeoutTimer.Stop();
                    }
                    catch
                    {
                    }
                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.EndConnect, currentConnectionState.CurrentTcpClientCallId);
                // EndConnect rethrows a failed connect, typically as a SocketException, which the
                // SocketException catch handles.
                currentConnectionState.TcpSocketClient.EndConnect(ar);
                #endregion [Finalize the pending asynchronous connection request with end connect]

                #region [check the connection status]
                // Checked again after connecting, because the session may have restarted while the
                // connect was pending; a mismatch abandons this connection.
                if (currentConnectionState.ConnectWithSessionProcessId != Session.GetInstance().SessionProcessID)
                {
                    throw new Exception(TcpClientIsNotValid);
                }
                #endregion [check the connection status]

                #endregion [finalize initialization and open connection]

                #region [finalize secure connection]
                Debugger.WriteLine(LoggingType.TcpClient, "Connecting the server. #2");
                #region [open secure SslStream] 
                try
                {
                    TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.StartCreateSSLStream, currentConnectionState.CurrentTcpClientCallId);
                    // NoDelay is set on both the TcpClient and its socket again now that the
                    // connection exists.
                    currentConnectionState.TcpSocketClient.NoDelay = currentConnectionState.TcpSocketClient.Client.NoDelay = true;
                    NetworkStream networkStream = currentConnectionState.TcpSocketClient.GetStream();
                    // With leaveInnerStreamOpen set to false, disposing the SslStream also closes
                    // the NetworkStream. Certificate validation is delegated to
                    // RemoteSslAuthentication together with the StateObject.
                    currentConnectionState.TcpSocketSslStream = new SslStream(networkStream,
                        false,
                        (sender, certificate, chain, sslPolicyErrors) =>
                            RemoteSslAuthentication.ValidateServerCertificate(currentConnectionState, certificate,
                                chain, sslPolicyErrors));
                    TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.EndCreateSSLStream, currentConnectionState.CurrentTcpClientCallId);
                }
                catch (Exception e)
                {
                    // The specific CreateSSLStreamError is reported here. The wrapped rethrow then
                    // reaches the general catch below, which reports ConnectionCallBackError as
                    // well.
                    currentConnectionState.ErrorMessage = e.Message;
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.CreateSSLStreamError, currentConnectionState);
                    throw new Exception("Could not establish SslStream, Exception:" + e.Message);
                }

                // Guards against a null stream even though the constructor path either assigns the
                // stream or throws.
                if (currentConnectionState.TcpSocketSslStream == null)
                {
                    throw new Exception("could not establish sslStream");
                }
                #endregion [open secure SslStream] 

                #endregion [finalize secure connection]

                #region [start authentication][Async TCP thread]
                //at this point we are Remote TCP thread mode. This code can't handle exceptions directly.

                #region [start authentication]
                Debugger.WriteLine(LoggingType.TcpClient, "Connecting the server. #3");
                // Restarts the 10 second timeout so that it also covers the TLS handshake.
                // OnAuthenticateAsClient stops it after success.
                currentConnectionState.ConnectionTimeoutTimer.Start();
                #endregion [start timer for verifying timeout]

                Debugger.WriteLine(LoggingType.TcpClient, "Connecting the server. #3a");
                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.StartAuthenticateAsClient, currentConnectionState.CurrentTcpClientCallId);
                // The ServerName from Session is passed as the TLS target host, so the certificate
                // is checked against that name, and OnAuthenticateAsClient continues the setup.
                currentConnectionState.TcpSocketSslStream.BeginAuthenticateAsClient(Session.GetInstance().ServerName,
                        OnAuthenticateAsClient, currentConnectionState);
                #endregion [start authentication][Async TCP thread]
            }
            catch (ObjectDisposedException oe)
            {
                //triggered, when Session is closed
                Debugger.WriteLine(LoggingType.TcpClient, "ConnectCallback, ObjectDisposedException:{0}, stack:{1}", oe.Message, oe.StackTrace);
                // Disposal during shutdown is reported with an empty error message instead of the
                // exception text.
                currentConnectionState.ErrorMessage = "";
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.ConnectionCallBackError, currentConnectionState);
            }
            catch (AggregateException ae)
            {
                Debugger.WriteLine(LoggingType.TcpClient, "Caught aggregate exception-ConnectCallback behavior");
                // Each inner exception is reported as StartInitError and marked handled, so
                // nothing escapes this callback.
                ae.Handle(ex =>
                {
                    currentConnectionState.ErrorMessage = ex.Message;
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.StartInitError, currentConnectionState);
                    Debugger.WriteLine(LoggingType.TcpClient, "ConnectCallback,AggregateException:{0}, stack:{1}", ex.Message, ex.StackTrace);
                    return true;
                });
            }
            catch (SocketException se)
            {
                //Target machine actively refused connection // connection refused error 10061
                //Example Reason why the error appear: The port for the server is blocked by a firewall and only blocks the TCP-Request
                currentConnectionState.NeedToAskDlsForServerProperties = se.ErrorCode == 10061;
                // The refresh flag is replaced on every SocketException: it is true only for the
                // refused-connection code and false otherwise.
                Debugger.WriteLine(LoggingType.TcpClient, "ConnectCallback, SocketException:{0}, stack:{1}", se.Message, se.StackTrace);
                currentConnectionState.ErrorMessage = se.Message;
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.ConnectionCallBackError, currentConnectionState);
            }
            catch (Exception e)
            {
                // Any other failure, including the TcpClientIsNotValid exceptions from the checks
                // above, is reported as ConnectionCallBackError.
                Debugger.WriteLine(LoggingType.TcpClient, "ConnectCallback, exception:{0}, stack:{1}", e.Message, e.StackTrace);
                currentConnectionState.ErrorMessage = e.Message;
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.ConnectionCallBackError, currentConnectionState);
            }
        }
        
         
        //these callback methods are called by Async TCP methods, handle serious errors thrown on Async TCP methods
        private static void OnAuthenticateAsClient(IAsyncResult ar)
        {
            // Continues the setup once the TLS handshake completes. On success it switches the
            // connection to its long-lived mode: 60 second timeouts, a read loop and the 5 second
            // send timer.
            Debugger.WriteLine(LoggingType.TcpClient, "OnAuthenticateAsClient #4");
            // The same silent guards as in ConnectCallback: a null or incomplete result, or a
            // missing StateObject, ends the callback without setting any error state.
            if (ar == null)
                return;

            if (!ar.IsCompleted)
                return;

            var currentConnectionState = ar.AsyncState as StateObject;

            if (currentConnectionState == null)
                return;

            // The variable is typed dynamic and assigned the StateObject's stream before the
            // handshake is finished, so the catch blocks can dispose that stream.
            dynamic sslStream = true;
            try
            {
                sslStream = currentConnectionState.TcpSocketSslStream;
                // EndAuthenticateAsClient throws if the handshake failed or the certificate
                // callback rejected the server; that exception is handled by the catch blocks
                // below as an AuthenticateAsClient error.
                sslStream.EndAuthenticateAsClient(ar);
                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.EndAuthenticateAsClient, currentConnectionState.CurrentTcpClientCallId);
                // Checked after the handshake, so a StateObject that was closed or superseded
                // meanwhile does not start reading.
                CheckCurrentClient(currentConnectionState);

                #region [validate TcpSocketSslStream]
                // Both checks must pass. Each failure first reports its own specific error state,
                // and the throw then makes the general catch report AuthenticateAsClient and
                // dispose the stream.
                if (!currentConnectionState.TcpSocketSslStream.IsSigned)
                {
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.SSLStreamIsSignedError, currentConnectionState);
                    throw new Exception("Connection is not Signed");
                }
                if (!currentConnectionState.TcpSocketSslStream.IsEncrypted)
                {
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.SSLStreamIsEncryptedError, currentConnectionState);
                    throw new Exception("Connection is not Encrypted");
                }
                #endregion [validate TcpSocketSslStream]

                #region [begin asynchronous reading of TCP messages]
                Debugger.WriteLine(LoggingType.TcpClient, "Connecting the server. #4a");
                // The chained assignment is evaluated from the innermost value outward, so all six
                // read and write timeouts on the stream, the client and the socket become 60000
                // ms.
                currentConnectionState.TcpSocketClient.Client.ReceiveTimeout = (currentConnectionState.TcpSocketClient.Client.SendTimeout = (currentConnectionState.TcpSocketClient.SendTimeout = (currentConnectionState.TcpSocketClient.ReceiveTimeout = (currentConnectionState.TcpSocketSslStream.WriteTimeout = (currentConnectionState.TcpSocketSslStream.ReadTimeout = 60000)))));
                // The empty-message backoff and both shared bad-message counters start from zero
                // on every newly authenticated connection.
                currentConnectionState.MessageWasEmpty = 0;
                _wrongJsonMessageCounter = 0;
                _wrongBase64MessageCounter = 0;
                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.BeginRead, currentConnectionState.CurrentTcpClientCallId);
                // One MessageBuffer is reused by every read. ReadCallback issues the next
                // BeginRead itself, which keeps exactly one read outstanding.
                currentConnectionState.TcpSocketSslStream.BeginRead(currentConnectionState.MessageBuffer, 0, currentConnectionState.MessageBuffer.Length, ReadCallback, currentConnectionState);
                #endregion [begin reading of TCP messages]

                #region [start timer for verifying timeout]
                // The connection timeout timer is stopped only after the first read has been
                // issued, because authentication is now complete.
                Debugger.WriteLine(LoggingType.TcpClient, "Connecting the server. #5a");
                //stop timer because authentication was successful, start sending messages
                currentConnectionState.ConnectionTimeoutTimer.Stop();
                #endregion [start timer for verifying timeout]
                #region [start sending messages]
                Debugger.WriteLine(LoggingType.TcpClient, "Connecting the server. #6a");
                // Create a timer with a 5 sec (5000) interval. Used for sending synchronizations and keeping connection active with CHECK message
                if (currentConnectionState.SendMessageTimer == null)
                {
                    // The timer repeats every 5 seconds, but the handler stops it on entry and
                    // restarts it only at the end, so two ticks never overlap. The StateObject,
                    // not the timer, is passed as sender.
                    currentConnectionState.SendMessageTimer = new Timer(5000);
                    currentConnectionState.SendMessageTimer.Elapsed += 
                        (sender, e) =>
                        {
                            HandleElapsedCheckMessageTimer(currentConnectionState, e);
                        };  //method is executed in TCP-Thread
                }

                // Started on every successful authentication; it is created only the first time
                // and reused afterwards.
                currentConnectionState.SendMessageTimer.Start();
                #endregion [start sending messages]

                // Signals the UI that the connection is ready; the meaning of the arguments
                // belongs to TcpConnection.
                TcpConnection.FireUiEvents(1,0,"");
            }
            catch (ObjectDisposedException oe)
            {
                //will occur if Session is closed during one transmission transaction
                Debugger.WriteLine(LoggingType.TcpClient, "AuthenticateAsClient, ObjectDisposedException:{0}, stack:{1}", oe.Message, oe.StackTrace);
                currentConnectionState.ErrorMessage = "";
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.AuthenticateAsClient, currentConnectionState);
                // The stream from the StateObject is disposed so that a failed handshake does not
                // leave it open.
                sslStream?.Dispose();
            }
            catch (AggregateException ae)
            {
                Debugger.WriteLine(LoggingType.TcpClient, "Caught aggregate exception-OnAuthenticateAsClient behavior");
                ae.Handle(ex =>
                {
                    Debugger.WriteLine(LoggingType.TcpClient, "AuthenticateAsClient, AggregateException:{0}, stack:{1}", ex.Message, ex.StackTrace);
                    currentConnectionState.ErrorMessage = ex.Message;
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.AuthenticateAsClient, currentConnectionState);
                    // Each inner exception reports the AuthenticateAsClient state, disposes the
                    // stream and is marked handled.
                    sslStream?.Dispose();
                    return true;
                });
            }
            catch (Exception e)
            {
                Debugger.WriteLine(LoggingType.TcpClient, "AuthenticateAsClient, exception:{0}, stack:{1}", e.Message, e.StackTrace);
                currentConnectionState.ErrorMessage = e.Message;
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.AuthenticateAsClient, currentConnectionState);
                sslStream?.Dispose();
            }
        }

        
        /// <summary>
        /// Handles each tick of the send timer; sender is the StateObject. The timer is restarted
        /// only when the tick finishes normally, so after a receive timeout or an exception the
        /// tick loop ends. Example: LastReceivedMessage 12:00:00 and a tick at 12:00:16 gives
        /// 12:00:15 &lt; 12:00:16, so GeneralTimeout is reported and the timer stays stopped.
        /// </summary>
        private static void HandleElapsedCheckMessageTimer(object sender, ElapsedEventArgs e)
        {
            // The event fires before the null check and before any connection check, so listeners
            // are called on every tick even when the connection turns out to be invalid.
            FireCheckCurrentActionsEvent(e);
            var currentConnectionState = (StateObject) sender;
            if(currentConnectionState == null)
                return;
            // Stopping first keeps a slow tick, such as one that queues background work, from
            // overlapping with the next one.
            currentConnectionState.SendMessageTimer.Stop();
            try
            {
                #region [check TcpClient]
                // A closed or superseded StateObject throws here, and the catch below ends the
                // timer loop for it.
                CheckCurrentClient(currentConnectionState);
                #endregion [check TcpClient]

                #region [check timeout by data receive]
                // LastReceivedMessage is refreshed on every completed read in ReadCallback, so 15
                // seconds without any read completion counts as a dead connection.
                if (currentConnectionState.LastReceivedMessage.AddSeconds(15) < DateTime.Now)
                {
                    Debugger.WriteLine(LoggingType.TcpClient, "Fire: no answer from server, trigger lastReceivedMessage :{0}", currentConnectionState.LastReceivedMessage);
                    currentConnectionState.ErrorMessage = "no answer from server";
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.GeneralTimeout, currentConnectionState);
                    return; // If connection is broken, exit method before the timer is restarted
                }
                #endregion [check timeout by data receive]

                #region [check timeout by CHECK msg]
                // While the OAuth UI-input flag is set, a CHECK is sent whenever nothing was
                // written in the last 10 seconds; this does not depend on the user being
                // authenticated.
                if (Session.GetInstance().CurrentOAuthValues.ReceivedOauthUiInputRequestKeepTcpClientAliveWithHandshakeMessage &&
                    currentConnectionState.LastSendMessage.AddSeconds(10) < DateTime.Now)
                {
                    TcpConnection.SendMessage(DataContract.Server, new TcpTransferParameter
                    {
                        SubType = "CHECK"
                    });
                }
                #endregion [check timeout by CHECK msg]

                #region [keep connection alive asynchronously with a CHECK message]
                //with each check message the activities executed in TCP message-queue-order:
                //-send message-queue
                //-receive message-queue
                //-and http message-queue
                if (Session.GetInstance().IsAuthentificated &&
                    LocalDatabaseSwitch.MainDbIsOpen &&
                    currentConnectionState.LastSendMessage.AddSeconds(10) < DateTime.Now)
                {
                    TcpConnection.SendMessage(DataContract.Server, new TcpTransferParameter
                    {
                        SubType = "CHECK"
                    });

                    #region [check open tasks assigned by this user]
                    // Four jobs go to the Sync background queue on each qualifying tick: open send
                    // tasks, open receiving tasks, and two HttpClientCommunicationManager passes
                    // with arguments 10 and 20, the last one at High priority.
                    TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                    {

                        Debugger.WriteLine(LoggingType.TcpClient, "Check open sendTasks");
                        TaskManager.SendTasks(false);
                    }, PqMsgPriority.Medium);
                    #endregion [check open tasks assigned by this user]

                    #region [check open receiving tasks]
                    TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                    {
                        Debugger.WriteLine(LoggingType.TcpClient, "Process open receivingTasks");
                        ProcessReceivingTask.ProcessOpenTaskEntries();
                    }, PqMsgPriority.Medium);
                    #endregion [check open receiving tasks]

                    #region [check open http sending tasks]
                    TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                    {
                        Debugger.WriteLine(LoggingType.TcpClient, "Check open http sending Tasks");
                        var httpManager = new HttpClientCommunicationManager();
                        // A new manager is created for each queued job, so no manager state is
                        // carried over between ticks.
                        httpManager.MainProcess(10); 
                    }, PqMsgPriority.Medium);
                    #endregion [check open http sending tasks]

                    #region [check open http receiving tasks]
                    TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                    {
                        Debugger.WriteLine(LoggingType.TcpClient, "Check open http receiving Tasks");
                        var httpManager = new HttpClientCommunicationManager();
                        httpManager.MainProcess(20);
                    }, PqMsgPriority.High);
                    #endregion [check open http receiving tasks]
                }
                #endregion [keep connection alive asynchronously with a CHECK message]
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.TcpClient, "HandleElapsedCheckMessageTimer, exception:{0}, stack:{1}", ex.Message, ex.StackTrace);
                // Any exception, including the validity checks, is reported as WriteCallbackError,
                // and the return leaves the timer stopped.
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.WriteCallbackError, currentConnectionState);
                return;
            }
            // Reached only when no timeout was detected and no exception occurred, which keeps the
            // 5 second loop going.
            currentConnectionState.SendMessageTimer.Start();
        }
        /// <summary>
        /// Throws TcpClientIsNotValid when the SslStream exists but cannot read or write, when the
        /// StateObject is closed, when the session process id has changed, or when
        /// TcpConnectionManager has moved on to another call id. The stream checks are skipped
        /// while no SslStream exists, which is the case during ConnectCallback. In the last two
        /// cases the socket is first shut down in both directions, so that pending I/O on it ends.
        /// </summary>
        private static void CheckCurrentClient(StateObject currentConnectionState)
        {
            if (currentConnectionState.TcpSocketSslStream != null)
            {
                if (!currentConnectionState.TcpSocketSslStream.CanRead)
                {
                    throw new Exception(TcpClientIsNotValid);
                }
                if (!currentConnectionState.TcpSocketSslStream.CanWrite)
                {
                    throw new Exception(TcpClientIsNotValid);
                }
            }

            if (currentConnectionState.IsClosed)
            {
                throw new Exception(TcpClientIsNotValid);
            }

            if (currentConnectionState.ConnectWithSessionProcessId != Session.GetInstance().SessionProcessID)
            {
                currentConnectionState.TcpSocketClient?.Client?.Shutdown(SocketShutdown.Both);
                throw new Exception(TcpClientIsNotValid);
            }

            // This is the check that stops callbacks of an older attempt once a newer StartClient
            // has registered another call id with the manager.
            if (TcpConnectionManager.GetInstance().CurrentTcpClientCallId != currentConnectionState.CurrentTcpClientCallId)
            {
                currentConnectionState.TcpSocketClient?.Client?.Shutdown(SocketShutdown.Both);
                throw new Exception(TcpClientIsNotValid);
            }
        }

        /// <summary>
        /// Completes one read, appends the decoded text to IncomingDataSb and, once the text ends
        /// with an end marker, processes every package and issues the next read. The loop stays
        /// alive only through the BeginRead calls in this method; any path that returns or throws
        /// without one stops reading for this StateObject.
        /// </summary>
        private static void ReadCallback(IAsyncResult ar)
        {
            if (ar == null)
                return;

            if (!ar.IsCompleted)
                return;

            var currentConnectionState = ar.AsyncState as StateObject;

            if (currentConnectionState == null)
                return;

            try
            {
                #region [check TcpClient]
                // Validity is checked before EndRead, so a superseded connection throws and does
                // not process data.
                CheckCurrentClient(currentConnectionState);
                #endregion [check TcpClient]

                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.ReadCallback, currentConnectionState.CurrentTcpClientCallId);
                // The timestamp is set before EndRead, so even a zero-byte or partial read resets
                // the 15 second receive timeout in the send timer.
                currentConnectionState.LastReceivedMessage = DateTime.Now;
                var bytesRead = currentConnectionState.TcpSocketSslStream.EndRead(ar);

                #region [receive data]
                // A zero-byte read means the peer closed its side. The method returns without a
                // new BeginRead or an error state, and the send timer's 15 second check reports
                // the silence later.
                if (bytesRead == 0)  //means end of file
                {
                    Debugger.WriteLine("BrarariaTcpClient->ReadCallback, message byteCount == 0");
                    return;
                }
                //the last buffer may not be filled with data, so we get only the received data with this formular
                if (currentConnectionState.IncomingDataSb == null)
                    currentConnectionState.IncomingDataSb = new StringBuilder();
                // The Decoder kept on the StateObject keeps partial multi-byte sequences between
                // calls, so a character split across two reads is completed on the next read
                // instead of being corrupted.
                var incomingDecoder = currentConnectionState.IncomingDataDecoder;
                var incomingChars = new char[incomingDecoder.GetCharCount(currentConnectionState.MessageBuffer, 0, bytesRead)];
                var incomingCharCount = incomingDecoder.GetChars(currentConnectionState.MessageBuffer, 0, bytesRead, incomingChars, 0);
                currentConnectionState.IncomingDataSb.Append(incomingChars, 0, incomingCharCount);
                #endregion [receive data]

                // The whole accumulated text is inspected, not only the newly decoded chunk.
                var currentMessageBuffer = currentConnectionState.IncomingDataSb.ToString();
                Debugger.WriteLine("BrarariaTcpClient->ReadCallback, currentMessageBuffer:" + currentMessageBuffer);

                #region [listen for more data]
                //NOT all data is received yet, so start reading again if last message package do not contain a <EOS> token
                if (!currentMessageBuffer.EndsWith("<EOS>") && !currentMessageBuffer.EndsWith("<EOSC>"))
                {
                    // The text does not end with an end marker yet, so another read is issued and
                    // the collected text is kept.
                    currentConnectionState.TcpSocketSslStream.BeginRead(currentConnectionState.MessageBuffer, 0, currentConnectionState.MessageBuffer.Length, ReadCallback, currentConnectionState);
                    return;
                }
                #endregion [listen for more data]

                // Text of five characters or fewer, for example a lone "<EOS>", is treated as
                // empty. The sleep grows by 10 ms for each consecutive empty message (10, 20, 30
                // ms and so on), and IncomingDataSb is not cleared, so the next read appends to
                // it.
                if (currentConnectionState.IncomingDataSb.Length <= 5)
                {
                    //sometimes empty messages are coming. We ignoring this messages and sleep increasingly longer with each occurrence
                    currentConnectionState.MessageWasEmpty += 1;
                    Thread.Sleep(10 * currentConnectionState.MessageWasEmpty);
                    currentConnectionState.TcpSocketSslStream.BeginRead(currentConnectionState.MessageBuffer, 0, currentConnectionState.MessageBuffer.Length, ReadCallback, currentConnectionState);
                    return;
                }

                // Checked before dispatching, so messages that arrive after a session restart are
                // not processed under the new session.
                if (currentConnectionState.ConnectWithSessionProcessId != Session.GetInstance().SessionProcessID)
                {
                    throw new Exception(TcpClientIsNotValid);
                }

                Debugger.WriteLine(LoggingType.TcpClient, "Incoming raw Message: {0} ;length:{1}; wrong msg count: Json:{2} Base64:{3}", currentMessageBuffer, currentMessageBuffer.Length, _wrongJsonMessageCounter, _wrongBase64MessageCounter);

                // Both end markers are turned into one separator before splitting. Example:
                // "A<EOS>B<EOSC>" becomes "A<?|?>B<?|?>", which splits into "A", "B" and a
                // trailing empty string that the loop skips.
                currentMessageBuffer = currentMessageBuffer.Replace("<EOSC>", "<?|?>").Replace("<EOS>", "<?|?>");
                if (!currentMessageBuffer.EndsWith("<?|?>", StringComparison.Ordinal))
                {
                    Thread.Sleep(150);
                    currentConnectionState.TcpSocketSslStream.BeginRead(currentConnectionState.MessageBuffer, 0, currentConnectionState.MessageBuffer.Length, ReadCallback, currentConnectionState);
                    return;
                }
                // A complete message resets the empty-message backoff.
                currentConnectionState.MessageWasEmpty = 0;

                // StringSplitOptions.None keeps empty entries, so the IsNullOrEmpty check in the
                // loop is what skips them.
                var currentMessagePackages = currentMessageBuffer.Split(new string[] { "<?|?>" },
                    StringSplitOptions.None);
                foreach (string messagePackage in currentMessagePackages)
                {
                    if (!String.IsNullOrEmpty(messagePackage))
                    {
                        // Packages containing the two characters quote and colon are treated as
                        // JSON text; all others are treated as Base64-encoded compressed data.
                        if (messagePackage.IndexOf("\":", StringComparison.Ordinal) != -1)
                        {
                            // A JSON-looking package that does not start with '{' raises the
                            // shared counter but is still processed while the counter is 20 or
                            // lower.
                            if (messagePackage[0] != '{')
                                _wrongJsonMessageCounter++;
                            if (_wrongJsonMessageCounter <= 20)
                                ProcessServerMessage(messagePackage);
                        }
                        else
                        {
                            // Fewer than four characters cannot form a full Base64 group, so the
                            // package is logged and skipped without touching the counter.
                            if (messagePackage.Length < 4)
                            {
                                Debugger.WriteLine(LoggingType.Socket_DataReceived, "Incoming Message FromBase64String is not a valid base64 string value: {0}; length: {1}", messagePackage, messagePackage.Length);
                                continue;
                            }
                            try
                            {
                                // Decoding is skipped once more than 20 failures have been
                                // counted, but the package text is still parsed by
                                // FromBase64String first.
                                if (_wrongBase64MessageCounter <= 20)
                                    ProcessServerMessage(ByteArrayHelper.DecompressByteArrayToString(Convert.FromBase64String(messagePackage)));
                            }
                            catch (Exception eFromBase64String)
                            {
                                _wrongBase64MessageCounter++;
                                Debugger.WriteLine(LoggingType.Socket_DataReceived, "Incoming Message Exception for FromBase64String: {0}; value:{1}", eFromBase64String.Message, messagePackage);
                                // The rethrow ends the loop. The general catch reports
                                // BeginReadCallbackError and issues no new read, and
                                // IncomingDataSb keeps its text because the Clear below is
                                // skipped.
                                throw;
                            }
                        }
                    }
                }

                // The buffer is cleared only after every package of the message has been handled.
                currentConnectionState.IncomingDataSb?.Clear();
                // Reaching 20 of either kind of bad package resets that counter and throws, so the
                // general catch reports BeginReadCallbackError and the connection stops reading.
                if (_wrongJsonMessageCounter >= 20)
                {
                    _wrongJsonMessageCounter = 0;
                    throw new Exception("Start new TcpClient because, to many receiving messages are incomplete");
                }

                if (_wrongBase64MessageCounter >= 20)
                {
                    _wrongBase64MessageCounter = 0;
                    throw new Exception("Start new TcpClient because, to many receiving messages are incomplete");
                }

                // Issues the next read, which keeps the receive loop running for this StateObject.
                currentConnectionState.TcpSocketSslStream.BeginRead(currentConnectionState.MessageBuffer, 0, currentConnectionState.MessageBuffer.Length, ReadCallback, currentConnectionState);
            }
            catch (ObjectDisposedException)
            {
                //triggered, when Session is closed
                currentConnectionState.ErrorMessage = "";
                // As in the other callbacks, disposal is reported with an empty error message.
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.BeginReadCallbackError, currentConnectionState);
            }
            catch (SocketException se)
            {

                currentConnectionState.ErrorMessage = se.Message;
                // The refresh flag is replaced on each SocketException: it is true only for the
                // refused-connection code.
                currentConnectionState.NeedToAskDlsForServerProperties = se.ErrorCode == 10061;
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.BeginReadCallbackError, currentConnectionState);
                Debugger.WriteLine(LoggingType.TcpClient, "ReadCallback, SocketException:{0}, stack:{1}", se.Message, se.StackTrace);
            }
            catch (System.IO.IOException ie)
            {
                // When the IOException wraps another exception, the inner message is stored
                // because it names the actual cause; both branches report BeginReadCallbackError.
                if (ie.InnerException != null)
                {
                    currentConnectionState.ErrorMessage = ie.InnerException.Message;
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.BeginReadCallbackError, currentConnectionState);
                    Debugger.WriteLine(LoggingType.TcpClient, "ReadCallback, IOException:{0}, stack:{1}", ie.Message, ie.StackTrace);
                }
                else
                {
                    currentConnectionState.ErrorMessage = ie.Message;
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.BeginReadCallbackError, currentConnectionState);
                    Debugger.WriteLine(LoggingType.TcpClient, "ReadCallback, IOException:{0}, stack:{1}", ie.Message, ie.StackTrace);
                }
            }
            catch (AggregateException ae)
            {
                Debugger.WriteLine("Caught aggregate exception-ReadCallback behavior");
                ae.Handle(ex =>
                {
                    // Each inner exception is reported and marked handled, so nothing escapes the
                    // I/O thread.
                    currentConnectionState.ErrorMessage = ex.Message;
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.BeginReadCallbackError, currentConnectionState);
                    Debugger.WriteLine(LoggingType.TcpClient, "ReadCallback, AggregateException:{0}, stack:{1}", ex.Message, ex.StackTrace);
                    return true;
                });
            }
            catch (Exception e)
            {
                currentConnectionState.ErrorMessage = e.Message;
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.BeginReadCallbackError, currentConnectionState);
                Debugger.WriteLine(LoggingType.TcpClient, "ReadCallback, exception:{0}, stack:{1}", e.Message, e.StackTrace); 
            }
        }

        /// <summary>
        /// Completes an asynchronous write. It updates LastSendMessage, which the send timer uses
        /// for its 10 second CHECK gate, clears IsCurrentlySending and removes the sent message
        /// from the manager's queue by CurrentSendMessageId. The result is not null-checked here,
        /// unlike the other callbacks. When EndWrite throws, the lines after it do not run, so the
        /// flag and the queue entry stay as they were.
        /// </summary>
        internal static void WriteCallback(IAsyncResult ar)
        {
            var currentConnectionState = ar.AsyncState as StateObject;
            if (currentConnectionState == null)
                return;
            try
            {
                #region [check TcpClient]
                // A superseded or closed StateObject throws before EndWrite and is reported as
                // WriteCallbackError.
                CheckCurrentClient(currentConnectionState);
                #endregion [check TcpClient]
            
                #region [post Send method]
                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.WriteCallbackBegin, currentConnectionState.CurrentTcpClientCallId);
                currentConnectionState.TcpSocketSslStream.EndWrite(ar);
                currentConnectionState.LastSendMessage = DateTime.Now;
                // The flag is cleared only after EndWrite has returned successfully.
                currentConnectionState.IsCurrentlySending = false;

                //first delete message from queue, because processing of this data must be taken out
                TcpConnectionManager.GetInstance().RemoveMessageFromMessageQueue(currentConnectionState.CurrentSendMessageId);

                // The end state is set only after the message has been removed from the queue.
                TcpConnectionManager.GetInstance().SetTcpClientCurrentState(TcpClientCurrentState.WriteCallbackEnd, currentConnectionState.CurrentTcpClientCallId);
                #endregion [post Send method]
            }
            catch (ObjectDisposedException)
            {
                //triggered, when Session is closed
                currentConnectionState.ErrorMessage = "";
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.WriteCallbackError, currentConnectionState);
            }
            catch (SocketException se)
            {
                // Socket failures during the write are reported as WriteCallbackError.
                currentConnectionState.ErrorMessage = se.Message;
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.WriteCallbackError, currentConnectionState);
                Debugger.WriteLine(LoggingType.TcpClient, "WriteCallback, SocketException:" + se.Message + ", stack:" + se.StackTrace);
            }
            catch (AggregateException ae)
            {
                Debugger.WriteLine("Caught aggregate exception-WriteCallback behavior");
                ae.Handle(ex =>
                {
                    currentConnectionState.ErrorMessage = ex.Message;
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.BeginReadCallbackError, currentConnectionState);
                    Debugger.WriteLine(LoggingType.TcpClient, "WriteCallback, AggregateException:{0}, stack:{1}", ex.Message, ex.StackTrace);
                    return true;
                });
            }
            catch (System.IO.IOException ie)
            {
                if (ie.InnerException != null)
                {
                    // Prefers the inner exception message, as in ReadCallback.
                    currentConnectionState.ErrorMessage = ie.InnerException.Message;
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.WriteCallbackError, currentConnectionState);
                    Debugger.WriteLine(LoggingType.TcpClient, "WriteCallback, IOException:{0}, stack:{1}", ie.Message, ie.StackTrace);
                }
                else
                {
                    currentConnectionState.ErrorMessage = ie.Message;
                    TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.WriteCallbackError, currentConnectionState);
                    Debugger.WriteLine(LoggingType.TcpClient, "WriteCallback, IOException:{0}, stack:{1}", ie.Message, ie.StackTrace);
                }
            }
            catch (Exception e)
            {
                currentConnectionState.ErrorMessage = e.Message;
                TcpConnectionManager.GetInstance().SetTcpErrorState(TcpClientErrorState.WriteCallbackError, currentConnectionState);
                Debugger.WriteLine(LoggingType.TcpClient, "WriteCallback, exception:{0}, stack:{1}", e.Message, e.StackTrace);
            }
        }


        /// <summary>
        /// Closes the TcpClient, its SslStream and timers of the given instance
        /// </summary>
        /// <param name="currentStateObject">The instance which should be closed</param>
        internal static void CloseTcpClient(StateObject currentStateObject)
        {
            // Each step runs in its own try block with errors ignored, so one failing step does
            // not keep the later ones from running. IsClosed is set first, so any callback still
            // pending on this StateObject fails CheckCurrentClient and stops.
            try
            {
                currentStateObject.IsClosed = true;
                // Shutdown ends sends and receives in both directions before the socket and client
                // are closed.
                currentStateObject.TcpSocketClient?.Client?.Shutdown(SocketShutdown.Both);
            }
            catch{/*ignore*/}
            try
            {
                currentStateObject.TcpSocketClient?.Client?.Close();
                currentStateObject.TcpSocketClient?.Close();
            }
            catch { /*ignore*/}
            
            try
            {
                // Close is called on the SslStream before Dispose; the stream was created with
                // leaveInnerStreamOpen false, so closing it also closes the NetworkStream.
                currentStateObject.TcpSocketSslStream?.Close();
                currentStateObject.TcpSocketSslStream?.Dispose();
            }
            catch { /*ignore*/}
            
            try
            {
                // The underlying socket is disposed again after the client has been closed.
                currentStateObject.TcpSocketClient?.Client?.Dispose();
            }
            catch { /*ignore*/}
            
            
            try
            {//close and dispose timers     
                currentStateObject.ConnectionTimeoutTimer?.Close();
                currentStateObject.ConnectionTimeoutTimer?.Dispose();
                // The timers are set to null so the null checks in StartClient and
                // OnAuthenticateAsClient create new ones if this StateObject is used again.
                currentStateObject.ConnectionTimeoutTimer = null;
            }
            catch { /*ignore*/}
            

            try
            {//close and dispose timers     
                currentStateObject.SendMessageTimer?.Close();
                currentStateObject.SendMessageTimer?.Dispose();
                // The send timer is closed, disposed and cleared in the same way as the connection
                // timeout timer.
                currentStateObject.SendMessageTimer = null;
            }
            catch { /*ignore*/}
            

            try
            {
                 if (currentStateObject.TcpSocketClient != null)
                {
                    currentStateObject.TcpSocketClient.Client = null; //To close socket properly (otherwise error reason: just one usage of each socket address)
                }
                // Dropping the client reference means the null guards at the start of
                // ConnectCallback end any later connect callback for this StateObject early.
                currentStateObject.TcpSocketClient = null;
            }
            catch { /*ignore*/}
            
        }
        #endregion [Callback-Methods]
    }
}
