/*
 * Exports system data and holds delegates supplied by the UI. StartExtraction asks
 * SystemAccessHelper for all data for direct import and serializes the result to JSON. It
 * compresses that JSON into a timestamped temp file and hands the single path to success. Errors
 * are logged, and only their message reaches failure. The two static delegate fields are filled by
 * the setter methods below.
 */
using LannoVex.Helper;
using System.IO;
using System;
using LannoVex.Version_Management;
using System.Collections.Generic;
using PeltaFen.Helper;
using Newtonsoft.Json;
using PeltaFen.ClassExtenions;

namespace LannoVex.UI
{
    public class UIAppSupport
    {
        internal static Func<List<byte[]>> DelegateAllUiGetMessages;
        internal static Func<DeviceVersionInformation> DelegateGetPlatformInformation;

        public static void StartExtraction(Action<string[]> success, Action<string> failure)
        {
            ExtractTables(success, failure);
        }

        static void ExtractTables(Action<string[]> success, Action<string> failure)
        {
            SystemAccessHelper.ExtractAllDataForDirectImport((extractions)=>
            {
                // The whole extraction result becomes one JSON string before compression, so the
                // file holds a single compressed JSON document.
                var zipData = ByteArrayHelper.CompressStringToByteArray(JsonConvert.SerializeObject(extractions));
                // The yyyyMMddHHmmss stamp uses local time on a 24-hour clock to the second, so
                // two extractions in the same second get the same name.
                string fil = Path.Combine(Path.GetTempPath(),string.Format("DataFileExtraction{0:yyyyMMddHHmmss}.data", DateTime.Now));

                ByteArrayHelper.WriteByteArrayToFile(ref zipData, fil);

                success?.Invoke(new[] { fil });
            },(exception)=>
            {
                Debugger.WriteLine("UIAppSupport->ExtractTables, exception:{0}, stack:{1}", exception.Message, exception.StackTrace);
                failure?.Invoke(exception.Message);
            });
        }

        public static void RunAppSupportClient()
        {
        }

        public static void SetInternalDelegateForGetCurrentLogMessageQueueEntries(Func<List<byte[]>> delegateGetMessages)
        {
            DelegateAllUiGetMessages = delegateGetMessages;
        }

        internal static void SetInternalDelegateForGetCurrentDeviceVersionInformation(Func<DeviceVersionInformation> delegateGetPlatformInformation)
        {
            DelegateGetPlatformInformation = delegateGetPlatformInformation;
        }


        public static void RegisteredNewLogEntry(string msg)
        {
           
        }
    }
}
