using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LannoVex.BL;
using LannoVex.BL.LoginProcess;
using LannoVex.DL;
using LannoVex.FileManager;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.TaskManagement;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Helper;
using LannoVex.TaskManagement.Sub_Processes;
using LannoVex.UI;

namespace Brararia.Tests
{
    /// <summary>
    /// Feeds table definition files (TABLEINIT) and data files (SYNCDATA) through the program's own receiving-task
    /// processing, as after a server push (dc 30002) and the HTTP download of the task's file.
    /// The account is created on first use (after TestAccount.NewSession) like a first login: company "CRONUS"
    /// with technical suffix <see cref="Company"/>, language 1033 (ENU), protocol version <see cref="Protocol"/>.
    /// Both methods throw InvalidOperationException with the task's error text when the task is not processed; the
    /// account then waits for the server's answer to its RESETREQ, so start a new session (TestAccount.NewSession) after that.
    /// </summary>
    internal static class TestTables
    {
        /// <summary>Technical suffix of the account's company (protocol 2 on: Base64 of the name + "$").</summary>
        public static readonly string Company = B64("CRONUS") + "$";
        public const int Protocol = 5;

        /// <summary>Runs a TABLEINIT with the given &lt;Table&gt; elements, or a whole definition file (&lt;root&gt;…).</summary>
        public static SysReceivingTask Define(string tablesXml)
        {
            if (!tablesXml.TrimStart().StartsWith("<root"))
                tablesXml = $"<root><Objects><Tables ct=\"{System.Xml.Linq.XElement.Parse("<x>" + tablesXml + "</x>").Elements("Table").Count()}\">{tablesXml}</Tables></Objects></root>";
            return Receive("TABLEINIT", tablesXml);
        }

        /// <summary>Runs a SYNCDATA with the given &lt;Data ct=".." protocolVersion=".."&gt;{json}&lt;/Data&gt; elements, or a whole data file.</summary>
        public static SysReceivingTask Load(string dataXml)
        {
            return Receive("SYNCDATA", dataXml.TrimStart().StartsWith("<root") ? dataXml : "<root>" + dataXml + "</root>");
        }

        /// <summary>Base64 of a technical table name, as data_member is written from protocol 3 on.</summary>
        public static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        public static SysReceivingTask Receive(string subType, string fileXml)
        {
            EnsureAccount();
            var sync = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync);
            int entryNo = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().First().receivedLastDataEntryNo + 1;
            string processId = TaskHelperObjects.BuildRandomProcessId(18, false), fileName = TaskHelperObjects.BuildRandomProcessId(30, true);
            var initReq = TaskProcessingCheck.GetLastSendingRequest();

            // the push: data task on the HTTP channel, its file still on the server
            TaskManager.CreateReceivingTask(30002, new TaskHelperObjects.MessageObject.DataObject
            {
                eN = entryNo, T = 1, c = (int)TaskHelperObjects.TaskChannel.HTTP, s = TaskProcessingStatus.Processing, sT = subType, pID = processId,
                lTEN = initReq?.EntryNo ?? 0, lTT = 1, fN = fileName, Msg = ""
            });
            WaitForQueues();
            var task = sync.GetItemsTasksFor_EntryNo_Type<SysReceivingTask>(entryNo, 1).Single();

            // the download (DOAS transfer, HttpClientCommunicationManager.DownloadProgress): file, transfer row, task ready
            File.WriteAllText(FileManagement.BuildPathAndFileExtensionInPrivateFolder(fileName + ".xml"), fileXml);
            sync.SaveItem(new SysTransferTracking { LinkedTaskEntryNo = entryNo, SourceEntryNo = entryNo, ProcessID = processId, FileName = fileName, Dicrection = TransferDirection.Download, Status = TransferState.Success });
            task.Data = Encoding.UTF8.GetBytes("Content");
            task.Status = TaskState.ReadyToProcess;
            sync.UpdateItem(task);

            ProcessReceivingTask.ProcessOpenTaskEntries();
            WaitForQueues();
            task = sync.GetItemsTasksFor_EntryNo_Type<SysReceivingTask>(entryNo, 1).Single();
            if (task.Status != TaskProcessingStatus.Processed)
                throw new InvalidOperationException($"{subType} task {entryNo} has status {task.Status}: {task.ExceptionMessage}");
            return task;
        }

        /// <summary>Opens the account's databases as a first login does (SysUserSetup, INITREQ) unless already open.</summary>
        public static void EnsureAccount()
        {
            if (LocalDatabaseSwitch.MainDbIsOpen && LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().Any())
                return;
            var session = Session.GetInstance();
            session.EPRProtocolVersion = Protocol;
            session.companyName = B64("CRONUS");
            session.currentCompanyTechnicalSuffix = Company;
            session.langID = 1033;
            session.langCode = "ENU";
            session.remoteAuthentificationParms = new Dictionary<string, object>
            {
                { "companies", "{\"obj\":[{\"company\":\"" + B64("CRONUS") + "\",\"tname\":\"" + Company + "\"}]}" },
                { "languages", "{\"obj\":[{\"langCode\":\"ENU\",\"langName\":\"English\",\"langID\":1033,\"IsDefault\":true},{\"langCode\":\"DEU\",\"langName\":\"Deutsch\",\"langID\":1031,\"IsDefault\":false}]}" }
            };
            if (DbMainProcess.InitLocalDb(true) == null)
                throw new InvalidOperationException("could not open the local database");
            DbMainProcess.SetCurrentDbUserVersion(UpgradeDb.MaxCurrentUserDbVersion);
            DbMainProcess.StoreCurrentSessionVars();
            RemotingTasks.CreateInitRequestMessage(false);
        }

        /// <summary>The script tables a trigger's action code is read from.</summary>
        public static readonly string ScriptTables = $@"<Table name=""t90"" tableName=""{B64("ACF Action Code")}"" version=""1"" todo=""0"" dataPerCompany=""false"" protocolVersion=""3"">
  <Columns>
    <Column name=""f1"" fieldName=""{B64("Code")}"" type=""12"" isPK=""true"" length=""20""/>
    <Column name=""f2"" fieldName=""{B64("Type")}"" type=""13""/>
    <Column name=""f3"" fieldName=""{B64("Script")}"" type=""9""/>
  </Columns>
</Table>
<Table name=""t91"" tableName=""{B64("ACF Brararia Script Library")}"" version=""1"" todo=""0"" dataPerCompany=""false"" protocolVersion=""3"">
  <Columns>
    <Column name=""f1"" fieldName=""{B64("Type")}"" type=""13"" isPK=""true""/>
    <Column name=""f2"" fieldName=""{B64("Code")}"" type=""12"" isPK=""true"" length=""20""/>
    <Column name=""f3"" fieldName=""{B64("Library Code")}"" type=""12"" isPK=""true"" length=""20""/>
  </Columns>
</Table>";

        /// <summary>Waits until the background queues (Sync and Main) are empty and idle.</summary>
        public static void WaitForQueues()
        {
            var queues = new[] { TaskBackgroundSwitch.GetInstance(DatabaseType.Sync), TaskBackgroundSwitch.GetInstance(DatabaseType.Main) };
            for (int i = 0; i < 1000 && queues.Any(q => !q.CheckPriorityQueueIsEmpty || q.CheckPriorityQueueIsInProgress); i++)
                Thread.Sleep(10);
        }
    }
}
