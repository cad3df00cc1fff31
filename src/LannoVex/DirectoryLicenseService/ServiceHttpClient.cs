/*
 * Asks the directory licence service for the connection data of one named instance.
 * ResolveAndLoadServiceInstance posts a contract holding the Base64 form of the name and the
 * session's device id. It then reads a JSON envelope whose className picks the outcome: an
 * InstanceCache reply fills _dlServiceInstance, and a BrarariaBadResult reply becomes a stored
 * exception. Both fields are written inside a background task and read by the calling thread once
 * that task ends or the 8-second token fires. Failures inside the exchange are only logged, so the
 * caller gets the instance, the stored bad-result exception, or a translated not-available
 * exception.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Http;
using Newtonsoft.Json;
using LannoVex.BL;
using Newtonsoft.Json.Linq;
using Brararia.AppTranslation;

namespace LannoVex.DirectoryLicenseService
{
    /// <summary>
    /// Error reply shape, deserialized from the whole JSON envelope, so Method and Message are read
    /// from its top level and not from a data member.
    /// </summary>
    public class BrarariaBadResult
    {
        public string Method { get; set; }
        /// <summary>
        /// Starts empty, so a reply that leaves out the message still gives non-null text when it
        /// is built into the exception.
        /// </summary>
        public string Message { get; set; } = "";

    }

    class ServiceHttpClient
    {
        //- members
        DLServiceInstance _dlServiceInstance = null;
        /// <summary>
        /// Set when the service answers with BrarariaBadResult, and thrown by
        /// ResolveAndLoadServiceInstance after the background task is over.
        /// </summary>
        private Exception _brarariaBadResultException = null;
        readonly string _serviceInstanceName;

        /// <summary>
        /// Address of the directory licence service (scheme and host, without the route).
        /// </summary>
        public static string ServiceUrl = "https://dls.example";

        /// <summary>
        /// Null or empty names are rejected because the name is encoded into the request's
        /// Base64Id.
        /// </summary>
        public ServiceHttpClient(string serviceInstanceName)
        {
            if (string.IsNullOrEmpty(serviceInstanceName))
            {
                throw new Exception("Name cannot be null");
            }
            this._serviceInstanceName = serviceInstanceName;
        }

        /// <summary>
        /// Runs the HTTP exchange on a thread-pool task and blocks the caller until it finishes or
        /// the token cancels. It then returns the parsed instance or throws.
        /// </summary>
        public DLServiceInstance ResolveAndLoadServiceInstance()
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            // One token both cancels the POST and ends the Wait. A slow service makes Wait throw,
            // the outer catch logs it, and the result checks below still run.
            cts.CancelAfter(8000);
            try
            {
                System.Threading.Tasks.Task.Run(async () =>
                {

                    try
                    {

                        using (var client = new HttpClient())
                        {
                            var url = ServiceUrl;

                            url += "/DLService/api/BrarariaService/PostMobileAppGetInstance";          //- proper Route oder Action

                            // The name is sent as UTF-8 bytes in Base64, so "ab" becomes "YWI=".
                            var contract = new MobileAppGetInstanceContract()
                            {
                                Base64Id = Convert.ToBase64String(Encoding.UTF8.GetBytes(this._serviceInstanceName)),
                                BrarariaDeviceId = Session.GetInstance().DeviceID,
                            };

                            var content = new StringContent(JsonConvert.SerializeObject(contract), Encoding.UTF8, "application/json");

                            // Blocking on .Result wraps a failed POST in an AggregateException,
                            // which the first catch below unpacks. EnsureSuccessStatusCode throws
                            // directly and reaches the second catch.
                            var response = client.PostAsync(url, content, cts.Token).Result;
                            response.EnsureSuccessStatusCode();
                            string responseString = await response.Content.ReadAsStringAsync();

                            // An empty body leaves both result fields null, which makes the caller
                            // throw the not-available exception.
                            if (string.IsNullOrEmpty(responseString))
                            {
                                //- no results
                                return;
                            }
                            Debugger.WriteLine(LoggingType.DLService, "Received 'Directory License Service' message:" + responseString);

                            var jsonReturn = Newtonsoft.Json.Linq.JObject.Parse(responseString);

                            if (!jsonReturn.ContainsKey("className"))
                            {
                                throw new Exception("Could not find className in result:" + responseString);
                            }
                            // An unknown className returns with both fields unset and so also
                            // leads to the not-available exception.
                            switch (jsonReturn["className"].ToString())
                            {
                                case "InstanceCache":
                                    if (!jsonReturn.ContainsKey("data"))
                                    {
                                        throw new Exception("Could not find data in result:" + responseString);
                                    }
                                    // Only the data member is deserialized here, whereas the
                                    // bad-result case reads the whole envelope.
                                    this._dlServiceInstance = Newtonsoft.Json.JsonConvert.DeserializeObject<DLServiceInstance>(jsonReturn["data"].ToString());
                                    if (this._dlServiceInstance == null)
                                    {
                                        throw new Exception("Could not parse json data from result:" + responseString);
                                    }
                                    this._dlServiceInstance.Url = this._dlServiceInstance.Url.Replace("http://", "").Replace("https://", "");
                                    break;

                                case "BrarariaBadResult":
                                    BrarariaBadResult badResult = Newtonsoft.Json.JsonConvert.DeserializeObject<BrarariaBadResult>(jsonReturn.ToString());
                                    // The instance name is appended in quotes, so Message
                                    // "Unknown" with name "X" gives Unknown: "X"!. A null
                                    // badResult leaves only the colon part.
                                    this._brarariaBadResultException = new Exception(badResult?.Message + ": \"" + this._serviceInstanceName + "\"!");
                                    break;

                                default:
                                    return;
                            }

                            return;
                        }
                    }
                    catch (AggregateException ex)
                    {
                        // Flattens nested aggregates and logs each inner exception chain down to
                        // its root, skipping empty messages.
                        foreach (var ex2 in ex.Flatten().InnerExceptions)
                        {
                            Exception ex3 = ex2;
                            do
                            {
                                if (!string.IsNullOrEmpty(ex3.Message))
                                {
                                    Debugger.WriteLine(LoggingType.DLService, "Inner method, exception:" + ex3.Message + ", stack:" + ex3.StackTrace);
                                }
                                ex3 = ex3.InnerException;
                            } while (ex3 != null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugger.WriteLine(LoggingType.DLService, "Inner method, exception:" + ex.Message + ", stack:" + ex.StackTrace);
                    }
                }, cts.Token).Wait(cts.Token);
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.DLService, "General method, exception:" + ex.Message + ", stack:" + ex.StackTrace);
            }

            // Checked before the instance, so an error reported by the service wins over the
            // generic not-available message.
            if (this._brarariaBadResultException != null)
            {
                throw this._brarariaBadResultException;
            }
            if (this._dlServiceInstance == null)
            {
                //- if we cannot use localhost server instance, the url is wrong
                throw new Exception(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.REMOTE_DLSNOTAVAILABE));

            }
            return this._dlServiceInstance;
        }
    }

    /// <summary>
    /// Request body serialized with Newtonsoft's default naming, so the JSON keys match the
    /// property names.
    /// </summary>
    public class MobileAppGetInstanceContract
    {
        public string Base64Id { get; set; }
        public string BrarariaDeviceId { get; set; }
    }

    /// <summary>
    /// Filled from the InstanceCache data member. Url holds no scheme once
    /// ResolveAndLoadServiceInstance returns it.
    /// </summary>
    public class DLServiceInstance
    {
        public string InstanceName { get; set; }
        public string Url { get; set; }
        public int TcpPort { get; set; }
        public int HttpPort { get; set; }
    }
}
