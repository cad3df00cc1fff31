/*
 * Turns UI actions into outgoing protocol tasks: reset, init, synchronisation, reconnect, online
 * field update and password change requests. Init, reconnect, online field and password requests
 * create their task at once on the caller's thread. Reset and sync requests wrap the work in a
 * closure handed to the background queue of the Main or Sync database, so it runs later in queue
 * order. The shared state is the Session singleton, whose synchronisation status and TCP session
 * extension are updated before a task is created.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using LannoVex.BL;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.Package_Management.Sub_Processes;
using LannoVex.RemoteManager;
using LannoVex.SQLite;
using LannoVex.TaskManagement;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TaskManagement.Helper;
using Newtonsoft.Json;

namespace LannoVex.UI
{
	public static class RemotingTasks //Klasse für Funktionen die an UI Methoden gekoppelt werden
	{
		/// <summary>
		/// Creates a reset request message and deactivates all other open actions
		/// </summary>
		/// <param name="msg">String for Logging</param>
		public static void CreateRESTEREQMessage(string msg)
		{
			// Runs once at call time and again inside the queued closure, so the second call
			// happens when the queued work actually executes, after anything queued before it.
			RemotingBGHelper.DeactivateAllActions("");

			var tbs = TaskBackgroundSwitch.GetInstance(DatabaseType.Main);
			tbs.SaveProcessInQueue(() =>
			{
				RemotingBGHelper.DeactivateAllActions("");
				// set all temp receiving open cases to error
				CreatePackage.ReleaseOpenSendingPackages();

				// renew session in memory
				Session.GetInstance().Status.Synchronisation.CheckOnlineModeAndSetNewCurrentGeneralType();

				// The error text is wrapped in a CDATA element and UTF-8 encoded as the payload,
				// with LinkedTaskEntryNo -2 and an empty ProcessId.
				TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.RESETREQ,new RequestObject
				 {
					 ProcessId = "",
					 LinkedTaskEntryNo = -2,
					 LinkedTaskType = (int)TaskHelperObjects.TaskType.Data,
					 Data = Encoding.UTF8.GetBytes("<errorMessage><![CDATA[" + msg + "]]></errorMessage>"),
					 Description1 = "Reload Data",
				 }, null, null, PqMsgPriority.None, false, null);

			}, PqMsgPriority.None);
		}

		public static void CreateInitRequestMessage(bool isResetRequest)
		{
			RemotingBGHelper.DeactivateAllActions("");
			// Not queued: the INITREQ task is created on the caller's thread. A reset request
			// passes the name RENEWDB as parameter, otherwise an empty string, and each call
			// builds a fresh random process id from the arguments 18 and false.
			TaskManager.CreateSendingTaskInternal(TaskHelperObjects.TaskSubType.INITREQ, isResetRequest ? nameof(TaskHelperObjects.TaskSubType.RENEWDB) : "", TaskHelperObjects.BuildRandomProcessId(18, false));
		}

		/// <summary>
		/// Queues the creation of a synchronisation request message (SYNCREQ)
		/// </summary>
		/// <param name="description">String for Logging</param>
		public static void CreateSyncRequestMessage(string description = "", TempSyncBehaviorParameter tempSyncBehaviorParameter = null)
		{
			var tbs = TaskBackgroundSwitch.GetInstance(DatabaseType.Sync);
			// Uses the Sync database queue, and the worker is always asked to set a new TCP
			// session extension.
			tbs.SaveProcessInQueue(() =>
			{
				CreateSyncReqMessage(description, tempSyncBehaviorParameter, true);
			}, PqMsgPriority.None);
		}

		/// <summary>
		/// Creates a task to start a reconnect, if no such open task exists yet
		/// </summary>
		internal static void CreateMessageTaskForNavReconnect()
		{
			// A RECONNECT task is created only when the Sync database count for the arguments 0
			// and 5 is zero.
			if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysSendingTaskTasksCountFor_Type_lessStatus(0, 5) == 0)
			{
				TaskManager.CreateSendingTaskInternal(TaskHelperObjects.TaskSubType.RECONNECT);
			}
		}


		#region Syncrequest Messages

		private static void CreateSyncReqMessage(string description = "", TempSyncBehaviorParameter tempSyncBehaviorParameter = null, bool setNewSessionTcpExtension = false)
		{
			bool createNewSyncRequestMessage = true;
			// set all temp receiving open cases to error
			CreatePackage.ReleaseOpenSendingPackages();
	
			// The duplicate check only runs when Main holds no Data-type sending tasks; otherwise
			// createNewSyncRequestMessage stays true. The check looks at the first Released Data
			// task in the Sync database.
			if (LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysSendingTaskCountFor_Type((int)TaskHelperObjects.TaskType.Data) <= 0)
			{
				var syncTask = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type_StatusDescending<SysSendingTask>((int)TaskHelperObjects.TaskType.Data, (int)TaskHelperObjects.TaskStatus.Released).FirstOrDefault();
				// when we have a open SyncRequest, we don't create a new task, otherwise we would create multiple active instances of this request
				if (syncTask != null && syncTask.SubType == TaskHelperObjects.TaskSubType.SYNCREQ.ToString())
				{
					// An existing open SYNCREQ suppresses the new one unless it has no Parameters
					// and the caller asks for SENDRECVONLY. Example: an open SYNCREQ with empty
					// Parameters and a SENDRECVONLY argument gives true; the same with a null
					// argument gives false and logs the EntryNo.
					createNewSyncRequestMessage = string.IsNullOrEmpty(syncTask.Parameters) && tempSyncBehaviorParameter != null &&
					                              tempSyncBehaviorParameter.SyncBehaviorParameter == TaskHelperObjects.TaskSubType.SENDRECVONLY.ToString();
					if (!createNewSyncRequestMessage)
					{
						Debugger.WriteLine($"createSYNCREQMessage -> found open SyncMessage EntryNo:{syncTask.EntryNo}");
					}
				}
			}

			if (setNewSessionTcpExtension)
			{
				if (tempSyncBehaviorParameter == null)
				{
					// A default object replaces null, so the extension below, the online check and
					// the created task all read from one non-null instance.
					tempSyncBehaviorParameter = new TempSyncBehaviorParameter();
				}

				Session.GetInstance().SessionExtension = new SessionTCPExtension()
				{
					HoldTcpConnection = true,
					CurrentErrorCount = 0,
					MaxErrorCount = 5,
					IsSendOnly = tempSyncBehaviorParameter.IsSendOnly,
					Parameter = tempSyncBehaviorParameter.Parameter,
					SyncBehaviorParameter = tempSyncBehaviorParameter.SyncBehaviorParameter
				};
			}
			
			if (tempSyncBehaviorParameter is {GoDirectOnline: true})
			{
				// Only a parameter object with GoDirectOnline set forces online mode; a parameter
				// that is still null skips this.
				TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Online, true);
			}

			Session.GetInstance().Status.Synchronisation.CheckOnlineModeAndSetNewCurrentGeneralType();

			if (createNewSyncRequestMessage)
			{
				TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.SYNCREQ, description, null, null, PqMsgPriority.None, true, tempSyncBehaviorParameter);
			}

			// Logging is wrapped so that a serialization failure is logged instead of escaping
			// after the task has been created.
			try
			{
				Debugger.WriteLine("RemotingTasks->CreateSyncReqMessage collect all parameters begin++++++");

				Debugger.WriteLine($"RemotingTasks->CreateSyncReqMessage parameter createNewSyncRequestMessage:{createNewSyncRequestMessage}");
				Debugger.WriteLine("RemotingTasks->CreateSyncReqMessage parameter tempSyncBehaviorParameter:" + JsonConvert.SerializeObject(tempSyncBehaviorParameter));
				Debugger.WriteLine("RemotingTasks->CreateSyncReqMessage parameter SessionExtension:" + JsonConvert.SerializeObject(Session.GetInstance().SessionExtension));

				Debugger.WriteLine("RemotingTasks->CreateSyncReqMessage collect all parameters end++++++++");
			}
			catch (Exception ex)
			{
				Debugger.WriteLine("RemotingTasks->CreateSyncReqMessage collect all parameters exception:" + ex.Message);
			}
		}

		#endregion

		internal static void CreateOnlineFieldRequestMessage(object val)
		{
			TcpConnection.SetConnectionMode(TcpGeneralConnectionMode.Online, true);
			TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.ONLINEFIELDUPDATE, val, null, null, PqMsgPriority.None, true, null);
		}

		internal static void CreatePwChangeRequestMessage(string newPassword)
		{
			Session.GetInstance().Status.Synchronisation.CheckOnlineModeAndSetNewCurrentGeneralType();

			// The payload is an array of two PWChangeReqArgs elements that carry the same current
			// session password as the old value. The first element holds the new password passed
			// through Session.EncodeUserPassword, the second holds the argument as given.
			var message = new object[]
			{
				new XElement("PWChangeReqArgs",
					new XElement("old", Session.GetInstance().PW),
					new XElement("new", Session.EncodeUserPassword(newPassword))
				),
				new XElement("PWChangeReqArgs",
					new XElement("old", Session.GetInstance().PW),
					new XElement("new", newPassword)
				)
			};

			TaskManager.CreateSendingTask(TaskHelperObjects.TaskSubType.PWCHANGEREQ, message, null, null, PqMsgPriority.None, true, null);
		}

	}
}
