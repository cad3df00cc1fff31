/*
 * Connection-mode changes and outgoing messages are handed to the TCP connection manager, and UI
 * connection events are raised. A mode change is recorded on the session at once. The actual
 * switch is queued on the Sync background queue, so it runs off the caller's thread. Sends go into
 * the connection manager's message queue. A channel 1 send first stores its payload as a document
 * body entry and strips it from the parameter. UI events are fired on a new thread so the caller
 * does not wait on handlers.
 */
using System;
using static TCPIPSocketCommunication.TCPMessageManager;
using LannoVex;
using LannoVex.SQLite;
using TCPIPSocketCommunication;
using LannoVex.DL;
using LannoVex.BL;
using System.Text;
using System.Linq;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using System.Threading;
using LannoVex.TaskManagement.Sub_Processes;

namespace LannoVex.RemoteManager
{
   

    
    public static class TcpConnection
    {
        #region set connectionMode
        public static void SetConnectionMode(TcpGeneralConnectionMode connMode, bool isGuiCall, bool forceNewConnectionMode = false)
        {
            Debugger.WriteLine($"TcpConnection->SetConnectionMode, GeneralConnectionMode:{connMode}, isGuiCall:{isGuiCall}, forceNewConnectionMode:{forceNewConnectionMode}");

            // The session holds the new mode before the queued switch runs, so readers of the
            // session see it before the manager applies it.
            BL.Session.GetInstance().GeneralConnectionMode = connMode;

            // Forcing a new mode raises the queued work from Medium to High priority.
            var priorityLevel = forceNewConnectionMode ? PqMsgPriority.High : PqMsgPriority.Medium;

            TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(()=>
            {
                TcpConnectionManager.GetInstance().SetGeneralConnectionMode(connMode, isGuiCall);
            }, priorityLevel);
        }

        public static void SetConnectionModeForLoginProcess(TcpGeneralConnectionMode connMode, Action<string> setClientConnectionErrors)
        {
            TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(()=>
            {
                // Inside one queued action, the init flag is set and the initialize request
                // started before the mode switch.
                BL.Session.GetInstance().IsInitProcess = true;
                BL.Session.GetInstance().CoreSynchronisation.StartInitializeRequest();
                TcpConnectionManager.GetInstance().SetGeneralConnectionMode(connMode, true,setClientConnectionErrors);
            }, PqMsgPriority.Medium);
        }
        #endregion
        #region TCP related methods
       
        /// <summary>
        /// The range picks the event. 0 fires closed, plus a step 2000 error first if a message is
        /// given. 1 fires should-be-connected and 2 fires message-sent. 3 fires a connection event
        /// with the caller's step, and 4 fires one with step 1000 and the message. Any other value
        /// fires nothing. Step is used only by range 3.
        /// </summary>
        internal static void FireUiEvents(int range, int step = 0, string additionalSystemErrorMessage = "")
        {
            new Thread(() =>
            {
                try
                {
                    switch (range)
                    {
                        case 0:
                            if (!string.IsNullOrEmpty(additionalSystemErrorMessage))
                            {
                                // the global connection error counter knows only errors in connecting server not an invalid request - so announce it first
                                CommunicationController.Instance.FireTcpClientServerConnectionEvent(null, new TcpClientServerConnectionEventArgs { Step = 2000, SystemErrorMessage = additionalSystemErrorMessage });
                            }
                            CommunicationController.Instance.FireTcpClosedEvent();
                            // After a close, any pending credential update is reported as failed
                            // and cleared; the null-conditional skips this when none exists.
                            BL.Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin?.ShowError("PASSWORDCHANGENOTSUCCESSFUL");
                            BL.Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin?.ClearChangeRequest();

                            break;
                        case 1:
                            CommunicationController.Instance.FireTcpShouldBeConnectedEvent();
                            break;
                        case 2:
                            CommunicationController.Instance.FireTcpMessageSendEvent();
                            break;
                        case 3:
                            CommunicationController.Instance.FireTcpClientServerConnectionEvent(null, new TcpClientServerConnectionEventArgs { Step = step});
                            break;
                        case 4:
                            CommunicationController.Instance.FireTcpClientServerConnectionEvent(null, new TcpClientServerConnectionEventArgs { Step = 1000, SystemErrorMessage = additionalSystemErrorMessage });
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Handler exceptions are logged here, since an unhandled exception on this
                    // thread would end the process.
                    Debugger.WriteLine("TcpConnectionManager->FireUiEvents exception:" + ex.Message);
                }
            }).Start();
        }
        

        
        #endregion
        #region Remote Requests
      
        internal static void SendMessage(DataContract dc, TcpTransferParameter parameter = null)
        {
            if (parameter != null)
            {
                Debugger.WriteLine("#1 SendMessage {0}:{1}",dc,parameter.EntryNo);
            }else
                Debugger.WriteLine("#2 SendMessage {0}", dc);

            if (parameter != null && parameter.Channel == 1)
            {
                // Takes the first type 1 sending task for the parameter's process id; a matching
                // task is expected.
                var task = DL.LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksPer_Type_ProcessID<internalTable.SysSendingTask>(1
                            , parameter.ProcessId).FirstOrDefault();
                // Null or empty data is stored as an empty byte array.
                task.Data = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(parameter.Data) ? "" : parameter.Data);
                new DataMessageDocumentBodyProcess().CreateEntry(task);
                // The payload now lives in the stored entry, so the queued parameter carries none.
                // Channel 1 returns before the sending-task status step.
                parameter.Data = null;
                TcpConnectionManager.GetInstance().AddMessageToMessageQueue(dc, parameter);
                return;
            }
            else
                TcpConnectionManager.GetInstance().AddMessageToMessageQueue(dc, parameter);

            // Sending-task status is initialised only for sends with a parameter outside channel
            // 1.
            if (parameter != null)
                GUITaskStatusProcessor.InitIssueForSendingTasks(parameter.SubType);
        }
       
        #endregion
       
    }
}
