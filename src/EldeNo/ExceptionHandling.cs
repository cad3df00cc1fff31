/*
 * Keeps a bounded in-memory queue of recent log messages and turns it into JSON crash reports or
 * plain-text log reports. Those reports are handed to event subscribers, which decide what to do
 * with the content. Every producer and consumer locks on the same queue, and each report or drain
 * empties it, so an entry appears in only one of them. The static constructor gives the core a
 * delegate that drains this same queue. Tasks passed through HandleTask are watched in the
 * background, so their failures also become crash reports.
 */
using System;
using LannoVex;
using LannoVex.UI;

using System.Collections.Generic;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using LannoVex.BL;
using Newtonsoft.Json;

namespace EldeNo
{
    public class LogMessage
    {
        public DateTime RegisteredAt { get; set; }
        public byte[] Message { get; set; }
    }

    public static class ExceptionHandling
    {
        public class LocalFileLogReportHandlerEventArgs : EventArgs
        {
            public string FilePath;
        }
        public class ExceptionHandlerEventArgs : EventArgs
        {
            public string FileContent;
        }

        public class ExtendedExceptionHandlerEventArgs : ExceptionHandlerEventArgs
        {
            /// <summary>
            /// Copied from the argument of CreateLogReport; what it triggers is up to the
            /// subscribers.
            /// </summary>
            public bool UploadToInternalBrarariaServer;
        }

        public static event EventHandler<ExceptionHandlerEventArgs> NewCrashReport;
        public static event EventHandler<ExtendedExceptionHandlerEventArgs> NewLogReport;
        public static event EventHandler<LocalFileLogReportHandlerEventArgs> NewLocalFileLogReportToOpen;

        /// <summary>
        /// Upper bound on queued messages; the oldest entries are dropped to stay within it.
        /// </summary>
        private static int log_capacity = 500;
        private static readonly Queue<LogMessage> _logMessageQueue = new Queue<LogMessage>(log_capacity);


         /// <summary>
         /// Exceptions already reported. Contains compares with Equals, which for exceptions is
         /// reference identity unless overridden, so the same exception object is reported only
         /// once.
         /// </summary>
         private static List<Exception> exceptions = new List<Exception>();

        static ExceptionHandling()
        {
            // Hands the core a drain delegate in the form "yyyy-MM-dd HH:mm:ss:message"; it drains
            // under the queue lock.
            UIAppSupport.SetInternalDelegateForGetCurrentLogMessageQueueEntries(() =>
            {
                var result = new List<byte[]>();
                lock (_logMessageQueue)
                {
                    // Empties the queue, so entries handed to the core no longer appear in later
                    // crash or log reports.
                    while (_logMessageQueue.Count > 0)
                    {
                        var entry = _logMessageQueue.Dequeue();
                        result.Add(Encoding.UTF8.GetBytes($"{entry.RegisteredAt:yyyy-MM-dd HH:mm:ss}:{Encoding.UTF8.GetString(entry.Message)}"));
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// Same as HandleTask, but typed so callers can keep awaiting the result.
        /// </summary>
        public static Task<TResult> HandleResultTask<TResult>(Task<TResult> task)
        {
            HandleTask(task);
            return task;
        }
        public static Task HandleTask(Task task)
        {
            // The watcher runs on the thread pool and awaits the task, so a fault is reported in
            // the background. The caller gets the original task back unchanged and still sees the
            // exception if it awaits.
            Task.Run(async () =>
            {
                try
                {
                    await task;
                }
                catch (Exception Ex)
                {
                    CreateCrashReport(Ex, "Handle Task");
                    throw;
                }
            });
            return task;
        }

        public static void HandleLogMessage(byte[] message)
        { 
            lock (_logMessageQueue)
            {
                // Drops the oldest entry first. With 500 entries queued, the next call dequeues
                // the oldest and enqueues the new one, leaving the count at 500.
                if (_logMessageQueue.Count >= log_capacity)
                {
                    _logMessageQueue.Dequeue();
                }
                _logMessageQueue.Enqueue(new LogMessage {RegisteredAt = DateTime.Now,Message=message});
            }
        }

        public static void CreateCrashReport(Exception exception, string source)
        {
            // The queue lock also guards the exceptions list, so concurrent calls with the same
            // exception produce one report.
            lock (_logMessageQueue)
            {
                if (exceptions.Contains(exception))
                {
                    return;
                }
                else
                {
                    exceptions.Add(exception);
                }
                var report = new CrashReport
                {
                    Header = new CrashReport.HeaderCls
                    {
                        AppBuild = PlatformVariables.Info.BrarariaBuild,
                        AppVersion = PlatformVariables.Info.BrarariaVersion,
                        DeviceNotificationToken =  PlatformVariables.Info.DeviceNotificationToken,
                        DeviceType = PlatformVariables.DeviceType,
                        DeviceManufacturer = PlatformVariables.Info.DeviceManufacturer,
                        DeviceModel = PlatformVariables.Info.Model,
                        DeviceName = PlatformVariables.Info.DeviceName,
                        DeviceOS = PlatformVariables.Info.OS,
                        DeviceOSVersion = PlatformVariables.Info.OSVersion,
                        DeviceScreen = PlatformVariables.Info.Screen,
                    },
                    CreatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    ExceptionMessage = exception.Message,
                    HandledBy = source,
                    StackTrace = exception.StackTrace ?? ""
                };

                // Without a session, the report carries no server, port or user name.
                var session = Session.GetInstance();
                if (session != null)
                {
                    report.Header.RemoteAuthData = new CrashReport.RemoteAuthCls
                    {
                        Port = session.ServerPort,
                        Server = session.ServerName,
                        UserName = session.UN
                    };
                }

                report.LogHistory = new List<CrashReport.LogHistoryCls>();
                // Drains the whole queue into the report, oldest first.
                while (_logMessageQueue.Count > 0)
                {
                    var entry = _logMessageQueue.Dequeue();

                    report.LogHistory.Add(new CrashReport.LogHistoryCls
                    {
                        CreatedAt = entry.RegisteredAt.ToString("yyyy-MM-dd HH:mm:ss"),
                        Message = Encoding.UTF8.GetString(entry.Message)
                    });
                }


                // Handlers run while the lock is held, so other threads that log wait until the
                // handlers return. Logging from the same thread re-enters the lock without
                // waiting.
                NewCrashReport?.Invoke(null, new ExceptionHandlerEventArgs{FileContent = JsonConvert.SerializeObject(report)});
            }

        }

        /// <summary>
        /// Builds a text report in this order: the system info line, an optional "server port user"
        /// line, labelled device lines, a blank line, the heading, then one "timestamp message"
        /// line per drained entry. It is raised to NewLogReport under the lock, as crash reports
        /// are.
        /// </summary>
        public static void CreateLogReport(bool uploadToInternalBrarariaServer)
        {
            lock (_logMessageQueue)
            {
                var sb= new StringBuilder();
                sb.AppendLine(PlatformVariables.CurrentSystemInfo);

                var session = Session.GetInstance();
                if (session != null)
                {
                    sb.AppendLine(session.ServerName +" "+ session.ServerPort + " " + session.UN);
                }
                
                sb.AppendLine("Model:" + PlatformVariables.Info.Model);
                sb.AppendLine("OS:" + PlatformVariables.Info.OS);
                sb.AppendLine("OSVersion:" + PlatformVariables.Info.OSVersion);
                sb.AppendLine("Screen:" + PlatformVariables.Info.Screen);
                sb.AppendLine("Name:" + PlatformVariables.Info.DeviceName);
                sb.AppendLine("Manufacturer:" + PlatformVariables.Info.DeviceManufacturer);
                sb.AppendLine("AppVersion:" + PlatformVariables.Info.BrarariaVersion);
                sb.AppendLine("AppBuild:" + PlatformVariables.Info.BrarariaBuild);

                sb.AppendLine("");
                sb.AppendLine("### LogHistory ###");

                while (_logMessageQueue.Count > 0)
                {
                    var entry = _logMessageQueue.Dequeue();

                    sb.AppendLine($"{entry.RegisteredAt:yyyy-MM-dd HH:mm:ss} {Encoding.UTF8.GetString(entry.Message)}");
                }


                NewLogReport?.Invoke(null, new ExtendedExceptionHandlerEventArgs { 
                    FileContent = sb.ToString(),
                    UploadToInternalBrarariaServer = uploadToInternalBrarariaServer
                });

            }

        }

     

        /// <summary>
        /// Exceptions thrown by any handler are swallowed, so callers get no sign that opening
        /// failed.
        /// </summary>
        public static void OpenLocalFileLogReport(string filePath)
        {
            try
            {
                NewLocalFileLogReportToOpen?.Invoke(null, new LocalFileLogReportHandlerEventArgs
                {
                    FilePath = filePath
                });
            }
            catch (Exception)
            {
                
            }
          
        }
    }
}
