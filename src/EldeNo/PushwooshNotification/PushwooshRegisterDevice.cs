/*
 * Registers a device with a push notification service. RegisterDevice checks its four inputs,
 * builds a Request through the private constructor, serializes it to JSON, posts it to RegisterUrl
 * and logs the outcome. The hardware id is never sent as given; BuildMaskedHwId replaces it with
 * its SHA-256 hash. Every failure, the input checks included, ends in the catch block as a log
 * line, so callers get neither a result nor an exception.
 */
using System;
using System.Net.Http;
using LannoVex;
using LannoVex.SQLite;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

namespace EldeNo.PushwooshNotification
{
    public class PushwooshRegisterDevice
    {
        /// <summary>The push service's device registration.</summary>
        public static string RegisterUrl = "https://cp.pushwoosh.com/json/1.3/registerDevice";

        public Request request { get; set; }
        
        /// <summary>
        /// Only RegisterDevice creates instances; the wrapper exists so that the request property
        /// serializes as the top-level "request" key of the posted JSON.
        /// </summary>
        private PushwooshRegisterDevice(string appVersion, string appId, string pushToken, string hwId)
        {
            request = new Request
            {
                application = appId,
                push_token = pushToken,
                app_version = appVersion,
                device_type = 3,
                device_model = "android",
                hwid = BuildMaskedHwId(hwId)
            };
        }

        /// <summary>
        /// Because this method is async void, it returns to the caller at the first await and its
        /// completion cannot be awaited; callers fire it and forget it.
        /// </summary>
        public static async void RegisterDevice(string appVersion, string appId, string pushToken, string hwId)
        {
            try
            {
                DebugUtil.Log($"PushwooshRegisterDevice->RegisterDevice, start registration with values, appVersion: '{appVersion}', pushToken: '{pushToken}'");

                // Each null or empty input throws here only to reach the catch below, which logs
                // the message and returns without sending any request.
                if (string.IsNullOrEmpty(appId))
                {
                    throw new Exception("AppId cannot be null or empty");
                }
                if (string.IsNullOrEmpty(appVersion))
                {
                    throw new Exception("AppVersion cannot be null or empty");
                }
                if (string.IsNullOrEmpty(hwId))
                {
                    throw new Exception("HwId cannot be null or empty");
                }
                if (string.IsNullOrEmpty(pushToken))
                {
                    throw new Exception("PushToken cannot be null or empty");
                }

                // Sets ServicePointManager's process-wide protocol setting to TLS 1.2 before the
                // client is created.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    var data = new StringContent(JsonConvert.SerializeObject(new PushwooshRegisterDevice(appVersion, appId, pushToken,hwId)), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(
                        RegisterUrl,
                        data);

                    // On a non-success status the response body is read and logged; nothing is
                    // retried.
                    if (!response.IsSuccessStatusCode)
                    {
                        var result = await response.Content.ReadAsStringAsync();
                        DebugUtil.Log(
                            $"{nameof(PushwooshRegisterDevice)}->{nameof(RegisterDevice)}, failure with status code:{response.StatusCode}. result:{result}");
                    }
                    else
                    {
                        DebugUtil.Log(
                            $"{nameof(PushwooshRegisterDevice)}->{nameof(RegisterDevice)}, success.");
                    }
                }
            }
            catch (Exception e)
            {
                DebugUtil.Log("PushwooshRegisterDevice->RegisterDevice, exception:" + e.Message);
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the id with SHA-256 and writes each of the 32 hash bytes as
        /// two lowercase hex digits, giving a fixed 64-character string; the same input always
        /// yields the same string, so a device keeps one id across registrations.
        /// </summary>
        private static string BuildMaskedHwId(string hardwareId)
        {
            using var sha256 = SHA256.Create();
            var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(hardwareId));
            var builder = new StringBuilder();
            foreach (var b in bytes)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// The property names are lowercase with underscores because Newtonsoft writes them
        /// unchanged as the JSON keys of the request.
        /// </summary>
        public class Request
        {
            public string application { get; set; }
            public string push_token { get; set; }
            public string hwid { get; set; }
            public int device_type { get; set; }
            public string app_version { get; set; }
            public string device_model { get; set; }
        }
    }
}
