/*
 * Holds a display-sleep request delegate whose default does nothing.
 */
using System;

namespace EldeNo.CrossPlatformManagers
{
    public class DisplaySleep
    {
        public Action<bool> Request = b => { };
    }
}
