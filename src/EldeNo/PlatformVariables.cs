/*
 * Static slots for platform-supplied values and colors, read by the logging and reporting code.
 */
using System;
using LannoVex.UI;

using LannoVex;
using LannoVex.BL;
using LannoVex.Version_Management;
using Newtonsoft.Json;


namespace EldeNo
{
    public class PlatformVariables
    {

        /// <summary>
        /// Written as the first line of every log report.
        /// </summary>
        public static string CurrentSystemInfo ="";

        public static ComplexDataTypes.BrarariaColor ForegroundColor;
        public static readonly ComplexDataTypes.BrarariaColor BackgroundColor = ComplexDataTypes.BrarariaColor.FromARGB(0, 0, 0, 0);
        public static readonly ComplexDataTypes.BrarariaColor DefaultMainMenuItemBackgroundColor = ComplexDataTypes.BrarariaColor.FromARGB(255,177, 177, 177);
        /// <summary>
        /// Must be set before a crash or log report is built, because both read its fields
        /// directly.
        /// </summary>
        public static DeviceVersionInformation Info;
        public static string DeviceType="";

        public static readonly DateTime EmptyDateTime = new DateTime(1753, 1, 1, 0, 0, 0, DateTimeKind.Local);
        /// <summary>
        /// Must be assigned by the platform before AssertIsBackgroundThread runs, because that
        /// method invokes it directly.
        /// </summary>
        public static Func<bool> IsUiThread = null;

        public static Action LoadCustomIcons = null;
    }
}
