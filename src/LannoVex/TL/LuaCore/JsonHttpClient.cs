/*
 * Sends one JSON request per call to a fixed URL and returns the response body as a string,
 * blocking the caller until the request finishes or the timeout runs out. Settings go in through
 * chained setters that return the same instance. GetJson, PostJson, PutJson and DeleteJson all go
 * through PutPostDeleteJson, which builds a fresh HttpClient from the stored settings via
 * PrepareHttpClient, runs the request on a pool thread and rethrows any failure on the calling
 * thread. URL, credentials, token, scheme and timeout are instance state read at request time, so
 * the setters must run before the request method.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LannoVex.TL.LuaCore
{
    public class JsonHttpClient
    {
        /// <summary>
        /// Read on every request as the target. For NTLM and Digest it is also the prefix the
        /// credential cache is keyed on, and for DELETE it is parsed with new Uri, so it must be an
        /// absolute URI there.
        /// </summary>
        string Url { get; set; } = "";

        string BearerToken { get; set; } = "";

        string Username { get; set; } = "";

        string Password { get; set; } = "";

        string Domain { get; set; } = "";

        /// <summary>
        /// Milliseconds before the caller's wait is cut off; the default of 10000 gives ten
        /// seconds.
        /// </summary>
        int Timeout { get; set; } = 10000;

        /// <summary>
        /// Numeric values follow declaration order, 0 for None up to 5 for NAVUserPassword.
        /// SetHttpAuthenticationSchema maps callers' integers by that order, so reordering the
        /// members changes what those numbers mean.
        /// </summary>
        enum HttpAuthenticationSchemes
        {
            None,
            Basic,
            Bearer,
            Digest,
            NTLM,
            NAVUserPassword
        }

        enum HttpType
        {
            Get,
            Post,
            Put,
            Delete
        }

        public JsonHttpClient(string url)
        {
            Url = url;
        }

        /// <summary>
        /// Left unset it is None, the enum's zero value, so requests go out without credentials.
        /// </summary>
        HttpAuthenticationSchemes HttpAuthenticationSchema { get; set; }
           
        public JsonHttpClient SetTimeout(int timeout)
        {
            Timeout = timeout;

            return this;
        }            
          
        public JsonHttpClient SetBearerToken(string token)
        {
            BearerToken = token;

            return this;
        }

        /// <summary>
        /// Casts without a range check. For example, 2 selects Bearer, while 9 matches no case in
        /// PrepareHttpClient, which then throws on the first request.
        /// </summary>
        public JsonHttpClient SetHttpAuthenticationSchema(int httpAuthenticationSchema)
        {
            HttpAuthenticationSchema = (HttpAuthenticationSchemes)httpAuthenticationSchema;

            return this;
        }

        /// <summary>
        /// NTLM, Digest and NAVUserPassword use all three values; Basic uses only the username and
        /// password.
        /// </summary>
        public JsonHttpClient SetUserNamePasswordDomain(string username, string password, string domain)
        {
            Username = username;
            Password = password;
            Domain = domain;

            return this;
        }

        public string GetJson()
        {
            return PutPostDeleteJson(null, HttpType.Get);
        }

        /// <summary>
        /// With escapeInput true, each backslash-quote pair becomes a plain quote before sending,
        /// so {\"a\":1} goes out as {"a":1}. Put and Delete never pass this flag, so their content
        /// is sent unchanged.
        /// </summary>
        public string PostJson(string content, bool escapeInput = false)
        {
            return PutPostDeleteJson(content, HttpType.Post, escapeInput);
        }

        public string PutJson(string content)
        {
            return PutPostDeleteJson(content, HttpType.Put);
        }

        public string DeleteJson(string content)
        {
            return PutPostDeleteJson(content, HttpType.Delete);
        }

        /// <summary>
        /// The HTTP work runs inside Task.Run and writes to the captured result and exception
        /// variables. Errors there, including non-success status codes from
        /// EnsureSuccessStatusCode, are stored instead of faulting the task. The outer Wait uses
        /// the same token, so a timeout ends the wait with an OperationCanceledException. The
        /// stored exception is thrown afterwards, so callers see it directly rather than inside an
        /// AggregateException.
        /// </summary>
        string PutPostDeleteJson(string content, HttpType httpType, bool escapeInput = false)
        {
            var cts = new CancellationTokenSource();

            // The countdown starts before the task is queued, so time spent waiting for a pool
            // thread counts toward the limit.
            cts.CancelAfter(Timeout);

            Exception exception = null;

            string result = "";

            try
            {                
                Task.Run(async () =>
                {
                    try
                    {
                        // A new client and handler are built per call and disposed when the
                        // request ends, so setting changes made between calls apply to the next
                        // request.
                        using (var httpClient = PrepareHttpClient())
                        {
                            switch (httpType)
                            {
                                case HttpType.Get:
                                    var getResponse = await httpClient.GetAsync(Url, cts.Token);
                                    getResponse.EnsureSuccessStatusCode();
                                    result = await getResponse.Content.ReadAsStringAsync();
                                    break;
                                case HttpType.Post:
                                    HttpResponseMessage postResponse;
                                    // A null or empty body posts with no content at all rather
                                    // than an empty JSON string.
                                    if (string.IsNullOrEmpty(content))
                                        postResponse = await httpClient.PostAsync(Url, null, cts.Token);
                                    else
                                        postResponse = await httpClient.PostAsync(Url,
                                            new StringContent(escapeInput ? content.Replace("\\\"", "\"") : content,
                                                Encoding.UTF8, "application/json"), cts.Token);

                                    postResponse.EnsureSuccessStatusCode();
                                    result = await postResponse.Content.ReadAsStringAsync();
                                    break;
                                case HttpType.Put:
                                    var putResponse = await httpClient.PutAsync(Url,
                                        new StringContent(escapeInput ? content.Replace("\\\"", "\"") : content,
                                            Encoding.UTF8, "application/json"), cts.Token);

                                    putResponse.EnsureSuccessStatusCode();
                                    result = await putResponse.Content.ReadAsStringAsync();
                                    break;
                                case HttpType.Delete:
                                    // DELETE goes through SendAsync with a hand-built message
                                    // because the DeleteAsync shortcut takes no request body.
                                    var deleteResponse = await httpClient.SendAsync(
                                        new HttpRequestMessage
                                        {
                                            RequestUri = new Uri(Url),
                                            Method = HttpMethod.Delete,
                                            Content = new StringContent(
                                                escapeInput ? content.Replace("\\\"", "\"") : content, Encoding.UTF8,
                                                "application/json")
                                        },
                                        cts.Token);

                                    deleteResponse.EnsureSuccessStatusCode();
                                    result = await deleteResponse.Content.ReadAsStringAsync();
                                    break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Storing the exception lets the task complete normally, so Wait returns
                        // and the throw happens on the caller's thread.
                        exception = e;
                    }
                }, cts.Token).Wait(cts.Token);
            }
            catch (Exception e)
            {
                // Reached when Wait is cancelled by the timeout.
                exception = e;
            }

            if (exception != null)
                throw exception;

            return result;
        }

        /// <summary>
        /// Picks handler settings from HttpAuthenticationSchema. The four credential schemes return
        /// straight from their case, so only Bearer and None reach the header step at the end.
        /// </summary>
        HttpClient PrepareHttpClient()
        {
            HttpClient httpClient = null;            

            switch (HttpAuthenticationSchema)
            {
                case HttpAuthenticationSchemes.NTLM:
                    var httpClientHandler = new HttpClientHandler();
                    // The cache entry offers these credentials only to NTLM challenges from URIs
                    // under Url.
                    httpClientHandler.Credentials = new CredentialCache()
                    {
                        { new Uri(Url), "NTLM", new NetworkCredential(Username, Password, Domain) }
                    };
                    httpClientHandler.PreAuthenticate = true;
                    return new HttpClient(httpClientHandler);
                case HttpAuthenticationSchemes.NAVUserPassword:
                    return new HttpClient(new HttpClientHandler()
                    {
                        Credentials = new NetworkCredential(Username, Password, Domain),
                        PreAuthenticate = true
                    });
                case HttpAuthenticationSchemes.Basic:
                    return new HttpClient(new HttpClientHandler()
                    {
                        Credentials = new NetworkCredential(Username, Password).GetCredential(new Uri(Url), "Basic"),
                        PreAuthenticate = true
                    });
                case HttpAuthenticationSchemes.Digest:
                    var httpClientHandler2 = new HttpClientHandler();
                    httpClientHandler2.Credentials = new CredentialCache()
                    {
                        { new Uri(Url), "Digest", new NetworkCredential(Username, Password, Domain) }
                    };
                    httpClientHandler2.PreAuthenticate = true;
                    return new HttpClient(httpClientHandler2);
                case HttpAuthenticationSchemes.Bearer:
                    httpClient = new HttpClient();
                    // The token is sent as-is; with no token set, the header carries an empty
                    // Bearer value.
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
                    break;
                case HttpAuthenticationSchemes.None:
                    httpClient = new HttpClient();
                    break;
            }

            // Reached only for a scheme value outside the enum, since every named member either
            // returns or assigns a client above.
            if (httpClient == null)
                throw new Exception("Could not initialize HttpClient");

            // Applies only to Bearer and None. Its bool result is not checked, and request bodies
            // carry their own JSON content type from StringContent.
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json; charset=utf-8");

            return httpClient;
        }
    }
}
