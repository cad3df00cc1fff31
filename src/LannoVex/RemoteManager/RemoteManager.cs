/*
 * Secures remote TCP connections by validating server certificates and runs the periodic
 * background jobs that keep the client talking to its server. Certificate issues are shown to the
 * user through CommunicationController events, and the validating thread blocks on a
 * ManualResetEvent until the callback or a close of other clients releases it. An accepted issuer
 * is kept in the session's CertificateSettings and copied into the first SysUserSetup row of the
 * main database, together with six characters sampled from the certificate thumbprint; later
 * connections compare these samples with the new certificate. A self-rearming one-shot timer fires
 * send-only sync requests, online field requests and script timer page requests, each on its own
 * interval, while the main database is open and synchronisation is idle.
 */
using LannoVex;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.Extensions;
using LannoVex.internalTable;
using LannoVex.RemoteManager.TcpClient;
using LannoVex.SQLite;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.TL;
using LannoVex.UI;
using EldeNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using TCPIPSocketCommunication;
using static TCPIPSocketCommunication.TCPMessageManager;

namespace LannoVex.RemoteManager
{
    #region SSL
    /// <summary>
    /// Certificate checks for client connections, sharing one CertificateSettings object through
    /// Session so that answers given once are reused by later checks in the same session.
    /// </summary>
    internal static class RemoteSslAuthentication
    {
        /// <summary>
        /// Written into the issuer and both thumbprint fields by the Windows confirmation path,
        /// where the settings record a blanket acceptance instead of sampled thumbprint characters.
        /// </summary>
        private const string WindowsStreamSocketCertAcceptAll = "Accept all";
        /// <summary>
        /// Count of thumbprint characters that are sampled, stored and compared; GetRandomPart and
        /// CompareStoredParts both depend on it.
        /// </summary>
        private const int MaxParts = 6;//Windows StreamSocket converts to six

        #region Windows

        /// <summary>
        /// Returns true at once when the stored setup shows confirmed issues outside the init
        /// process; otherwise raises a name-mismatch prompt for the server name and blocks until
        /// the callback has recorded the answer, then returns that answer.
        /// </summary>
        internal static bool ConfirmWindowsInvalidCertificate(string serverName)
        {
            //show exception message only if connection is not preselect connection
            ///not registered users / guest / second user will not see the ssl cert issue, further more it is confused and seems like brararia system has a bug because not authentificate device is open as this point of time
            if (LocalDatabaseSwitch.MainDbIsOpen)
            {
                // Only the first SysUserSetup row is consulted, here and in every other lookup in
                // this class.
                var setup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
                if (setup != null && setup.isNotInitProcess && setup.UserConfirmedIssues)
                {
                    return true;
                }
            }


            var session = Session.GetInstance();
            var confirmValue = false;

            // Created on demand so the callback below always has an object to write into.
            if (session.sslCertificateConfirmationSettings == null)
            {
                session.sslCertificateConfirmationSettings = new CertificateSettings();
            }

            var sem = new ManualResetEvent(false);
            // The quoted server name stands in the issuer slot and no thumbprint sample is sent,
            // since this path has no certificate to sample.
            CommunicationController.Instance.FireTcpValidateServerCertificateEvent("RemoteCertificateNameMismatch", "'" + serverName + "'", "", (setConfirmValue) =>
            {
                // 1000 marks an accepted issue and 2000 a declined one; ValidateServerCertificate
                // treats 0 as not yet asked.
                session.sslCertificateConfirmationSettings.AcceptRemoteCertificateNameMismatch = setConfirmValue ? 1000 : 2000;
                session.sslCertificateConfirmationSettings.CertificateIssuer = WindowsStreamSocketCertAcceptAll;
                session.sslCertificateConfirmationSettings.CertificateIntThumbprintParts = WindowsStreamSocketCertAcceptAll;
                session.sslCertificateConfirmationSettings.CertificateStringThumbprintParts = WindowsStreamSocketCertAcceptAll;
                session.sslCertificateConfirmationSettings.HasSslPolicyErrors = true;
                session.sslCertificateConfirmationSettings.UserConfirmedIssues = true;

                // Captured by the lambda and read only after WaitOne, so the return value is the
                // user's answer.
                confirmValue = setConfirmValue;

                if (LocalDatabaseSwitch.MainDbIsOpen)
                {
                    var setup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
                    // The session flag was just set to true, so the row is written only while its
                    // stored hasSslPolicyErrors is still false; once it is true, later answers
                    // stay in the session only.
                    if (setup != null && setup.hasSslPolicyErrors != session.sslCertificateConfirmationSettings.HasSslPolicyErrors)
                    {
                        setup.hasSslPolicyErrors = session.sslCertificateConfirmationSettings.HasSslPolicyErrors;
                        setup.acceptRemoteCertificateNameMismatch = session.sslCertificateConfirmationSettings.AcceptRemoteCertificateNameMismatch;
                        setup.acceptUntrustedRoot = session.sslCertificateConfirmationSettings.AcceptUntrustedRoot;
                        setup.rootName = session.sslCertificateConfirmationSettings.RootName;
                        setup.CertificateIssuer = session.sslCertificateConfirmationSettings.CertificateIssuer;
                        setup.CertificateIntThumbprintParts = session.sslCertificateConfirmationSettings.CertificateIntThumbprintParts;
                        setup.CertificateStringThumbprintParts = session.sslCertificateConfirmationSettings.CertificateStringThumbprintParts;
                        setup.UserConfirmedIssues = session.sslCertificateConfirmationSettings.UserConfirmedIssues;
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem(setup);
                    }
                }

                // Releases the WaitOne below; without it the calling thread would block forever.
                sem.Set();
            });
            sem.WaitOne();
            return confirmValue;
        }


        #endregion Windows

        /// <summary>
        /// Shaped as a RemoteCertificateValidationCallback with a StateObject as sender; returns
        /// true only when there are no policy errors or every reported error has been accepted by
        /// the user, now or earlier.
        /// </summary>
        internal static bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {
            var session = Session.GetInstance();

            try
            {
                // Rejects a handshake from a connection opened under an earlier session process;
                // if the sender is null or not a StateObject the exception is swallowed and the
                // check is skipped.
                var currentClient = (StateObject)sender;
                if (currentClient.ConnectWithSessionProcessId != Session.GetInstance().SessionProcessID) return false;
            }
            catch { }

            try
            {
                var currentClient = (StateObject)sender;
                // Same pattern for the call id, so only the connection attempt the
                // TcpConnectionManager currently tracks can pass.
                if (currentClient.CurrentTcpClientCallId != TcpConnectionManager.GetInstance().CurrentTcpClientCallId) return false;
            }
            catch { }

            if (session.sslCertificateConfirmationSettings == null)
            {
                session.sslCertificateConfirmationSettings = new CertificateSettings();
            }

            var sem = new ManualResetEvent(false);

            // Timers are paused because the user may take a while to answer a prompt; the error
            // branch below starts them again after the prompts, but the early returns leave them
            // stopped.
            var state = sender as StateObject;
            if (state != null)
            {
                try
                {
                    state.ConnectionTimeoutTimer?.Stop();
                }
                catch { }

                try
                {
                    state.SendMessageTimer?.Stop();
                }
                catch { }
            }


            // Do not allow this client to communicate with unauthenticated servers.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                EldeNo.DebugUtil.Log("RemoteSslAuthentication->ValidateServerCertificate, no SslPolicyErrors.");
                return true;
            }

            // Without a certificate there is nothing to show or sample, so the connection is
            // refused.
            if (certificate == null || (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
            {
                EldeNo.DebugUtil.Log("RemoteSslAuthentication->ValidateServerCertificate, RemoteCertificateNotAvailable.");
                return false;
            }

            #region check is new self-signed core certificate and set values that need to be checked
            // Flags are detected by text, e.g. both errors give "RemoteCertificateNameMismatch,
            // RemoteCertificateChainErrors", which contains both names.
            var checkObj = new SslPolicyErrorsObj()
            {
                CheckRemoteCertificateNameMismatch = sslPolicyErrors.ToString().Contains(SslPolicyErrors.RemoteCertificateNameMismatch.ToString()),
                CheckRemoteCertificateChainErrors = sslPolicyErrors.ToString().Contains(SslPolicyErrors.RemoteCertificateChainErrors.ToString()),
            };

            // With both errors only the name mismatch is asked about; if the user accepts it, both
            // checks are clear and the method returns true although chain errors were reported.
            if (checkObj.CheckRemoteCertificateNameMismatch && checkObj.CheckRemoteCertificateChainErrors)
            {
                //first SslPolicyErrors.RemoteCertificateNameMismatch  will be done and if not falled back to RemoteCertificateChainErrors
                checkObj.CheckRemoteCertificateChainErrors = false;
            }


            // Any other combination of flags is refused without a prompt.
            if (!checkObj.CheckRemoteCertificateChainErrors && !checkObj.CheckRemoteCertificateNameMismatch)
            {
                EldeNo.DebugUtil.Log("RemoteSslAuthentication->ValidateServerCertificate, has no CheckRemoteCertificateChainErrors and no CheckRemoteCertificateNameMismatch");
                return false;
            }


            // Always true at this point, because the case with neither check set returned above.
            if (checkObj.CheckRemoteCertificateChainErrors || checkObj.CheckRemoteCertificateNameMismatch)
            {

                EldeNo.DebugUtil.Log($"{nameof(RemoteSslAuthentication)}->{nameof(ValidateServerCertificate)}, CheckRemoteCertificateChainErrors has errors:{checkObj.CheckRemoteCertificateChainErrors} or CheckRemoteCertificateNameMismatch has errors:{checkObj.CheckRemoteCertificateNameMismatch}");

                session.sslCertificateConfirmationSettings.HasSslPolicyErrors = true;

                if (LocalDatabaseSwitch.MainDbIsOpen)
                {
                    var storedSetup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
                    // Once issues were confirmed outside the init process, the certificate must
                    // match the stored thumbprint samples: both samples empty raises step 9000,
                    // while one empty sample or any mismatch raises step 9001, and both cases
                    // refuse the connection.
                    if (storedSetup != null && storedSetup.isNotInitProcess && storedSetup.UserConfirmedIssues)
                    {
                        //get thumbprint
                        //verify with database thumbprint

                        if (string.IsNullOrEmpty(storedSetup.CertificateIntThumbprintParts) && string.IsNullOrEmpty(storedSetup.CertificateStringThumbprintParts))
                        {
                            Debugger.WriteLine($"RemoteSslAuthentication->ValidateServerCertificate, CertificateIntThumbprintParts and CertificateStringThumbprintParts was before empty");
                            CommunicationController.Instance.FireTcpClientServerConnectionEvent(null, new TcpClientServerConnectionEventArgs { Step = 9000 });//9000 = fired from certificate validation
                            return false;
                        }

                        if (!CompareStoredParts(storedSetup.CertificateIntThumbprintParts, storedSetup.CertificateStringThumbprintParts, certificate))
                        {
                            Debugger.WriteLine($"RemoteSslAuthentication->ValidateServerCertificate, CertificateIntThumbprintParts is not the same");
                            CommunicationController.Instance.FireTcpClientServerConnectionEvent(null, new TcpClientServerConnectionEventArgs { Step = 9001 });//9001 = fired from certificate validation
                            return false;
                        }
                    }
                }

                // True first only when the session holds both samples; then it becomes true only
                // if those samples do not match this certificate.
                var isNotSameThumbs = !string.IsNullOrEmpty(session.sslCertificateConfirmationSettings.CertificateIntThumbprintParts) && !string.IsNullOrEmpty(session.sslCertificateConfirmationSettings.CertificateStringThumbprintParts);

                if (isNotSameThumbs)
                {
                    isNotSameThumbs = !CompareStoredParts(
                        session.sslCertificateConfirmationSettings.CertificateIntThumbprintParts,
                        session.sslCertificateConfirmationSettings.CertificateStringThumbprintParts,
                        certificate
                        );
                }

                // A different issuer or a thumbprint mismatch resets both acceptances to 0, so the
                // user is asked again instead of reusing an answer given for another certificate.
                if (session.sslCertificateConfirmationSettings.CertificateIssuer != certificate.Issuer | isNotSameThumbs)
                {
                    session.sslCertificateConfirmationSettings.AcceptRemoteCertificateNameMismatch = 0;
                    session.sslCertificateConfirmationSettings.AcceptUntrustedRoot = 0;
                    session.sslCertificateConfirmationSettings.CertificateIssuer = "";
                }


                // A new random sample is taken on every call; it is shown in the prompt and stored
                // only if the user accepts.
                var thumbprintParts = GetRandomPart(certificate);

                if (checkObj.CheckRemoteCertificateNameMismatch)
                {
                    //resolve SslPolicyErrors.RemoteCertificateNameMismatch might be the firs error
                    if (session.sslCertificateConfirmationSettings.AcceptRemoteCertificateNameMismatch == 0)
                    {
                        //ask for accept the SslPolicyErrors.RemoteCertificateNameMismatch
                        CommunicationController.Instance.FireTcpValidateServerCertificateEvent("RemoteCertificateNameMismatch", certificate.Issuer, GetUserConfirmRandomPart(thumbprintParts), (setConfirmValue) =>
                        {
                            session.sslCertificateConfirmationSettings.AcceptRemoteCertificateNameMismatch = setConfirmValue ? 1000 : 2000;
                            checkObj.CheckRemoteCertificateNameMismatch = session.sslCertificateConfirmationSettings.AcceptRemoteCertificateNameMismatch != 1000;
                            session.sslCertificateConfirmationSettings.CertificateIssuer = setConfirmValue ? certificate.Issuer : "";
                            // Positions and characters are stored as two dot-joined lists in the
                            // same order, e.g. "12.3.3.0.39.7" and "A.F.F.1.0.C";
                            // CompareStoredParts pairs them by index.
                            session.sslCertificateConfirmationSettings.CertificateIntThumbprintParts = setConfirmValue ? string.Join(".", thumbprintParts.Select(x => x.Pos).ToArray()) : "";//intern value for comparing is important to sort by pos
                            session.sslCertificateConfirmationSettings.CertificateStringThumbprintParts = setConfirmValue ? string.Join(".", thumbprintParts.Select(x => x.Part).ToArray()) : "";
                            session.sslCertificateConfirmationSettings.UserConfirmedIssues = true;
                            sem.Set();
                        });

                        // Closing the other clients also ends the wait; the answer then stays 0,
                        // the name-mismatch check stays set and the method returns false.
                        BrarariaTcpClient.CloseCurrentOtherConnectedClientsEvent += (s, e) =>
                        {
                            //user close the connection
                            sem.Set();
                        };

                        sem.WaitOne();
                        // The event is already signalled, so a fresh one is needed in case the
                        // chain prompt below must wait as well.
                        sem = new ManualResetEvent(false);

                        // A declined answer ends validation here, before the timers are restarted
                        // or settings saved.
                        if (session.sslCertificateConfirmationSettings.AcceptRemoteCertificateNameMismatch == 2000)
                        {
                            //abort connection if not confirmed for this SslPolicyErrors.RemoteCertificateNameMismatch
                            return false;
                        }

                    }
                    else
                    {
                        //verify ssl error condition by user settings
                        checkObj.CheckRemoteCertificateNameMismatch = session.sslCertificateConfirmationSettings.AcceptRemoteCertificateNameMismatch != 1000;
                    }

                }


                // Reached with a set check only when the name mismatch was not also reported,
                // since that case cleared this flag earlier.
                if (checkObj.CheckRemoteCertificateChainErrors)
                {
                    // Same prompt flow as the name mismatch, under the "UntrustedRoot" kind and
                    // stored in AcceptUntrustedRoot.
                    if (session.sslCertificateConfirmationSettings.AcceptUntrustedRoot == 0)
                    {
                        //ask for accept the SslPolicyErrors.RemoteCertificateChainErrors
                        CommunicationController.Instance.FireTcpValidateServerCertificateEvent("UntrustedRoot", certificate.Issuer, GetUserConfirmRandomPart(thumbprintParts), (setConfirmValue) =>
                        {
                            session.sslCertificateConfirmationSettings.AcceptUntrustedRoot = setConfirmValue ? 1000 : 2000;
                            checkObj.CheckRemoteCertificateChainErrors = session.sslCertificateConfirmationSettings.AcceptUntrustedRoot != 1000;
                            session.sslCertificateConfirmationSettings.CertificateIssuer = setConfirmValue ? certificate.Issuer : "";
                            session.sslCertificateConfirmationSettings.CertificateIntThumbprintParts = setConfirmValue ? string.Join(".", thumbprintParts.Select(x => x.Pos).ToArray()) : "";//intern value for comparing is important to sort by pos
                            session.sslCertificateConfirmationSettings.CertificateStringThumbprintParts = setConfirmValue ? string.Join(".", thumbprintParts.Select(x => x.Part).ToArray()) : "";
                            session.sslCertificateConfirmationSettings.UserConfirmedIssues = true;
                            sem.Set();
                        });

                        // As above, closing other clients releases the wait with the answer still
                        // 0, which leaves the check set and gives false.
                        BrarariaTcpClient.CloseCurrentOtherConnectedClientsEvent += (s, e) =>
                        {
                            //user close the connection
                            sem.Set();
                        };

                        sem.WaitOne();
                    }
                    else
                    {
                        //verify ssl error condition by user settings
                        checkObj.CheckRemoteCertificateChainErrors = session.sslCertificateConfirmationSettings.AcceptUntrustedRoot != 1000;
                    }

                }

                // Exact type comparison, so a subclass of StateObject would not have its timers
                // restarted here.
                if (sender.GetType() == typeof(StateObject))
                {
                    try
                    {
                        ((StateObject)sender).ConnectionTimeoutTimer?.Start();
                    }
                    catch { }

                    try
                    {
                        ((StateObject)sender).SendMessageTimer?.Start();
                    }
                    catch { }
                }

                // Same persistence rule as the Windows path: the row is written only while its
                // stored hasSslPolicyErrors differs from the session's true value.
                if (LocalDatabaseSwitch.MainDbIsOpen)
                {
                    var setup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
                    if (setup != null && setup.hasSslPolicyErrors != session.sslCertificateConfirmationSettings.HasSslPolicyErrors)
                    {
                        setup.hasSslPolicyErrors = session.sslCertificateConfirmationSettings.HasSslPolicyErrors;
                        setup.acceptRemoteCertificateNameMismatch = session.sslCertificateConfirmationSettings.AcceptRemoteCertificateNameMismatch;
                        setup.acceptUntrustedRoot = session.sslCertificateConfirmationSettings.AcceptUntrustedRoot;
                        setup.rootName = session.sslCertificateConfirmationSettings.RootName;
                        setup.CertificateIssuer = session.sslCertificateConfirmationSettings.CertificateIssuer;
                        setup.CertificateIntThumbprintParts = session.sslCertificateConfirmationSettings.CertificateIntThumbprintParts;
                        setup.CertificateStringThumbprintParts = session.sslCertificateConfirmationSettings.CertificateStringThumbprintParts;
                        setup.UserConfirmedIssues = session.sslCertificateConfirmationSettings.UserConfirmedIssues;
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Main).UpdateItem(setup);
                    }
                }

            }
            #endregion

            // Both flags must have been cleared by an accepted answer; a declined, unanswered or
            // interrupted prompt leaves one set and refuses the connection.
            return !checkObj.CheckRemoteCertificateChainErrors && !checkObj.CheckRemoteCertificateNameMismatch;

        }

        /// <summary>
        /// Picks MaxParts positions at random, with repeats possible, from the certificate's
        /// thumbprint, the hex string of its SHA-1 hash, so positions range from 0 to 39.
        /// </summary>
        private static List<ThumbprintParts> GetRandomPart(X509Certificate certificate)
        {
            var x509Certificate = new X509Certificate2(certificate);

            var thumbprint = x509Certificate.Thumbprint;
            // An empty thumbprint is treated as unreadable and throws instead of returning an
            // empty sample.
            if (string.IsNullOrEmpty(thumbprint)) throw new Exception("Could not read X509Certificate2 Thumbprint");

            var random = new Random();
            var parts = new List<ThumbprintParts>();

            for (var i = 0; i < MaxParts; i++)
            {
                var pos = random.Next(0, thumbprint.Length);
                // Characters are upper-cased so they compare equal to the upper-cased thumbprint
                // characters in CompareStoredParts.
                parts.Add(new ThumbprintParts { Pos = pos, Part = thumbprint[pos].ToString().ToUpper() });
            }

            return parts;
        }

        /// <summary>
        /// Formats the sample for the prompt, e.g. positions 12 and 3 holding A and F become "12=A;
        /// 3=F".
        /// </summary>
        private static string GetUserConfirmRandomPart(IEnumerable<ThumbprintParts> parts)
        {
            return string.Join("; ", parts.Select(p => $"{p.Pos}={p.Part}"));
        }

        /// <summary>
        /// Counts down from MaxParts for each stored character that equals the thumbprint character
        /// at its stored position; e.g. six stored pairs that all match bring the balance to 0 and
        /// give true, one mismatch leaves 1 and gives false. Each list must hold at least MaxParts
        /// tokens and the positions must be numbers.
        /// </summary>
        private static bool CompareStoredParts(string intPart, string strPart, X509Certificate certificate)
        {
            // Missing samples never count as a match, which sends the stored-setup check above to
            // step 9001.
            if (string.IsNullOrEmpty(intPart)) return false;
            if (string.IsNullOrEmpty(strPart)) return false;

            var x509Certificate = new X509Certificate2(certificate);

            var thumbprint = x509Certificate.Thumbprint;
            if (string.IsNullOrEmpty(thumbprint)) throw new Exception("Could not read X509Certificate2 Thumbprint");

            var balance = MaxParts;

            var intTkn = intPart.Split('.');
            var strTkn = strPart.Split('.');
            for (var i = 0; i < MaxParts; i++)
            {
                if (strTkn[i] == thumbprint[int.Parse(intTkn[i])].ToString().ToUpper())
                {
                    balance--;
                }
            }

            return balance == 0;
        }
    }

    /// <summary>
    /// One sampled thumbprint character and the index it was taken from.
    /// </summary>
    internal class ThumbprintParts
    {
        public int Pos { get; set; }
        public string Part { get; set; }
    }

    #endregion SSL

    #region BG helper
    /// <summary>
    /// All state is static; job settings and timestamps are guarded by Locker and the timer
    /// instance by TimerLocker. The timer is one-shot and is re-armed at the end of each callback,
    /// so callbacks never overlap and the next tick comes one full interval after the last one
    /// finished.
    /// </summary>
    public static class RemotingBGHelper
    {
        private static Timer? _timer;


        private static readonly object Locker = new object();
        private static readonly object TimerLocker = new object();

        /// <summary>
        /// Stops both job execution and re-arming; set by DeactivateAllActions and cleared by
        /// InitBackgroundTimer, or briefly by OnAppResume while it swaps timers.
        /// </summary>
        private static bool _deactivateTimer;
        /// <summary>
        /// Stays 0 until InitBackgroundTimer runs, which OnAppResume uses to skip resuming a timer
        /// that was never started.
        /// </summary>
        private static int _executionTimeInMs;

        /// <summary>
        /// MinValue makes a job due on the first tick after it is enabled, unless a setter stamps
        /// the current time first.
        /// </summary>
        private static DateTime _onlineFieldRequestLastSendingDt = DateTime.MinValue;
        private static DateTime _sendOnlyLastSendingDateTime = DateTime.MinValue;
        private static DateTime _scriptTimerLastCallDateTime = DateTime.MinValue;

        #region Properties for Callback execution control

        /// <summary>
        /// Public and read without the lock in EnableOnlineFieldRequestTimer and in the queued
        /// action, while the setters change it under Locker.
        /// </summary>
        public static bool OnlineFieldRequestEnabled = false;
        private static int _onlineFieldRequestDuration = 0;
        /// <summary>
        /// Online requests are skipped once this goes above 10, i.e. from the eleventh error on,
        /// until a setter or ResetOnlineFieldErrorCount sets it back to 0.
        /// </summary>
        private static int _currentProcessingErrorCount = 0;//if OnlineFieldRequestEnabled == true skip 10 loop equals 20 secounds there is a problem with network
        private static bool _sendOnlyProcessingEnabled = false;
        private static string _sendOnlyParameter = "";
        private static int _sendOnlyDuration = 0;
        private static bool _scriptTimerEnabled = false;
        private static int _scriptTimerDuration = 0;
        private static string _scriptTimerActionCode = "";

        #endregion

        /// <summary>
        /// While true, the callback returns before re-arming, so the one-shot timer stays idle
        /// until OnAppResume creates a new one.
        /// </summary>
        public static bool IOSIsInBackground { get; set; }

        /// <summary>
        /// Initializes the background timer for remoting tasks.
        /// </summary>
        /// <param name="executionTimeInMs">Execution time in milliseconds.</param>
        public static void InitBackgroundTimer(int executionTimeInMs)
        {
            // Clearing the flag here is what lets the timer run again after DeactivateAllActions,
            // since OnAppResume refuses to restart a deactivated helper.
            _executionTimeInMs = executionTimeInMs;
            _deactivateTimer = false;
            _sendOnlyLastSendingDateTime = DateTime.MinValue;

            lock (TimerLocker)
            {
                // First tick after executionTimeInMs, with no period; ProcessTimerCallback
                // schedules every later tick.
                _timer = new Timer(ProcessTimerCallback, null, executionTimeInMs, Timeout.Infinite);//stat _timer
            }

            Debugger.WriteLine(LoggingType.BGTimer, "InitBackgroundTimer success, duration:{0}", executionTimeInMs);
        }

        /// <summary>
        /// Handles the event when the application resumes for remoting tasks.
        /// </summary>
        public static void OnAppResume()
        {
            try
            {
                #region check init
                // Skipped when the database is closed, the helper was never initialised or it has
                // been deactivated.
                if (!LocalDatabaseSwitch.MainDbIsOpen) return;
                if (_executionTimeInMs == 0) return;
                if (_deactivateTimer) return;
                #endregion

                // While set, a callback that runs during the swap skips its jobs and does not
                // re-arm the old timer.
                _deactivateTimer = true;

                lock (TimerLocker)
                {
                    //restart the timer from default value
                    _timer?.Dispose();
                    _timer = new Timer(ProcessTimerCallback, null, _executionTimeInMs, Timeout.Infinite); //iOS is disabling timers in background but dictionary is no longer in memory
                }

                _deactivateTimer = false;
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("RemotingBGHelper->OnAppResume, exception:{0}", ex.Message);
                // Rethrown after logging, so the caller sees the failure.
                throw;
            }

        }

        /// <summary>
        /// Deactivates all background tasks and timers.
        /// </summary>
        public static void DeactivateAllActions(string reason = "")
        {
            // Disables all three jobs and resets their timestamps; the next callback then neither
            // runs jobs nor re-arms, so ticks stop without disposing the timer.
            lock (Locker)
            {
                _sendOnlyProcessingEnabled = OnlineFieldRequestEnabled = _scriptTimerEnabled = false;
                _deactivateTimer = true;
                _sendOnlyLastSendingDateTime = _scriptTimerLastCallDateTime = _onlineFieldRequestLastSendingDt = DateTime.MinValue;//init with default

                AsyncDownloadManagement.StopDownloadTasks();
                Debugger.WriteLine(LoggingType.BGTimer, string.IsNullOrEmpty(reason) ? "DeactivateAllActions success" : "DeactivateAllActions:" + reason);
            }
        }

        #region Setters for BG operation timers

        /// <summary>
        /// Sets the send-only processing timer.
        /// </summary>
        /// <param name="enabled">Whether the send-only processing is enabled.</param>
        /// <param name="durationSeconds">Duration in seconds.</param>
        /// <param name="parameter">Additional parameter.</param>
        public static void SetSendOnlyProcessingTimer(bool enabled, int durationSeconds, string parameter = "")
        {
            // Durations below 10 are raised to 10, e.g. 5 becomes 10; stamping the current time
            // means the first send comes only after the full duration.
            lock (Locker)
            {
                _sendOnlyProcessingEnabled = false;
                _sendOnlyDuration = (durationSeconds) < 10 ? 10 : durationSeconds;
                _sendOnlyLastSendingDateTime = DateTime.Now;
                _sendOnlyParameter = parameter;

                _sendOnlyProcessingEnabled = enabled;
            }
        }

        /// <summary>
        /// Reuses the setter with the current interval, which clears the enable flag and the error
        /// count but keeps the interval.
        /// </summary>
        public static void DisableOnlineFieldRequestTimer()
        {
            SetOnlineFieldRequestTimer(_onlineFieldRequestDuration);
        }

        /// <summary>
        /// Does nothing when already enabled; an unset interval of 0 becomes 2 seconds, and calling
        /// without an argument resets the counters but leaves the job disabled.
        /// </summary>
        public static void EnableOnlineFieldRequestTimer(bool enabled = false)
        {
            if (OnlineFieldRequestEnabled) return;
            lock (Locker)
            {
                _currentProcessingErrorCount = 0;
                OnlineFieldRequestEnabled = false;
                _onlineFieldRequestDuration = _onlineFieldRequestDuration == 0 ? 2 : _onlineFieldRequestDuration;
                _onlineFieldRequestLastSendingDt = DateTime.Now;
                OnlineFieldRequestEnabled = enabled;
            }
        }

        /// <summary>
        /// Only sets the interval and disables the job; no minimum is applied, and
        /// EnableOnlineFieldRequestTimer turns it on.
        /// </summary>
        public static void SetOnlineFieldRequestTimer(int durationSeconds = 3)
        {
            lock (Locker)
            {
                _currentProcessingErrorCount = 0;
                OnlineFieldRequestEnabled = false;
                _onlineFieldRequestDuration = durationSeconds;
                _onlineFieldRequestLastSendingDt = DateTime.Now;
            }
        }

        /// <summary>
        /// Sets the script timer.
        /// </summary>
        /// <param name="enabled">Whether the script timer is enabled.</param>
        /// <param name="durationSeconds">Duration in seconds.</param>
        /// <param name="scriptTimerActionCode">Action code for the script timer.</param>
        public static void SetScriptTimer(bool enabled, int durationSeconds, string scriptTimerActionCode)
        {
            // Disabling stamps the current time; enabling keeps an existing last-call time, so
            // re-enabling continues the old schedule and only a first enable starts a new one.
            // Durations below 10 become 10.
            lock (Locker)
            {
                _scriptTimerEnabled = false;

                if (!enabled)
                {
                    _scriptTimerLastCallDateTime = DateTime.Now;
                }
                else if (_scriptTimerLastCallDateTime == DateTime.MinValue)
                {
                    _scriptTimerLastCallDateTime = DateTime.Now;
                }

                _scriptTimerDuration = (durationSeconds) < 10 ? 10 : durationSeconds;
                _scriptTimerActionCode = scriptTimerActionCode;
                _scriptTimerEnabled = enabled;
            }
        }

        #endregion

        /// <summary>
        /// The callback method for processing timer events.
        /// </summary>
        /// <param name="data">The data passed to the callback.</param>
        private static void ProcessTimerCallback(object? data)
        {
            // Returns before taking the lock or re-arming, so a background tick ends the timer
            // chain.
            if (IOSIsInBackground)
            {
                Debugger.WriteLine("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!iOS ProcessTimerCallback is disabled, App is in Background!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                return;
            }

            lock (Locker)
            {
                // Jobs run only when active, with the main database open and synchronisation idle;
                // otherwise they are skipped but the timer is still re-armed below.
                if (!_deactivateTimer && LocalDatabaseSwitch.MainDbIsOpen && Session.GetInstance().Status.Synchronisation.IsIdle)
                {

                    #region SendOnly processing
                    // Due when the last run plus the duration is earlier than now, e.g. last run
                    // at t with 10 seconds runs on the first tick after t+10.
                    if (_sendOnlyProcessingEnabled && _sendOnlyLastSendingDateTime.AddSeconds(_sendOnlyDuration) < DateTime.Now)
                    {
                        // page edits wait in the main database until a request moves them into the sync database
                        if (LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysSendingTaskTasksCountFor_Type_lessStatus(1, 5) > 0
                            || LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetSysSendingTaskTasksCountFor_Type_lessStatus(1, 5) > 0)
                        {
                            if (_sendOnlyProcessingEnabled)
                                RemotingTasks.CreateSyncRequestMessage("", new TempSyncBehaviorParameter { IsSendOnly = true, SyncBehaviorParameter = "SENDONLY", Parameter = _sendOnlyParameter, GoDirectOnline = true });
                        }
                        // Stamped even when no tasks were pending, so the check repeats once per
                        // duration instead of on every tick.
                        _sendOnlyLastSendingDateTime = DateTime.Now;
                    }
                    #endregion

                    #region OnlineFieldRequest processing
                    // Also needs active online field instances and at most 10 recorded errors.
                    if (OnlineFieldRequestEnabled && _currentProcessingErrorCount <= 10 && _onlineFieldRequestLastSendingDt.AddSeconds(_onlineFieldRequestDuration) < DateTime.Now && TableDataManager.OnlineFieldRequestHasActiveInstances)
                    {
                        // Queued so the request is built on the background queue and not on the
                        // timer thread while Locker is held; the flag is checked again because the
                        // job may be disabled before the action runs.
                        SaveInBgQueue(() =>
                        {
                            if (OnlineFieldRequestEnabled) LocalOnlineFields.CreateOnlineRequestXml(TableDataManager.OnlineFieldRequestActiveInstances);
                        });

                        _onlineFieldRequestLastSendingDt = DateTime.Now;
                    }
                    #endregion

                    #region ScriptTimer processing
                    // An empty action code keeps the script job idle even when enabled.
                    if (_scriptTimerEnabled && !string.IsNullOrEmpty(_scriptTimerActionCode) && _scriptTimerLastCallDateTime.AddSeconds(_scriptTimerDuration) < DateTime.Now)
                    {
                        // The flag is checked again in the queued action and in the task, so
                        // disabling between stages stops the page request.
                        SaveInBgQueue(() =>
                        {
                            if (_scriptTimerEnabled)//open lock in else have to be like in TableDataManager.CallSynchronisation
                                Task.Run(() =>
                                {
                                    if (_scriptTimerEnabled)
                                        LSGUIControllerBridge.Instance.SendCoreDirectPageRequest(null, "CORE_RUNTIMERSCRIPT", _scriptTimerActionCode);
                                });
                        });

                        _scriptTimerLastCallDateTime = DateTime.Now;
                    }
                    #endregion

                }

                // The callback schedules its own next run; without this call the one-shot timer
                // would fire only once.
                if (!_deactivateTimer)
                {
                    lock (TimerLocker)
                    {
                        try
                        {
                            _timer?.Change(_executionTimeInMs, Timeout.Infinite);
                        }
                        catch (Exception ex)
                        {
                            // Failures to re-arm are only logged, which leaves the timer stopped
                            // until it is initialised or resumed again.
                            Debugger.WriteLine("RemotingBGHelper->ProcessTimerCallback->change, exception:{0}", ex.Message);
                        }
                    }

                }
            }//lock
        }

        /// <summary>
        /// Saves the process in the background queue.
        /// </summary>
        /// <param name="exec">The action to execute.</param>
        private static void SaveInBgQueue(Action exec)
        {
            // All queued jobs go to the main database's background queue at medium priority.
            TaskBackgroundSwitch.GetInstance(DatabaseType.Main).SaveProcessInQueue(exec, PqMsgPriority.Medium);
        }

        /// <summary>
        /// Increases the online field error count.
        /// </summary>
        internal static void IncreaseOnlineFieldErrorCount()
        {
            // Raises the count checked against the limit of 10 in ProcessTimerCallback.
            _currentProcessingErrorCount++;
        }

        /// <summary>
        /// Resets the online field error count.
        /// </summary>
        internal static void ResetOnlineFieldErrorCount()
        {
            // Allows online requests again if the limit had been passed.
            _currentProcessingErrorCount = 0;
        }
    }
    #endregion

    #region Remote message queue

    /// <summary>
    /// One entry of a remote message queue: its id, the data contract and transfer parameters to
    /// send, a priority, and a resend time that defaults to MinValue, earlier than any real time.
    /// </summary>
    internal class MessageQueue
    {
        public int MessageId { get; set; }
        public TCPIPSocketCommunication.TCPMessageManager.DataContract? Dc { get; set; }
        public LannoVex.TcpTransferParameter? Parms { get; set; }
        public int Priority { get; set; }
        public DateTime ResendAfter { get; set; } = DateTime.MinValue;
    }

    #endregion
}
