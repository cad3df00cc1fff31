using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using LannoVex.BL;
using LannoVex.BL.LoginProcess;
using LannoVex.RemoteManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCPIPSocketCommunication;

namespace LannoVex
{
    /// <summary>
    /// OAuth values of the account: the refresh token from the OAuth helper service is kept (stored
    /// in SysUserSetup) and exchanged at AccessTokenUri for the access token sent with the login.
    /// Without a refresh token there is no token and nothing is requested.
    /// </summary>
    public class OAuthValues
    {
        private string _accessToken;
        private DateTime _accessTokenValidUntil;

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public Uri AccessTokenUri { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresOn { get; set; }

        [JsonIgnore]
        public bool ReceivedOauthUiInputRequestKeepTcpClientAliveWithHandshakeMessage { get; set; }

        /// <summary>
        /// Takes the result of the OAuth helper service into the session and the user setup.
        /// </summary>
        public OAuthValues ProcessValues(DateTime expiresOn, string refreshToken)
        {
            ExpiresOn = expiresOn;
            RefreshToken = refreshToken;
            _accessToken = null;
            Session.GetInstance().CurrentOAuthValues = this;

            try
            {
                DbMainProcess.UpdateOAuthValues(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this)));
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.OAuth, "OAuthValues->ProcessValues, exception:" + ex.Message);
            }

            return this;
        }

        public void SendLoginContract()
        {
            TcpConnection.SendMessage(TCPMessageManager.DataContract.Login);
        }

        /// <summary>
        /// The access token for the login contract, or null when there is none; never throws.
        /// </summary>
        public string GetToken()
        {
            if (string.IsNullOrEmpty(RefreshToken) || AccessTokenUri == null)
                return null;

            if (!string.IsNullOrEmpty(_accessToken) && DateTime.UtcNow < _accessTokenValidUntil)
                return _accessToken;

            try
            {
                var form = new Dictionary<string, string>
                {
                    { "grant_type", "refresh_token" },
                    { "refresh_token", RefreshToken },
                    { "client_id", ClientId ?? string.Empty }
                };
                if (!string.IsNullOrEmpty(ClientSecret))
                    form.Add("client_secret", ClientSecret);

                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                {
                    var response = JObject.Parse(httpClient.PostAsync(AccessTokenUri, new FormUrlEncodedContent(form)).GetAwaiter().GetResult()
                        .Content.ReadAsStringAsync().GetAwaiter().GetResult());

                    _accessToken = response["access_token"]?.ToString();
                    _accessTokenValidUntil = DateTime.UtcNow.AddSeconds((response["expires_in"]?.ToObject<int>() ?? 0) - 60);

                    var newRefreshToken = response["refresh_token"]?.ToString();
                    if (!string.IsNullOrEmpty(newRefreshToken) && newRefreshToken != RefreshToken)
                    {
                        var accessToken = _accessToken;
                        ProcessValues(ExpiresOn, newRefreshToken);
                        _accessToken = accessToken;
                    }
                }

                return _accessToken;
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.OAuth, "OAuthValues->GetToken, exception:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The user left the OAuth dialog: the running synchronisation or init request is cancelled.
        /// </summary>
        public static void CancelSynchronizationOrInitRequest()
        {
            Session.GetInstance().CoreSynchronisation.CancelSynchronisationRequest();
        }
    }

    /// <summary>
    /// Result of the OAuth helper web service.
    /// </summary>
    public class BrarariaMobileOAuthorization
    {
        public enum ProgressState { InProgress, Canceled, AppCancel, Faulty, Success, AppHttpClientException }

        public ProgressState Status { get; set; }
        public string Error { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresOn { get; set; }
    }
}
