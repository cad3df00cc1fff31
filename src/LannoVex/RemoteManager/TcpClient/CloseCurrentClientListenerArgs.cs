/*
 * Carries a close request for one TCP client: the call id that must match, and whether the request
 * came from the GUI.
 */
using System;

namespace LannoVex.RemoteManager.TcpClient
{
    internal class CloseCurrentClientListenerArgs : EventArgs
    {
        public CloseCurrentClientListenerArgs(int closeCurrentTcpId, bool wasGiuCall)
        {
            CloseCurrentTcpId = closeCurrentTcpId;
            CloseRequestCameFromGui = wasGiuCall;

        }
        public int CloseCurrentTcpId { get; set; }

        public bool CloseRequestCameFromGui { get; set; }
    }

}
