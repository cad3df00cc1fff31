/*
 * Tracks one synchronisation run in static state and turns its progress into
 * RemotingTaskStatusEventArgs fired through CommunicationController for a status display.
 * InitIssueForSendingTasks or SetIssuerForProcessOnlyReceivingTask create the shared issuer
 * object. The send, download, process and cancel entry points then update its counters and flags
 * and call PreProcessor. PreProcessor maps a PreProcessIssue, sometimes by calling itself, onto
 * one or more SendUIStatus calls that build and fire the events. A 2.5 second fallback timer
 * offers cancelation once no download has been seen for 60 seconds, and a one-shot TCP-closed
 * handler stops that timer. Disposing any instance, as CompleteTasksSuccessfulProcessed does,
 * clears the shared issuer, timer and subscription, after which the entry points that check for an
 * issuer return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using LannoVex.BL;
using LannoVex.DAL;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.TaskManagement.Helper;
using TCPIPSocketCommunication;

namespace LannoVex.TaskManagement.Sub_Processes
{
	/// <summary>
	/// All members are static apart from Dispose and the finalizer, so an instance exists only to
	/// be disposed, and disposing any instance resets the shared static state.
	/// </summary>
	internal class GUITaskStatusProcessor : IDisposable
	{
		/// <summary>
		/// Recounts outstanding sending tasks into issuer.Sending, which CheckSendingTasks uses as
		/// the denominator, and sends a zero sending update so the bar restarts. Does nothing
		/// before a run is set up.
		/// </summary>
		internal static void ResetSendingCounter()
		{
			if (issuer != null)
			{
				issuer.Sending = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type_lessStatus<SysSendingTask>(1, 5).Count();
				PreProcessor((int)PreProcessIssue.Sending, 0f, false, null);
			}
		}

		/// <summary>
		/// Starts tracking only for SYNCREQ, RESETREQ and INITREQ; any other subtype leaves the
		/// existing state untouched. The issuer must exist before the PreProcessor calls at the
		/// end, because they read it.
		/// </summary>
		internal static void InitIssueForSendingTasks(string subType)
		{
			try
			{
				if (subType == TaskHelperObjects.TaskSubType.SYNCREQ.ToString()
					|| subType == TaskHelperObjects.TaskSubType.RESETREQ.ToString()
					|| subType == TaskHelperObjects.TaskSubType.INITREQ.ToString())
				{
					// Removing before adding keeps a single subscription when a run is started
					// again; the handler also removes itself when it fires.
					CommunicationController.Instance.TcpClosedEvent -= new EventHandler<EventArgs>(CommunicationController_Instance_TcpClosedEvent);
					CommunicationController.Instance.TcpClosedEvent += new EventHandler<EventArgs>(CommunicationController_Instance_TcpClosedEvent);

					if (FallbackTimer != null)
					{
						// A timer left from an earlier run is disposed so that its Elapsed handler
						// stops acting on the new run.
						FallbackTimer.Dispose();
					}

					// Sending holds the number of outstanding sending tasks at the start;
					// CheckSendingTasks later measures progress against it.
					issuer = new UIStatusSyncProcessorObject
					{
						Sending = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type_lessStatus<SysSendingTask>(1, 5).Count(),
						Downloading = 0,
						Processing = 0
					};

					// Processing is shown as a percentage only on protocol version 4 or later, and
					// never for INITREQ.
					issuer.ProcessingAsPercentage = subType != TaskHelperObjects.TaskSubType.INITREQ.ToString() && Session.GetInstance().EPRProtocolVersion >= 4;
					issuer.RequestSubType = subType;
					// LastDownload starts the 60 second inactivity window that the fallback timer
					// checks.
					issuer.LastDownload = DateTime.Now.Ticks;

					if (subType != TaskHelperObjects.TaskSubType.INITREQ.ToString())
					{
						// Only non-INITREQ runs get the fallback timer.
						FallbackTimer = new Timer(2500);
						FallbackTimer.Enabled = true;
						FallbackTimer.Start();
						// Runs on a thread-pool thread every 2.5 seconds. The timer is stopped
						// during the check and restarted afterwards unless it was disposed and set
						// to null. Example: if LastDownload was 75 seconds ago, the cutoff of now
						// minus 60 seconds is later, so cancelation is offered; if it was 30
						// seconds ago, nothing happens.
						FallbackTimer.Elapsed += new ElapsedEventHandler((sender, e) =>
						{
							FallbackTimer.Stop();
							if (issuer == null)
							{
								FallbackTimer.Dispose();
								FallbackTimer = null;
							}
							else
							{
								var offsetOfNow = DateTime.Now.AddSeconds(-60);
								if (offsetOfNow.Ticks > issuer.LastDownload)
								{
									PreProcessor((int)PreProcessIssue.OfferCancelation, 0, false, null);
								}
							}

							FallbackTimer?.Start();
						});
					}

					// A RequestTypeNeedStatusCheck of 1 enables the Indicator step in
					// PreProcessor, which rewrites the status text from the downloading and
					// processing flags. It is set for older protocol versions and for INITREQ.
					if (Session.GetInstance().EPRProtocolVersion < 4)
					{
						issuer.RequestTypeNeedStatusCheck = 1;
					}

					if (subType == TaskHelperObjects.TaskSubType.INITREQ.ToString())
					{
						issuer.RequestTypeNeedStatusCheck = 1;
					}

					// Shows the display, resets the three bars, shows sending at 0 percent with
					// the sending text, then passes the subtype on.
					PreProcessor((int)PreProcessIssue.Show, 0, false, null);
					PreProcessor((int)PreProcessIssue.ResetTxt, 0, false, null);
					PreProcessor((int)PreProcessIssue.UpdateSending, 0, false, null);
					PreProcessor((int)PreProcessIssue.RequestSubType, 0, false, subType);
				}
			}
			catch (Exception e)
			{
				Debugger.WriteLine("GUITaskStatusProcessor InitIssueForSendingTasks-> Exception:{0} Stack:{1}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Sets up tracking for a run that only receives. Sending is marked as 100 and processing
		/// as a percentage, but no TCP-closed subscription, fallback timer or Show event is set up
		/// here.
		/// </summary>
		internal static void SetIssuerForProcessOnlyReceivingTask(string subType)
		{
			issuer = new UIStatusSyncProcessorObject
			{
				Sending = 100,
				Downloading = 0,
				Processing = 0,
				ProcessingAsPercentage = true,
				RequestSubType = subType,
				LastDownload = DateTime.Now.Ticks
			};
		}

		/// <summary>
		/// Clears the shared state of the current run, not only this instance's: it stops the
		/// timer, drops the TCP-closed subscription and nulls the issuer.
		/// </summary>
		public void Dispose()
		{
			DisposeFallbackTimer();
			CommunicationController.Instance.TcpClosedEvent -= new EventHandler<EventArgs>(CommunicationController_Instance_TcpClosedEvent);
			issuer = null;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// A finalized instance that was not disposed also resets the shared static state.
		/// </summary>
		~GUITaskStatusProcessor()
		{
			Dispose();
		}

		/// <summary>
		/// will be called from CommunicationController if internal tcp connection will close unexpected or inalidation
		/// </summary>
		private static void CommunicationController_Instance_TcpClosedEvent(object sender, EventArgs e)
		{
			try
			{
				// Unsubscribes itself so it acts once per subscription made by
				// InitIssueForSendingTasks. It stops the fallback timer even when no run is
				// active.
				CommunicationController.Instance.TcpClosedEvent -= new EventHandler<EventArgs>(CommunicationController_Instance_TcpClosedEvent);
				DisposeFallbackTimer();
				if (issuer == null)
				{
					return;
				}

				// Only records the closure; ProcessInternalTcpCloseEvent does the follow-up.
				issuer.TcpCloseEventWasCalled = true;
			}
			catch (Exception ex)
			{
				Debugger.WriteLine("GUITaskStatusProcessor CommunicationController_Instance_TcpClosedEvent-> Exception:{0} Stack:{1}", ex.Message, ex.StackTrace);
			}
		}

		/// <summary>
		/// Follow-up to a TCP closure. It acts only for an INITREQ run that neither completed
		/// successfully nor had cancel called.
		/// </summary>
		internal static void ProcessInternalTcpCloseEvent()
		{
			if (issuer == null)
			{
				return;
			}

			if (issuer.RequestSubType == TaskHelperObjects.TaskSubType.INITREQ.ToString() && !issuer.SyncCompleteProcessedSuccessful && !issuer.CancelCalled)
			{
				// if cancel was called then the cancel tag was send and waited to received without any UTT
				PreProcessor((int)PreProcessIssue.TcpClosedCancelFinish, 0, false, null);
			}
		}

		/// <summary>
		/// While a run is active, stops the fallback timer and sends the Cancelation event.
		/// </summary>
		internal static void SendCancelingInProgress()
		{
			try
			{
				if (issuer == null)
				{
					return;
				}

				PreProcessor((int)PreProcessIssue.Cancelation, 0, false, null);
			}
			catch (Exception e)
			{
				Debugger.WriteLine("GUITaskStatusProcessor SendCancelingInProgress-> Exception:{0} Stack:{1}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Records the cancel so that ProcessInternalTcpCloseEvent leaves an INITREQ run alone
		/// afterwards.
		/// </summary>
		internal static void SetCancelingWasCalled()
		{
			try
			{
				if (issuer == null)
				{
					return;
				}

				issuer.CancelCalled = true;
			}
			catch (Exception e)
			{
				Debugger.WriteLine("GUITaskStatusProcessor SetCancelingWasCalled-> Exception:{0} Stack:{1}", e.Message, e.StackTrace);
			}
		}

		internal static void SendCancelingIsFinished()
		{
			try
			{
				if (issuer == null)
				{
					return;
				}

				PreProcessor((int)PreProcessIssue.CancelFinish, 0, false, null);
			}
			catch (Exception e)
			{
				Debugger.WriteLine("GUITaskStatusProcessor SendCancelingIsFinished-> Exception:{0} Stack:{1}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Can be called repeatedly: after the first call FallbackTimer is null and the method
		/// returns at once. The Elapsed handler checks for this null before restarting the timer.
		/// </summary>
		internal static void DisposeFallbackTimer()
		{
			if (FallbackTimer is null)
			{
				return;
			}

			FallbackTimer?.Stop();
			FallbackTimer?.Dispose();
			FallbackTimer = null;
		}

		/// <summary>
		/// Marks the run complete, then resets all shared state. For INITREQ or protocol versions
		/// below 4 it first fills the download and processing bars to 100 percent and hides the
		/// display. Otherwise hiding is left to the finished path of UpdateProcessing, reached from
		/// SendUiTaskProcess.
		/// </summary>
		internal static void CompleteTasksSuccessfulProcessed()
		{
			try
			{
				if (issuer == null)
				{
					return;
				}

				issuer.SyncCompleteProcessedSuccessful = true;

				if (issuer.RequestSubType == TaskHelperObjects.TaskSubType.INITREQ.ToString() || Session.GetInstance().EPRProtocolVersion < 4)
				{
					PreProcessor((int)PreProcessIssue.SetAllTo100Percent, 0, false, null);
					PreProcessor((int)PreProcessIssue.Hide, 0, false, null);
					(new GUITaskStatusProcessor()).Dispose();
				}
				else
				{
					(new GUITaskStatusProcessor()).Dispose();
				}
			}
			catch (Exception e)
			{
				Debugger.WriteLine("GUITaskStatusProcessor CompleteTasksSuccessfulProcessed-> Exception:{0} Stack:{1}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Recomputes sending progress from the tasks still outstanding, measured against the count
		/// taken at the start in issuer.Sending.
		/// </summary>
		internal static void CheckSendingTasks()
		{
			try
			{
				var notSendTasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_Type_lessStatus<SysSendingTask>(1, 5);
				// A null result leaves the display unchanged.
				if (notSendTasks == null)
				{
					return;
				}

				if (issuer == null)
				{
					return;
				}

				var notSendTasksCounter = notSendTasks.Select(x => x.EntryNo).ToList();

				// Drops an HTTP-channel task from the outstanding list when any of its linked
				// tasks has subtype DOAS and status 5.
				foreach (var value in notSendTasks)
				{
					// first filter out all doas who belong to a dosi that was not send already if and only if the dosi was on status procressed or higher
					if (value.Channel == (int)TaskHelperObjects.TaskChannel.HTTP
						&& LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasksFor_LinkedTaskEntryNo_LinkedTaskType_Type<SysSendingTask>(value.EntryNo, value.Type, 0).Any(x => x.SubType == "DOAS" && x.Status == 5))
					{
						notSendTasksCounter.Remove(value.EntryNo);
					}
				}

				var notProcessedTasks = notSendTasksCounter.Count;
				// Gives the fraction already sent. Example: a Sending of 8 with 2 tasks
				// outstanding gives (8 - 2) / 8 = 0.75. Multiplying by 1.0f makes the division
				// floating point.
				var percentNotProcessed = (issuer.Sending - notProcessedTasks) / (issuer.Sending * 1.0f);
				// More outstanding tasks than at the start gives a negative value. A start count
				// of 0 gives NaN (0 / 0) or negative infinity. All of these are shown as 0.
				if (percentNotProcessed < 0 || float.IsNaN(percentNotProcessed))
				{
					percentNotProcessed = 0;
				}
				// An empty outstanding list counts as finished, which routes through
				// SendingFinished and WaitForData instead of UpdateSending.
				PreProcessor((int)PreProcessIssue.Sending, percentNotProcessed, !notSendTasksCounter.Any());
			}
			catch (Exception e)
			{
				Debugger.WriteLine("GUITaskStatusProcessor CheckSendingTasks-> Exception:{0} Stack:{1}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Called for each download. isFinished false marks a download as running; true ends it and
		/// adds one to the Downloading count. In both cases LastDownload is refreshed, so the
		/// fallback timer does not offer cancelation while downloads keep arriving.
		/// </summary>
		internal static void SendUiTaskDownload(bool isFinished = true)
		{
			try
			{
				if (issuer == null)
				{
					return;
				}

				issuer.LastDownload = DateTime.Now.Ticks;

				if (isFinished)
				{
					issuer.IsDownloading = false;
					// Downloading is a running count, not a fraction: after three finished
					// downloads the bar receives 3.
					issuer.Downloading = issuer.Downloading * 1f + 1f;
				}
				else
				{
					issuer.IsDownloading = true;
				}

				PreProcessor((int)PreProcessIssue.Downloading, issuer.Downloading, isFinished);
				// Indicator runs last so that the status text reflects the updated IsDownloading
				// flag.
				PreProcessor((int)PreProcessIssue.Indicator, 0);
			}
			catch (Exception e)
			{
				Debugger.WriteLine("GUITaskStatusProcessor SendUITaskDownload-> Exception:{0} Stack:{1}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// count is the number of downloaded items to process. It replaces issuer.Processing, which
		/// SendUiTaskProcess uses as the total; the DownloadCompleted case does not read the value
		/// passed to it.
		/// </summary>
		internal static void SendUiTaskCompleteDownloadedReadyForProcessing(int count)
		{
			try
			{
				if (issuer == null)
				{
					return;
				}

				issuer.Processing = count * 1f; // truncate all previous process counters
				PreProcessor((int)PreProcessIssue.DownloadCompleted, count);
				PreProcessor((int)PreProcessIssue.Indicator, 0);
			}
			catch (Exception e)
			{
				Debugger.WriteLine("GUITaskStatusProcessor SendUITaskCompleteDownloadedReadyForProcessing-> Exception:{0} Stack:{1}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// isStart true marks processing as running and completes the sending bar. isStart false
		/// reports progress either as a fraction of the total, when allProcessingsInOneTransaction
		/// is set, or as a running count.
		/// </summary>
		internal static void SendUiTaskProcess(int count , bool isStart , bool allProcessingsInOneTransaction)
		{
			try
			{
				if (issuer == null)
				{
					return;
				}

				if(isStart)
				{
					issuer.IsProcessing = true;
					PreProcessor((int)PreProcessIssue.Indicator, 0);
					// A percentage of 1 with isFinished true fills the sending bar and runs the
					// SendingFinished step. That step sets SendingFinished, so later download and
					// processing events keep their indicator.
					PreProcessor((int)PreProcessIssue.Sending, 1, true);
				}
				else
				{
					issuer.IsProcessing = false;
					if (allProcessingsInOneTransaction)
					{
						// Example: a total issuer.Processing of 40 with count 10 gives 0.25, and
						// count 40 gives 1.0 and marks processing finished. A total of 0 gives
						// infinity, which is capped to 0.99 below.
						var getPercent = (count * 1.0f) / (issuer.Processing * 1.0f);

						if (issuer.Processing == 1)
						{
							SendUIStatus(InternalIssuer.Progress_ProcessingTxt, 0F, 0);
						}

						if(issuer.Processing == count)
						{
							PreProcessor((int)PreProcessIssue.SetAllTo100Percent, 0F);
						}

						// Values above 1, such as count 50 of 40, are held at 0.99 so the bar is
						// not shown as complete; exactly 1 passes through.
						if (getPercent > 1)
						{
							getPercent = 0.99f;
						}
						// Finished only when count equals the total. That fills the processing
						// bar, hides the display and disposes the timer.
						PreProcessor((int)PreProcessIssue.UpdateProcessing, getPercent, issuer.Processing == count);
					}
					else
					{
						// Without one transaction, issuer.Processing becomes a running count, and
						// that count is sent as the value.
						issuer.Processing = issuer.Processing + 1f;
						PreProcessor((int)PreProcessIssue.UpdateProcessing, issuer.Processing);
					}
						PreProcessor((int)PreProcessIssue.Indicator, 0);
				}
			}
			catch (Exception e)
			{
				Debugger.WriteLine("GUITaskStatusProcessor SendUITaskProcess-> Exception:{0} Stack:{1}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Maps a PreProcessIssue, passed as its int value, to SendUIStatus calls, and for Sending
		/// and Downloading to further PreProcessor calls. Most cases read issuer without a null
		/// check, so callers check it first. percentage carries a fraction or a count depending on
		/// the case, and isFinished and helper are read only by some cases.
		/// </summary>
		private static void PreProcessor(int issue, float percentage, bool isFinished = false, object helper = null)
		{
			// A value outside the enum reaches the default case and is logged.
			var id = (PreProcessIssue)Enum.ToObject(typeof(PreProcessIssue), issue);
			switch (id)
			{
			case PreProcessIssue.Sending:

				// A finished send fills the sending bar and then shows the waiting-for-data text.
				if (isFinished)
				{
					PreProcessor((int)PreProcessIssue.SendingFinished, percentage);
					PreProcessor((int)PreProcessIssue.WaitForData, 0);
				}
				else
				{
					PreProcessor((int)PreProcessIssue.UpdateSending, percentage);
				}

				break;

			case PreProcessIssue.Downloading:
				PreProcessor((int)PreProcessIssue.UpdateDownloading, percentage);
				// When a download has finished and no transfer-tracking row remains with direction
				// 20, a file name and a non-success status, the text switches to waiting for data.
				// While a download runs after sending has ended, the downloading text is shown.
				if (isFinished)
				{
					// if not prepared yet, still waiting for the files to get ready
					if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTracking<SysTransferTracking>().Count(x => x.Dicrection == 20 && x.FileName != "" && (x.Status != TransferState.Success)) == 0)
					{
						SendUIStatus(InternalIssuer.Progress_WaitForDataTxt, 0, 0);
					}
				}
				else
				{
					if (issuer.SendingFinished)
					{
						SendUIStatus(InternalIssuer.Progress_DownloadingTxt, 0, 0);
					}
				}

				break;

			case PreProcessIssue.Indicator: // Adjusts the status text based on Downloading || Processing

				// Skipped unless InitIssueForSendingTasks set RequestTypeNeedStatusCheck. The
				// checks below cover all four flag combinations: processing wins over downloading,
				// and neither flag means waiting for data.
				if (issuer.RequestTypeNeedStatusCheck == 0)
				{
					return;
				}

				if (issuer.IsDownloading == false && issuer.IsProcessing == false)
				{
					SendUIStatus(InternalIssuer.Progress_WaitForDataTxt, 0, 1);
				}

				if (issuer.IsDownloading == true && issuer.IsProcessing == true)
				{
					SendUIStatus(InternalIssuer.Progress_ProcessingTxt, 0, 1);
				}
				if (issuer.IsDownloading == false && issuer.IsProcessing == true)
				{
					SendUIStatus(InternalIssuer.Progress_ProcessingTxt, 0, 1);
				}

				if (issuer.IsDownloading == true && issuer.IsProcessing == false)
				{
					SendUIStatus(InternalIssuer.Progress_DownloadingTxt, 0, 1);
				}

				break;

			case PreProcessIssue.OfferCancelation:
				// Raised by the fallback timer; the offer is shown only after sending has ended
				// and while nothing is processing.
				if (issuer.SendingFinished == true && issuer.IsProcessing == false)
				{
					SendUIStatus(InternalIssuer.Progress_OfferCancelationTxt, 0, 0);
				}
				break;

			case PreProcessIssue.RequestSubType:
				// Maps INITREQ, SYNCREQ and RESETREQ to 1, 2 and 3; any other string sends
				// nothing. helper must not be null here.
				switch (helper.ToString())
				{
				case "INITREQ":
					SendUIStatus(InternalIssuer.RequestSubType, 0, 1);
					break;
				case "SYNCREQ":
					SendUIStatus(InternalIssuer.RequestSubType, 0, 2);
					break;
				case "RESETREQ":
					SendUIStatus(InternalIssuer.RequestSubType, 0, 3);
					break;
				}
				break;

			case PreProcessIssue.ResetTxt:
				SendUIStatus(InternalIssuer.Reset_Sending, 0, 0);
				// INITREQ resets the download and processing bars with indicator 1; other subtypes
				// use 0.
				var getInt = issuer.RequestSubType == TaskHelperObjects.TaskSubType.INITREQ.ToString() ? 1 : 0;
				SendUIStatus(InternalIssuer.Reset_Downloading, 0, getInt);
				SendUIStatus(InternalIssuer.Reset_Processing, 0, getInt);
				break;

			case PreProcessIssue.UpdateSending:
				SendUIStatus(InternalIssuer.Sending, percentage, 1);
				SendUIStatus(InternalIssuer.Progress_SendingTxt, 0, 0);
				break;

			case PreProcessIssue.SendingFinished:
				SendUIStatus(InternalIssuer.Sending, percentage, 2);
				// Refreshing LastDownload here restarts the 60 second fallback window from the end
				// of sending.
				issuer.LastDownload = DateTime.Now.Ticks;
				issuer.SendingFinished = true; // hack, because no send event for SAF existent.
				// With SendingFinished now true, the downloading bar is sent with its current
				// count and indicator 1.
				SendUIStatus(InternalIssuer.Downloading, issuer.Downloading, 1);

				if (Session.GetInstance().SessionExtension != null && Session.GetInstance().SessionExtension.IsSendOnly)
				{
					// In a send-only session, a background thread waits 300 ms, then raises a
					// SYNCCOMP message process event, stops the fallback timer and sets the
					// synchronisation general type to Undefined.
					new System.Threading.Thread(() =>
					{
						System.Threading.Thread.Sleep(300);
						CommunicationController.Instance.FireMessageProcessEvent(new TcpProcessMessageEventArgs(0, 0, TaskHelperObjects.TaskSubTypeIncoming.SYNCCOMP.ToString(), "", false, true, false, "", false));
						DisposeFallbackTimer();
						Session.GetInstance().Status.Synchronisation.SetNewCurrentGeneralType(SessionStatus.RemoteProgressGeneralTyp.Undefined);
					}).Start();
			  }
			  
			  break;

			case PreProcessIssue.UpdateDownloading:
				SendUIStatus(InternalIssuer.Downloading, percentage, 1);
				break;

			case PreProcessIssue.DownloadCompleted:
				// The download bar is filled with indicator 2, and the processing bar starts at 0
				// with indicator 1.
				SendUIStatus(InternalIssuer.SetDownloadTo100Percent, 0, 2);
				SendUIStatus(InternalIssuer.Processing, 0, 1);
				SendUIStatus(InternalIssuer.Progress_ProcessingTxt, 0, 0);
				break;

			case PreProcessIssue.UpdateProcessing:
				// When isFinished is set, it selects indicator 2 and then hides the display and
				// stops the timer. Otherwise the processing text is refreshed.
				SendUIStatus(InternalIssuer.Processing, percentage, isFinished ? 2 : 1);
				if (isFinished)
				{
					SendUIStatus(InternalIssuer.Hide, 0, 0);
					DisposeFallbackTimer();
				}
				else
				{
					SendUIStatus(InternalIssuer.Progress_ProcessingTxt, 0, 0);
				}
				break;

			case PreProcessIssue.WaitForData:
				// Send-only sessions get no waiting-for-data text.
				if (Session.GetInstance().SessionExtension != null && Session.GetInstance().SessionExtension.IsSendOnly)
				{
					return;
				}
				SendUIStatus(InternalIssuer.Progress_WaitForDataTxt, percentage, 0);
				break;

			case PreProcessIssue.Cancelation:
				// Stopping the timer keeps it from offering cancelation while a cancel is already
				// running.
				DisposeFallbackTimer();
				SendUIStatus(InternalIssuer.Cancelation, 0, 0);
				break;

			case PreProcessIssue.Show:
				SendUIStatus(InternalIssuer.Show, 0, 0);
				break;

			case PreProcessIssue.Hide:
				SendUIStatus(InternalIssuer.Hide, 0, 0);
				break;

			case PreProcessIssue.SetAllTo100Percent:
				SendUIStatus(InternalIssuer.SetDownloadTo100Percent, 0, 2);
				SendUIStatus(InternalIssuer.SetProcessingTo100Percent, 0, 2);
				break;

			case PreProcessIssue.CancelFinish:
				SendUIStatus(InternalIssuer.CancelFinish, 0, 0);
				break;

			case PreProcessIssue.TcpClosedCancelFinish:
				break;
			default:
				Debugger.WriteLine("GUITaskStatusProcessor PreProcessor-> unknwon id:{0}", issue);
				break;
			}
		}

		/// <summary>
		/// Builds one RemotingTaskStatusEventArgs for issue and fires it through
		/// CommunicationController. The text-only issues ignore percentage and indicator. Any
		/// exception, including one from a null issuer in the cases that read it, is logged rather
		/// than thrown.
		/// </summary>
		private static void SendUIStatus(InternalIssuer issue, float percentage, int indicator)
		{
			try
			{
				switch (issue)
				{
				case InternalIssuer.Sending:
					var e1 = new RemotingTaskStatusEventArgs();
					e1.Issue = RemotingTaskStatusEventArgs.Issuer.Sending;
					e1.Percentage = percentage;
					e1.ColorIndicator = indicator;
					e1.OutputAsPercentage = true; // always show percentage, so progrez symanitca is identical to all other steps.
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e1);
					break;
				case InternalIssuer.Downloading:
					// Until sending has finished, the indicator argument is replaced by 0 for both
					// the downloading and processing bars.
					if (issuer.SendingFinished)
					{
						var e21 = new RemotingTaskStatusEventArgs();
						e21.Issue = RemotingTaskStatusEventArgs.Issuer.Downloading;
						e21.Percentage = percentage;
						e21.ColorIndicator = indicator;
						CommunicationController.Instance.FireRemotingTaskStatusEvent(e21);
					}
					else
					{
						var e22 = new RemotingTaskStatusEventArgs();
						e22.Issue = RemotingTaskStatusEventArgs.Issuer.Downloading;
						e22.Percentage = percentage;
						e22.ColorIndicator = 0; // Indicator.Green
						CommunicationController.Instance.FireRemotingTaskStatusEvent(e22);
					}
					break;
				case InternalIssuer.Processing:
					if (issuer.SendingFinished)
					{
						var e31 = new RemotingTaskStatusEventArgs();
						e31.Issue = RemotingTaskStatusEventArgs.Issuer.Processing;
						e31.Percentage = percentage;
						e31.ColorIndicator = indicator;
						// Whether processing shows as a percentage follows ProcessingAsPercentage,
						// which is fixed when the run starts.
						e31.OutputAsPercentage = issuer.ProcessingAsPercentage;
						CommunicationController.Instance.FireRemotingTaskStatusEvent(e31);
					}
					else
					{
						var e32 = new RemotingTaskStatusEventArgs();
						e32.Issue = RemotingTaskStatusEventArgs.Issuer.Processing;
						e32.Percentage = percentage;
						e32.ColorIndicator = 0; //Indicator.Green
						e32.OutputAsPercentage = issuer.ProcessingAsPercentage;
						CommunicationController.Instance.FireRemotingTaskStatusEvent(e32);
					}
					break;
				case InternalIssuer.Reset_Txt:
					var e4 = new RemotingTaskStatusEventArgs();
					e4.Issue = RemotingTaskStatusEventArgs.Issuer.Reset_Txt;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e4);
					break;
				case InternalIssuer.Reset_Sending:
				case InternalIssuer.Reset_Downloading:
				case InternalIssuer.Reset_Processing:
					if (issue == InternalIssuer.Reset_Sending)
					{
						var e51 = new RemotingTaskStatusEventArgs();
						e51.Issue = RemotingTaskStatusEventArgs.Issuer.Reset_Sending;
						e51.OutputAsPercentage = true; // always show percentage, so progrez symanitca is identical to all other steps.
						e51.ColorIndicator = indicator;
						CommunicationController.Instance.FireRemotingTaskStatusEvent(e51);
					}
					else if (issue == InternalIssuer.Reset_Downloading)
					{
						var e52 = new RemotingTaskStatusEventArgs();
						e52.Issue = RemotingTaskStatusEventArgs.Issuer.Reset_Downloading;
						e52.OutputAsPercentage = false;
						e52.ColorIndicator = indicator;
						CommunicationController.Instance.FireRemotingTaskStatusEvent(e52);
					}
					else
					{
						var e53 = new RemotingTaskStatusEventArgs();
						e53.Issue = RemotingTaskStatusEventArgs.Issuer.Reset_Processing;
						e53.OutputAsPercentage = issuer.ProcessingAsPercentage;
						e53.ColorIndicator = indicator;
						CommunicationController.Instance.FireRemotingTaskStatusEvent(e53);
					}
					break;
				case InternalIssuer.Progress_WaitForDataTxt:
					var e6 = new RemotingTaskStatusEventArgs();
					e6.Issue = RemotingTaskStatusEventArgs.Issuer.Progress_WaitForDataTxt;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e6);
					break;
				case InternalIssuer.Progress_SendingTxt:
					var e7 = new RemotingTaskStatusEventArgs();
					e7.Issue = RemotingTaskStatusEventArgs.Issuer.Progress_SendingTxt;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e7);
					break;
				case InternalIssuer.Progress_ProcessingTxt:
					var e81 = new RemotingTaskStatusEventArgs();
					e81.Issue = RemotingTaskStatusEventArgs.Issuer.Progress_ProcessingTxt;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e81);
					break;
				case InternalIssuer.Progress_DownloadingTxt:
					var e82 = new RemotingTaskStatusEventArgs();
					e82.Issue = RemotingTaskStatusEventArgs.Issuer.Progress_DownloadingTxt;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e82);
					break;
				case InternalIssuer.Show:
					var e9 = new RemotingTaskStatusEventArgs();
					e9.Issue = RemotingTaskStatusEventArgs.Issuer.Show;
					e9.OutputAsPercentage = issuer.ProcessingAsPercentage;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e9);
					break;
				case InternalIssuer.Hide:
					var e10 = new RemotingTaskStatusEventArgs();
					e10.Issue = RemotingTaskStatusEventArgs.Issuer.Hide;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e10);
					break;
				case InternalIssuer.SetDownloadTo100Percent:
					var e11 = new RemotingTaskStatusEventArgs();
					e11.Issue = RemotingTaskStatusEventArgs.Issuer.SetDownloadTo100Percent;
					e11.ColorIndicator = indicator;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e11);
					break;
				case InternalIssuer.SetProcessingTo100Percent:
					var e12 = new RemotingTaskStatusEventArgs();
					e12.Issue = RemotingTaskStatusEventArgs.Issuer.SetProcessingTo100Percent;
					e12.ColorIndicator = indicator;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e12);
					break;
				case InternalIssuer.Cancelation:
					var e13 = new RemotingTaskStatusEventArgs();
					e13.Issue = RemotingTaskStatusEventArgs.Issuer.Cancelation;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e13);
					break;
				case InternalIssuer.CancelFinish:
					var e14 = new RemotingTaskStatusEventArgs();
					e14.Issue = RemotingTaskStatusEventArgs.Issuer.CancelFinish;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e14);
					break;
				case InternalIssuer.Progress_OfferCancelationTxt:
					var e15 = new RemotingTaskStatusEventArgs();
					e15.Issue = RemotingTaskStatusEventArgs.Issuer.Progress_OfferCancelationTxt;
					CommunicationController.Instance.FireRemotingTaskStatusEvent(e15);
					break;
				case InternalIssuer.RequestSubType:
					// wait for pull this will handled inside of uidefinitoncontrol of net agains (SynchronisationUIDefinition.GetSynchNameByCurrentRequest)
					break;
				default:
					Debugger.WriteLine("GUITaskStatusProcessor SendUIStatus-> unknwon id:{0}", issue.ToString());
					break;
				}
			}
			catch (Exception e)
			{
				Debugger.WriteLine("SendUIStatus issue:{0}-> Exception:{1} Stack:{2}", issue.ToString(), e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Shared state of the current run, null when no run is tracked. It is volatile because the
		/// timer callback reads it on a thread-pool thread while other threads replace or clear it.
		/// </summary>
		static volatile UIStatusSyncProcessorObject issuer;
		/// <summary>
		/// Polls every 2.5 seconds for download inactivity; null when no run needs it.
		/// </summary>
		private static Timer FallbackTimer;

		/// <summary>
		/// Callers cast these values to int, and PreProcessor converts them back with
		/// Enum.ToObject.
		/// </summary>
		private enum PreProcessIssue
		{
			Sending = 1,
			Downloading = 2,
			Indicator = 10,
			OfferCancelation = 14,
			RequestSubType = 40,
			ResetTxt = 50,
			UpdateSending = 99,
			SendingFinished = 100,
			UpdateDownloading = 101,
			DownloadCompleted = 102,
			UpdateProcessing = 103,
			WaitForData = 200,
			Cancelation = 300,
			CancelFinish = 301,
			Show = 500,
			Hide = 501,
			TcpClosedCancelFinish = 502,
			SetAllTo100Percent = 1000,
		}

		/// <summary>
		/// SendUIStatus turns each member except RequestSubType into the
		/// RemotingTaskStatusEventArgs.Issuer of the same name.
		/// </summary>
		private enum InternalIssuer
		{
			RequestSubType = 0,
			Sending = 1, // %
			Downloading = 2, // %
			Processing = 3, // %
			Reset_Sending = 4, // %
			Reset_Downloading = 5, // %
			Reset_Processing = 6, // %
			Progress_WaitForDataTxt = 7, // show only
			Progress_SendingTxt = 8, // show only
			Progress_DownloadingTxt = 9, // show only
			Progress_ProcessingTxt = 10, // show only
			Progress_OfferCancelationTxt = 11, // show only 
			Reset_Txt = 12, // reset all txt to default
			Cancelation = 13,
			CancelFinish = 14,

			SetDownloadTo100Percent = 15,  // complete 100 %
			SetProcessingTo100Percent = 16,
			Show = 17,
			Hide = 18,
		}

	}
}
