/*
 * Gives the UI access to local database maintenance and task bookkeeping: rebuild, integrity
 * check, statement logging, deletion and listing of receiving error task mirrors, and counts of
 * open sending and ready receiving tasks. Most queries hit the Main database and add the Sync
 * database only when UpgradeDb.CanActivateProcessingWithSynchronisationDb is set. Deletions go
 * through the Main background queue and report back through optional success and failure
 * callbacks. CalcOpenSendingTasksCount caches its total in the Session, and
 * CheckReceivedTaskReadyForProcess uses that count before it inspects the last sending request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using LannoVex.BL;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Helper;
using LannoVex.TaskManagement.Sub_Processes;

namespace LannoVex.UI
{
	public class UISystemTableAccess
	{
		public void DisposeTablesExplicit(List<int> omitTableIDs)
		{
			new TableDataManager().DisposeTablesExplicit(omitTableIDs);
		}

		public static void RebuildDb()
		{
			// Main is always rebuilt, and Sync only while
			// UpgradeDb.CanActivateProcessingWithSynchronisationDb is true; the same flag decides
			// whether the counters and checks below include the Sync database.
			LocalDatabaseSwitch.GetInstance(DatabaseType.Main).RebuildDb();
			if (UpgradeDb.CanActivateProcessingWithSynchronisationDb)
				LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).RebuildDb();
		}

		public static void ActivateSQLitePerformanceLogging()
		{
			LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SetStatementLogging(true);
		}

		public static void DeactivateSQLitePerformanceLogging()
		{
			LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SetStatementLogging(false);
		}


		public static bool SQLitePerformanceLoggingIsActive => LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetStatementLoggingIsActive;


		public string IntegrityCheckDB()
		{
			var result = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).IntegrityCheckDb();
			if (UpgradeDb.CanActivateProcessingWithSynchronisationDb)
			{
				var result2 = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).IntegrityCheckDb();
				// Both results are joined as "main : sync"; without Sync, only the Main result is
				// returned.
				return $"{result} : {result2}";

			}

			return $"{result}";
		}

		public void DeleteOpenReceivingErrorTask(int errorEntryNo, int errorType, Action success, Action failure)
		{
			var tbs = TaskBackgroundSwitch.GetInstance(DatabaseType.Main);
			// Queued at High priority; the callbacks run when the queued closure executes, and
			// either may be null.
			tbs.SaveProcessInQueue(() =>
			{
				var dataToDel = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsTasks<SysReceivingErrorTaskMirror>().FirstOrDefault(x => x.EntryNo == errorEntryNo && x.Type == errorType);
				// Success needs a row matching both EntryNo and Type and a delete that reports
				// exactly one affected row; no match also ends in failure.
				if (dataToDel != null && LocalDatabaseSwitch.GetInstance(DatabaseType.Main).DeleteItem(dataToDel) == 1)
				{
					success?.Invoke();
				}
				else
				{
					failure?.Invoke();
				}
			}, PqMsgPriority.High);
		}

		public void DeleteAllOpenReceivingErrorTasks(Action success, Action failure)
		{
			var tbs = TaskBackgroundSwitch.GetInstance(DatabaseType.Main);
			tbs.SaveProcessInQueue(() =>
			{
				// Individual delete results are ignored and the outcome is judged by re-reading
				// the table, so an already empty table reports success.
				foreach (var item in LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsTasks<SysReceivingErrorTaskMirror>())
				{
					LocalDatabaseSwitch.GetInstance(DatabaseType.Main).DeleteItem(item);
				}
				if (!LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsTasks<SysReceivingErrorTaskMirror>().Any())
				{
					success?.Invoke();
				}
				else
				{
					failure?.Invoke();
				}
			}, PqMsgPriority.High);
		}

		public IEnumerable<UIReceivingErrorTaskDataAccess> GetOpenReceivingErrorTasks()
		{
			// While the Main database is closed, an empty list is returned instead of querying.
			if (!LocalDatabaseSwitch.MainDbIsOpen)
			{
				return new List<UIReceivingErrorTaskDataAccess>();
			}
			// Rows are ordered by Type, then EntryNo. ProcessConfirmed and Processed both come
			// from Processed, and the descriptions are decoded from Base64 when possible. Channel
			// becomes 1 only for an HTTP task whose status is below DataReceived, otherwise 0.
			return LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsTasks<SysReceivingErrorTaskMirror>().OrderBy(x => x.Type).ThenBy(x => x.EntryNo)
                .Select(x => new UIReceivingErrorTaskDataAccess
                {
                    EntryNo = x.EntryNo,
                    ProcessID = x.ProcessID,
                    Type = x.Type,
                    SubType = x.SubType,
                    Status = x.Status,
                    LinkedTaskEntryNo = x.LinkedTaskEntryNo,
                    ProcessConfirmed = x.Processed,
                    Description1 = TryToConvertBase64(x.Description1),
                    Description2 = TryToConvertBase64(x.Description2),
                    ExceptionMessage = x.ExceptionMessage,
                    ExceptionDT = x.ExceptionDT,
                    Channel = x.Channel == (int)TaskHelperObjects.TaskChannel.HTTP ? x.Status < (int)TaskHelperObjects.TaskStatus.DataReceived ? 1 : 0 : 0,
                    Processed = x.Processed,
                    Parameters = x.Parameters
                })
                .ToList();
		}

		/// <summary>Calc all opened task from send-table.</summary>
		/// <param name="forceCalculation">force calculation, because we do not recalculate open tasks once the counter exceeds 100</param>
		/// <returns></returns>
		public static int CalcOpenSendingTasksCount(bool forceCalculation = false)
		{
			// Unless forced, a stored counter above 100 is returned without querying. Example: a
			// stored 150 returns 150, while a stored 100 or less is recomputed.
			if (!forceCalculation && Session.GetInstance().AllOpenTaskMax100Counter > 100)
			{
				return Session.GetInstance().AllOpenTaskMax100Counter;
			}

			// Counts Data-type sending tasks with status below DataReceived, excluding the
			// GROUPTASK and SYNCDATA subtypes, in Main plus Sync when enabled.
			var countMain =
				LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysSendingTaskTasksCountFor_Type_lessStatus_NotSubType_NotSubType((int) TaskHelperObjects.TaskType.Data, (int) TaskHelperObjects.TaskStatus.DataReceived, TaskHelperObjects.TaskSubType.GROUPTASK.ToString(), TaskHelperObjects.TaskSubType.SYNCDATA.ToString()) +
				(UpgradeDb.CanActivateProcessingWithSynchronisationDb
					? LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysSendingTaskTasksCountFor_Type_lessStatus_NotSubType_NotSubType((int) TaskHelperObjects.TaskType.Data,
						(int) TaskHelperObjects.TaskStatus.DataReceived, TaskHelperObjects.TaskSubType.GROUPTASK.ToString(), TaskHelperObjects.TaskSubType.SYNCDATA.ToString())
					: 0);

			// Open SyncData entries from the same databases are added; for example, 3 open tasks
			// plus 4 entries gives 7.
			var allTaskCount = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysSendingSyncDataOpenEntryCount() + (UpgradeDb.CanActivateProcessingWithSynchronisationDb
				? LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysSendingSyncDataOpenEntryCount()
				: 0) + countMain;

			// The total is written back so that later unforced calls can reuse it once it exceeds
			// 100.
			Session.GetInstance().AllOpenTaskMax100Counter = allTaskCount;

			return allTaskCount;
		}

		public static int CalcSysReceivingTaskReadyForProcessingCount()
		{
			return
				LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysReceivingTaskReadyForProcessingCount() +
				(UpgradeDb.CanActivateProcessingWithSynchronisationDb
					? LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysReceivingTaskReadyForProcessingCount()
					: 0);
		}

		/// <summary>
		/// Returns Last Sync Comp manual Sync or Automatic sync
		/// </summary>
		/// <returns></returns>
		public static DateTime GetLastReceivedSyncCompDateTime()
		{
			// Reads a single source, Sync when enabled and otherwise Main; the two are not
			// combined.
			if (!UpgradeDb.CanActivateProcessingWithSynchronisationDb)
			{
				return LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetLastReceivedSyncCompDateTime();
			}
			return LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetLastReceivedSyncCompDateTime();
		}

		/// <summary>
		///  Checks if open SYNCREQsend -Task exists and Attached single SYNCCOMP-Receive-task is in ready state
		/// </summary>
		public static bool CheckReceivedTaskReadyForProcess()
		{

            // Any open sending work gives false; this call is unforced, so a cached count above
            // 100 also returns false.
            if (CalcOpenSendingTasksCount() > 0)
            {
                return false;
            }

			//check if last sendungTask is SYNCREQ and has a SYNCCOMP fpr any reason 
			var lastSendTask = TaskProcessingCheck.GetLastSendingRequest();

			if (lastSendTask != null)
			{
				if (Enum.TryParse(lastSendTask.SubType, out TaskHelperObjects.TaskSubType subType))
				{
					switch (subType)
					{
						case TaskHelperObjects.TaskSubType.SYNCREQ:
						case TaskHelperObjects.TaskSubType.RESETREQ:
							// For SYNCREQ and RESETREQ the result is true only when Parameters
							// equals SENDRECVONLY, the status is DataReceived and the receiving
							// side is ReadyForProcessing; empty Parameters give false.
							if (string.IsNullOrEmpty(lastSendTask.Parameters))
                            {
                                return false;
							}
							return lastSendTask.Parameters == TaskHelperObjects.TaskSubType.SENDRECVONLY.ToString() &&
							       lastSendTask.Status == (int)TaskHelperObjects.TaskStatus.DataReceived &&
							       lastSendTask.ReceivingTaskProcessingStatus == (int) TaskHelperObjects.ReceivingTaskProcessingStatus.ReadyForProcessing;
						case TaskHelperObjects.TaskSubType.INITREQ:
							// since INITREQ does not deliver any SYNCREQs, we do not have to care if they are still processing
							return false;
					}

					// a Unknown constant was found -> let us not process any SYNCREQs
					return false;
				}

				// A SubType that is not a TaskSubType name throws instead of returning false,
				// while a parsed value outside the switch returns false.
				throw new Exception("could not parse TaskSubType in CheckReceivedTaskReadyForProcess");
			}


            return false;
		}


		/// <summary>
		/// Decodes a Base64 UTF-8 string, so for example "SGk=" becomes "Hi". Any input that is
		/// valid Base64 is decoded, while null, empty or undecodable input is returned unchanged.
		/// </summary>
		private static string TryToConvertBase64(string input)
		{

			if (!string.IsNullOrEmpty(input))
			{
				try
				{
					return Encoding.UTF8.GetString(Convert.FromBase64String(input));
				}
				catch
				{
					// ignored
				}
			}
			return input;

		}
	}

	#region Implementation of UiReceivingErrorTaskDataOutput

	/// <summary>
	/// Receiving error task with a headline for display.
	/// </summary>
	public class UiReceivingErrorTaskDataOutput : UIReceivingErrorTaskDataAccess
	{
		public string HeadLine { get; set; }

		/// <summary>
		/// Returns a list for UI ListView-Control
		/// </summary>
		/// <returns></returns>
		public static List<UiReceivingErrorTaskDataOutput> GetOpenReceivingErrorTasks()
		{
			var openErrornewMeta = new UISystemTableAccess();

			var returnValue = openErrornewMeta.GetOpenReceivingErrorTasks();
			// Only the descriptions, EntryNo, SubType and Type are copied, and the other inherited
			// fields keep their defaults. The headline shows ExceptionDT converted to UTC and back
			// to local time, followed by the EntryNo.
			return returnValue.Select(x => new UiReceivingErrorTaskDataOutput
			{
				Description1 = x.Description1,
				Description2 = x.Description2,
				EntryNo = x.EntryNo,
				SubType = x.SubType,
				Type = x.Type,
				HeadLine = $"{x.ExceptionDT.ToUniversalTime().ToLocalTime()} EntryNo.:{x.EntryNo}"
			}).ToList();
		}
	}

	#endregion
}
