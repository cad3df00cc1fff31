/*
 * Tracks whether the session is idle, in a remote process, or on a deleted device, and ties that
 * state to the display sleep manager. Sync holds CurrentGeneralType and changes it only through
 * SetNewCurrentGeneralType. That method deactivates all remoting actions when the device is
 * deleted, and passes true to the display manager only while a remote process runs.
 * SessionLanguages is a plain holder for a list of language entries.
 */
using System;
using LannoVex.RemoteManager;
using EldeNo.Model;
using System.Net.NetworkInformation;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace LannoVex.BL
{
    public class SessionStatus
    {        
        /// <summary>
        /// Static, so all Sync instances share one lock. The nested lock in
        /// TcpClientIsOfflineWithoutReconnect works because C# locks are re-entrant on the same
        /// thread.
        /// </summary>
        private static readonly object Locker = new object();

        public enum RemoteProgressGeneralTyp : int { Undefined = 0, IsInRemoteProcess, DeviceDeleted }

        public SessionStatus()
        {
            this.Synchronisation = new Sync();
        }

        /// <summary>
        /// Exceptions from the display sleep manager are logged and swallowed; a null manager skips
        /// the call.
        /// </summary>
        public static void SetDisplayIdleTime(bool value)
        {
            try
            { 
                AppModel.Singleton.DisplaySleepManager?.Request(value);
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("SessionStatus->SetDisplayIdleTime, exception:" + ex.Message);
            }
        }

        public Sync Synchronisation { get; }
                
        public class Sync
        {            
            internal void TcpClientIsOfflineWithoutReconnect()
            {
                lock (Locker)
                {
                    this.SetNewCurrentGeneralType(RemoteProgressGeneralTyp.Undefined);
                }                
            }

            /// <summary>
            /// For example, IsInRemoteProcess sends true to the display manager, while Undefined
            /// and DeviceDeleted send false.
            /// </summary>
            internal void SetNewCurrentGeneralType(RemoteProgressGeneralTyp newGeneralTyp)
            {
                lock (Locker)
                {
                    this.CurrentGeneralType = newGeneralTyp;

                    if (newGeneralTyp == RemoteProgressGeneralTyp.DeviceDeleted)
                        RemotingBGHelper.DeactivateAllActions("Device deleted!!!");

                    Debugger.WriteLine("current SessionStatus->{0}", this.CurrentGeneralType);

                    try
                    {
                        SessionStatus.SetDisplayIdleTime(newGeneralTyp == RemoteProgressGeneralTyp.IsInRemoteProcess);
                    }
                    catch (Exception ex)
                    {
                        Debugger.WriteLine("SetNewCurrentGeneralType->DisplaySleepManager, exception:" + ex.Message);
                    }
                }
            }

            internal RemoteProgressGeneralTyp CurrentGeneralType { get; private set; }

            /// <summary>
            /// IsActive and IsIdle are always opposite. Any state other than Undefined, including
            /// DeviceDeleted, counts as active.
            /// </summary>
            public bool IsActive
            {
                get
                {
                    return this.CurrentGeneralType != RemoteProgressGeneralTyp.Undefined;
                }
            }

            public bool IsIdle
            {
                get
                {
                    return this.CurrentGeneralType == RemoteProgressGeneralTyp.Undefined;
                }
            }

            /// <summary>
            /// Only Online mode moves the state to IsInRemoteProcess; in any other mode the current
            /// state is left unchanged.
            /// </summary>
            internal void CheckOnlineModeAndSetNewCurrentGeneralType()
            {
                Debugger.WriteLine(String.Format(@"Session->CheckOnlineModeAndSetNewCurrentGeneralType, current GeneralConnectionMode:{0} for SetNewCurrentGeneralType IsInRemoteProcess", Session.GetInstance().GeneralConnectionMode));
                if (Session.GetInstance().GeneralConnectionMode == TcpGeneralConnectionMode.Online)
                    this.SetNewCurrentGeneralType(RemoteProgressGeneralTyp.IsInRemoteProcess);
            }

        }
    }
    public class SessionLanguages
    {
        public List<Language> obj { get; set; }

        public class Language
        {
            public int LangId { get; set; }
            public string LangCode { get; set; }
            public string LangName { get; set; }
            public bool IsDefault { get; set; }

        }
    }
}
