/*
 * Dumps four internal tables to tab-separated text files in the TaskDocumentCache temp folder.
 * Sending tasks, receiving tasks and transfer tracking come from the sync database, and user setup
 * comes from the main database. CreateSnapshotPerFiles runs the four writers one after another on
 * a new thread, each guarded separately, so one failing table does not stop the others. Each
 * writer returns the path of its file or throws, and an empty table is reported as an exception.
 * The sending-task writer may first move pending main-database data into the sync database, which
 * the two later sync-database reads then also see.
 */
using LannoVex.DL;
using LannoVex.FileManager;
using LannoVex.internalTable;
using LannoVex.SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using LannoVex.BL;
using LannoVex.Package_Management.Sub_Processes;
using System.IO;
using System.Text;

namespace LannoVex.UI
{
    public class UIDBSystemTableSnapshot
    {
        public void CreateSnapshotPerFiles( Action<string[]> success,Action<string> failure)
        {
            // Work runs on a plain background thread, and both callbacks are invoked on that
            // thread rather than on the caller's.
            new System.Threading.Thread(()=>
            {
                List<string> fileList = new List<string>();
                List<string> exceptions = new List<string>();
                try
                {
                    fileList.Add(CreateSendingTaskFile());
                }
                catch (Exception exception)
                {
                    exceptions.Add("CreateSendingTaskFile Exception:" + exception.Message);
                }

                try
                {
                    fileList.Add(CreateReceivingTaskFile());
                }
                catch (Exception exception)
                {
                    exceptions.Add("CreateReceivingTaskFile Exception:" + exception.Message);
                }

                try
                {
                    fileList.Add(CreateTransferTaskFile());
                }
                catch (Exception exception)
                {
                    exceptions.Add("CreateTransferTaskFile Exception:" + exception.Message);
                }

                try
                {
                    fileList.Add(CreateSetupFile());
                }
                catch (Exception exception)
                {
                    exceptions.Add("CreateSetupFile Exception:" + exception.Message);
                }


                // Success and failure are not exclusive: with two tables written and two failing,
                // success gets the two paths and then failure gets both messages. If all four
                // fail, only failure is called; if all succeed, only success is called.
                if (fileList.Count>0)
                {
                    success?.Invoke(fileList.ToArray());
                }
                
                if (exceptions.Count>0)
                {
                    // Messages are joined with a run of hash signs, e.g. "CreateSendingTaskFile
                    // Exception:...##############CreateSetupFile Exception:...".
                    failure?.Invoke(string.Join("##############", exceptions.ToArray()));
                }

            }).Start();

        }

        /// <summary>
        /// Reads all sending tasks from the sync database ordered by EntryNo and writes one
        /// tab-separated row per task, returning the file path.
        /// </summary>
        private string CreateSendingTaskFile()
        {
            // When processing with the synchronisation database is possible, open sending packages
            // are released and main-database data is transferred into the sync database before
            // reading, so the snapshot includes them.
            if (UpgradeDb.CanActivateProcessingWithSynchronisationDb)
            {
                CreatePackage.ReleaseOpenSendingPackages();
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).TransferIntoSyncDb();
            }


            var sysSendingTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().OrderBy(x => x.EntryNo).Select(x => x);
            if (sysSendingTask == null)
            {
                throw new Exception("SysSendingTask is empty");
            }
            var sendingTaskArray = sysSendingTask.ToArray();
            // An empty table throws, and the caller turns that into a failure message instead of
            // keeping a header-only file.
            if (!sendingTaskArray.Any())
            {
                throw new Exception("SysSendingTask is empty");
            }

            // The timestamp uses hh, a 12-hour clock without AM/PM, and AppendAllText creates the
            // file or appends to an existing one with the same name.
            var destinationFilePath = Path.Combine(new FileManagement().GetTempFilePath("TaskDocumentCache"), string.Format("SendingTask_{0:dd-MM-yyyy-hh-mm-ss}.csv", DateTime.Now));
            // Columns are tab-separated despite the .csv extension, and the header order must
            // match the format string below field for field.
            File.AppendAllText(destinationFilePath, "EntryNo\tType\tSubType\tStatus\tChannel\tLinkedTaskEntryNo\tLinkedTaskType\tResendCount\tParameters\tParameters2\tParameters3\tDescription1\tDescription2\tDataLength\tDBVersion" + Environment.NewLine);

            foreach (var item in sendingTaskArray)
            {
                // Each row opens, appends to and closes the file again, and values are written in
                // their default string form.
                File.AppendAllText(destinationFilePath, string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}{15}", item.EntryNo, item.Type, item.SubType,
                    item.Status, item.Channel, item.LinkedTaskEntryNo, item.LinkedTaskType, item.ResendCount, item.Parameters, item.Parameters2, item.Parameters3, item.Description1, item.Description2, item.DataLength, item.DBVersion,Environment.NewLine));
            }

            return destinationFilePath;
        }

        private string CreateReceivingTaskFile()
        {
            var sysReceivingTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().OrderBy(x => x.EntryNo).Select(x => x);
            if (sysReceivingTask == null)
            {
                throw new Exception("SysReceivingTask is empty");
            }

            var sysReceivingTaskArray = sysReceivingTask.ToArray();
            if (!sysReceivingTaskArray.Any())
            {
                throw new Exception("SysReceivingTask is empty");
            }

            var destinationFilePath = Path.Combine(new FileManagement().GetTempFilePath("TaskDocumentCache"), string.Format("ReceivingTask_{0:dd-MM-yyyy-hh-mm-ss}.csv", DateTime.Now));
            // The receiving header has no ResendCount, DataLength or DBVersion, so its format
            // string has 12 fields plus the newline.
            File.AppendAllText(destinationFilePath, "EntryNo\tType\tSubType\tStatus\tChannel\tLinkedTaskEntryNo\tLinkedTaskType\tParameters\tParameters2\tParameters3\tDescription1\tDescription2" + Environment.NewLine);

            foreach (var item in sysReceivingTaskArray)
            {
                File.AppendAllText(destinationFilePath, string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}{12}",
                    item.EntryNo, item.Type, item.SubType,item.Status, item.Channel, item.LinkedTaskEntryNo,
                    item.LinkedTaskType, item.Parameters, item.Parameters2, item.Parameters3, item.Description1, item.Description2,Environment.NewLine));
            }

            return destinationFilePath;
        }
        private string CreateTransferTaskFile()
        {
            // Rows are sorted by linked task entry number rather than by their own key, so rows
            // for the same task end up adjacent.
            var sysTransferTracking = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTracking<SysTransferTracking>().OrderBy(x => x.LinkedTaskEntryNo).Select(x => x);
            if (sysTransferTracking == null)
            {
                throw new Exception("SysTransferTracking is empty");
            }

            var sysTransferTrackingArray = sysTransferTracking.ToArray();
            if (!sysTransferTrackingArray.Any())
            {
                throw new Exception("SysTransferTracking is empty");
            }

            var destinationFilePath = Path.Combine(new FileManagement().GetTempFilePath("TaskDocumentCache"), string.Format("TransferTask_{0:dd-MM-yyyy-hh-mm-ss}.csv", DateTime.Now));
            File.AppendAllText(destinationFilePath, "Direction\tLinkedTaskEntryNo\tStatus\tFileName\tProcessError\tProcessErrorCounter\tProcessID\tRetryAfter" + Environment.NewLine);

            foreach (var item in sysTransferTrackingArray)
            {
                File.AppendAllText(destinationFilePath, string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}{8}", item.Dicrection, item.LinkedTaskEntryNo, item.Status,
                    item.FileName, item.ProcessError, item.ProcessErrorCounter, item.ProcessID, item.RetryAfter,Environment.NewLine));
            }

            return destinationFilePath;
        }

        private string CreateSetupFile()
        {
            // User setup comes from the main database, not the sync database, and is written in
            // table order with no sort.
            var sysUserSetup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().Select(x => x);
            if (sysUserSetup == null)
            {
                throw new Exception("SysUserSetup is empty");
            }
            var sysSenSysUserSetupdingTaskArray = sysUserSetup.ToArray();
            if (!sysSenSysUserSetupdingTaskArray.Any())
            {
                throw new Exception("SysUserSetup is empty");
            }

            var destinationFilePath = Path.Combine(new FileManagement().GetTempFilePath("TaskDocumentCache"), string.Format("UserSetup_{0:dd-MM-yyyy-hh-mm-ss}.csv", DateTime.Now));
            // The header has 18 columns, and the last three hold Base64 text.
            File.AppendAllText(destinationFilePath, "Last_InitSyncComp_Message\tReceivedLastDataEntryNo\tReceivedLastNotifyEntryNo\tReceivedLastSystemEntryNo\tServerName\tServerPort\tHttpServerPort\tServerTimeout\tUserConfirmedIssues\tFullname\tDeviceID\tBrarariaUserDeviceID\tLangCode\tLangID\tCompanyTechnicalSuffix\tLanguages\tCompany\tCompanies" + Environment.NewLine);

            foreach (var item in sysSenSysUserSetupdingTaskArray)
            {
                // The languages, company and companies values are Base64-encoded UTF-8, so tabs or
                // line breaks inside them cannot split the row. A null in any of the three makes
                // Encoding.UTF8.GetBytes throw, which fails the whole setup file.
                File.AppendAllText(destinationFilePath, string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15}\t{16}\t{17}{18}",
                    item.Last_InitSyncComp_Message, item.receivedLastDataEntryNo, item.receivedLastNotifyEntryNo,item.receivedLastSystemEntryNo,item.serverName,item.serverPort,
                    item.httpServerPort,item.serverTimeout,item.UserConfirmedIssues,item.fullname,item.deviceID,item.BrarariaUserDeviceID,item.langCode,item.langID,item.companyTechnicalSuffix,
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(item.languages)),
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(item.company)),
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(item.companies)),Environment.NewLine));
            }

            return destinationFilePath;
        }
    }
}
