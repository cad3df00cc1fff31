/*
 * Turns UI, core and error log text into UTF-8 byte messages with a fixed prefix. Each message is
 * stored in the bounded queue of ExceptionHandling, and a timestamped copy is broadcast to
 * NewLogEntryQueued subscribers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using LannoVex;
using LannoVex.UI;
using Newtonsoft.Json;

namespace EldeNo
{
    public static class DebugUtil
    {
        public static event EventHandler<byte[]> NewLogEntryQueued;

        /// <summary>
        /// Because of Conditional, calls are dropped entirely from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void ThrowExceptionOnlyInDebug(string message)
        {
            Console.WriteLine("!!!!!!!!!!!!!!!!!!!" + message + "!!!!!!!!!!!!!!!!!!!");
        }

        public static void Log(string text)
        {
            HandleLogEntry(Encoding.UTF8.GetBytes("UiLog: "+ text));
        }

        public static void LogCoreMessages(LoggingType loggingType,IEnumerable<byte> message)
        {
            // Only the prefix is encoded; the core bytes are appended unchanged.
            HandleLogEntry(Encoding.UTF8.GetBytes($"CoreLog: {loggingType}:").Concat(message).ToArray());
        }

        public static void LogError(string text)
        {
            HandleLogEntry(Encoding.UTF8.GetBytes("Error UiLog " + text));
        }

        private static void HandleLogEntry(byte[] message)
        {
            ExceptionHandling.HandleLogMessage(message);
            // The queued copy takes its time from the queue entry. Subscribers instead receive
            // "yyyy-MM-dd HH:mm:ss " followed by the message bytes.
            NewLogEntryQueued?.Invoke(null,Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Concat(Encoding.UTF8.GetBytes(" ")).Concat(message).ToArray());
        }

       
        /// <summary>
        /// Only logs an error and lets the call go on. PlatformVariables.IsUiThread must be
        /// assigned before this runs.
        /// </summary>
        public static void AssertIsBackgroundThread(string methodName)
        {
            if (PlatformVariables.IsUiThread())
            {
                LogError("!!!!!!!!!Warning for Developer: Method "+methodName+" must not be called from the MainThread!!!!!!!!!");
            }
        }

        [Conditional("DEBUG")]
        private static void WriteToConsole(byte[] message)
        {
        }
    }
    
    
}
