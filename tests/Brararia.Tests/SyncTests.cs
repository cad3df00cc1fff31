/*
 * Runs the app's synchronisation paths against one server fixture that keeps table rows and a log
 * of the tasks and HTTP requests it received. Each test logs in through FirstLogin, changes rows
 * locally or on the server, and starts a job from an app entry. It then polls with WaitFor until
 * local tables, server rows, the log or the count of open sending tasks show the expected outcome.
 * UntilResult listens on UISynchronisationEvent only while a job runs. Dispose logs out after
 * every test, so each test starts from a new login.
 */
using System.Linq;
using System.Threading;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.RemoteManager;
using LannoVex.SQLite;
using LannoVex.UI;
using static Brararia.Tests.StandInLogin;
using static LannoVex.UI.UISynchronisation;

namespace Brararia.Tests
{
    /// <summary>
    /// The synchronisation jobs against the stand-in, each from the entry the app uses (the sync window's model, the core's
    /// CoreSynchronisation, RemotingTasks, the background timer), after a first login of DEMO through the login page.
    /// </summary>
    public class SyncTests : IClassFixture<StandInServerFixture>, IDisposable
    {
        /// <summary>
        /// The class fixture is shared by all tests of the class, so the server's rows and log
        /// persist between tests; log checks therefore count only entries after a recorded
        /// position.
        /// </summary>
        readonly StandInServerFixture _server;

        public SyncTests(StandInServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so every test ends
        /// with a logout.
        /// </summary>
        public void Dispose() => Logout();

        static BaseDatabase Main => LocalDatabaseSwitch.GetInstance(DatabaseType.Main);

        /// <summary>
        /// This can be the same instance as Main; OpenDataTasks compares the two so that the same
        /// tasks are not counted twice.
        /// </summary>
        static BaseDatabase Sync => LocalDatabaseSwitch.GetInstance(DatabaseType.Sync);

        /// <summary>
        /// Polls every 50 ms and fails with the given message once the deadline passes, so a
        /// condition that never holds ends the test instead of hanging it; the default 30 s allows
        /// about 600 polls.
        /// </summary>
        static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                // The deadline is only checked after the condition is false, so a condition
                // already true on the first call passes even with zero seconds.
                Assert.True(DateTime.UtcNow < end, what);
                Thread.Sleep(50);
            }
        }

        /// <summary>Sending tasks of the data type (SYNCDATA, SYNCREQ, …) not yet done, in the main database (open ones) and the sync database (released ones).</summary>
        static int OpenDataTasks() => Main.GetSysSendingTaskTasksCountFor_Type_lessStatus(1, 5) + (Sync == Main ? 0 : Sync.GetSysSendingTaskTasksCountFor_Type_lessStatus(1, 5));

        /// <summary>
        /// GET must find the record by its number, or the assertion fails before the field is read.
        /// </summary>
        static string Field(string table, string no, string field)
        {
            using var record = new UITable(table);
            Assert.True(record.GET(no));
            return record.GETVALUE_STRING(field);
        }

        /// <summary>
        /// VALIDATE_MODIFY must succeed; the first test shows that such a change then counts among
        /// the open sending tasks.
        /// </summary>
        static void Modify(string table, string no, string field, object value)
        {
            using var record = new UITable(table);
            Assert.True(record.GET(no));
            Assert.True(record.VALIDATE_MODIFY(field, value));
        }

        /// <summary>How many tasks of the sub type reached the server since the log position (from).</summary>
        int Received(string task, int from)
        {
            // The trailing space in the prefix keeps, for example, "task T=1 SYNCREQ " from
            // matching a longer sub type that starts with the same text; the lock is needed
            // because the server appends from its own threads.
            lock (_server.Log) return _server.Log.Skip(from).Count(x => x.StartsWith("task " + task + " "));
        }

        int LogPosition()
        {
            // The count taken before an action marks where that action's log entries begin, for
            // Received and the download check.
            lock (_server.Log) return _server.Log.Count;
        }

        /// <summary>
        /// Single throws unless exactly one server row has that number.
        /// </summary>
        string ServerField(string table, string no, string field) => (string)_server.Server.Rows(table).Single(x => (string)x["No."] == no)[field];

        /// <summary>
        /// Starts a synchronisation as the sync window's start button does and waits for the result the window's model is
        /// told (CoreSyncResult through UISynchronisation.UiSynchronisationEvent). Returns the events raised meanwhile.
        /// </summary>
        static List<UISynchronisationEventArgs> Synchronise(LannoVex.TL.RemotingEventArgs args = null, int seconds = 30) => UntilResult(() => App().SyncModel.StartSynchronisationRequest(args), seconds);

        /// <summary>A synchronisation with the behaviour a script passes (SYNC_DB command, e.g. "SENDONLY").</summary>
        static LannoVex.TL.RemotingEventArgs Behavior(string syncBehavior, string command = "SYNC_DB") => new LannoVex.TL.RemotingEventArgs(command, "", "", null, null, null, null, true, syncBehavior, "");

        /// <summary>
        /// The listener is attached before start so that no event raised during start is missed.
        /// The list is locked because events arrive on other threads, and a copy is returned so
        /// later events cannot change it.
        /// </summary>
        static List<UISynchronisationEventArgs> UntilResult(Action start, int seconds = 30)
        {
            var events = new List<UISynchronisationEventArgs>();
            EventHandler<UISynchronisationEventArgs> listener = (sender, e) => { lock (events) events.Add(e); };
            UiSynchronisationEvent += listener;
            try
            {
                start();
                // Only a CoreSyncResult event that names SynchronisationResult among its changed
                // fields ends the wait; with ?. and == true, a null field list counts as no.
                WaitFor(() => { lock (events) return events.Any(x => x.EventRaisedFrom == Raised.CoreSyncResult && x.ChangedValueFieldNames?.Contains("SynchronisationResult") == true); },
                    "no synchronisation result", seconds);
            }
            finally
            {
                UiSynchronisationEvent -= listener;
            }
            lock (events) return events.ToList();
        }

        /// <summary>
        /// Read after UntilResult returns, this is the outcome of the job that has just finished.
        /// </summary>
        static CoreSynchronisationResult.SyncResult Result => Session.GetInstance().CoreSynchronisation.CoreSyncResult.SynchronisationResult;

        [Fact]
        public void SynchroniseSendsTheChangedRowAndReceivesTheServersChange()
        {
            FirstLogin(_server.Server.TcpPort);
            Modify("Customer", "C0001", "City", "Paris");
            // The change must exist as an open task before synchronising; otherwise the final zero
            // check would prove nothing.
            Assert.NotEqual(0, OpenDataTasks());
            _server.Server.SetValue("Customer", "No.", "C0002", "Name", "Jane Smith");

            var events = Synchronise();

            Assert.Equal(CoreSynchronisationResult.SyncResult.Success, Result);
            Assert.Contains(events, x => x.EventRaisedFrom == Raised.RemotingTaskStatusEvent);
            Assert.Equal("Paris", ServerField("Customer", "C0001", "City"));
            Assert.Equal("Jane Smith", Field("Customer", "C0002", "Name"));
            // Tasks are closed only after the result event, so this is polled rather than asserted
            // at once.
            WaitFor(() => OpenDataTasks() == 0, "sending tasks left open");
        }

        [Fact]
        public void SendOnlyLeavesIncomingDataUnprocessedAndProcessOnlyAppliesWhatWasReceived()
        {
            FirstLogin(_server.Server.TcpPort);
            Modify("Customer", "C0001", "City", "Rome");
            _server.Server.SetValue("Customer", "No.", "C0002", "Name", "Jane Roe");
            // Local value before any processing; the later comparisons against it show that
            // nothing was applied.
            var name = Field("Customer", "C0002", "Name");

            // send only: the change goes out, nothing is asked for or processed
            Synchronise(Behavior("SENDONLY"));
            Assert.Equal(CoreSynchronisationResult.SyncResult.Success, Result);
            Assert.Equal("Rome", ServerField("Customer", "C0001", "City"));
            Assert.Equal(name, Field("Customer", "C0002", "Name"));

            // send and receive only: the answer is downloaded and kept for processing
            Synchronise(Behavior("SENDRECVONLY"));
            Assert.Equal(CoreSynchronisationResult.SyncResult.Success, Result);
            Assert.True(UISystemTableAccess.CheckReceivedTaskReadyForProcess());
            Assert.Equal(name, Field("Customer", "C0002", "Name"));

            // process only: what was received is applied without going online
            App().SyncModel.StartSynchronisationRequest(Behavior("", "SYNC_PROCESS"));
            WaitFor(() => Field("Customer", "C0002", "Name") == "Jane Roe", "received data not processed");
            Assert.False(UISystemTableAccess.CheckReceivedTaskReadyForProcess());
        }

        [Fact]
        public void ResetRefillsTheTablesFromTheServer()
        {
            FirstLogin(_server.Server.TcpPort);
            // Deletes through SQL without going through UITable; the count check after it proves
            // the Customer table is then empty.
            Main.Execute("DELETE FROM \"t18\"");
            Assert.Equal(0, new UITable("Customer").COUNT());

            UntilResult(() => App().SyncModel.StartResetDbRequest());

            Assert.Equal(CoreSynchronisationResult.SyncResult.Success, Result);
            // Rows may arrive after the result event, so the count of three is polled.
            WaitFor(() => new UITable("Customer").COUNT() == 3, "Customer not refilled");
        }

        [Fact]
        public void AnOnlineFieldShownOnAPageGetsTheServersValue()
        {
            FirstLogin(_server.Server.TcpPort);
            _server.Server.SetValue("Customer", "No.", "C0001", "Balance", 1234.5);
            using var customer = new UITable("Customer");
            Assert.True(customer.GET("C0001"));
            // The local value is still the one loaded at login, which shows the server's change
            // has not arrived on its own.
            Assert.Equal(250.5, customer.GETVALUE_DOUBLE("Balance"));

            // as a card page does for the online fields it shows (RecordDataModel); the background timer asks the server
            customer.RegisterRowIdForOnlineUpdateRequest(customer.RowId, customer.OnlineFieldNames.ToList());
            WaitFor(() => { using var record = new UITable("Customer"); return record.GET("C0001") && record.GETVALUE_DOUBLE("Balance") == 1234.5; }, "online field not updated");
        }

        [Fact]
        public void EmergencyExportHasNoDataAfterASyncAndWritesTheOpenChangesToAFileAndUploadsIt()
        {
            FirstLogin(_server.Server.TcpPort);
            Modify("Customer", "C0001", "City", "Paris");
            Synchronise();
            var extraction = new UITaskEmergencyExtraction();
            string file = null, uploaded = null, failure = null;
            // Clears file and failure so each call sees only its own callback, waits for one of
            // them, and returns the failure text, which is null on success.
            string Export()
            {
                file = failure = null;
                extraction.CreateSendingFileFromOpenSyncDataTasks(x => file = x, x => failure = x);
                WaitFor(() => file != null || failure != null, "no export");
                return failure;
            }

            // everything sent has been processed by the server: "10000", the main menu's EMERGENCYDATAEXPORT_NODATA, no file
            WaitFor(() => Export() == "10000", "tasks the server processed are exported");
            Modify("Customer", "C0001", "City", "Rome");
            Modify("Customer", "C0002", "City", "Oslo");
            // With two new open changes the export succeeds, and file is set to a non-empty file.
            Assert.Null(Export());
            Assert.True(new System.IO.FileInfo(file).Length > 0);

            extraction.UploadFilePerHttpToCustomerServer(file, x => uploaded = x, x => failure = x);
            WaitFor(() => uploaded != null || failure != null, "no upload");
            Assert.Null(failure);
            // The uploaded name starts with the prefix followed by the session's user name and an
            // underscore, and the server log must show a POST under that name.
            Assert.StartsWith("BrarariaMobileAppExport_" + Session.GetInstance().UN + "_", uploaded);
            lock (_server.Log) Assert.Contains("http POST " + uploaded, _server.Log);
            // Exporting and uploading do not close the tasks; they stay open for the next
            // synchronisation.
            Assert.NotEqual(0, OpenDataTasks());
        }

        [Fact]
        public void OfflineKeepsChangesAndTheAutoSendTimerGoesOnlineAndSendsThem()
        {
            FirstLogin(_server.Server.TcpPort);
            var core = Session.GetInstance().CoreSynchronisation;
            TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Offline, true);
            // Switching to offline is asynchronous, so the online status is polled.
            WaitFor(() => !core.TcpStatus.IsOnline, "still online");
            Modify("Customer", "C0001", "City", "Lyon");
            // The half-second pause gives a wrongly sending device time to reach the server, so
            // the next check is meaningful.
            Thread.Sleep(500);
            Assert.NotEqual("Lyon", ServerField("Customer", "C0001", "City"));

            // AUTOSEND(true, 10): the background timer started with the main menu sends every 10 s
            LannoVex.TL.LuaCore.NativeDb.AutoSend(true, 10, "");
            // With a 10 s interval, the 25 s wait leaves room for at least two timer runs.
            WaitFor(() => ServerField("Customer", "C0001", "City") == "Lyon", "auto-send did not send the change", 25);
            // The timer has switched the connection back online by itself.
            Assert.True(core.TcpStatus.IsOnline);
            WaitFor(() => OpenDataTasks() == 0, "sending tasks left open");
        }

        [Fact]
        public void DownloadedFilesAreDeletedOnTheServerAndALostOneIsRequestedAgain()
        {
            FirstLogin(_server.Server.TcpPort);
            _server.Server.SetValue("Customer", "No.", "C0003", "Name", "Trey Research Ltd.");
            var from = LogPosition();

            Synchronise();

            Assert.Equal("Trey Research Ltd.", Field("Customer", "C0003", "Name"));
            List<string> downloaded;
            // Substring(9) strips the "http GET " prefix (9 characters), which leaves the
            // downloaded file name.
            lock (_server.Log) downloaded = _server.Log.Skip(from).Where(x => x.StartsWith("http GET ")).Select(x => x.Substring(9)).ToList();
            Assert.NotEmpty(downloaded);
            // Files are deleted after the download completes, so the server is polled until it has
            // none of them.
            WaitFor(() => !downloaded.Any(_server.Server.HasFile), "downloaded files left on the server");

            // a file the server no longer has (404): the device asks for the data task again
            _server.Server.LoseNextFile = true;
            from = LogPosition();
            App().SyncModel.StartSynchronisationRequest();
            // The re-request reaches the server as a task of that sub type, logged after the
            // recorded position.
            WaitFor(() => Received("T=0 REQ_TENTRY_D", from) > 0, "lost task not requested again");
        }

        [Fact]
        public void AServerErrorIsListedAndDeletedAndCancelStopsTheWaitingSync()
        {
            FirstLogin(_server.Server.TcpPort);
            _server.Server.FailNext = "SYNCREQ";

            App().SyncModel.StartSynchronisationRequest();
            WaitFor(() => UiReceivingErrorTaskDataOutput.GetOpenReceivingErrorTasks().Any(), "no receiving error listed");
            // Single requires that the refused request produced exactly one error entry.
            var error = UiReceivingErrorTaskDataOutput.GetOpenReceivingErrorTasks().Single();
            Assert.Equal(("ERROR", "The stand-in refused SYNCREQ"), (error.SubType, error.Description1));

            // the request got no answer: cancel ends the synchronisation as failed
            UntilResult(() => App().SyncModel.CancelSynchronisationRequest());
            Assert.Equal(CoreSynchronisationResult.SyncResult.Failure, Result);

            // the error view's delete button
            App().SyncModel.DeleteUiReceivingErrorTask(error);
            WaitFor(() => !UiReceivingErrorTaskDataOutput.GetOpenReceivingErrorTasks().Any(), "error not deleted");
        }

        [Fact]
        public void ARefusedRequestIsSentAgain()
        {
            FirstLogin(_server.Server.TcpPort);
            _server.Server.SetValue("Customer", "No.", "C0002", "Name", "Jane Poe");
            _server.Server.RefuseNext = "SYNCREQ";
            var from = LogPosition();

            // The refused request and its resend take longer than a plain run, hence the 60 s
            // limit.
            Synchronise(seconds: 60);

            Assert.Equal(CoreSynchronisationResult.SyncResult.Success, Result);
            // At least two sends show that the refused request was sent again, not given up.
            Assert.True(Received("T=1 SYNCREQ", from) >= 2);
            Assert.Equal("Jane Poe", Field("Customer", "C0002", "Name"));
        }

        [Fact]
        public void AMessageDroppedWhileTheSessionClosesDoesNotBlockItsNumberAfterTheNextLogin()
        {
            FirstLogin(_server.Server.TcpPort);
            // Entry number 900 is the number the lookup at the end of the test searches for.
            var message = new LannoVex.TaskManagement.Helper.TaskHelperObjects.MessageObject.DataObject { su = true, eN = 900, T = 0, c = 0, sT = "PROCESSED", pID = "P900", lTEN = 1, lTT = 1, Msg = "" };
            // as logging out does: the closing session takes no new background work, so a message arriving now is dropped
            Session.GetInstance().DoNotQueueNewBackgroundEntries = true;
            LannoVex.TaskManagement.TaskManager.CreateReceivingTask(30002, message);
            // Logout closes the session, so the flag set above does not carry over into the next
            // login.
            Logout();

            FirstLogin(_server.Server.TcpPort);
            LannoVex.TaskManagement.TaskManager.CreateReceivingTask(30002, message);
            // The second delivery of the same entry number must now be stored, which shows the
            // dropped attempt did not leave number 900 blocked.
            WaitFor(() => Sync.GetItemsTasksFor_EntryNo_Type<LannoVex.internalTable.SysReceivingTask>(900, 0).Any(), "the message of that number was dropped again");
        }

        [Fact]
        public void ABrokenConnectionLeavesTheTasksOpenForTheNextConnection()
        {
            FirstLogin(_server.Server.TcpPort);
            Modify("Customer", "C0001", "City", "Oslo");
            // The server drops the connection on the next GROUPTASK, so that send gets no answer.
            _server.Server.DropOnNext = "GROUPTASK";
            var from = LogPosition();

            Synchronise(seconds: 60);

            Assert.Equal(CoreSynchronisationResult.SyncResult.Success, Result);
            // At least two GROUPTASK sends show that the task left open by the broken connection
            // went out again on a later connection.
            Assert.True(Received("T=1 GROUPTASK", from) >= 2);
            Assert.Equal("Oslo", ServerField("Customer", "C0001", "City"));
            WaitFor(() => OpenDataTasks() == 0, "sending tasks left open");
        }
    }
}
