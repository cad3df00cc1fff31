/*
 * Raises a static event that gives the UI two counts: open sending messages and received messages
 * ready for processing. When CheckReceivedTaskReadyForProcess returns true, the sending count is
 * reported as 0 and the received count is calculated; otherwise it is the other way round.
 * Subscribers receive a null sender. Package creation queues this method to run in the background.
 */
using System;
using System.Collections.Generic;

using LannoVex.BL;
using LannoVex.TaskManagement;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.UI;

using Newtonsoft.Json;

namespace LannoVex.Package_Management
{
    public static class UiPackageManagerAccess
    {
        public static event EventHandler<List<TaskEventArgs>> OpenSendingReceivingTask;

        public static void FireSendingUpdateTaskCreatedEvent()
        {
            var blnTasksDisabled = UISystemTableAccess.CheckReceivedTaskReadyForProcess();

            // Both counts are computed only if the event has at least one subscriber.
            OpenSendingReceivingTask?.Invoke(null, new List<TaskEventArgs>
            {
                new TaskEventArgs {TaskCount = (blnTasksDisabled ? 0 : UISystemTableAccess.CalcOpenSendingTasksCount(false)), Target = TaskEventArgs.Issue.OpenSendingMessages },
                new TaskEventArgs {TaskCount = (blnTasksDisabled ? UISystemTableAccess.CalcSysReceivingTaskReadyForProcessingCount() : 0), Target = TaskEventArgs.Issue.OpenReceivedUnprocessedMessages }
            });
        }

        public class TaskEventArgs
        {
            public int TaskCount { get; set; }
            public Issue Target { get; set; }

            public enum Issue
            {
                OpenSendingMessages = 0,
                OpenReceivedUnprocessedMessages = 1 // num must not be changed
            }
        }
    }
}
