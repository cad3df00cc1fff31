using System;
using System.Text;

namespace LannoVex
{
    /// <summary>
    /// Core logger: formats a line and hands it with its category to the subscribers of
    /// RegisterNewLoggingEntry while ActivateGlobalLogging is on. Crash reports go to the app's delegate.
    /// </summary>
    public static class Debugger
    {
        public static bool ActivateGlobalLogging { get; set; }

        public static event EventHandler<LoggingEntryEventArgs> RegisterNewLoggingEntry;

        public static Action<Exception, string> DelegateCreateDirectCrashReportForUserManagement { get; set; }

        public static void WriteLine(string fmt, params object[] args)
        {
            WriteLine(LoggingType.General, fmt, args);
        }

        public static void WriteLine(LoggingType loggingType, string fmt, params object[] args)
        {
            if (!ActivateGlobalLogging || RegisterNewLoggingEntry == null)
                return;

            string line;
            try
            {
                // A message without arguments is taken as it is, so braces in it need no escaping.
                line = args == null || args.Length == 0 ? fmt : string.Format(fmt, args);
            }
            catch (FormatException)
            {
                line = fmt + " " + string.Join(", ", args);
            }

            WriteLine(loggingType, Encoding.UTF8.GetBytes(line ?? string.Empty));
        }

        public static void WriteLine(LoggingType loggingType, byte[] msg)
        {
            if (!ActivateGlobalLogging)
                return;

            try
            {
                RegisterNewLoggingEntry?.Invoke(null, new LoggingEntryEventArgs { LogType = loggingType, Msg = msg ?? new byte[0] });
            }
            catch
            {
                // a failing log subscriber must never break the caller
            }
        }

        public static void CreateDirectCrashReportFile(Exception exception, string source)
        {
            WriteLine(LoggingType.UserManagementException, "{0}, exception:{1}", source, exception?.Message);
            DelegateCreateDirectCrashReportForUserManagement?.Invoke(exception, source);
        }
    }

    public class LoggingEntryEventArgs : EventArgs
    {
        public LoggingType LogType { get; set; }
        public byte[] Msg { get; set; }
    }
}
