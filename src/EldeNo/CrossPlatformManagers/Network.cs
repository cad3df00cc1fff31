/*
 * Holds network-query delegates for the platform to assign; only GetIMEIFromId has a default,
 * which returns an empty string for any id.
 */
using System;
using EldeNo.ImportedCode;

namespace EldeNo.CrossPlatformManagers
{
    public class Network
    {
        /// <summary>
        /// Return cellular or empty
        /// </summary>
       public Func<string> GetNetwork;
        public Func<string, bool> IsMinimumNetwork;
        public Func<int> GetCurrentNetworkForAsyncDownload;
        public Func<int, string> GetIMEIFromId;

        public Network()
        {
            GetIMEIFromId = id => "";
        }
    }
}
