/*
 * Holds one crash report as settable properties for Newtonsoft.Json serialization.
 * ExceptionHandling fills in a header, timestamps, the exception text and the log history, then
 * serializes the whole object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EldeNo
{
    internal class CrashReport
    {
        /// <summary>
        /// Creates empty nested objects so callers can set their fields directly without null
        /// checks.
        /// </summary>
        public CrashReport()
        {
            ContactInfo = new ContactInfoCls();
            Header = new HeaderCls();
            LogHistory  = new List<LogHistoryCls>();
        }
        public CrashReport(ContactInfoCls contactInfo, HeaderCls header)
        {
            ContactInfo = contactInfo;
            Header = header;
            LogHistory = new List<LogHistoryCls>();
        }

        public ContactInfoCls ContactInfo { get; set; }
        public HeaderCls Header { get; set; }
        /// <summary>
        /// This timestamp and the one in LogHistoryCls are strings in "yyyy-MM-dd HH:mm:ss" form,
        /// as ExceptionHandling writes them.
        /// </summary>
        public string CreatedAt { get; set; }
        public string ExceptionMessage { get; set; }
        public string HandledBy { get; set; }
        public string StackTrace { get; set; }
        public List<LogHistoryCls> LogHistory { get; set; }

        /// <summary>
        /// CreateCrashReport keeps the empty instance from the parameterless constructor, so it
        /// serializes as an object with four null fields.
        /// </summary>
        public class ContactInfoCls
        {
            public string Company { get; set; }
            public string Email { get; set; }
            public string Name { get; set; }
            public string Phone { get; set; }
            
        }

        /// <summary>
        /// Left null in the header unless a session exists when the report is built.
        /// </summary>
        public class RemoteAuthCls
        {
            public string Server { get; set; }
            public int Port { get; set; }
            public string UserName { get; set; }
          
        }


        public class HeaderCls
        {
            public string AppVersion { get; set; }
            public int AppBuild { get; set; }
            public string DeviceNotificationToken { get; set; }
            public RemoteAuthCls RemoteAuthData { get; set; }
            public string DeviceType { get; set; }
            public string DeviceModel { get; set; }
            public string DeviceOS { get; set; }
            public string DeviceOSVersion { get; set; }
            public string DeviceScreen { get; set; }
            public string DeviceName { get; set; }
            public string DeviceManufacturer { get; set; }
            /// <summary>
            /// CreateCrashReport leaves this unset, so it serializes as false.
            /// </summary>
            public bool IsDebug { get; set; }

        }

        public class LogHistoryCls
        {
            public string CreatedAt { get; set; }
            public string Message { get; set; }
        }
    }
}
