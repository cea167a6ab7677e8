/*
 * Obtains GCM credentials in two dependent steps. A protobuf check-in returns an android id and a
 * security token. These then go into both the form and the Authorization header of a register3
 * POST, whose reply carries the registration token. Register(string) runs the steps in that order
 * and maps the app id into the "wp:receiver.push.com#$" form. A null or empty id falls back to a
 * default made from one GUID per process. All calls share one static HttpClient.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Google.Protobuf;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelveNex
{
    public class GCMCredentials
    {
        public string token { get; set; }
        public ulong androidId { get; set; }
        public ulong securityToken { get; set; }
        public string appId { get; set; }
    }

    public class GCM
    {
        /// <summary>
        /// Built once by the static initializer, so every call in the same process that passes a
        /// null or empty appId gets the same id.
        /// </summary>
        static string gcmAppId = "wp:receiver.push.com#$" + Guid.NewGuid().ToString();
        private const string _registerUrl = "https://android.clients.google.com/c2dm/register3";
        private const string _checkInUrl = "https://android.clients.google.com/checkin";

        private static HttpClient _client = new HttpClient();

        const string _vapidRegistrationKey = "BDOU99-h67HcA6JeFXHbSNMu7e2yNNu3RzoMj8TM4W88jITfq7ZmPvIM1Iv-4_l2LxQcYwhqby2xGpWwzjfAnG4";

        /// <summary>
        /// For example, appId "x" becomes "wp:receiver.push.com#$x".
        /// </summary>
        public static async Task<GCMCredentials> Register(string appId)
        {
            if (string.IsNullOrEmpty(appId))
                appId = gcmAppId;
            else
                appId = $"wp:receiver.push.com#${appId}";

            Logger.Debug("POST: " + _checkInUrl);

            CheckinProto.AndroidCheckinResponse response;
            try
            {
                // Default arguments of zero make this a fresh check-in with no earlier device
                // identity.
                response = await checkIn();
            }
            catch (Exception ex)
            {
                Logger.Error("Error on POST to " + _checkInUrl + ".", ex);
                throw;
            }

            // Registration needs the check-in reply, because its android id and security token
            // authenticate the form POST.
            var token = await Register(appId, response);

            return new GCMCredentials { token = token, androidId = response.AndroidId, securityToken = response.SecurityToken, appId = appId };
        }

        private static async Task<string> Register(string appId, CheckinProto.AndroidCheckinResponse options)
        {
            // The device field is the android id in decimal. The sender field is the fixed key
            // constant above.
            var formData = new Dictionary<string, string>
            {
                { "app", "org.chromium.linux" },
                { "X-subtype", appId },
                { "device", options.AndroidId.ToString() },
                { "sender", _vapidRegistrationKey },
                };
            string token = null;
            string resp = null;
            bool hasToken = false;
            // Each PHONE_REGISTRATION_ERROR adds 1000 ms before waiting, capped at 6000, so the
            // waits run 2000, 3000, 4000, 5000, 6000, 6000 and so on. Only the wait is capped, not
            // the number of attempts.
            int delay = 1000;
            while (!hasToken)
            {
                Logger.Debug("POST: " + _registerUrl);
                try
                {
                    var result = await PostSecureForm(_registerUrl, options.AndroidId, options.SecurityToken, formData);
                    resp = await result.Content.ReadAsStringAsync();
                    // The reply is read as key=value, keeping only the text between the first and
                    // second '='. For example, "token=abc" gives "abc", "Error=X" gives "X", and a
                    // reply with no '=' gives null.
                    token = resp.Contains("=") ? resp.Split('=')[1] : null;
                    // docs say this means we need to retry but doesn't say at all what we need to wait on or for
                    if (token == "PHONE_REGISTRATION_ERROR")
                    {
                        delay = Math.Min(6000, delay + 1000);
                        Logger.Debug($"Transient PHONE_REGISTRATION_ERROR, retrying after {delay}ms");
                        await Task.Delay(delay);
                        continue;
                    }

                    // An empty result, or any reply other than a token (such as another error),
                    // throws. The catch below logs it and rethrows, which ends the loop.
                    if (string.IsNullOrEmpty(token) || !resp.StartsWith("token="))
                    {
                        throw new Exception("Failed to get GCM token. Reponse: " + resp);
                    }

                    // Reached only when the reply starts with "token=" and has a non-empty value
                    // after it.
                    hasToken = true;
                }
                catch (Exception ex)
                {
                    Logger.Error("Error on POST to " + _registerUrl, ex);
                    throw;
                }
            }

            return token;

        }

        /// <summary>
        /// Zero androidId and securityToken are passed straight into the request, which then
        /// describes a device with no earlier identity.
        /// </summary>
        public static async Task<CheckinProto.AndroidCheckinResponse> checkIn(ulong androidId = 0, ulong securityToken = 0, string appid = null)
        {
            var request = GetCheckinRequest(androidId, securityToken);

            using (var stream = new MemoryStream())
            {
                request.WriteTo(stream);

                // The response, its content and the copy buffer are each disposed when the parse
                // returns.
                using (var response = await PostProtoBufStream(_checkInUrl, stream))
                {
                    using (var content = response.Content)
                    {
                        using (var cs = new MemoryStream())
                        {
                            await content.CopyToAsync(cs);
                            // CopyToAsync leaves the position at the end, so without rewinding the
                            // parser would read nothing.
                            cs.Seek(0, SeekOrigin.Begin);
                            return CheckinProto.AndroidCheckinResponse.Parser.ParseFrom(cs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Describes a Chrome browser device on Mac, stable channel, with request version 3. The
        /// caller's id and token are copied in.
        /// </summary>
        private static CheckinProto.AndroidCheckinRequest GetCheckinRequest(ulong androidId, ulong securityToken)
        {
            var checkinProtoRequest = new CheckinProto.AndroidCheckinRequest();
            checkinProtoRequest.UserSerialNumber = 0;
            checkinProtoRequest.Checkin = new CheckinProto.AndroidCheckinProto();
            checkinProtoRequest.Checkin.Type = CheckinProto.DeviceType.DeviceChromeBrowser;
            checkinProtoRequest.Checkin.ChromeBuild = new CheckinProto.ChromeBuildProto();
            checkinProtoRequest.Checkin.ChromeBuild.Platform = CheckinProto.ChromeBuildProto.Types.Platform.Mac;
            checkinProtoRequest.Checkin.ChromeBuild.ChromeVersion = "63.0f.3234.0f";
            checkinProtoRequest.Checkin.ChromeBuild.Channel = CheckinProto.ChromeBuildProto.Types.Channel.Stable;
            checkinProtoRequest.Version = 3;
            checkinProtoRequest.Id = (long)androidId;
            checkinProtoRequest.SecurityToken = securityToken;

            return checkinProtoRequest;
        }

        public static async Task<HttpResponseMessage> PostSecureForm(string url, ulong androidId, ulong securityToken, Dictionary<string, string> formData, int retry = 0)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Content = new FormUrlEncodedContent(formData);

            // The header is added only for a non-zero android id. For example, id 12 and token 34
            // give "AidLogin 12:34".
            if (androidId != 0)
            {
                request.Headers.Add("Authorization", string.Format("AidLogin {0}:{1}", androidId, securityToken));
            }

            return await _client.SendAsync(request);
        }


        private static async Task<HttpResponseMessage> PostProtoBufStream(string url, MemoryStream stream)
        {
            // WriteTo in checkIn leaves the position at the end, so the stream is rewound before
            // it is sent.
            stream.Seek(0, SeekOrigin.Begin);
            // The content is disposed only after PostAsync has returned the response.
            using (var streamContent = new StreamContent(stream))
            {
                streamContent.Headers.Add("Content-Type", "application/x-protobuf");
                return await _client.PostAsync(url, streamContent);
            }
        }

    }
}
