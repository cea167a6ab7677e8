/*
 * Registers a client for web push delivery to a Firebase project and collects every credential
 * that registration produces. Register first gets GCM credentials from GCM.Register, then creates
 * a Firebase installation for ProjectId to obtain an auth token, then posts a web push
 * subscription to get the FCM token. The subscription's endpoint is built from the GCM token, and
 * it carries the ECDH auth secret and public key. The results are gathered into one
 * FCMCredentials. All instances share one static HttpClient.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Google.Protobuf;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelveNex
{
    /// <summary>
    /// Result of the subscription step; createTime holds the UTC time at which GetToken built it.
    /// </summary>
    public class FCMRegisterResults
    {
        public string token { get; set; }
        public string pushSet { get; set; }
        public DateTime? createTime { get; set; }
    }
    /// <summary>
    /// Bundles everything one Register call produced, so the caller can keep it together.
    /// </summary>
    public class FCMCredentials
    {
        public FCMRegisterResults fcm { get; set; }
        public ECDHKeys keys { get; set; }
        public GCMCredentials gcm { get; set; }
        public string fisAuth { get; set; }
    }

    public class FCM
    {
        /// <summary>
        /// Static, so every FCM instance sends through the same client and its connections.
        /// </summary>
        private static HttpClient _client = new HttpClient();
        /// <summary>
        /// Register calls through this delegate, which the constructor points at
        /// RegisterWithProject.
        /// </summary>
        private Func<GCMCredentials, ECDHKeys, Task<FCMCredentials>> _registrationFunc;
        const string FCM_ENDPOINT = "https://fcm.googleapis.com/fcm/send";
        public string ApiKey { get; set; }
        public string ProjectId { get; set; }
        public string AppId { get; set; }
        /// <summary>
        /// For example, ProjectId "demo" gives "demo.firebaseapp.com", which is sent as the referer
        /// header on both POSTs.
        /// </summary>
        public string Referer { get { return ProjectId + ".firebaseapp.com"; } }

        public FCM(string firebaseAppId, string firebaseProjectId, string firebaseApiKey)
        {
            ApiKey = firebaseApiKey;
            ProjectId = firebaseProjectId;
            AppId = firebaseAppId;
            this._registrationFunc = RegisterWithProject;
        }

        public async Task<FCMCredentials> Register(ECDHKeys keys)
        {
            // Passing null makes GCM use its process-wide generated app id.
            var gcmCredentials = await GCM.Register(null);
            return await this._registrationFunc(gcmCredentials, keys);
        }

        private async Task<FCMCredentials> RegisterWithProject(GCMCredentials gcmCredentials, ECDHKeys keys)
        {
            var url = @"https://firebaseinstallations.googleapis.com/v1/projects/" + ProjectId + "/installations";
            Logger.Debug("POST: " + url);
            JObject response;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                // The JSON is built by concatenation, so AppId is inserted exactly as given.
                request.Content = new StringContent("{ \"authVersion\": \"FIS_v2\", \"appId\": \"" + AppId + "\", \"sdkVersion\": \"w:0.4.19\" }");
                request.Headers.Add("x-goog-api-key", ApiKey);
                request.Headers.Add("referer", Referer);
                var result = await _client.SendAsync(request);
                // An error reply carries no authToken, so it is reported by its status here.
                result.EnsureSuccessStatusCode();
                response = JsonConvert.DeserializeObject<JObject>(await result.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                Logger.Error("Error on POST to " + url + ".", ex);
                throw;
            }

            var fisAuth = response["authToken"].Value<string>("token");
            // The installation token must exist before this call, since the registration request
            // is authorised with it.
            var fcmresult = await GetToken(gcmCredentials, keys, fisAuth);
            return new FCMCredentials { fcm = fcmresult, gcm = gcmCredentials, keys = keys, fisAuth = fisAuth };
        }

        public async Task<FCMRegisterResults> GetToken(GCMCredentials gcmCredentials, ECDHKeys keys, string fisAuth)
        {
            // For example, GCM token "abc" gives FCM_ENDPOINT followed by "/abc".
            var endpoint = $@"{FCM_ENDPOINT}/{gcmCredentials.token}";
            var url = @"https://fcmregistrations.googleapis.com/v1/projects/" + ProjectId + "/registrations/";
            JObject response;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = new StringContent("{ \"web\": { \"endpoint\": \"" + endpoint + "\", \"auth\": \"" + keys.AuthSecret + "\", \"p256dh\": \"" + keys.PublicKey + "\" } }");
                // The installation token is sent with an "FIS " prefix in its own header,
                // alongside the API key.
                request.Headers.Add("x-goog-firebase-installations-auth", "FIS " + fisAuth);
                request.Headers.Add("x-goog-api-key", ApiKey);
                request.Headers.Add("referer", Referer);
                Logger.Debug("POST: " + url);
                var result = await _client.SendAsync(request);
                // The body is parsed whatever the status code.
                response = JsonConvert.DeserializeObject<JObject>(await result.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                Logger.Error("Error on POST to " + url + ".", ex);
                throw;
            }

            // If the reply has no top-level token field, fcmToken is null and is returned that
            // way.
            var fcmToken = response.Value<string>("token");
            return new FCMRegisterResults { token = fcmToken, createTime = DateTime.UtcNow };
        }
    }
}
