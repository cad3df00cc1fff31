/*
 * Coordinates a single TCP client connection and its outgoing message queue through one lazily
 * created singleton instance. CurrentTcpClientCallId works as a generation number. Every client
 * started here is given the current value, and the value is bumped whenever that client closes,
 * fails or is replaced. Later calls that carry an older id are then ignored or rejected. Messages
 * added to the queue wake the client through a send event; the client pulls them one at a time by
 * priority and removes each one once it has been handled. Error reports feed
 * CheckGeneralConnectionModeForReconnect, which either restarts the client while the session holds
 * the connection, up to its error limit, or takes everything offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LannoVex;
using LannoVex.BL;
using LannoVex.RemoteManager.TcpClient;
using LannoVex.Shared.RemoteManager.BrarariaOAuthentication;
using LannoVex.SQLite;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Sub_Processes;
using LannoVex.UI;
using TCPIPSocketCommunication;
using static TCPIPSocketCommunication.TCPMessageManager;

namespace LannoVex.RemoteManager
{
    internal class TcpConnectionManager
    {
        #region Variables

        /// <summary>
        /// Backing field for GeneralUserConnectionMode; the property setter logs every change with
        /// the old and new values.
        /// </summary>
        private TcpGeneralConnectionMode _generalUserConnectionMode;
        
        private TcpGeneralConnectionMode GeneralUserConnectionMode
        {
            get => _generalUserConnectionMode;

            set
            {
                Debugger.WriteLine($"Set GeneralUserConnectionMode old value:{_generalUserConnectionMode}, new value:{value}");
                _generalUserConnectionMode = value;
            }
        }
        
        private TcpClientErrorState TcpClientErrorState { get; set; }

        private TcpClientCurrentState TcpClientCurrentState { get; set; }

        /// <summary>
        /// Pending outgoing messages, shared by the enqueue, dequeue and remove methods and guarded
        /// by locking on the list itself.
        /// </summary>
        private List<MessageQueue> MessageQueue { get; set; }

        /// <summary>
        /// Source of message ids; it starts at 1 and is post-incremented under the queue lock, so
        /// ids are unique and increasing for the instance.
        /// </summary>
        private int MessageQueueCounter { get; set; }

        /// <summary>
        /// Generation id of the client that is currently allowed to report state; clients started
        /// with a smaller id are treated as stale.
        /// </summary>
        internal int CurrentTcpClientCallId { get; set; }

        /// <summary>
        /// Reset to 0 whenever the current client reaches ReadCallback.
        /// </summary>
        private int ClientConnectionRefuse { get; set; }

        #endregion

        #region Events

        public event EventHandler<EventArgs> NewTcpClientWasStartedEvent;

        #endregion

        #region Constructor

        /// <summary>
        /// Starts offline and stateless, with no error, generation 0 and an empty queue.
        /// </summary>
        private TcpConnectionManager()
        {
            GeneralUserConnectionMode = TcpGeneralConnectionMode.Offline;
            TcpClientCurrentState = TcpClientCurrentState.Stateless;
            TcpClientErrorState = TcpClientErrorState.Ok;
            CurrentTcpClientCallId = 0;
            MessageQueue = new List<MessageQueue>();
            MessageQueueCounter = 1;
        }

        #endregion

        #region Static Pattern

        private static TcpConnectionManager _instance = null;

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards.
        /// </summary>
        internal static TcpConnectionManager GetInstance()
        {
            return _instance ?? (_instance = new TcpConnectionManager());
        }

        internal void FireNewTcpClientWasStartedEvent()
        {
            // Raised on the singleton with a null sender, whichever instance this is called on.
            GetInstance()?.NewTcpClientWasStartedEvent?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Drops all queued messages by replacing the list and resets the task processing queue; it
        /// does nothing if no instance exists yet.
        /// </summary>
        internal static void ClearTCP_Connection_Manager()
        {
            if (_instance == null)
                return;

            _instance.MessageQueue = new List<MessageQueue>();
            TaskProcessingCheck.ResetTaskQueue();
        }

        #endregion

        /// <summary>
        /// Accepts a state change only from the client whose id matches the current generation. A
        /// stale client may still report ConnectionClosed, which is ignored silently; any other
        /// state from it throws.
        /// </summary>
        internal void SetTcpClientCurrentState(TcpClientCurrentState newState, int currentTcpClientCall)
        {
            const string oldClientTryToDoSomething = "old tcp client try to set status";

            if (currentTcpClientCall == GetInstance().CurrentTcpClientCallId)
            {
                // State values below 1000 are forwarded to the UI as hints, and higher values are
                // only stored.
                if ((int) newState < 1000)
                    TcpConnection.FireUiEvents(TcpTask.Hints, (int) newState);

                if (newState == TcpClientCurrentState.ConnectionClosed)
                    TcpConnection.FireUiEvents(TcpTask.StateOfActions);

                if (newState == TcpClientCurrentState.ReadCallback)
                    GetInstance().ClientConnectionRefuse = 0;

                GetInstance().TcpClientCurrentState = newState;

                // Closing ends this generation, so further reports from the same client id fall
                // into the stale branch.
                if (GetInstance().TcpClientCurrentState == TcpClientCurrentState.ConnectionClosed)
                    GetInstance().CurrentTcpClientCallId++;
            }
            else
            {
                if (newState == TcpClientCurrentState.ConnectionClosed)
                    return;
                throw new Exception(oldClientTryToDoSomething);
            }
        }

        /// <summary>
        /// Queues a message under the lock and then wakes the client asynchronously so that the
        /// sender can pick it up.
        /// </summary>
        internal void AddMessageToMessageQueue(DataContract dataContract, TcpTransferParameter tcpTransferParms)
        {
            lock (GetInstance().MessageQueue)
            {
                var messageId = GetInstance().MessageQueueCounter++;
                GetInstance().MessageQueue.Add(new MessageQueue
                {
                    MessageId = messageId,
                    Dc = dataContract,
                    Parms = tcpTransferParms,
                    Priority = dataContract == DataContract.SendingTask ? tcpTransferParms.Type : 0
                });

                try
                {
                    // Runs on the thread pool, so the event handler never runs while this lock is
                    // held.
                    Task.Run(() => BrarariaTcpClient.FireSendMessageTcpClientEvent(EventArgs.Empty));
                }
                catch (Exception ex)
                {
                    Debugger.WriteLine("AddMessageToMessageQueue exception:{0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the eligible message with the lowest Priority value, or null if none is
        /// eligible.
        /// </summary>
        internal MessageQueue GetMessageToSendFromMessageQueue()
        {
            lock (GetInstance().MessageQueue)
            {
                // A message is eligible once ResendAfter is in the past. OrderBy is stable, so
                // messages with equal priority come out in insertion order.
                var messageQueue = GetInstance().MessageQueue.Where(x => x.ResendAfter < DateTime.Now)
                    .OrderBy(x => x.Priority)
                    .FirstOrDefault();

                if (messageQueue != null)
                {
                    // Pushing ResendAfter 15 seconds ahead hides the message from the next pick.
                    // If it is not removed within that time, it is handed out again. For example,
                    // a message taken at 10:00:00 becomes eligible again at 10:00:15.
                    messageQueue.ResendAfter = DateTime.Now.AddSeconds(15);
                }

                Debugger.WriteLine("GetMessageToSendFromMessageQueue,MessageId:{0}", messageQueue?.MessageId);
                return messageQueue;
            }
        }

        /// <summary>
        /// Called once a message is done. It removes the first entry with that id and then wakes
        /// the client to send the next message, and only logs exceptions instead of throwing them.
        /// </summary>
        internal void RemoveMessageFromMessageQueue(int messageId)
        {
            try
            {
                Debugger.WriteLine("RemoveMessageFromMessageQueue, MessageId:{0}", messageId);
                lock (GetInstance().MessageQueue)
                {
                    if (GetInstance().MessageQueue == null)
                        return;

                    // An unknown id is a no-op and does not fire the send event.
                    if (GetInstance().MessageQueue.Any(x => x.MessageId == messageId))
                    {
                        GetInstance().MessageQueue.Remove(
                            GetInstance().MessageQueue.FirstOrDefault(x => x.MessageId == messageId));

                        Task.Run(() => BrarariaTcpClient.FireSendMessageTcpClientEvent(EventArgs.Empty));
                    }
                }
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("RemoveMessageFromMessageQueue, exception:{0}, stack:{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Only GUI-initiated calls change the mode; any other call is logged and ignored. A
        /// repeated request for the current mode also does nothing.
        /// </summary>
        internal void SetGeneralConnectionMode(TcpGeneralConnectionMode newConnMode, bool isGuiCall = false,
            Action<string> setClientConnectionErrors = null)
        {
            Debugger.WriteLine(
                "SetGeneralConnectionMode, newConnMode:{0}, GeneralUserConnectionMode:{1}, isGUICall:{2}"
                , newConnMode, GetInstance().GeneralUserConnectionMode, isGuiCall);

            if (isGuiCall == false)
            {
                Debugger.WriteLine("SetGeneralConnectionMode is not Gui Call, so do nothing!");
                return;
            }

            if (GetInstance().GeneralUserConnectionMode != newConnMode)
            {
                GetInstance().GeneralUserConnectionMode = newConnMode;
                // The session copy of the mode is kept in step with the manager's own copy.
                Session.GetInstance().GeneralConnectionMode = newConnMode;

                Debugger.WriteLine(
                    "SetGeneralConnectionMode, set new Values, InstanceGeneralConnectionMode:{0}, GeneralUserConnectionMode:{1}"
                    , Session.GetInstance().GeneralConnectionMode, GetInstance().GeneralUserConnectionMode);

                if (newConnMode == TcpGeneralConnectionMode.Offline)
                {
                    // Going offline discards all unsent messages before the current generation's
                    // client is closed.
                    lock (GetInstance().MessageQueue)
                    {
                        GetInstance().MessageQueue.Clear();
                    }

                    // The close event carries the current generation id, so only that client is
                    // addressed.
                    BrarariaTcpClient.FireCloseCurrentClientEvent(
                        new CloseCurrentClientListenerArgs(GetInstance().CurrentTcpClientCallId, true));

                    if (Session.CheckSessionInstanceIsNull() == false)
                    {
                        Session.GetInstance().IsAuthentificated = false;
                    }
                }
                else if (newConnMode == TcpGeneralConnectionMode.Online)
                {
                    ResetHosts();

                    // A new generation starts before the client is created, which makes any
                    // still-running older client stale.
                    GetInstance().CurrentTcpClientCallId++;
                    Session.GetInstance().IsAuthentificated = false;
                    Debugger.WriteLine("SetGeneralConnectionMode, Add in Queue: Start new TcpClient");

                    // Starting the client is deferred to the Sync background queue at medium
                    // priority. The lambda reads CurrentTcpClientCallId when it runs, not when it
                    // is queued.
                    TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
                    {
                        var tcpClient = new BrarariaTcpClient();
                        
                        tcpClient.StartTcpClient(GetInstance().CurrentTcpClientCallId,
                            Session.GetInstance().SessionProcessID, setClientConnectionErrors, false);
                    }, PqMsgPriority.Medium);

                    return;
                }
            }
            else
            {
                Debugger.WriteLine("TCP_Connection_Manager-> SetGeneralConnectionMode, GeneralUserConnectionMode is equal to newConnMode, so do nothing!");
            }
        }

        private static void ResetHosts()
        {
        }

        /// <summary>
        /// Decides what follows the end of a client. The connection is restarted while the session
        /// holds it and the error limit is not reached; otherwise the manager goes offline. Callers
        /// in this class always pass Offline as newConnMode.
        /// </summary>
        private void CheckGeneralConnectionModeForReconnect(TcpGeneralConnectionMode newConnMode,
            StateObject currentTcpClientCall, Action<string> setClientConnectionErrors = null)
        {
            var error = currentTcpClientCall.ErrorMessage;

            #region CloseCurrentClient

            // The ending client is first told to close, using its own generation id.
            BrarariaTcpClient.FireCloseCurrentClientEvent(new CloseCurrentClientListenerArgs(currentTcpClientCall.CurrentTcpClientCallId, false));
            
            #endregion

            Debugger.WriteLine("CheckGeneralConnectionModeForReconnect:{0}", newConnMode);

            #region New TCP Client was started, so call close TCP Client 

            // If a newer client has already been started, only this client is closed, and the rest
            // of the reconnect logic is skipped.
            if (currentTcpClientCall.NewTcpClientWasStarted)
            {
                try
                {
                    BrarariaTcpClient.CloseTcpClient(currentTcpClientCall);
                }
                catch (Exception ex)
                {
                    Debugger.WriteLine("CheckGeneralConnectionModeForReconnect new clint was started, close current client exception", ex.Message);
                }

                return;
            }

            #endregion

            #region Reset Connection Mode after maximum errors, session needs a break 

            Debugger.WriteLine("CheckGeneralConnectionModeForReconnect, CurrentErrorCount:{0}, MaxErrorCount:{1}", Session.GetInstance().SessionExtension.CurrentErrorCount, Session.GetInstance().SessionExtension.MaxErrorCount);
            // Once CurrentErrorCount reaches MaxErrorCount, the manager is forced offline,
            // HoldTcpConnection is released and the OAuth web client is told to finish. The switch
            // below therefore takes the Offline branch.
            if (Session.GetInstance().SessionExtension.CurrentErrorCount >= Session.GetInstance().SessionExtension.MaxErrorCount)
            {
                Debugger.WriteLine("CheckGeneralConnectionModeForReconnect, maximum error reached, override connection mode:{0}", newConnMode);
                newConnMode = TcpGeneralConnectionMode.Offline;
                GetInstance().GeneralUserConnectionMode = TcpGeneralConnectionMode.Offline;
                Session.GetInstance().SessionExtension.HoldTcpConnection = false;

                BrarariaOAuthWebClient.SetForceWebClientIsDoneFromTcpClient();
            }
            #endregion

            #region New Try

            // A short pause comes between retries, but not before the first attempt and not after
            // the limit is reached. With MaxErrorCount 3, counts 1 and 2 sleep for 200 ms, while
            // counts 0 and 3 do not.
            if (Session.GetInstance().SessionExtension.CurrentErrorCount > 0 && Session.GetInstance().SessionExtension.CurrentErrorCount < Session.GetInstance().SessionExtension.MaxErrorCount)
            {
                System.Threading.Thread.Sleep(200);
            }
            #endregion

            #region Start New TCP Client or go offline

            // The switch uses the manager's stored mode rather than newConnMode, which may have
            // just been overwritten above.
            switch (GetInstance().GeneralUserConnectionMode)
            {
                #region Offline Mode

                case TcpGeneralConnectionMode.Offline:
                    // The pending queue is replaced with a new empty list.
                    lock (GetInstance().MessageQueue)
                    {
                        GetInstance().MessageQueue = new List<MessageQueue>();
                    }

                    if (Session.CheckSessionInstanceIsNull() == false)
                    {
                        Session.GetInstance().IsAuthentificated = false;
                        // While the session still holds the connection, the session mode and the
                        // UI are left unchanged.
                        if (Session.GetInstance().SessionExtension.HoldTcpConnection == false)
                        {
                            Session.GetInstance().GeneralConnectionMode = newConnMode;
                            TcpConnection.FireUiEvents(TcpTask.StateOfActions, 0, error);
                            Session.GetInstance().Status.Synchronisation.SetNewCurrentGeneralType(
                                SessionStatus.RemoteProgressGeneralTyp.Undefined);
                        }
                    }

                    break;

                #endregion

                #region Online Mode

                case TcpGeneralConnectionMode.Online:
                    var oldConnMode = Session.GetInstance().SessionExtension.HoldTcpConnection;

                    // A restart only happens if the session holds the connection. Each restart
                    // counts as an error and opens a new generation.
                    if (oldConnMode)
                    {
                        Session.GetInstance().SessionExtension.CurrentErrorCount++;

                        if (UIDataBase.CheckDBIsOpen())
                            RemotingTasks.CreateMessageTaskForNavReconnect();

                        GetInstance().CurrentTcpClientCallId++;

                        Debugger.WriteLine("CheckGeneralConnectionModeForReconnect:{0} : {1}", "start new Client", GetInstance().CurrentTcpClientCallId);

                        // On the second consecutive error, the client is asked to fetch server
                        // properties, but only when an instance name is set. With MaxErrorCount 3,
                        // the sequence is: count 1 restart, count 2 restart with the properties
                        // request, count 3 restart, then the next failure forces offline.
                        if (Session.GetInstance().SessionExtension.CurrentErrorCount == 2 &&
                            !string.IsNullOrEmpty(Session.GetInstance().InstanceName))
                            currentTcpClientCall.NeedToAskDlsForServerProperties = true;

                        var tcpClient = new BrarariaTcpClient();
                        // The client is started directly on this thread, unlike the queued start
                        // in SetGeneralConnectionMode.
                        tcpClient.StartTcpClient(GetInstance().CurrentTcpClientCallId,
                            Session.GetInstance().SessionProcessID, setClientConnectionErrors,
                            currentTcpClientCall.NeedToAskDlsForServerProperties);
                    }
                    else
                    {
                        lock (GetInstance().MessageQueue)
                        {
                            GetInstance().MessageQueue = new List<MessageQueue>();
                        }

                        if (Session.CheckSessionInstanceIsNull() == false)
                        {
                            Session.GetInstance().IsAuthentificated = false;
                            // Both mode copies are set to newConnMode, which is Offline for every
                            // caller in this class.
                            Session.GetInstance().GeneralConnectionMode =
                                GetInstance().GeneralUserConnectionMode = newConnMode;
                        }
                    }
                    break;

                #endregion

                #region Default

                default:
                    break;

                #endregion

            }

            #endregion

        }

        /// <summary>
        /// Handles an error report from a client. A report from another session leads straight to
        /// the reconnect check, and a report from a stale generation only closes that old client. A
        /// report from the current client ends its generation, records the error and then runs the
        /// reconnect check.
        /// </summary>
        internal void SetTcpErrorState(TcpClientErrorState tcpClientErrorState, StateObject currentTcpClientCall)
        {
            const string oldClientTryToDoSomething = "old tcp client try to set status";

            #region Was it other session?

            // A client started under a different session process id is handled by the reconnect
            // logic without touching the error state.
            if (currentTcpClientCall.ConnectWithSessionProcessId != Session.GetInstance().SessionProcessID)
            {
                GetInstance().CheckGeneralConnectionModeForReconnect(TcpGeneralConnectionMode.Offline, currentTcpClientCall);
                return;
            }

            #endregion

            #region Ist alter Client

            if (currentTcpClientCall.CurrentTcpClientCallId != GetInstance().CurrentTcpClientCallId)
            {
                Debugger.WriteLine(oldClientTryToDoSomething);
                // A stale client is closed through its own pointer, so the current client is not
                // affected.
                currentTcpClientCall.MainTcpClientPointer?.FireCloseClientEvent(
                        new CloseCurrentClientListenerArgs(
                        currentTcpClientCall.CurrentTcpClientCallId, false));

                return;
            }

            #endregion

            // Bumping the id here makes any further reports from this failed client stale.
            if (currentTcpClientCall.CurrentTcpClientCallId == GetInstance().CurrentTcpClientCallId)
                GetInstance().CurrentTcpClientCallId++;

            #region Is new Client

            GetInstance().TcpClientErrorState = tcpClientErrorState;

            // The error callback is invoked only once, because it is cleared after use, and only
            // while the OAuth web client is not running. Otherwise the closed event is raised
            // instead.
            if (currentTcpClientCall.SetConnectionErrors != null && BrarariaOAuthWebClient.IsCurrentlyRunning == false)
            {
                currentTcpClientCall.SetConnectionErrors.Invoke(currentTcpClientCall.ErrorMessage);
                currentTcpClientCall.SetConnectionErrors = null;
            }
            else
            {
                CommunicationController.Instance.FireTcpClosedEvent();

                // The UI is told that the client is offline for good when the session does not
                // hold the connection or the error limit is reached, which are the cases where no
                // restart will follow.
                if ((Session.GetInstance().SessionExtension.HoldTcpConnection == false)
                    || (Session.GetInstance().SessionExtension.HoldTcpConnection &&
                        Session.GetInstance().SessionExtension.CurrentErrorCount >= Session.GetInstance().SessionExtension.MaxErrorCount))
                {
                    TcpConnection.FireUiEvents(TcpTask.ClientClosed, 0, currentTcpClientCall.ErrorMessage);
                    Session.GetInstance().Status.Synchronisation.TcpClientIsOfflineWithoutReconnect();
                }
            }

            GetInstance().CheckGeneralConnectionModeForReconnect(TcpGeneralConnectionMode.Offline, currentTcpClientCall);
            #endregion
        }
        
    }
}
