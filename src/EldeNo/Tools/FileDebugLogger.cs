/*
 * Writes debug text to rotating per-database log files in the system temp folder and offers
 * listing, zipping and deletion of them. Writes are pushed onto a background file-log queue and do
 * nothing unless ActivateFileLogging is set. GetLogFileName picks the current file from the
 * database name and a numeric suffix, starting a new file with a system-info header when none
 * exists or the newest is over the size limit. Listing, zipping and cleanup all find files by the
 * same database-name and extension pattern. Errors in writing, header printing and cleanup are
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LannoVex.BL;
using LannoVex.Extensions;
using LannoVex.SQLite;
using LannoVex.TaskManagement.BackgroundProcessingQueue;

namespace EldeNo.Tools
{
    public class FileDebugLogger
    {
        public static bool ActivateFileLogging = false;
        /// <summary>
        /// Rotation threshold in bytes, 2 MiB.
        /// </summary>
        const int logSize = 2097152;
        const string FileNameExtension = ".debugLog.txt";
        const string ZipFileNameExtension = ".debugLog.zip";
        
        /// <summary>
        /// Decodes the bytes as UTF-8 and appends them plus a newline. The file name is resolved
        /// inside the queued job, so rotation is checked at write time, not at enqueue time.
        /// </summary>
        internal static void WriteLogFile(byte[] message)
        {
            if (!ActivateFileLogging)
                 return;

            TaskBackgroundSwitch.GetInstancePermanentFileLog().SaveProcessInQueue(() =>
            {
                try
                {
                    string fileName = GetLogFileName();
                    // An empty name means no database is open, and the message is dropped.
                    if (!string.IsNullOrEmpty(fileName))
                        File.AppendAllText(Path.Combine(GetTempPath(), fileName), Encoding.UTF8.GetString(message, 0, message.Length) + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }, PqMsgPriority.Medium);
        }

        /// <summary>
        /// Returns dbName_N.debugLog.txt for the highest N found, or N+1 when that file exceeds
        /// logSize, or N 0 when none exist; returns "" without a database name.
        /// </summary>
        static string GetLogFileName()
        {
            string dbName = Session.GetInstance().dbName;
            if (string.IsNullOrEmpty(dbName)) return "";
            
            FileInfo[] logs = new DirectoryInfo(GetTempPath()).GetFiles("*" + dbName + "*" + FileNameExtension);
            if (!logs.Any())
            {
                string logName = dbName + "_0"+ FileNameExtension;
                PrintSystemInfo(logName);
                return logName;
            }

            // Strips the prefix and extension to get the suffix, for example "db_3.debugLog.txt"
            // gives "3" and so 3; names that do not parse count as 0.
            int versionXX = logs.Where(x => x.Name.Contains(dbName)).Max(x => ToIntOrNull(x.Name.Replace(dbName + "_", "").Replace(FileNameExtension, "")));


            // If db_3 holds 2,100,000 bytes, which is over 2,097,152, the next name is db_3 plus
            // one, db_4, and its header is written first.
            if (new FileInfo(Path.Combine(GetTempPath(), dbName + "_" + versionXX + FileNameExtension)).Length > logSize)
            {
                string logName = dbName + "_" + (versionXX + 1) + FileNameExtension;
                PrintSystemInfo(logName);
                return logName;
            }
            else
                return dbName + "_" + versionXX + FileNameExtension;
        }
        /// <summary>
        /// Appends device, app and session details plus a "### LogHistory ###" marker, so every new
        /// log file begins with this header.
        /// </summary>
        static void PrintSystemInfo(string fileName)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(PlatformVariables.CurrentSystemInfo);

                Session curSess = Session.GetInstance();

                if (curSess != null)
                    sb.AppendLine(curSess.ServerName + " " + curSess.ServerPort + " " + curSess.UN);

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
                File.AppendAllText(Path.Combine(GetTempPath(), fileName), sb.ToString());
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public static bool HasLogFiles()
        {
            return new DirectoryInfo(GetTempPath()).GetFiles("*" + Session.GetInstance().dbName + "*" + FileNameExtension).Any();
        }

        /// <summary>
        /// Newest first; FileName holds the local last-write time as text, not the file's name,
        /// while FilePath holds the full path.
        /// </summary>
        public static IEnumerable<LocalLogFiles> GetLogFileNames()
        {
            return new DirectoryInfo(GetTempPath()).GetFiles("*" + Session.GetInstance().dbName + "*" + FileNameExtension)
              .OrderByDescending(x => x.LastWriteTimeUtc).Select(x => new LocalLogFiles() { FileName = x.LastWriteTime.ToString(), FilePath = x.FullName });
        }

        /// <summary>
        /// Runs the deletion on the sync database background queue and reports the number of
        /// deleted files to the callback, which may be null.
        /// </summary>
        public static void CleanUpLogFiles(Action<int> callbackResult)
        {
            TaskBackgroundSwitch.GetInstance(DatabaseType.Sync).SaveProcessInQueue(() =>
            {
                int deletedFilesNo = CleanUpLogFiles();
                callbackResult?.Invoke(deletedFilesNo);
            }, PqMsgPriority.Medium);
        }

        /// <summary>
        /// Returns without invoking the callback when there are no logs; otherwise passes the zip
        /// path, or null and the exception on failure.
        /// </summary>
        public static void ZipAllLogFiles(Action<string, Exception> callbackResult)
        {
            try
            {
                if (!HasLogFiles())
                {
                    return;
                }
                var files = GetLogFileNames();

                string logZip = new SimpleFileZipper().CreateSimpleZipFileFromFiles(files.Select(x => x.FilePath).ToList(), ZipFileNameExtension);
                callbackResult?.Invoke(logZip, null);
            }
            catch (Exception ex)
            {
                callbackResult?.Invoke(null, ex);
            }
        }

        /// <summary>
        /// Deletes this database's log files and every zip with the log zip extension in the temp
        /// folder, whatever database it came from. Nothing is deleted without a database name; a
        /// failure stops the loop and returns the count so far.
        /// </summary>
        static int CleanUpLogFiles()
        {
            int deletedFilesNo = 0;

            try
            {
                string dbName = Session.GetInstance().dbName;

                if (!string.IsNullOrEmpty(dbName))
                {
                    foreach (FileInfo file in new DirectoryInfo(GetTempPath()).GetFiles("*" + dbName + "*" + FileNameExtension))
                    {
                        File.Delete(file.FullName);
                        deletedFilesNo++;
                    }

                    foreach (FileInfo file in new DirectoryInfo(GetTempPath()).GetFiles("*" + ZipFileNameExtension))
                    {
                        File.Delete(file.FullName);
                        deletedFilesNo++;
                    }
                }
            }
            catch (Exception)
            {
            }

            return deletedFilesNo;
        }

        /// <summary>
        /// Returns 0 instead of throwing when the value cannot be converted.
        /// </summary>
        static int ToIntOrNull(object obj)
        {
            try
            {
                return Convert.ToInt32(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static string GetTempPath()
        {
            return Path.GetTempPath();
        }
    }

    public class LocalLogFiles
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
    }
}
