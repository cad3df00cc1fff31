/*
 * Holds replaceable delegates for Bluetooth requests and for disconnecting devices on logout.
 */
using System;

namespace EldeNo.CrossPlatformManagers
{
    public class Bluetooth
    {
        public Func<string, string, object, int, int, object> Request; //parameterType, Code, Parameter, Device, Timeout, 
        public Action DisconnectAllDevicesOnLogout;

        /// <summary>
        /// Until a platform replaces them, both defaults only log an error, and Request returns
        /// false boxed as object.
        /// </summary>
        public Bluetooth()
        {
            Request = (s, s1, s2, s3, arg3) =>
            {
                DebugUtil.LogError("Platform does not support Bluetooth Request, feature!!");
                return false;
            };
            DisconnectAllDevicesOnLogout = () => { DebugUtil.LogError("Platform does not support Bluetooth Request, feature!!"); };
        }
    }
}
