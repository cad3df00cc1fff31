/*
 * Generates a random database password, encrypts it under a user password into Base64 text,
 * decrypts it again, and re-encrypts it under a new password. It also provides salted SHA-1 hex
 * hashing and the settings and polling client for an OAuth sign-in. Both the create and re-key
 * paths wrap the key in XML, pad the password to 20 characters with '$', and run AES-CBC with a
 * key and IV that PBKDF2 derives from that password and a fixed salt. GetDbPassword reverses this
 * and reads the DbKeyPlain element. The OAuth poller keeps its state in static flags shared by
 * every call.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Linq;

namespace LannoVex
{
    internal class Cryptor
    {
        // salt for creating pw string to sha1
        private const string GetSHA1HashValueSalt = @"<SHA1_HASH_SALT_PLACEHOLDER>";

        // Salt for database
        private const string Salt = @"<DATABASE_SALT_PLACEHOLDER>";
        /// <summary>
        /// One shared generator feeds NextRandomIndex for every character of every generated key.
        /// </summary>
        private static readonly RandomNumberGenerator NumberRandom = RandomNumberGenerator.Create();

        // creates a new db key data
        internal static DbCryptResult CreateNewDbKey(string currentPassword)
        {
            // A 20-character key from allowedChars is returned twice: in plain form as DbPassword
            // and, wrapped in XML, encrypted with currentPassword.
            var strRes = BuildRandomString();
            return new DbCryptResult()
            {
                DbPassword = strRes,
                EncryptDbPasswordData = EncryptData(new XDocument(new XElement("r", new XElement("DbKeyPlain", strRes))), currentPassword)
            };
        }

        // decrypts the encrypted db key
        internal static string GetDbPassword(string encryptDbKeyData, string currentPassword)
        {
            // The decrypted text is the XML written by the private EncryptData(XDocument, string),
            // with root "r" and children "t" and "DbKeyPlain". With a wrong password, DecryptData
            // usually throws its generic "####10004####" exception; otherwise XML parsing or the
            // element lookup fails.
            return XDocument.Parse(DecryptData(encryptDbKeyData, currentPassword)).Root.Element("DbKeyPlain").Value;
        }

        // sets the new encrypted db key data to the given password
        internal static DbCryptResult SetNewEncryptDbKeyDataPassword(string encryptDbKeyData, string oldPassword, string newPassword)
        {
            // The plain key is recovered with oldPassword and re-encrypted unchanged with
            // newPassword, so DbPassword is the same value as before and only the encrypted
            // wrapper changes.
            var dbPassword = XDocument.Parse(DecryptData(encryptDbKeyData, oldPassword)).Root.Element("DbKeyPlain").Value;
            return new DbCryptResult()
            {
                DbPassword = dbPassword,
                EncryptDbPasswordData = EncryptData(new XDocument(new XElement("r", new XElement("DbKeyPlain", dbPassword))), newPassword)
            };
        }

        // decrypts the encrypted db key data with the current user password
        private static string DecryptData(string encryptDbKeyData, string currentPassword)
        {
            // The padding must match the encrypt side exactly. For example, "abc" becomes "abc"
            // followed by 17 '$' characters, and a password of 20 or more characters is used as
            // is.
            var data = DecryptData(Salt, currentPassword.PadRight(20, '$'), encryptDbKeyData);
            return Encoding.UTF8.GetString(data);
        }

        // encrypts the encrypted db key data with the current user password
        private static string EncryptData(XDocument tXml, string pw)
        {
            // Only the DbKeyPlain value of tXml is kept. The "t" element adds the current tick
            // count, so encrypting the same key twice with the same password gives different
            // output even though key and IV are derived deterministically.
            var data = EncryptData(Salt, pw.PadRight(20, '$'), new XDocument(
                    new XElement("r",
                        new XElement("t", new XCData(DateTime.Now.Ticks.ToString())),
                        new XElement("DbKeyPlain", Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(tXml.Root.Element("DbKeyPlain").Value)))
                    )
                ).ToString()
            );
            return Convert.ToBase64String(data);
        }

        // simple encrypt to string
        internal static string EncryptData(string data, string pw)
        {
            // Uses the same padding and salt as the key wrapper. The Base64 result can be reversed
            // by the private DecryptData(string, string), which returns the bytes as UTF-8 text.
            var encryptData = EncryptData(Salt, pw.PadRight(20, '$'), data);
            return Convert.ToBase64String(encryptData);
        }

        // encrypt data to byte array
        private static byte[] EncryptData(string salt, string pw, string data)
        {
            byte[] encryptedBytes = null;

            var bytesToBeEncrypted = Encoding.UTF8.GetBytes(data);
            var passwordBytes = Encoding.UTF8.GetBytes(pw);
            
            var saltBytes = Encoding.UTF8.GetBytes(salt);

            using (var ms = new MemoryStream())
            {
                using (var rm = new RijndaelManaged())
                {
                    rm.KeySize = 256;
                    rm.BlockSize = 128;
                    
                    // PBKDF2 (HMAC-SHA1 by default) runs 1000 iterations. Successive GetBytes
                    // calls continue one output stream, so the first 32 bytes become the key and
                    // the next 16 the IV. The same password and salt always give the same pair,
                    // which is why DecryptData repeats these steps exactly.
                    var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                    rm.Key = key.GetBytes(rm.KeySize / 8);
                    rm.IV = key.GetBytes(rm.BlockSize / 8);
                    
                    // CBC uses the default PKCS7 padding, so the output is the input length
                    // rounded up to the next multiple of 16. For example, 20 bytes of input give
                    // 32 bytes.
                    rm.Mode = CipherMode.CBC;

                    using (var cs = new CryptoStream(ms, rm.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        // Closing the stream writes the final padded block before ms.ToArray reads
                        // it; ToArray still works on the closed MemoryStream.
                        cs.Close();
                    }
                    encryptedBytes = ms.ToArray();
                }
            }

            return encryptedBytes;
        }

        // decrypt data to byte array
        private static byte[] DecryptData(string salt, string pw, string data)
        {
            // Any failure, such as invalid Base64 or a padding error from a wrong key, is replaced
            // by one generic exception carrying a fixed code, and the original exception is
            // dropped.
            try
            {
                byte[] decryptedBytes = null;

                // Unlike the encrypt side, the input here is Base64 text, not plain text.
                var bytesToBeDecrypted = Convert.FromBase64String(data);
                var passwordBytes = Encoding.UTF8.GetBytes(pw);
                
                var saltBytes = Encoding.UTF8.GetBytes(salt);

                using (var ms = new MemoryStream())
                {
                    using (var rm = new RijndaelManaged())
                    {
                        rm.KeySize = 256;
                        rm.BlockSize = 128;
                        
                        var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                        rm.Key = key.GetBytes(rm.KeySize / 8);
                        rm.IV = key.GetBytes(rm.BlockSize / 8);
                        
                        rm.Mode = CipherMode.CBC;

                        using (var cs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                            cs.Close();
                        }
                        decryptedBytes = ms.ToArray();
                    }
                }

                return decryptedBytes;
            }
            catch
            {
                throw new Exception("####10004####");
            }
        }

        private const string allowedChars = "ABCDEFGHJKLMNOPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz0123456789";

        private static string BuildRandomString(int maxLength = 20, bool toUpper = false)
        {
            // Builds maxLength characters, each from an unbiased index into allowedChars. The
            // toUpper option would fold lowercase letters into uppercase, shrinking the set of
            // distinct characters.
            var random = new string(Enumerable.Repeat(allowedChars, maxLength).Select(s => s[NextRandomIndex(s.Length)]).ToArray());
            return toUpper ? random.ToUpper() : random;
        }

        private static int NextRandomIndex(int maxValue)
        {
            var buffer = new byte[4];
            // Rejection sampling: limit is the largest multiple of maxValue not above
            // uint.MaxValue. For maxValue 60 that is 4294967280, so the 15 values from there up to
            // 4294967295 are redrawn and value % 60 stays uniform.
            var limit = uint.MaxValue - uint.MaxValue % (uint)maxValue;
            uint value;
            do
            {
                NumberRandom.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);
            return (int)(value % (uint)maxValue);
        }

        //  Creates a unique hashcode for a password and returns result  
        internal static string GetSHA1HashValue(string input, string extra = "")
        {
            using (var sha = new SHA1CryptoServiceProvider())
            {
                string retVal = null;
                string v_tmp;
                // Hashes salt + input + extra as UTF-8. A null or empty extra adds nothing.
                var u = sha.ComputeHash(Encoding.UTF8.GetBytes($"{GetSHA1HashValueSalt}{input}{(string.IsNullOrEmpty(extra) ? "" : extra)}"));
                foreach (var t in u)
                {
                    // Each byte becomes two lowercase hex digits, with 0x0a giving "0a", so the
                    // 20-byte SHA-1 digest yields 40 characters.
                    v_tmp = Convert.ToString(t, 16);
                    if (v_tmp.Length == 1)
                        v_tmp = "0" + v_tmp;
                    retVal += v_tmp;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Returned by the create and re-key methods: the plain database password and its Base64
        /// encrypted form.
        /// </summary>
        internal class DbCryptResult
        {
            public string DbPassword { get; set; }
            public string EncryptDbPasswordData { get; set; }
        }
    }

    public class RemoteOAuthProperties
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Scope { get; set; }
        public Uri AuthorizeUrl { get; set; }
        public bool IsCustomerSetting { get; set; }
        public Uri RedirectUrl { get; set; }
        public Uri AccessTokenUrl { get; set; }
        public bool IsInApp { get; set; } = true;


        /// <summary>
        /// Checks only ClientId, Scope, AuthorizeUrl and AccessTokenUrl; ClientSecret and
        /// RedirectUrl may be empty. It returns this so calls can be chained.
        /// </summary>
        public RemoteOAuthProperties CheckAllParameter()
        {
            if (string.IsNullOrEmpty(ClientId))
                throw new Exception("ClientId cannot be null or empty");

            if (string.IsNullOrEmpty(Scope))
                throw new Exception("Scope cannot be null or empty");

            if (AuthorizeUrl == null)
                throw new Exception("AuthorizeUrl cannot be null or empty");

            if (AccessTokenUrl == null)
                throw new Exception("AccessTokenUrl cannot be null or empty");

            return this;
        }

        /// <summary>
        /// Base address to which the "Authenticate" and "getvalues" endpoints are appended.
        /// </summary>
        public static string GetBrarariaOAuthenticationUrl()
        {
            return "https://oauth.service.example/OAuth/";
        }

        public Uri BuildUrlWithParameter(int langId, string requestId)
        {
            // The JSON round trip makes a copy, so setting LangId leaves this instance unchanged.
            // The copy's JSON, with every public property, is compressed, Base64-encoded and
            // URL-encoded into the settings parameter.
            var newOAuthProperties = Newtonsoft.Json.JsonConvert.DeserializeObject<RemoteOAuthProperties>(Newtonsoft.Json.JsonConvert.SerializeObject(this));
            newOAuthProperties.LangId = langId;
            return new Uri(GetBrarariaOAuthenticationUrl() + "Authenticate?requestId=" + requestId + "&settings=" + System.Net.WebUtility.UrlEncode(Convert.ToBase64String(Helper.ByteArrayHelper.CompressByteArrayToByteArray(Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(newOAuthProperties))))));
        }

        /// <summary>
        /// Set only on the copy made in BuildUrlWithParameter.
        /// </summary>
        public int LangId { get; set; }
    }
}

namespace LannoVex.Shared.RemoteManager.BrarariaOAuthentication
{
    public class BrarariaOAuthWebClient
    {
        /// <summary>
        /// Other code sets this to stop polling; the loop reads it only after a non-null response
        /// and then reports AppCancel.
        /// </summary>
        public static bool ForceWebClientIsDone = false;
        /// <summary>
        /// Set through SetForceWebClientIsDoneFromTcpClient; like the flag above, it ends polling,
        /// but with AppHttpClientException.
        /// </summary>
        static bool _forceWebClientIsDoneFromTcpClient = false;

        /// <summary>
        /// Makes a second StartWebClient call return at once while a poll loop is active.
        /// </summary>
        public static bool IsCurrentlyRunning = false;

        public static void SetForceWebClientIsDoneFromTcpClient()
        {
            _forceWebClientIsDoneFromTcpClient = true;
        }

        /// <summary>
        /// Being async void, it cannot be awaited; outcomes reach the caller only through hide,
        /// handleError and OAuthValues.
        /// </summary>
        public static async void StartWebClient(RemoteOAuthProperties remoteOAuthProperties, string requestId, Action hide, Action<string, string> handleError)
        {
            if (IsCurrentlyRunning)
                return;

            var isDone = false;
            var result = new BrarariaMobileOAuthorization();

            Debugger.WriteLine("BrarariaOAuthWebClient, started StartWebClient");

            // Both cancel flags are reset so a request left from an earlier run cannot end this
            // one.
            _forceWebClientIsDoneFromTcpClient = ForceWebClientIsDone = false;
            BL.Session.GetInstance().SessionExtension.HoldTcpConnection = true;
            BL.Session.GetInstance().SessionExtension.MaxErrorCount = 5;

            while (!isDone)
            {
                IsCurrentlyRunning = true;

                try
                {
                    // The 350 ms wait comes before every request, including the first.
                    await System.Threading.Tasks.Task.Delay(350);

                    using (var httpClient = new System.Net.Http.HttpClient())
                    {
                        Debugger.WriteLine("BrarariaOAuthWebClient, wait OAuth for result");
                        // Asks the service for the state of requestId, using a new HttpClient for
                        // each poll.
                        var r = Newtonsoft.Json.JsonConvert.DeserializeObject<BrarariaMobileOAuthorization> (await (await httpClient.GetAsync(RemoteOAuthProperties.GetBrarariaOAuthenticationUrl() + "getvalues?requestId=" + requestId)).Content.ReadAsStringAsync());

                        // A null result, for example from a "null" body, just leads to the next
                        // poll.
                        if (r != null)
                        {
                            // Any status other than InProgress ends the loop and becomes the
                            // result.
                            isDone = r.Status != BrarariaMobileOAuthorization.ProgressState.InProgress;
                            if (isDone)
                                result = r;

                            // If the request is still in progress, result is the empty initial
                            // object, and only its Status is set here.
                            if (ForceWebClientIsDone)
                            {
                                result.Status = BrarariaMobileOAuthorization.ProgressState.AppCancel;
                                break;
                            }

                            if (_forceWebClientIsDoneFromTcpClient)
                            {
                                result.Status = BrarariaMobileOAuthorization.ProgressState.AppHttpClientException;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the request or deserialization ends polling with
                    // AppHttpClientException and the exception message.
                    Debugger.WriteLine("BrarariaOAuthenticationWebView, WebClient exception:" + ex.Message + ", stack:" + ex.StackTrace);
                    isDone = true;
                    result = new BrarariaMobileOAuthorization()
                    {
                        Error = ex.Message,
                        Status = BrarariaMobileOAuthorization.ProgressState.AppHttpClientException
                    };
                }
            }

            IsCurrentlyRunning = false;

            try
            {
                // A JSON copy is logged so RefreshToken can be masked without changing the result
                // used by the switch below.
                var newResult = Newtonsoft.Json.JsonConvert.DeserializeObject<BrarariaMobileOAuthorization>(Newtonsoft.Json.JsonConvert.SerializeObject(result));
                if (newResult != null)
                {
                    newResult.RefreshToken = "cleared";
                    Debugger.WriteLine("BrarariaOAuthWebClient, WebClient result:" + Newtonsoft.Json.JsonConvert.SerializeObject(newResult));
                }
                else
                    Debugger.WriteLine("BrarariaOAuthWebClient, WebClient result is null");
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("BrarariaOAuthWebClient, WebClient build debug result exception:" + ex.Message + ", stack:" + ex.StackTrace);
            }

            // Canceled and AppCancel cancel the pending request, Faulty goes to handleError,
            // Success passes the token data with the client settings to OAuthValues, and
            // AppHttpClientException is only logged. Any other status does nothing here.
            switch (result.Status)
            {
                case BrarariaMobileOAuthorization.ProgressState.Canceled:
                case BrarariaMobileOAuthorization.ProgressState.AppCancel:
                    OAuthValues.CancelSynchronizationOrInitRequest();
                    break;
                case BrarariaMobileOAuthorization.ProgressState.Faulty:
                    handleError?.Invoke("OAuth faulty", result.Error);
                    break;
                case BrarariaMobileOAuthorization.ProgressState.Success:
                    {
                        new OAuthValues()
                        {
                            ClientId = remoteOAuthProperties.ClientId, ClientSecret = remoteOAuthProperties.ClientSecret, AccessTokenUri = remoteOAuthProperties.AccessTokenUrl
                        }.ProcessValues(result.ExpiresOn, result.RefreshToken).SendLoginContract();
                    }
                    break;
                case BrarariaMobileOAuthorization.ProgressState.AppHttpClientException:
                {
                    var logResult = Newtonsoft.Json.JsonConvert.DeserializeObject<BrarariaMobileOAuthorization>(Newtonsoft.Json.JsonConvert.SerializeObject(result));
                    if (logResult != null)
                        logResult.RefreshToken = "cleared";
                    Debugger.WriteLine("BrarariaOAuthWebClient, AppHttpClientException result:" + Newtonsoft.Json.JsonConvert.SerializeObject(logResult));
                    break;
                }
            }

            // Reached after every status, so the caller's UI is hidden in each case.
            hide?.Invoke();
        }
    }
}
