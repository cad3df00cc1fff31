/*
 * Turns synchronisation, TCP connection and task-progress activity into UI state, and announces
 * every change through one static event, UiSynchronisationEvent. The event's arguments name the
 * status area that raised it and the property names a subscriber should re-read. A session-held
 * CoreSynchronisation creates one instance of each status class. The nested classes reach that
 * instance through the static _synchronisation accessor, not through their own references. Every
 * status class derives from PropertyValueBase, which sets properties by reflection from lambda
 * expressions and records the changed names. It fires at once, or, after SetWaitFireEvent, in one
 * batch when FireEvent is called.
 */
using Brararia.AppTranslation;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.Package_Management;
using LannoVex.RemoteManager;
using LannoVex.SQLite;
using LannoVex.TaskManagement;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Helper;
using LannoVex.TaskManagement.Sub_Processes;
using LannoVex.TL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TCPIPSocketCommunication;

namespace LannoVex.UI
{
    /// <summary>
    /// Outer container for the status classes, the shared event and the batching helper; it has no
    /// instance state of its own.
    /// </summary>
    public class UISynchronisation
    {
        /// <summary>
        /// One static event shared by every status object; ClearListener assigns null to it, which
        /// drops every subscriber at once, and CanProcessBecauseEventIsBounded reports whether any
        /// handler is attached.
        /// </summary>
        public static event EventHandler<UISynchronisationEventArgs> UiSynchronisationEvent;
        /// <summary>
        /// Re-evaluated on each access and null whenever Session.GetInstance() or its
        /// CoreSynchronisation is null; the members below dereference it directly and would then
        /// throw NullReferenceException.
        /// </summary>
        private static UISynchronisation.CoreSynchronisation _synchronisation => Session.GetInstance()?.CoreSynchronisation;

        #region RaisedEvents

        /// <summary>
        /// Payload for every notification: EventRaisedFrom identifies the status object,
        /// ChangedValueFieldNames lists properties to re-read (null when none), and Additional
        /// carries an extra object such as OAuth properties.
        /// </summary>
        public class UISynchronisationEventArgs : EventArgs
        {
            public Raised EventRaisedFrom { get; set; }
            public EventArgs OrgEventArgs { get; set; }
            public string[] ChangedValueFieldNames { get; set; }
            public object Additional { get; set; }
        }

        /// <summary>
        /// Builds the arguments with a null field list when no names are given, otherwise with null
        /// and empty names filtered out, so ("SynchronisationIsVisible", "", null) yields a
        /// single-element array. An exception thrown by a handler is caught and logged, so the
        /// caller continues; the remaining handlers in the invocation list are not called after a
        /// throw.
        /// </summary>
        private static void FireUiSynchronisationEvent(Raised eventRaisedFrom,
            EventArgs e, params string[] changedFields)
        {
            try
            {
                UiSynchronisationEvent?.Invoke(null, new UISynchronisationEventArgs
                {
                    EventRaisedFrom = eventRaisedFrom,
                    OrgEventArgs = e,
                    ChangedValueFieldNames = changedFields == null || changedFields.Length == 0
                        ? null
                        : changedFields.Where(x => !string.IsNullOrEmpty(x)).ToArray()
                });
            }
            catch (Exception exception)
            {
                Debugger.WriteLine(
                    "UISynchronisation->FireUISynchronisationEvent, exception:{0}, stack:{1}, changeFields",
                    exception.Message, exception.StackTrace);
            }
        }

        /// <summary>
        /// Overload for notifications that carry an object instead of field names;
        /// ChangedValueFieldNames is always null here. A two-argument call binds to the params
        /// overload above, because this one needs a third argument.
        /// </summary>
        private static void FireUiSynchronisationEvent(Raised eventRaisedFrom,
            EventArgs e, object additional)
        {
            try
            {
                UiSynchronisationEvent?.Invoke(null, new UISynchronisationEventArgs
                {
                    EventRaisedFrom = eventRaisedFrom,
                    OrgEventArgs = e,
                    ChangedValueFieldNames = null,
                    Additional = additional
                });
            }
            catch (Exception exception)
            {
                Debugger.WriteLine(
                    "UISynchronisation->FireUISynchronisationEvent, exception:{0}, stack:{1}, optional",
                    exception.Message, exception.StackTrace);
            }
        }

        #endregion

        #region public members

        /// <summary>
        /// Holds one instance of each status object; the properties are get-only and assigned once,
        /// so subscribers can keep the references. Its methods work through _synchronisation, so
        /// they act on the session's instance even when called on another CoreSynchronisation.
        /// </summary>
        public class CoreSynchronisation
        {
            #region properties

            public RemotingTaskStatus TaskStatus { get; }
            public TcpConnectionStatus TcpStatus { get; }
            public TcpClientServerConnectionStatus TcpClientServerStatus { get; }
            public TcpProcessMessageStatus TcpMessageStatus { get; }
            public RemotingWindowsStatus WindowsStatus { get; }
            public CoreSynchronisationResult CoreSyncResult { get; }

            #endregion

            #region ctor

            /// <summary>
            /// TaskStatus is built before WindowsStatus; both constructors fire an event while they
            /// run, through ResetTaskStatus and SetSubViewViewToStatusView.
            /// </summary>
            public CoreSynchronisation()
            {
                TaskStatus = new RemotingTaskStatus();
                TcpStatus = new TcpConnectionStatus();
                TcpClientServerStatus = new TcpClientServerConnectionStatus();
                TcpMessageStatus = new TcpProcessMessageStatus();
                WindowsStatus = new RemotingWindowsStatus();
                CoreSyncResult = new CoreSynchronisationResult();
            }

            #endregion

            #region general methods

            /// <summary>
            /// With no third argument this binds to the params overload, whose empty array turns
            /// into null field names.
            /// </summary>
            internal void FireTcpLoginCredentialsPromptEvent()
            {
                FireUiSynchronisationEvent(Raised.TcpLoginCredentialsPromptEvent, EventArgs.Empty);
            }

            /// <summary>
            /// The OAuth properties are not a string array, so this binds to the object overload
            /// and travel in Additional.
            /// </summary>
            internal void FireOAuthTokenRequestEvent(RemoteOAuthProperties oAuthProperties)
            {
                FireUiSynchronisationEvent(Raised.RequestOAuthTokenFromUi, EventArgs.Empty, oAuthProperties);
            }

            /// <summary>
            /// Hides the window first, while handlers are still attached, so that hide notification
            /// reaches them; HideSyncStatus also resets the session's task status. After the event
            /// is set to null, later notifications reach no one until handlers subscribe again.
            /// </summary>
            internal void ClearListener()
            {
                WindowsStatus?.HideSyncStatus();
                UiSynchronisationEvent = null;
            }

            #endregion

            #region synchronisation

            /// <summary>
            /// True when at least one handler is subscribed to UiSynchronisationEvent.
            /// </summary>
            internal bool CanProcessBecauseEventIsBounded => UiSynchronisationEvent != null;

            /// <summary>
            /// Queues the work on the main-database background queue at medium priority and returns
            /// before it runs. The queued step resets the result and button layout, then branches:
            /// Command "SYNC_PROCESS" only processes pending received data; otherwise it sets the
            /// indicators, creates the sync request message and switches the connection online. For
            /// example, SyncBehavior containing SENDONLY gives the send-only indicators and
            /// IsSendOnly = true in the message parameters.
            /// </summary>
            public void StartSynchronisationRequest(RemotingEventArgs remotingEventArgs = null)
            {
                var backgroundTask = TaskBackgroundSwitch.GetInstance(DatabaseType.Main);
                backgroundTask.SaveProcessInQueue(() =>
                {
                    _synchronisation.CoreSyncResult.ResetSyncResult();
                    SetDefaultParameter();

#pragma warning disable CS8602 // Dereferenzierung eines möglichen Nullverweises.
                    // Null arguments or a null SyncBehavior make the comparison with true false,
                    // so sendOnly stays false.
                    var sendOnly = remotingEventArgs?.SyncBehavior?.Contains("SENDONLY") == true;
#pragma warning restore CS8602 // Dereferenzierung eines möglichen Nullverweises.
                    // This branch returns before the indicators are set, but the result reset and
                    // the default buttons above have already been applied.
                    if (remotingEventArgs?.Command == "SYNC_PROCESS")
                    {
                        ProcessOpenReceivedOnlyMessages();
                        return;
                    }

                    _synchronisation.TaskStatus.SetIndicators(
                        sendOnly
                            ? RemotingTaskStatus.ShowIndicators.SendOnly
                            : RemotingTaskStatus.ShowIndicators.Default);

                    // With arguments, a silent call creates the message and goes online without
                    // showing the window; without arguments the window is always shown.
                    if (remotingEventArgs != null)
                    {
                        RemotingTasks.CreateSyncRequestMessage("", new TempSyncBehaviorParameter
                        {
                            IsSendOnly = sendOnly,
                            SyncBehaviorParameter = remotingEventArgs.SyncBehavior,
                            Parameter = remotingEventArgs.AdditionCommand
                        });


                        if (!remotingEventArgs.IsSilentCall)
                            _synchronisation.WindowsStatus.ShowSyncStatus();

                        TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Online, true, false);
                    }
                    else
                    {
                        RemotingTasks.CreateSyncRequestMessage("", null);
                        _synchronisation.WindowsStatus.ShowSyncStatus();
                        TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Online, true, false);
                    }
                }, PqMsgPriority.Medium);
            }

            /// <summary>
            /// Acts only when a received task is ready and the session's synchronisation status is
            /// idle. The last sending request must carry the SENDRECVONLY parameter and be
            /// ReadyForProcessing. The first receiving task linked to it by EntryNo and Type in the
            /// sync database, excluding RESET subtypes and requiring Type Task, is processed
            /// synchronously. The general type is IsInRemoteProcess during processing and Undefined
            /// afterwards.
            /// </summary>
            private static void ProcessOpenReceivedOnlyMessages()
            {
                // Process Receiving Task if Ready for Processing
                if (UISystemTableAccess.CheckReceivedTaskReadyForProcess() && Session.GetInstance().Status.Synchronisation.IsIdle)
                {
                    var lastSendingTask = TaskProcessingCheck.GetLastSendingRequest();
                    if (lastSendingTask != null)
                    {
#pragma warning disable CS8602 // Dereferenzierung eines möglichen Nullverweises.
                        if (lastSendingTask.Parameters == TaskHelperObjects.TaskSubType.SENDRECVONLY.ToString() &&
                            lastSendingTask.ReceivingTaskProcessingStatus == (int)TaskHelperObjects.ReceivingTaskProcessingStatus.ReadyForProcessing)
#pragma warning restore CS8602 // Dereferenzierung eines möglichen Nullverweises.
                        {
                            var receivingTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                                    .GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType<SysReceivingTask>(
                                        lastSendingTask.EntryNo, lastSendingTask.Type)
                                    .FirstOrDefault(x => x.SubType != TaskHelperObjects.TaskSubTypeIncoming.RESET.ToString() && x.Type == (int)TaskType.Task);

                            // No matching receiving task leaves the general type and window
                            // unchanged and skips the console message below.
                            if (receivingTask == null)
                                return;

                            Session.GetInstance().Status.Synchronisation.SetNewCurrentGeneralType(SessionStatus.RemoteProgressGeneralTyp.IsInRemoteProcess);
                            _synchronisation.WindowsStatus.ShowProcessOnlyStatus();

                            GUITaskStatusProcessor.SetIssuerForProcessOnlyReceivingTask(lastSendingTask.SubType);

                            ProcessReceivingTask.ProcessDataMessages(receivingTask.EntryNo, receivingTask.Type, true);

                            Session.GetInstance().Status.Synchronisation.SetNewCurrentGeneralType(SessionStatus.RemoteProgressGeneralTyp.Undefined);
                            return;
                        }
                    }

                    // Reached when there is no last sending request or it fails either condition.
                    Console.WriteLine($"lastSendingTask has no parameter: {TaskHelperObjects.TaskSubType.SENDRECVONLY} or is {TaskHelperObjects.ReceivingTaskProcessingStatus.ReadyForProcessing}");
                }
            }

            /// <summary>
            /// Unlike StartSynchronisationRequest this runs on the caller's thread and always uses
            /// the default indicators. The reset message is created before the connection is set
            /// online, and the window is shown last.
            /// </summary>
            public void StartResetDbRequest()
            {
                _synchronisation.CoreSyncResult.ResetSyncResult();
                SetDefaultParameter();
                _synchronisation.TaskStatus.SetIndicators();

                RemotingTasks.CreateRESTEREQMessage("User requested");
                TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Online, true, false);

                _synchronisation.WindowsStatus.ShowSyncStatus();
            }

            /// <summary>
            /// Start and close buttons hidden, cancel shown, all in one batched event.
            /// </summary>
            private void SetDefaultParameter()
            {
                _synchronisation.WindowsStatus.SetWaitFireEvent()
                    .SetValue(x => x.SynchronisationStartButtonIsVisible, false)
                    .SetValue(x => x.SynchronisationCancelButtonIsVisible, true)
                    .SetValue(x => x.SynchronisationCloseButtonIsVisible, false)
                    .FireEvent();
            }

            /// <summary>
            /// Applies the same three button values as SetDefaultParameter, written inline, but
            /// creates no message and leaves the connection mode unchanged.
            /// </summary>
            public void StartInitializeRequest()
            {
                _synchronisation.CoreSyncResult.ResetSyncResult();
                _synchronisation.TaskStatus.SetIndicators();
                _synchronisation.WindowsStatus.SetWaitFireEvent()
                    .SetValue(x => x.SynchronisationStartButtonIsVisible, false)
                    .SetValue(x => x.SynchronisationCancelButtonIsVisible, true)
                    .SetValue(x => x.SynchronisationCloseButtonIsVisible, false)
                    .FireEvent();

                _synchronisation.WindowsStatus.ShowSyncStatus();
            }

            public void CancelSynchronisationRequest()
            {
                // Hides cancel at once on the caller's thread, so it cannot be pressed twice; the
                // database check and the cancellation then run on the thread pool.
                _synchronisation.WindowsStatus.SetValue(x => x.SynchronisationCancelButtonIsVisible, false);
                Task.Run(() =>
                {
                    // Sync cancellation records a failed result and sets the go-offline button
                    // from the current online state once the cancel completes; otherwise the init
                    // processes are cancelled.
                    if (IsSyncRequest)
                    {
                        new UIUserManagement().CancelSyncProcess(() =>
                        {
                            _synchronisation.CoreSyncResult.SetSyncResult(false);
                            _synchronisation.WindowsStatus.SetValue(x => x.SynchronisationGoOfflineButtonIsVisible,
                                _synchronisation.TcpStatus.IsOnline);
                        });
                        return;
                    }

                    new UIUserManagement().CancelInitDbProcesses(() =>
                    {
                        // FireEvent with an extra name sends "HideSynchronisationRequest" along
                        // with any names still pending on CoreSyncResult.
                        _synchronisation.CoreSyncResult.FireEvent("HideSynchronisationRequest");
                    });
                });
            }

            /// <summary>
            /// Queries up to four tables per read: SYNCREQ sending tasks in the main then sync
            /// database, and if none, INITCOMP receiving tasks in main then sync. For example, no
            /// SYNCREQ anywhere but an INITCOMP in the sync database gives true. A closed main
            /// database returns false without any query.
            /// </summary>
            public bool IsSyncRequest
            {
                get
                {
                    if (!LocalDatabaseSwitch.MainDbIsOpen)
                        return false;

                    var isSyncRequest = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).HasItemsTasksFor_Type_SubType<SysSendingTask>((int)TaskType.Task, TaskHelperObjects.TaskSubType.SYNCREQ.ToString());

                    if (!isSyncRequest)
                        isSyncRequest = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).HasItemsTasksFor_Type_SubType<SysSendingTask>((int)TaskType.Task, TaskHelperObjects.TaskSubType.SYNCREQ.ToString());

                    if (!isSyncRequest)
                    {
                        if (LocalDatabaseSwitch.GetInstance(DatabaseType.Main)
                            .HasItemsTasksFor_Type_SubType<SysReceivingTask>(
                                (int)TaskType.Task,
                                TaskHelperObjects.TaskSubTypeIncoming.INITCOMP.ToString()))
                            return true;
                        if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync)
                            .HasItemsTasksFor_Type_SubType<SysReceivingTask>(
                                (int)TaskType.Task,
                                TaskHelperObjects.TaskSubTypeIncoming.INITCOMP.ToString()))
                            return true;
                    }
                    return isSyncRequest;
                }
            }

            #endregion
        }

        /// <summary>
        /// Result of the last synchronisation plus an optional failure message and parameter;
        /// notifications carry Raised.CoreSyncResult.
        /// </summary>
        public class CoreSynchronisationResult : PropertyValueBase<CoreSynchronisationResult>
        {
            #region properties

            public SyncResult SynchronisationResult { get; private set; }
            public string SyncFailureMessage { get; private set; }
            public string SyncFailureParameter { get; private set; }

            #endregion

            #region ctor

            public CoreSynchronisationResult() : base(Raised.CoreSyncResult)
            {
            }

            #endregion

            #region methods

            /// <summary>
            /// Assigns directly rather than through SetValue, so no event fires and no field name
            /// is recorded.
            /// </summary>
            internal void ResetSyncResult() => SynchronisationResult = SyncResult.Unknown;

            /// <summary>
            /// Goes through SetValue, so the result change is announced immediately unless a batch
            /// is open.
            /// </summary>
            internal void SetSyncResult(bool success) => SetValue(x => x.SynchronisationResult,
                success
                    ? SyncResult.Success
                    : SyncResult.Failure);

            /// <summary>
            /// An empty message is ignored. Without a parameter only the message is set and
            /// SyncFailureParameter keeps its previous value. With a parameter both are set and
            /// announced in one event.
            /// </summary>
            internal void SetSyncFailureMessage(string msg, string parameter)
            {
                if (string.IsNullOrEmpty(msg))
                    return;

                if (string.IsNullOrEmpty(parameter))
                {
                    SetValue(x => x.SyncFailureMessage, msg);
                    return;
                }

                SetWaitFireEvent()
                    .SetValue(x => x.SyncFailureMessage, msg)
                    .SetValue(x => x.SyncFailureParameter, parameter)
                    .FireEvent();
            }

            #endregion

            /// <summary>
            /// Unknown is the value after ResetSyncResult; Failure and Success come from
            /// SetSyncResult.
            /// </summary>
            public enum SyncResult
            {
                Unknown,
                Failure,
                Success
            }
        }

        /// <summary>
        /// Visibility flags for the synchronisation window, its buttons and its sub-views.
        /// StatusViewIsVisible and ProgressViewIsVisible are kept opposite by setting one and then
        /// reading it for the other inside the same chain.
        /// </summary>
        public class RemotingWindowsStatus : PropertyValueBase<RemotingWindowsStatus>
        {
            #region properties

            public bool SynchronisationIsVisible { get; set; }

            public bool SynchronisationCloseButtonIsVisible { get; set; }

            public bool SynchronisationStartButtonIsVisible { get; set; }

            public bool SynchronisationCancelButtonIsVisible { get; set; }

            public bool SynchronisationGoOfflineButtonIsVisible { get; set; }

            public bool ProgressViewIsVisible { get; set; }

            public bool StatusViewIsVisible { get; set; }

            public bool ProcessOnlyViewIsVisible { get; set; }

            public bool ShowErrorView { get; set; }

            public bool ErrorViewButtonIsVisible { get; set; }

            /// <summary>
            /// Extra names appended by FireEvent so subscribers also re-read text values; they are
            /// plain strings that FireEvent passes on without checking them against declared
            /// properties.
            /// </summary>
            private static string[] FireDefaultPropertyNames => new[]
            {
                "ErrorViewSynchronisationButtonText",
                "LastSynchronisationText",
                "SynchronisationStartButtonText",
                "SynchronisationCloseButtonText",
                "SynchronisationGoOfflineButtonText",
                "SynchronisationCancelButtonText",
                "ConnectionStateText",
                "ConnectionStateTextColor",
                "SynchronisationWindowText"
            };

            /// <summary>
            /// Computed on every read from a new UIUserManagement and never set through SetValue,
            /// so it reaches subscribers only through FireDefaultPropertyNames.
            /// </summary>
            public string LastSynchronisationText => new UIUserManagement().LastInitSyncCompleteMessageStrg;

            #endregion

            #region ctor

            /// <summary>
            /// Starts with the status sub-view visible and the progress view hidden, firing an
            /// event during construction.
            /// </summary>
            public RemotingWindowsStatus() : base(Raised.WindowStatusEvent)
            {
                SetSubViewViewToStatusView();
            }

            #endregion

            #region methods

            /// <summary>
            /// A single SetValue, so the change is announced immediately.
            /// </summary>
            public void ShowProcessOnlyStatus()
            {
                SetValue(x => x.ProcessOnlyViewIsVisible, true);
            }

            /// Shows the Sync Indicator with actual data (to be called on Sync Start)
            public void ShowSyncStatus()
            {
                // The error button is refreshed only while the database is open; otherwise it
                // keeps its previous value. This SetValue is outside a batch and fires on its own.
                if (UIDataBase.CheckDBIsOpen())
                {
                    var errList = UiReceivingErrorTaskDataOutput.GetOpenReceivingErrorTasks();
                    SetValue(x => x.ErrorViewButtonIsVisible, errList.Count != 0);
                }

                // Each chained argument is evaluated after the previous SetValue has already
                // written its property. In the remote-process case start is set false first, so
                // the cancel value reads !false and becomes true. General types not listed here
                // change nothing beyond the error button above.
                switch (Session.GetInstance().Status.Synchronisation.CurrentGeneralType)
                {
                    case SessionStatus.RemoteProgressGeneralTyp.IsInRemoteProcess:
                        SetWaitFireEvent()
                            .SetValue(x => x.SynchronisationIsVisible, true)
                            .SetValue(x => x.SynchronisationCloseButtonIsVisible, true)
                            .SetValue(x => x.SynchronisationStartButtonIsVisible, false)
                            .SetValue(x => x.SynchronisationCancelButtonIsVisible, !SynchronisationStartButtonIsVisible)
                            .SetValue(x => x.SynchronisationGoOfflineButtonIsVisible,
                                !ProgressViewIsVisible && _synchronisation.TcpStatus.IsOnline)
                            .FireEvent(FireDefaultPropertyNames);

                        // Re-sends every task-status name so the indicators and percentages redraw
                        // along with the window.
                        _synchronisation.TaskStatus.FireEvent(RemotingTaskStatus.FireDefaultPropertyNames);

                        break;

                    case SessionStatus.RemoteProgressGeneralTyp.Undefined:
                    case SessionStatus.RemoteProgressGeneralTyp.DeviceDeleted:
                        // With isSyncRequest true, close and start are shown and cancel hidden;
                        // with false, close and start are hidden and cancel shown.
                        var isSyncRequest = _synchronisation.IsSyncRequest;
                        SetWaitFireEvent()
                            .SetValue(x => x.SynchronisationIsVisible, true)
                            .SetValue(x => x.SynchronisationCloseButtonIsVisible, isSyncRequest)
                            .SetValue(x => x.SynchronisationStartButtonIsVisible, isSyncRequest)
                            .SetValue(x => x.SynchronisationCancelButtonIsVisible, !SynchronisationStartButtonIsVisible)

                            .SetValue(x => x.SynchronisationGoOfflineButtonIsVisible,
                                !ProgressViewIsVisible && _synchronisation.TcpStatus.IsOnline)
                            .FireEvent(FireDefaultPropertyNames);
                        break;
                }
            }

            /// Hide the Sync Indicator (To call after Sync is Complete)
            public void HideSyncStatus(bool forceClose = false)
            {
                // Hides the window, the process-only view and the error view in one event, then
                // resets the session's task status, which fires a second event.
                SetWaitFireEvent()
                  .SetValue(x => x.SynchronisationIsVisible, false)
                  .SetValue(x => x.ProcessOnlyViewIsVisible, false)
                  .SetValue(x => x.ShowErrorView, false)
                  .FireEvent();

                _synchronisation.TaskStatus.ResetTaskStatus();
            }

            /// <summary>
            /// Check if Errors occured and Error Indicator needs to be displayed
            ///  To call after Sync is Complete
            /// </summary>
            public void CheckErrorViewNeedsToDisplay()
            {
                // Shows the error view when any open receiving error task exists. While the view
                // is hidden, the button follows the same list; while the view is shown, the button
                // keeps its value. For example, no open errors leave both the view and the button
                // hidden.
                var errList = UiReceivingErrorTaskDataOutput.GetOpenReceivingErrorTasks();
                SetValue(x => x.ShowErrorView, errList.Count != 0)
                    .FireEvent();

                if (!ShowErrorView)
                    SetValue(x => x.ErrorViewButtonIsVisible, errList.Count != 0);
            }

            public void HideShowErrorView()
            {
                // Toggles the error view; once it is hidden, the button is re-evaluated from a
                // fresh query of open error tasks.
                SetValue(x => x.ShowErrorView, !ShowErrorView)
                    .FireEvent();

                if (!ShowErrorView)
                    SetValue(x => x.ErrorViewButtonIsVisible, UiReceivingErrorTaskDataOutput.GetOpenReceivingErrorTasks().Count != 0);
            }

            public void SetSubViewViewToStatusView()
            {
                // Status is set true first, so progress becomes !true, that is false.
                SetWaitFireEvent()
                    .SetValue(x => x.StatusViewIsVisible, true)
                    .SetValue(x => x.ProgressViewIsVisible, !StatusViewIsVisible)
                    .FireEvent();
            }

            public void ResetSyncForFailure()
            {
                // Layout after a failed run: status view, close and start visible, cancel hidden,
                // go-offline following the online state, plus the default text names.
                SetWaitFireEvent()
                    .SetValue(x => x.StatusViewIsVisible, true)
                    .SetValue(x => x.ProgressViewIsVisible, !StatusViewIsVisible)
                    .SetValue(x => x.SynchronisationGoOfflineButtonIsVisible, _synchronisation.TcpStatus.IsOnline)

                    .SetValue(x => x.SynchronisationCloseButtonIsVisible, true)
                    .SetValue(x => x.SynchronisationStartButtonIsVisible, true)
                    .SetValue(x => x.SynchronisationCancelButtonIsVisible, false)
                    .FireEvent(FireDefaultPropertyNames);
            }

            /// <summary>
            /// A sync request gets the same layout as ResetSyncForFailure. An init request first
            /// announces close, status, progress and cancel. It then sets go-offline and start
            /// inside a batch that ResetEvens discards without firing, so this call does not
            /// announce those two changes.
            /// </summary>
            internal void Success(bool isSyncRequest)
            {
                if (isSyncRequest)
                {
                    SetWaitFireEvent()
                        .SetValue(x => x.StatusViewIsVisible, true)
                        .SetValue(x => x.ProgressViewIsVisible, !StatusViewIsVisible)
                        .SetValue(x => x.SynchronisationGoOfflineButtonIsVisible, _synchronisation.TcpStatus.IsOnline)

                        .SetValue(x => x.SynchronisationCloseButtonIsVisible, true)
                        .SetValue(x => x.SynchronisationStartButtonIsVisible, true)
                        .SetValue(x => x.SynchronisationCancelButtonIsVisible, false)
                        .FireEvent(FireDefaultPropertyNames);
                    return;
                }

                SetWaitFireEvent()
                    .SetValue(x => x.SynchronisationCloseButtonIsVisible, true)
                    .SetValue(x => x.StatusViewIsVisible, true)
                    .SetValue(x => x.ProgressViewIsVisible, !StatusViewIsVisible)
                    .SetValue(x => x.SynchronisationCancelButtonIsVisible, false)
                    .FireEvent(FireDefaultPropertyNames);

                SetWaitFireEvent()
                    .SetValue(x => x.SynchronisationGoOfflineButtonIsVisible, _synchronisation.TcpStatus.IsOnline)
                    .SetValue(x => x.SynchronisationStartButtonIsVisible, true)
                    .ResetEvens();
            }

            #endregion
        }

        /// <summary>
        /// Indicator visibility, colour and percentage texts for the sending, downloading and
        /// processing steps. IsInitRequest is a public field, not a property, so it is assigned
        /// directly and cannot go through SetValue.
        /// </summary>
        public class RemotingTaskStatus : PropertyValueBase<RemotingTaskStatus>
        {
            #region properties

            public bool ShowNormalSyncProcessingIndicator { get; private set; }
            public bool ShowSendOnlySyncSendingIndicator { get; private set; }
            public bool ShowNormalSyncDownloadingIndicator { get; private set; }
            public bool ShowNormalSyncSendingIndicator { get; private set; }

            public byte[] SendingIconColor { get; private set; }
            public byte[] DownloadingIconColor { get; private set; }
            public byte[] ProcessingIconColor { get; private set; }

            public string SendingPercentageText { get; private set; }
            public string DownloadingPercentageText { get; private set; }
            public string ProcessingPercentageText { get; private set; }
            public string ProgressText { get; private set; }
            public bool IsInitRequest;

            /// <summary>
            /// Lists all eleven properties of this class, so firing with these names makes
            /// subscribers re-read the whole indicator state.
            /// </summary>
            internal static string[] FireDefaultPropertyNames => new[]
            {
                "ShowSendOnlySyncSendingIndicator",
                "ShowNormalSyncSendingIndicator",
                "ShowNormalSyncDownloadingIndicator",
                "ShowNormalSyncProcessingIndicator",
                "SendingIconColor",
                "DownloadingIconColor",
                "ProcessingIconColor",
                "SendingPercentageText",
                "DownloadingPercentageText",
                "ProcessingPercentageText",
                "ProgressText"
            };

            #endregion

            #region ctor

            /// <summary>
            /// Starts from the zeroed state and fires that state once during construction.
            /// </summary>
            public RemotingTaskStatus() : base(Raised.RemotingTaskStatusEvent)
            {
                ResetTaskStatus();
            }

            #endregion

            #region methods

            /// <summary>
            /// Every status event first switches the window to the progress view. Progress is set
            /// true, so go-offline and status both read !true and become false; start and close are
            /// hidden and cancel shown. The colour is then chosen from ColorIndicator, with 1, 2
            /// and any other value each giving its own four-byte array.
            /// </summary>
            internal void Instance_RemotingTaskStatusEvent(RemotingTaskStatusEventArgs e)
            {
                _synchronisation.WindowsStatus.SetWaitFireEvent()
                   .SetValue(x => x.ProgressViewIsVisible, true)
                   .SetValue(x => x.SynchronisationGoOfflineButtonIsVisible, !_synchronisation.WindowsStatus.ProgressViewIsVisible)
                   .SetValue(x => x.StatusViewIsVisible, !_synchronisation.WindowsStatus.ProgressViewIsVisible)
                   .SetValue(x => x.SynchronisationStartButtonIsVisible, false)
                   .SetValue(x => x.SynchronisationCloseButtonIsVisible, false)
                   .SetValue(x => x.SynchronisationCancelButtonIsVisible, true)
                   .FireEvent();

                byte[] color;
                switch (e.ColorIndicator)
                {
                    case 1:
                        color = new byte[] { 0xff, 255, 0, 0 };
                        break;
                    case 2:
                        color = new byte[] { 0xff, 143, 188, 143 };
                        break;
                    default:
                        color = new byte[] { 0xff, 0, 0, 0 };
                        break;
                }

                // Each case updates only the values of its own step; cases that call SetValue once
                // announce immediately, the others batch.
                switch (e.Issue)
                {
                    case RemotingTaskStatusEventArgs.Issuer.Sending:

                        SetWaitFireEvent()
                                .SetValue(x => x.SendingIconColor, color)
                                .SetValue(x => x.SendingPercentageText, e.OutputAsPercentage ? $"{(int)(e.Percentage * 100)}%" : $"{e.Percentage}")
                                .FireEvent();
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Downloading:

                        SetWaitFireEvent()
                                .SetValue(x => x.DownloadingIconColor, color)
                                .SetValue(x => x.DownloadingPercentageText, e.OutputAsPercentage ? $"{(int)(e.Percentage * 100)}%" : $"{e.Percentage}")
                                .FireEvent();
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.SetDownloadTo100Percent:

                        SetWaitFireEvent()
                                .SetValue(x => x.DownloadingIconColor, color)
                                .SetValue(x => x.DownloadingPercentageText, "100%")
                                .FireEvent();
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.SetProcessingTo100Percent:

                        SetWaitFireEvent()
                                .SetValue(x => x.ProcessingIconColor, color)
                                .SetValue(x => x.ProcessingPercentageText, "100%")
                                .FireEvent();
                        // Blocks the thread that raised the status event for 250 milliseconds
                        // after the 100% value is announced.
                        Thread.Sleep(250);
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Processing:

                        SetWaitFireEvent()
                                .SetValue(x => x.ProcessingIconColor, color)
                                .SetValue(x => x.ProcessingPercentageText, e.OutputAsPercentage ? $"{(int)(e.Percentage * 100)}%" : $"{(int)e.Percentage}")
                                .FireEvent();
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Progress_WaitForDataTxt:

                        // Progress texts come from the translation lookup, and each one is
                        // announced immediately on its own.
                        SetValue(x => x.ProgressText, StaticTranslationContract.GetStaticTranslation(
                            StaticTranslationContract.OverridableConstants.REMOTE_PROGRESS_WAITFORDATA));
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Progress_SendingTxt:
                        SetValue(x => x.ProgressText, StaticTranslationContract.GetStaticTranslation(
                            StaticTranslationContract.OverridableConstants.REMOTE_PROGRESS_SENDING));
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Progress_DownloadingTxt:
                        SetValue(x => x.ProgressText, StaticTranslationContract.GetStaticTranslation(
                            StaticTranslationContract.OverridableConstants.REMOTE_PROGRESS_DOWNLOADING));
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Progress_ProcessingTxt:
                        SetValue(x => x.ProgressText, StaticTranslationContract.GetStaticTranslation(
                            StaticTranslationContract.OverridableConstants.REMOTE_PROGRESS_PROCESSING));
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Progress_OfferCancelationTxt:
                        SetValue(x => x.ProgressText, StaticTranslationContract.GetStaticTranslation(
                            StaticTranslationContract.OverridableConstants.REMOTE_PROGRESS_OFFERCANCEL));
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Reset_Txt:
                        SetValue(x => x.ProgressText, "");
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Reset_Sending:
                        SetWaitFireEvent()
                                .SetValue(x => x.SendingIconColor, color)
                                .SetValue(x => x.SendingPercentageText, e.OutputAsPercentage ? $"0%" : $"0")
                                .SetValue(x => x.ProgressText, "")
                                .FireEvent();
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Reset_Downloading:
                        SetWaitFireEvent()
                                .SetValue(x => x.DownloadingIconColor, color)
                                .SetValue(x => x.DownloadingPercentageText, e.OutputAsPercentage ? $"0%" : $"0")
                                .FireEvent();
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Reset_Processing:
                        SetWaitFireEvent()
                                .SetValue(x => x.ProcessingIconColor, color)
                                .SetValue(x => x.ProcessingPercentageText, e.OutputAsPercentage ? $"0%" : $"0")
                                .FireEvent();
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Hide:

                        // The window is hidden only for init requests; otherwise the event changes
                        // nothing beyond the layout set above.
                        if (IsInitRequest)
                            _synchronisation.WindowsStatus.SetValue(x => x.SynchronisationIsVisible, false);
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.Cancelation:
                        // Assigned directly, bypassing SetValue, so the line breaks are removed
                        // without any event or recorded field name.
                        ProgressText = ProgressText.Replace(Environment.NewLine, "");
                        break;

                    case RemotingTaskStatusEventArgs.Issuer.CancelFinish:
                        // Close and start reappear after a cancelled sync; for an init request
                        // both stay hidden.
                        _synchronisation.WindowsStatus.SetWaitFireEvent()
                            .SetValue(x => x.SynchronisationCloseButtonIsVisible, !IsInitRequest)
                            .SetValue(x => x.SynchronisationStartButtonIsVisible, !IsInitRequest)
                            .FireEvent();
                        break;
                    // These two issues change nothing beyond the window layout set at the start of
                    // the method.
                    case RemotingTaskStatusEventArgs.Issuer.Show:
                        break;
                    case RemotingTaskStatusEventArgs.Issuer.HideDownloadIndicator:
                        break;
                }
            }

            public void ResetTaskStatus()
            {
                // Each colour gets its own new array, and every percentage becomes "0%" whatever
                // the output mode. The indicator visibility flags are not touched.
                SetWaitFireEvent()
                        .SetValue(x => x.DownloadingIconColor, new byte[] { 255, 0, 0, 0 })
                        .SetValue(x => x.ProcessingIconColor, new byte[] { 255, 0, 0, 0 })
                        .SetValue(x => x.SendingIconColor, new byte[] { 255, 0, 0, 0 })
                        .SetValue(x => x.SendingPercentageText, "0%")
                        .SetValue(x => x.ProcessingPercentageText, "0%")
                        .SetValue(x => x.DownloadingPercentageText, "0%")
                        .SetValue(x => x.ProgressText, "")
                        .FireEvent();
            }

            public void HandleSendResetRequest(bool hasSendReceiveOnlyParameter)
            {
                // With the send-receive-only parameter the window is hidden, which already resets
                // the task status, and the status is reset again. Otherwise the window returns to
                // the status sub-view and the default indicators are set after the reset.
                if (hasSendReceiveOnlyParameter)
                {
                    _synchronisation.WindowsStatus.HideSyncStatus();
                    ResetTaskStatus();
                }
                else
                {
                    _synchronisation.WindowsStatus.SetSubViewViewToStatusView();
                    ResetTaskStatus();
                    SetIndicators();
                }
            }

            public void SetIndicators(ShowIndicators showIndicators = ShowIndicators.Default)
            {
                // Default shows the three normal indicators and hides the send-only one; SendOnly
                // does the exact opposite. Each case announces its change in one batch.
                switch (showIndicators)
                {
                    case ShowIndicators.Default:
                        SetWaitFireEvent()
                            .SetValue(x => x.ShowSendOnlySyncSendingIndicator, false)
                            .SetValue(x => x.ShowNormalSyncSendingIndicator, true)
                            .SetValue(x => x.ShowNormalSyncDownloadingIndicator, true)
                            .SetValue(x => x.ShowNormalSyncProcessingIndicator, true)
                            .FireEvent();
                        break;

                    case ShowIndicators.SendOnly:
                        SetWaitFireEvent()
                            .SetValue(x => x.ShowSendOnlySyncSendingIndicator, true)
                            .SetValue(x => x.ShowNormalSyncSendingIndicator, false)
                            .SetValue(x => x.ShowNormalSyncDownloadingIndicator, false)
                            .SetValue(x => x.ShowNormalSyncProcessingIndicator, false)
                            .FireEvent();
                        break;
                }
            }

            public enum ShowIndicators
            {
                Default,
                SendOnly
            }

            #endregion
        }

        /// <summary>
        /// IsOnline is read by the window status to decide whether the go-offline button may be
        /// shown.
        /// </summary>
        public class TcpConnectionStatus : PropertyValueBase<TcpConnectionStatus>
        {
            #region properties

            public bool IsOnline { get; set; } = false;

            #endregion

            #region ctor

            public TcpConnectionStatus() : base(Raised.TcpConnectedEvent)
            {
            }

            #endregion

            #region methods

            internal void Instance_TcpClosedEvent(object sender, EventArgs e)
            {
                // The button is hidden before the connection is marked offline; these are two
                // separate events.
                _synchronisation.WindowsStatus.SetValue(x => x.SynchronisationGoOfflineButtonIsVisible, false);
                SetValue(x => x.IsOnline, false);
            }

            internal void Instance_TcpIsConnectedEvent(object sender, EventArgs e)
            {
                // On connect the go-offline button follows IsSyncRequest, which queries the
                // databases, rather than the online state alone.
                _synchronisation.WindowsStatus.SetValue(x => x.SynchronisationGoOfflineButtonIsVisible, _synchronisation.IsSyncRequest);
                SetValue(x => x.IsOnline, true);
            }

            #endregion
        }

        /// <summary>
        /// UI update on sending synchronisation message are in file RemotingTaskStatus
        /// </summary>
        public class TcpClientServerConnectionStatus : PropertyValueBase<TcpClientServerConnectionStatus>
        {
            #region ctor

            public TcpClientServerConnectionStatus() : base(Raised.TcpClientServerConnectionEvent)
            {
            }

            #endregion

            #region methods

            /// <summary>
            /// Returns to the status sub-view with only the cancel button visible, then forwards
            /// the original connection arguments under Raised.TcpClientServerConnectionEvent with
            /// no field names.
            /// </summary>
            internal void Instance_TcpClientServerConnectionEvent(object sender, TcpClientServerConnectionEventArgs e)
            {
                _synchronisation.WindowsStatus.SetSubViewViewToStatusView();
                _synchronisation.WindowsStatus.SetWaitFireEvent()
                      .SetValue(x => x.SynchronisationCloseButtonIsVisible, false)
                      .SetValue(x => x.SynchronisationStartButtonIsVisible, false)
                      .SetValue(x => x.SynchronisationCancelButtonIsVisible, true)
                      .FireEvent();

                FireUiSynchronisationEvent(GetRaiseType, e);
            }

            #endregion
        }

        public class TcpProcessMessageStatus : PropertyValueBase<TcpProcessMessageStatus>
        {
            #region ctor

            public TcpProcessMessageStatus() : base(Raised.TcpProcessMessageEvent)
            {
            }

            #endregion

            #region methods

            internal void Instance_TcpProcessMessageEvent(object sender, TcpProcessMessageEventArgs e)
            {
                // For a completed, non-error task, SYNCCOMP and INITCOMP update the window, and
                // every such task fires the package-manager notification whatever its subtype. A
                // receiving-task error with subtype ERROR then runs a series of checks against the
                // open error tasks and the event's own parameters.
                Debugger.WriteLine("SynchronisationModel -> Instance_TcpProcessMessageEvent:" + e.SubType);
                if (!e.isTaskStart && !e.IsError)
                {
                    switch (e.SubType)
                    {
                        case "SYNCCOMP":

                            // A completed sync gets the sync-request success layout and a Success
                            // result, and releases the held TCP connection.
                            _synchronisation.WindowsStatus.Success(true);
                            _synchronisation.CoreSyncResult.SetSyncResult(true);
                            ResetHoldConnection();
                            break;

                        case "INITCOMP":

                            // A completed init gets the init layout and zeroed indicators; the
                            // sync result is left unchanged.
                            _synchronisation.WindowsStatus.Success(false);
                            _synchronisation.TaskStatus.ResetTaskStatus();
                            ResetHoldConnection();
                            break;
                    }

                    UiPackageManagerAccess.FireSendingUpdateTaskCreatedEvent();
                }

                if (e.SubType == "ERROR" && e.IsError && e.IsReceivingTask )
                {
                    // A matching open error record with the device-deleted marker sets the failure
                    // message with that marker as its parameter, optionally cancels, and ends
                    // handling.
                    var taskErrorDataAccess = new UISystemTableAccess().GetOpenReceivingErrorTasks()
                        .FirstOrDefault(x => x.EntryNo == e.EntryNo &&
                                             x.SubType == e.SubType &&
                                             x.Type == e.Type &&
                                             x.Channel == 0 &&
                                             x.Parameters == "#DEVICEDELETED#");

                    if (taskErrorDataAccess != null)
                    {
                        if (!String.IsNullOrEmpty(taskErrorDataAccess.Description1))
                            _synchronisation.CoreSyncResult.SetSyncFailureMessage(taskErrorDataAccess.Description1,
                                "#DEVICEDELETED#");

                        if (e.CancelSync)
                            _synchronisation.CancelSynchronisationRequest();

                        return;
                    }

                    // The second lookup matches against a different fixed parameter string; a
                    // match only triggers the optional cancel and falls through to the checks
                    // below.
                    var uncheckedOpenReceivingErrorTask = new UISystemTableAccess().GetOpenReceivingErrorTasks()
                        .FirstOrDefault(x => x.EntryNo == e.EntryNo &&
                                             x.SubType == e.SubType &&
                                             x.Type == e.Type &&
                                             x.Channel == 0 &&
                                             x.Parameters == "VW5jaGVja2VkIEVycm9y");

                    if (uncheckedOpenReceivingErrorTask != null)
                    {
                        if (e.CancelSync)
                            _synchronisation.CancelSynchronisationRequest();
                    }
                    // Errors flagged for the sync request carry their own message, set without a
                    // parameter. When this and the check above both match, cancellation is
                    // requested twice for one event.
                    if (e.ExtendedParameter == "#ERRORFORSYNCREQ#")
                    {
                        if (!String.IsNullOrEmpty(e.Message))
                            _synchronisation.CoreSyncResult.SetSyncFailureMessage(e.Message, null);

                        if (e.CancelSync)
                            _synchronisation.CancelSynchronisationRequest();
                    }
                    // Each open-error query reads the table again; the error view is forced open
                    // only while the window is visible and a sync request exists.
                    if (new UISystemTableAccess().GetOpenReceivingErrorTasks().Any() &&
                        _synchronisation.WindowsStatus.SynchronisationIsVisible
                        && _synchronisation.IsSyncRequest)
                    {
                        // If the error view is already open, this name alone asks subscribers to
                        // reload the error list before both flags are set.
                        if (_synchronisation.WindowsStatus.ShowErrorView)
                            _synchronisation.WindowsStatus.FireEvent("ErrorListItemsSourceOutput");

                        _synchronisation.WindowsStatus.SetWaitFireEvent()
                            .SetValue(x => x.ShowErrorView, true)
                            .SetValue(x => x.ErrorViewButtonIsVisible, true)
                            .FireEvent();
                    }

                }
            }

            #endregion

            /// <summary>
            /// Clears HoldTcpConnection when a session extension exists. Any exception is logged
            /// and rethrown, so it propagates out of the message handler.
            /// </summary>
            private static void ResetHoldConnection()
            {
                try
                {
                    if (Session.GetInstance().SessionExtension != null)
                        Session.GetInstance().SessionExtension.HoldTcpConnection = false;
                }
                catch (Exception exception)
                {
                    Debugger.WriteLine("UISynchronisation->ResetHoldConnection, exception:{0}, stack:{1}",
                        exception.Message, exception.StackTrace);
                    throw;
                }
            }
        }

        #endregion

        #region helper

        /// <summary>
        /// T is the deriving class itself, so lambdas such as x =&gt; x.IsOnline type-check.
        /// Reflection uses GetType(), and GetDeclaredProperty finds only properties declared
        /// directly on that runtime type, not inherited ones.
        /// </summary>
        public class PropertyValueBase<T>
        {
            #region members

            /// <summary>
            /// Set by SetWaitFireEvent and cleared by FireEvent or ResetEvens; while it is true,
            /// SetValue records names without firing.
            /// </summary>
            private bool _suspendEvent;
            /// <summary>
            /// The value stamped on every notification from this object, fixed at construction.
            /// </summary>
            internal Raised GetRaiseType { get; }
            private readonly object _locker = new object();
            /// <summary>
            /// Names changed since the last notification, each added once by SetValue; accessed
            /// only under _locker.
            /// </summary>
            private readonly List<string> _changedFields = new List<string>();

            #endregion

            #region ctor

            internal PropertyValueBase(Raised raised)
            {
                GetRaiseType = raised;
            }

            #endregion

            #region methods

            /// <summary>
            /// Gets the property name from the lambda and returns unchanged if the current value
            /// compares equal to the new one. Otherwise it writes the value by reflection, throwing
            /// if the property is not declared on the runtime type. It then records the name once
            /// and fires unless a batch is open. Returning this allows a chain such as
            /// SetWaitFireEvent().SetValue(a).SetValue(b).FireEvent(), which announces [a, b] in
            /// one event.
            /// </summary>
            internal PropertyValueBase<T> SetValue<U>(Expression<Func<T, U>> property, U value)
            {
                var propertyName = GetPropertyName(property);

                var object1 = GetValue<U>(propertyName);
                if ((object)object1 == (object)value)
                    return this;

                var propertyInfo = GetType().GetTypeInfo().GetDeclaredProperty(propertyName);
                if (propertyInfo == null)
                    throw new Exception("could not find field:" + propertyName);

                propertyInfo.SetValue(this, value, null);
                lock (_locker)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(propertyName) && !_changedFields.Contains(propertyName))
                            _changedFields.Add(propertyName);
                    }
                    catch (Exception e)
                    {
                        Debugger.WriteLine("PropertyValueBase->SetValue, exception:{0}", e.Message);
                    }
                }

                if (!_suspendEvent)
                    FireEvent();

                return this;
            }

            /// <summary>
            /// Appends the extra names, which may duplicate recorded ones, then takes a snapshot
            /// and clears the list under the lock. The event is raised outside the lock. With no
            /// pending names and no extras the array is empty, and the event carries null field
            /// names.
            /// </summary>
            internal void FireEvent(params string[] additionalFieldNames)
            {
                string[] values = null;
                lock (_locker)
                {
                    if (additionalFieldNames != null)
                        _changedFields.AddRange(additionalFieldNames);
                    values = _changedFields.ToArray();
                    _changedFields.Clear();
                }

                FireUiSynchronisationEvent(GetRaiseType, null, values);
                _suspendEvent = false;
            }

            /// <summary>
            /// Drops the pending names and ends the batch without raising anything.
            /// </summary>
            internal void ResetEvens()
            {
                lock (_locker)
                {
                    _changedFields.Clear();
                    _suspendEvent = false;
                }
            }

            /// <summary>
            /// Opens a batch: subsequent SetValue calls only record names until FireEvent or
            /// ResetEvens.
            /// </summary>
            internal PropertyValueBase<T> SetWaitFireEvent()
            {
                _suspendEvent = true;
                return this;
            }

            /// <summary>
            /// The lambda body must be a direct property access such as x =&gt; x.IsOnline. A field
            /// access like x =&gt; x.IsInitRequest fails the PropertyInfo cast, and a method call
            /// or conversion fails the MemberExpression cast; both throw InvalidCastException.
            /// </summary>
            private static string GetPropertyName<U>(Expression<Func<T, U>> property)
            {
                if (property == null)
                    throw new NullReferenceException(nameof(property));
                var memberExpression = (MemberExpression)property.Body;
                var propertyInfo = (PropertyInfo)memberExpression.Member;
                return propertyInfo.Name;
            }

            /// <summary>
            /// A property not found is logged and yields default(U); SetValue's own lookup then
            /// throws for the same name.
            /// </summary>
            private U GetValue<U>(string propertyName)
            {
                var propertyInfo = GetType().GetTypeInfo().GetDeclaredProperty(propertyName);
                if (propertyInfo == null)
                {
                    Debugger.WriteLine("could not find field:{0}", propertyName);
                    return default;
                }
                return (U)propertyInfo.GetValue(this, null);
            }

            #endregion
        }

        /// <summary>
        /// Identifies which status object or request raised a notification; subscribers switch on
        /// it to know which properties the field names refer to.
        /// </summary>
        public enum Raised
        {
            CoreSyncResult,
            WindowStatusEvent,
            GuiRemotingEvent,
            TcpConnectedEvent,
            TcpClientServerConnectionEvent,
            RemotingTaskStatusEvent,
            TcpProcessMessageEvent,
            TcpLoginCredentialsPromptEvent,
            RequestOAuthTokenFromUi
        }



        #endregion

    }
}
