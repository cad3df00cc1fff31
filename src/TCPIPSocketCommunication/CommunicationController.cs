/*
 * Acts as one shared hub through which internal code raises connection, login, message, HTTP
 * transfer, certificate and database-upgrade notifications to subscribers. Most Fire methods check
 * their event for listeners and then do one of three things: raise it directly on the calling
 * thread, queue it onto the thread pool through PutFireCallInThreadQueue, or log that nobody is
 * listening. The certificate check instead throws when unhandled. Several Fire methods also
 * forward to the CoreSynchronisation status objects of the current Session when GetInstance
 * returns one, and the close path also hands a close-handling process to the background queue. The
 * remaining classes are the argument types these events carry.
 */
using System;
using System.Threading;
using LannoVex;
using LannoVex.BL;
using LannoVex.SQLite;
using LannoVex.TaskManagement;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Sub_Processes;

namespace TCPIPSocketCommunication
{
    /// <summary>
    /// Instance holds one object created at type initialization. Subscribers that attach through it
    /// share its handler lists, while a separately constructed object would have its own,
    /// unconnected events.
    /// </summary>
    public sealed class CommunicationController
    {
        #region Event definitions

        /// <summary>
        /// Raised when TCP connection closes
        /// </summary>
        public event EventHandler<EventArgs> TcpClosedEvent;

        /// <summary>
        /// Raised when TCP connection is established
        /// </summary>
        public event EventHandler<EventArgs> TcpIsConnectedEvent;

        /// <summary>
        /// Raised when TCP connection times out
        /// </summary>
        public event EventHandler<TcpExceptionEventArgs> TcpCouldNotConnectTimeoutEvent;

        /// <summary>
        /// Raised when a message is received and should be saved in the database
        /// </summary>
        public event EventHandler<EventArgs> TcpSaveInDbMessageReceivedEvent;

        /// <summary>
        /// Raised when a message is sent or status of message sending changes
        /// </summary>
        public event EventHandler<EventArgs> TcpMessageSendEvent;

        /// <summary>
        ///     Fires when user can log in, but Password has to change
        /// </summary>
        public event EventHandler<PasswordChangeEventArgs> PasswordChangeEvent;

        /// <summary>
        /// Raised to validate server certificate
        /// </summary>
        public event EventHandler<TcpValidateServerCertificateEventArgs> TcpValidateServerCertificateEvent;

        /// <summary>
        /// Raised when login result is determined
        /// </summary>
        public event EventHandler<TcpLoginEventArgs> TcpLoginResultEvent;

        /// <summary>
        /// Internal event for login result processing
        /// </summary>
        internal event EventHandler<TcpLoginEventArgs> InternalTcpLoginResultEvent;

        /// <summary>
        /// Raised when a message needs to be processed
        /// </summary>
        public event EventHandler<TcpProcessMessageEventArgs> TcpProcessMessageEvent;

        /// <summary>
        /// Raised when message download status changes
        /// </summary>
        public event EventHandler<TcpMessageDownloadEventArgs> TcpMessageDownloadEvent;

        /// <summary>
        /// Raised when HTTP download progress updates
        /// </summary>
        public event EventHandler<CustomDownloadProgressChangedEventArgs> HttpDownloadProgressChangedEvent;

        /// <summary>
        /// Raised when HTTP download completes
        /// </summary>
        public event EventHandler<CustomDownloadDataCompletedEventArgs> HttpDownloadDataCompletedEvent;

        /// <summary>
        /// Raised when HTTP upload completes
        /// </summary>
        public event EventHandler<CustomUploadDataCompletedEventArgs> HttpUploadDataCompletedEvent;

        /// <summary>
        /// Raised when HTTP upload progress updates
        /// </summary>
        public event EventHandler<CustomUploadDataCompletedEventArgs> HttpUploadProgressChangedEvent;

        /// <summary>
        /// Raised when database upgrade is required
        /// </summary>
        public event EventHandler<DBUpgradeEventEventArgs> DbUpgradeEvent;
        #endregion

        #region Public methods

        /// <summary>
        /// Gets the singleton instance of CommunicationController
        /// </summary>
        public static CommunicationController Instance { get; } = new CommunicationController();

        /// <summary>
        /// Clears event handlers related to login
        /// </summary>
        public void ClearLoginListeners()
        {
            // Assigning null drops every handler of these three events at once, including handlers
            // attached by other components. Afterwards FireTcpValidateServerCertificateEvent
            // throws until a new certificate handler subscribes, and login and process-message
            // results are only logged. InternalTcpLoginResultEvent is not cleared here.
            TcpProcessMessageEvent = null;
            TcpLoginResultEvent = null;
            TcpValidateServerCertificateEvent = null;
        }

        #endregion

        #region Internal event firing methods

        /// <summary>
        /// Fires the TCP client-server connection event
        /// </summary>
        internal void FireTcpClientServerConnectionEvent(object s, TcpClientServerConnectionEventArgs e)
        {
            // There is no local event for this status. It goes only to the session's client-server
            // status object and is dropped when GetInstance returns null. The incoming sender s is
            // ignored, and this object is passed as sender instead.
            LannoVex.BL.Session Ses = LannoVex.BL.Session.GetInstance();
            Ses?.CoreSynchronisation.TcpClientServerStatus.Instance_TcpClientServerConnectionEvent(this, e);
        }

        internal void FireHttpUploadProgressChangedEvent(object s, CustomUploadDataCompletedEventArgs e)
        {
            if (HttpUploadProgressChangedEvent != null)
            {
                // The event is queued instead of raised inline, so the thread reporting the upload
                // is not held up by handlers. Handlers see a null sender and the original args.
                PutFireCallInThreadQueue("fireHttpUploadProgressChangedEvent", () => HttpUploadProgressChangedEvent(null, e));
            }
            else
            {
                Debugger.WriteLine("Info: no listener found for FireHttpUploadProgressChangedEvent");
            }
        }

        internal void FireHttpUploadDataCompletedEvent(object s, CustomUploadDataCompletedEventArgs e)
        {
            if (HttpUploadDataCompletedEvent != null)
            {
                PutFireCallInThreadQueue("fireHttpUploadDataCompletedEvent", () => HttpUploadDataCompletedEvent(null, e));
            }
            else
            {
                Debugger.WriteLine("Info: no listener found for FireHttpUploadDataCompletedEvent");
            }
        }

        internal void FireHttpDownloadProgressEvent(object s, CustomDownloadProgressChangedEventArgs e)
        {
            if (HttpDownloadProgressChangedEvent != null)
            {
                // Each call is queued separately and pool threads run concurrently, so progress
                // notifications can reach handlers in a different order than they were fired. A
                // completion event can also run before the last progress event.
                PutFireCallInThreadQueue("fireHttpDownloadProgressEvent", () => HttpDownloadProgressChangedEvent(null, e));
            }
            else
            {
                Debugger.WriteLine("Info: no listener found for FireHttpDownloadProgressEvent");
            }
        }

        internal void FireHttpDownloadDataCompletedEvent(object s, CustomDownloadDataCompletedEventArgs e)
        {
            if (HttpDownloadDataCompletedEvent != null)
            {
                PutFireCallInThreadQueue("fireHttpDownloadDataCompletedEvent", () => HttpDownloadDataCompletedEvent(null, e));
            }
            else
            {
                Debugger.WriteLine("Info: no listener found for FireHttpDownloadDataCompletedEvent");
            }
        }

        internal void FireTcpShouldBeConnectedEvent()
        {
            if (TcpIsConnectedEvent != null)
            {
                // This is raised synchronously on the caller's thread, before the session forward
                // below. A handler that throws therefore stops the session's connection status
                // from being updated.
                TcpIsConnectedEvent(null, EventArgs.Empty);
            }
            else
            {
                Debugger.WriteLine("Info: no listener found for FireTcpShouldBeConnectedEvent");
            }

            // The session forward happens whether or not a local listener exists.
            LannoVex.BL.Session Ses = LannoVex.BL.Session.GetInstance();
            Ses?.CoreSynchronisation.TcpStatus.Instance_TcpIsConnectedEvent(this, EventArgs.Empty);
        }

        internal void FireTcpClosedEvent()
        {
            if (TcpClosedEvent != null)
            {
                // This is also synchronous, so an exception from a handler skips both the queued
                // close process and the session update below.
                TcpClosedEvent(null, EventArgs.Empty);
            }
            else
            {
                Debugger.WriteLine("Info: no listener for TcpClosedEvent");
            }

            // On every close, independent of listeners, the close-handling process is handed to
            // the background switch of the Main database with medium priority.
            TaskBackgroundSwitch.GetInstance(DatabaseType.Main).SaveProcessInQueue(GUITaskStatusProcessor.ProcessInternalTcpCloseEvent, PqMsgPriority.Medium);

            LannoVex.BL.Session Ses = LannoVex.BL.Session.GetInstance();
            Ses?.CoreSynchronisation.TcpStatus.Instance_TcpClosedEvent(this, EventArgs.Empty);
        }

        internal void FireTcpMessageSendEvent()
        {
            if (TcpMessageSendEvent != null)
            {
                // This is queued on the pool like the HTTP events, so the sender of the message
                // does not wait for handlers.
                PutFireCallInThreadQueue("fireTcpMessageSendEvent", () => TcpMessageSendEvent(null, EventArgs.Empty));
            }
            else
            {
                Debugger.WriteLine("Info: no listener found for FireTcpMessageSendEvent");
            }
        }

        /// <summary>
        /// The handler is expected to report its decision through setConfirmationValue, which is
        /// passed along unchanged. This method neither returns nor reads a result. Because the
        /// event is raised synchronously, a handler that calls the action before returning does so
        /// before this method returns.
        /// </summary>
        internal void FireTcpValidateServerCertificateEvent(string range, string issuer, string checkParts, Action<bool> setConfirmationValue)
        {
            if (TcpValidateServerCertificateEvent != null)
            {
                TcpValidateServerCertificateEvent(null,
                    new TcpValidateServerCertificateEventArgs(range, issuer, checkParts, setConfirmationValue));
            }
            else
            {
                // Unlike the other Fire methods, a missing handler is an error here. The caller
                // gets an exception instead of a log line, so a certificate question cannot pass
                // this point unanswered.
                throw new Exception("Handel Event TcpValidateServerCertificateEvent is absolute necessary in order to confirm any certificate issues!");
            }
        }

        internal void FireTcpCouldNotConnectTimeoutEvent(TcpExceptionEventArgs e)
        {
            if (TcpCouldNotConnectTimeoutEvent != null)
            {
                // This is raised synchronously, so the caller waits for every timeout handler to
                // finish.
                TcpCouldNotConnectTimeoutEvent(null, e);
            }
            else
            {
                Debugger.WriteLine("Info: no listener for FireTcpCouldNotConnectTimeoutEvent");
            }
        }

        internal void FireMessageDownloadEvent(TcpMessageDownloadEventArgs e)
        {
            if (TcpMessageDownloadEvent != null)
            {
                // Download status is queued, so it may be handled after later synchronous events
                // such as FireMessageProcessEvent.
                PutFireCallInThreadQueue("fireMessageDownloadEvent", () => TcpMessageDownloadEvent(null, e));
            }
            else
            {
                Debugger.WriteLine("Info: no listener for FireMessageDownloadEvent");
            }
        }

        internal void FireSaveInDbMessageReceivedEvent(EventArgs e)
        {
            if (TcpSaveInDbMessageReceivedEvent != null)
            {
                // This is queued with the caller's args passed through unchanged and a null
                // sender.
                PutFireCallInThreadQueue("fireSaveInDBMessageReceivedEvent", () => TcpSaveInDbMessageReceivedEvent(null, e));
            }
            else
            {
                Debugger.WriteLine("Info: no listener for FireSaveInDbMessageReceivedEvent");
            }
        }

        internal void FireMessageProcessEvent(TcpProcessMessageEventArgs e)
        {
            // The session's message status is updated first, before local handlers run, so a
            // handler that throws cannot prevent that update. This is the reverse of the order in
            // FireTcpShouldBeConnectedEvent.
            LannoVex.BL.Session Ses = LannoVex.BL.Session.GetInstance();
            Ses?.CoreSynchronisation.TcpMessageStatus.Instance_TcpProcessMessageEvent(this, e);

            // Local handlers run synchronously, so the caller is blocked until each one returns.
            if (TcpProcessMessageEvent != null)
            {
                TcpProcessMessageEvent(null, e);
            }
            else
            {
                Debugger.WriteLine("Info: no listener for FireMessageProcessEvent");
            }
        }

        /// <summary>
        /// Dont use this!! This is the vent for Internal Results
        /// </summary>
        internal void FireInternalTcpLoginEvent(TcpLoginEventArgs e)
        {
            // This event is separate from the public TcpLoginResultEvent. Raising one never raises
            // the other, and ClearLoginListeners leaves this one attached.
            if (InternalTcpLoginResultEvent != null)
            {
                InternalTcpLoginResultEvent(null, e);
            }
            else
            {
                Debugger.WriteLine("Info: no listener for FireInternalTcpLoginEvent");
            }
        }

        internal void FirePasswordChangeEvent(object s, PasswordChangeEventArgs e)
        {
            if (PasswordChangeEvent != null)
            {
                // This is the only Fire method that passes the caller's sender through to its
                // event. Every other event here is raised with a null sender.
                PasswordChangeEvent(s, e);
            }
            else
            {
                Debugger.WriteLine("Info: no listener for FirePasswordChangeEvent");
            }
        }

        internal void FireTcpLoginEvent(TcpLoginEventArgs e)
        {
            if (TcpLoginResultEvent != null)
            {
                // This is raised synchronously with the same args object, so changes a handler
                // makes to it are visible to later handlers and to the caller.
                TcpLoginResultEvent(null, e);
            }
            else
            {
                Debugger.WriteLine("Info: no listener for FireTcpLoginEvent");
            }
        }

        internal void FireDbUpgradeProcessEvent(DBUpgradeEventEventArgs e)
        {
            if (DbUpgradeEvent != null)
            {
                // Synchronous, like the login events, so upgrade steps reported by the caller
                // reach handlers in the order they were fired.
                DbUpgradeEvent(null, e);
            }
            else
            {
                Debugger.WriteLine("Info: no listener for FireDbUpgradeProcessEvent");
            }
        }

        internal void FireRemotingTaskStatusEvent(RemotingTaskStatusEventArgs e)
        {
            LannoVex.BL.Session Ses = LannoVex.BL.Session.GetInstance();
            // This only forwards to the session's task status object. There is no public event for
            // it, and nothing happens when no session exists.
            Ses?.CoreSynchronisation.TaskStatus.Instance_RemotingTaskStatusEvent(e);
        }
        #endregion

        private void PutFireCallInThreadQueue(string isFiredFrom, Action todo)
        {
            ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                try
                {
                    todo();
                }
                catch (Exception ex)
                {
                    Debugger.WriteLine("{0} Exception:{1}", isFiredFrom, ex.Message);
                }
            });
        }
    }

    /// <summary>
    ///     Pass login outcome to GUI
    /// </summary>
    public class PasswordChangeEventArgs : TcpLoginEventArgs
    {
        /// <summary>
        /// Adds nothing to its base. IsDbUpgrade keeps the base default of false because this
        /// constructor does not pass it.
        /// </summary>
        public PasswordChangeEventArgs(bool success, string message) : base(success, message)
        {
        }
    }

    /// <summary>
    ///     Pass login outcome to GUI
    /// </summary>
    public class TcpLoginEventArgs : EventArgs
    {
        public bool Success { get; set; }
        public bool IsDbUpgrade { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays null unless the raiser assigns it after
        /// construction.
        /// </summary>
        public Exception LoginException { get; set; }

        /// <summary>
        /// isDbUpgrade is optional, so existing two-argument calls produce args with IsDbUpgrade
        /// false.
        /// </summary>
        public TcpLoginEventArgs(bool success, string message, bool isDbUpgrade = false)
        {
            Success = success;
            Message = message;
            IsDbUpgrade = isDbUpgrade;
        }
    }

    /// <summary>
    /// A thin wrapper that carries a PromptResult, so a handler can answer through the result
    /// object it receives.
    /// </summary>
    public class PrompEventArgs : EventArgs
    {
        public PromptResult Result { get; set; }

        public PrompEventArgs(PromptResult result)
        {
            Result = result;
        }
    }

    /// <summary>
    /// Holds a bool answer and an int answer in separate private slots. Confirm stores one of them,
    /// and the matching Wait overload returns it immediately without blocking. Before any Confirm,
    /// Wait() gives false and Wait(int) gives 0. Both Confirm overloads and both Wait overloads are
    /// virtual, so derived classes can replace this storage.
    /// </summary>
    public abstract class PromptResult
    {
        #region BoolResult

        private bool Result { get; set; } = false;

        private int intResult { get; set; } = 0;

        public virtual void Confirm(bool result)
        {
            Result = result;
        }

        public virtual void Confirm(int result)
        {
            intResult = result;
        }

        internal virtual bool Wait()
        {
            return Result;
        }

        /// <summary>
        /// The int argument is ignored and only serves to tell this overload apart from Wait().
        /// </summary>
        internal virtual int Wait(int fake)
        {
            return intResult;
        }

        #endregion
    }
    /// <summary>
    /// Every property except ExtendedParameter is fixed at construction. ExtendedParameter has a
    /// setter, so it can be attached after the args are created. The constructor's isStart value is
    /// exposed as isTaskStart.
    /// </summary>
    public class TcpProcessMessageEventArgs : EventArgs
    {
        public int EntryNo { get; }
        public int Type { get; }
        public string SubType { get; }
        public string ProcessID { get; }
        public bool isTaskStart { get; }
        public string Message { get; }
        public bool IsError { get; }
        public bool IsReceivingTask { get; }
        public bool CancelSync { get; }
        public string ExtendedParameter { get; set; }

        /// <param name="entryNo"></param>
        /// <param name="type">  is one of Define_RemStdlib.cs (for product)</param>
        /// <param name="subType"> is one of Define_RemStdlib.cs (for product)</param>
        /// <param name="processId"> is unique for each task</param>
        /// <param name="isStart"> indicates whether a new task was started.</param>
        /// <param name="isReceivingTask"></param>
        /// <param name="isError"></param>
        /// <param name="message"></param>
        /// <param name="cancelSync">Indicates whether the current synchronization is requested by user to cancel.</param>
        public TcpProcessMessageEventArgs(int entryNo, int type, string subType, string processId, bool isStart, bool isReceivingTask, bool isError = false, string message = "", bool cancelSync = false)
        {
            // message defaults to an empty string rather than null, so handlers can read Message
            // without a null check when it was omitted.
            EntryNo = entryNo;
            Type = type;
            SubType = subType;
            ProcessID = processId;
            isTaskStart = isStart;
            IsError = isError;
            Message = message;
            IsReceivingTask = isReceivingTask;
            CancelSync = cancelSync;
        }
    }

    /// <summary>
    /// Has no constructor, so a default instance has Step 0 and a null SystemErrorMessage until the
    /// raiser sets them.
    /// </summary>
    public class TcpClientServerConnectionEventArgs : EventArgs
    {
        public int Step { get; set; }
        public string SystemErrorMessage { get; set; }
    }

    /// <summary>
    /// All members are settable with no constructor. A fresh instance has Step 0, completeStepCount
    /// 0, Failure false and a null ExceptionMessage.
    /// </summary>
    public class DBUpgradeEventEventArgs : EventArgs
    {
        public int Step { get; set; }
        public int completeStepCount { get; set; }
        public bool Failure { get; set; }
        public string ExceptionMessage { get; set; }
    }

    public class RemotingTaskStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Members after None take consecutive values, so InitReq is 1, Hide is 18 and Reset_Txt is
        /// 22. Inserting a member in the middle renumbers everything after it, which matters
        /// wherever these numbers are stored or compared.
        /// </summary>
        public enum Issuer
        {
            None = 0,
            InitReq,        // Invoked from TCP service for Init Tasks (TaskBroker)
            SyncReq,        // Invoked from TCP service for Sync Tasks (TaskBroker)
            ResetReq,       // Invoked from TCP service for Reset Tasks (TaskBroker)
            Sending,        // "Sende Daten zum Mobilserver"
            Downloading,    // "Warten auf Datenempfang ..."
            Processing,     // "Bearbeite Daten von Mobilserver"
            Progress_WaitForDataTxt,
            Progress_SendingTxt,
            Progress_DownloadingTxt,
            Progress_ProcessingTxt,
            Progress_OfferCancelationTxt,
            Reset_Sending,
            Reset_Downloading,
            Reset_Processing,
            Cancelation,
            CancelFinish,
            Show,
            Hide,
            SetDownloadTo100Percent,    // -> 100% alignment for download progress bar
            SetProcessingTo100Percent,  // -> 100% alignment for processing progress bar
            HideDownloadIndicator,
            Reset_Txt                   // Set text to Reset_x_Txt languages
        }

        /// <summary>
        /// Issue defaults to None (0) when the raiser does not set it.
        /// </summary>
        public Issuer Issue { get; set; }
        public float Percentage { get; set; }
        public bool OutputAsPercentage { get; set; }
        public int ColorIndicator { get; set; } // 0 => gray, 1 => red, 2 => green
        public bool Hidden { get; set; }

    }

    public class TcpMessageDownloadEventArgs : EventArgs
    {
        /// <summary>
        /// This is static and public, so it is shared by all instances and readable without one. It
        /// becomes true the first time any instance assigns MessageEntryNo, and this class never
        /// sets it back to false.
        /// </summary>
        public static bool _isInitialized { get; set; }
        /// <summary>
        /// This is static, so there is one entry number for the whole type, not one per args
        /// object.
        /// </summary>
        private static int _messageEntryNo { get; set; }
        public bool Complete { get; set; }
        public int CurrentBytes { get; set; }
        public int MessageType { get; set; }

        /// <summary>
        /// Get and set go to the static backing property, so the number belongs to the type, not
        /// the instance. Setting 42 on one instance makes every existing and later instance report
        /// 42.
        /// </summary>
        public int MessageEntryNo
        {
            get => _messageEntryNo;
            set
            {
                _messageEntryNo = value;
                _isInitialized = true;
            }
        }

        /// <summary>
        /// With isInit false, neither MessageEntryNo nor MessageType is assigned, so MessageType
        /// stays 0 and MessageEntryNo keeps the last stored value. For example, a call with
        /// messageEntryNo 7, messageType 3 and isInit true, followed by new
        /// TcpMessageDownloadEventArgs(false, 512), gives the second args MessageEntryNo 7,
        /// MessageType 0 and CurrentBytes 512.
        /// </summary>
        public TcpMessageDownloadEventArgs(bool complete, int currentBytes, int messageEntryNo = 0, int messageType = 0, bool isInit = false)
        {
            if (isInit)
            {
                MessageEntryNo = messageEntryNo;
                MessageType = messageType;
            }

            Complete = complete;
            CurrentBytes = currentBytes;
        }
    }

    public class TcpMessageReceivedEventArgs : EventArgs
    {
        public string Message { get; set; }
        public int MessageType { get; set; }

        public TcpMessageReceivedEventArgs(string message, int messageType)
        {
            Message = message;
            MessageType = messageType;
        }
    }

    public class TcpValidateServerCertificateEventArgs : EventArgs
    {
        public string Range { get; set; }
        public string Issuer { get; set; }

        /// <summary>
        /// is a HEX String which indicates the validity of certificate parts (regarding chain, issuer, name and timestamp)
        /// </summary>
        public string CheckParts { get; set; }

        /// <summary>
        /// This is the only route for a handler to send its certificate decision back to the code
        /// that raised the event. It is settable, so a handler could also replace it before it is
        /// called.
        /// </summary>
        public Action<bool> SetConfirmationValue { get; set; }

        /// <summary>
        /// The arguments are stored as given, with no validation. A null setConfirmationValue
        /// leaves handlers without a way to answer.
        /// </summary>
        public TcpValidateServerCertificateEventArgs(string range, string issuer, string checkParts, Action<bool> setConfirmationValue)
        {
            Range = range;
            Issuer = issuer;
            SetConfirmationValue = setConfirmationValue;
            CheckParts = checkParts;
        }
    }

    public class CustomDownloadProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Counts are long, while ProgressPercentage is an int supplied separately; nothing here
        /// derives one from the other.
        /// </summary>
        public long BytesReceived { get; set; }
        public long TotalBytesToReceive { get; set; }
        public object UserState { get; set; }
        public int ProgressPercentage { get; set; }
    }

    /// <summary>
    /// Carries no downloaded data, so completion handlers learn only the error, cancellation flag
    /// and user state.
    /// </summary>
    public class CustomDownloadDataCompletedEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool Cancelled { get; set; }
        public object UserState { get; set; }
    }

    /// <summary>
    /// This type is used for both the upload progress event and the upload completed event, so
    /// progress updates also arrive as this type.
    /// </summary>
    public class CustomUploadDataCompletedEventArgs : EventArgs
    {
        public long BytesSent { get; set; }
        public int ProgressPercentage { get; set; }
        public long TotalBytesToSend { get; set; }
        public object UserState { get; set; }
    }
}
