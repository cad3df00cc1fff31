/*
 * Decides how a login is authenticated. CheckUserLogin first looks the user up in the local XML
 * configuration. A known user is checked locally and answered at once. An unknown user, or any
 * reset request, gets a fresh device ID and is sent to RemoteAuthentication. Results travel back
 * on the same LoginParameter through the callback; LocalUserXmlConfig only forwards to
 * UserManager.
 */
using System;
using LannoVex;
using LannoVex.BL;
using LannoVex.RemoteManager;
using LannoVex.RemoteManager.TcpClient;
using LannoVex.SQLite;
using LannoVex.UserManagement;
using LannoVex.BL.LoginProcess;
using LannoVex.BL.LoginProcess.SubProcesses;
using TCPIPSocketCommunication;

namespace LannoVex.BL.LoginProcess.Sub_Processes
{
    internal static class CheckUser
    {
        #region CheckUserLogin

        internal static void CheckUserLogin(LoginParameter loginParameter

            , Action<LoginParameter> callbackAuthenticationResult)
        {
            var userXmlConfigExistsReturnValue = LocalUserXmlConfig.CheckUserInConfigXml(loginParameter);                        

            // Reset requests skip the local answer even for a known user and go remote.
            if (userXmlConfigExistsReturnValue.LocalUserExistsInXml && !loginParameter.IsResetRequestProcess)
            {
                if (userXmlConfigExistsReturnValue.LocalAuthCheckSuccess)
                {
                    loginParameter.UserProperties                   = userXmlConfigExistsReturnValue.UserProperties;
                    loginParameter.AuthenticateMethod               = AuthenticateMethod.Local;
                    callbackAuthenticationResult?.Invoke(loginParameter);

                    return;
                }

                // The local check failed, so the fixed error marker is reported and no remote
                // attempt is made.
                loginParameter.ErrorMessage = "####100003####";
                callbackAuthenticationResult?.Invoke(loginParameter);
                return;
            }

            // If the login data is already in the XML even though the user check above did not
            // find the user, this throws to the caller. The throw lies outside the try below, so
            // it is not turned into a callback result.
            if (!loginParameter.IsResetRequestProcess && LocalUserXmlConfig.CheckUserLoginDataExistsInConfigXml(loginParameter))
                throw new Exception("user already exist");

            Debugger.WriteLine(LoggingType.UserManagement, "CheckUserLogin, set new BrarariaUserDeviceId");
            // A new ID is generated on each remote attempt, as a 32-character hex GUID without
            // hyphens ("N" format).
            Session.GetInstance().BrarariaUserDeviceID = Guid.NewGuid().ToString("N"); //Only for License check, update will be overwrite the BrarariaUserDeviceID

            try
            {
                // Exceptions raised while starting the remote attempt are reported through the
                // callback with RemoteAuthCheckSuccess false. Results that arrive later come
                // through the lambda.
                new LoginProcess.SubProcesses.RemoteAuthentication().GoRemoteAuthenticate((result) =>
                {
                    //Authentication without Error
                    if (result.Success)
                    {
                        loginParameter.AuthenticateMethod = AuthenticateMethod.Remote;
                        loginParameter.RemoteAuthCheckSuccess = true;

                        // On success, the server message is kept as the user properties JSON.
                        loginParameter.JsonUserProperties = result.Message;
                        callbackAuthenticationResult?.Invoke(loginParameter);

                        return;
                    }

                    //Authentication with error
                    loginParameter.AuthenticateMethod = AuthenticateMethod.Remote;
                    loginParameter.ErrorMessage = result.Message;
                    callbackAuthenticationResult?.Invoke(loginParameter);
                }                
                , true);
            }
            catch (Exception ex)
            {
                loginParameter.AuthenticateMethod = AuthenticateMethod.Remote;
                loginParameter.RemoteAuthCheckSuccess = false;
                loginParameter.ErrorMessage = ex.Message;
                callbackAuthenticationResult?.Invoke(loginParameter);
            }
        }
        #endregion CheckUserLogin
    }

    internal static class LocalUserXmlConfig
    {
        internal static LoginParameter CheckUserInConfigXml(LoginParameter loginParameter)
        {
            return UserManager.CheckUserExistsInConfigXml(loginParameter);
        }

        internal static bool CheckUserLoginDataExistsInConfigXml(LoginParameter loginParameter)
        {
            return UserManager.CheckUserLoginDataExistsInConfigXml(loginParameter);
        }
    }
}
