/*
 * Keeps a push-message connection alive. Listen stores the app settings and runs a retry loop that
 * calls Connect. Connect loads credentials from Config or registers new keys through FCM,
 * refreshes an old FCM token, checks in with GCM and opens a TLS connection to the server. Over
 * that connection it sends a login request prefixed by a version byte, then reads frames in a
 * blocking loop; each frame is a tag byte, a varint length and a protobuf body, and leftover bytes
 * in the shared receive buffer carry into the next frame. Data messages are decrypted with the
 * stored keys and raised through MessageReceived, and their persistent ids are kept in Config and
 * sent with the next login. HeartbeatManager is given SendHeartbeat and ResetConnection as
 * callbacks, and PowerManager suspend and resume events disconnect or reconnect; Initialize must
 * run before Listen, since Disconnect, ResetConnection and Dispose use the managers it creates.
 */
using Google.Protobuf;
using McsProto;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VelveNex
{
    public class MCSListener : IDisposable
    {

        #region internal stuff  
        /// <summary>
        /// Connect refreshes a stored FCM token whose createTime is missing or at least this many
        /// hours old; a token created 30 hours ago is refreshed, one created 5 hours ago is kept.
        /// </summary>
        private const int TokenThresholdHours = 24;
        /// <summary>
        /// Count of valid bytes in _messageData, including bytes read past the end of the previous
        /// frame; anything beyond this count is not data.
        /// </summary>
        private long _messageDataLength = 0;
        /// <summary>
        /// Body length of the current frame, decoded from its varint; with _messageStart it marks
        /// where the next frame begins.
        /// </summary>
        private int _messageSize = 0;

        /// <summary>
        /// Created over the current _messageData array in ResetForNextMessage, starting at offset
        /// 0; its Position walks over the version byte and frame header, and it sees bytes later
        /// copied into that same array.
        /// </summary>
        private CodedInputStream _codedInputStream;

        /// <summary>
        /// The one TLS stream used both for reading frames and by SendMessage; null after
        /// Disconnect, which SendMessage answers with a connection reset.
        /// </summary>
        private SslStream _sslStream;
        /// <summary>
        /// Tag of the frame being parsed; ResetForNextMessage sets it to kHeartbeatPingTag until
        /// the next header is read.
        /// </summary>
        private MCSProtoTag _messageTag;
        /// <summary>
        /// Offset in _messageData where the current body starts, just past the header, and past the
        /// version byte for the first frame.
        /// </summary>
        private long _messageStart = 0;

        /// <summary>
        /// Replaced by Listen and by each ResetConnection; cancelling it through Disconnect stops
        /// AttemptConnect's retries and OpenTcpClient's reopen after an IOException.
        /// </summary>
        private CancellationTokenSource _connectionCancellationTokenSource;
        /// <summary>
        /// True between a suspend and a resume notification; while set, ResetConnection does
        /// nothing, so heartbeat-driven resets cannot reconnect a suspended machine.
        /// </summary>
        private bool _suspended;
        private HeartbeatManager _heartbeatManager;
        private PowerManager _powerManager;
        private string _url;
        private int _port;
        /// <summary>
        /// Keeps a second ResetConnection from running during one already underway; it covers only
        /// the part of AttemptConnect that runs before its first pending await, because that task
        /// is not awaited.
        /// </summary>
        private bool _isReconnecting;
        /// <summary>
        /// Set by Disconnect and cleared at the start of each AttemptConnect; while set,
        /// HandleTcpException reports nothing, so errors from tearing down the stream stay silent.
        /// </summary>
        private bool _isDisconnected;
        private bool disposedValue;
        /// <summary>
        /// Set by Listen and read by Connect, which builds a new FCM client from these three values
        /// on each attempt.
        /// </summary>
        private string _appId;
        private string _projectId;
        private string _apiKey;

        /// <summary>
        /// Windows wininet call that reports whether the machine has a network connection; the
        /// description flags are ignored.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// Credentials used for the login request and for decrypting data messages; Connect
        /// rebuilds them from Config or fills them by registration when Config is null or lacks
        /// fisAuth.
        /// </summary>
        private FCMCredentials Credentials { get; set; }

        //Config Options
        public int RetryCount { get; set; }
        /// <summary>
        /// Persisted registration state; AttemptConnect sets it to null after repeated failures,
        /// and so does UnregisterCurrentSubscription, making the next Connect register new keys.
        /// </summary>
        public MCSConfig Config { get; private set; }
        #endregion // internal stuff

        #region events
        //notifications
        public event EventHandler<string> MessageReceived;
        /// <summary>
        /// Raised after the GCM check-in with the GCM token; FCMConnected follows with the FCM
        /// token.
        /// </summary>
        public event EventHandler<string> GCMConnected;
        public event EventHandler<string> FCMConnected;
        /// <summary>
        /// Receives every status text; after Initialize it also receives Logger output through
        /// Logger.ExternalLogging.
        /// </summary>
        public event EventHandler<string> MCSListenerStatus;
        /// <summary>
        /// Raised after a login without error, with the whole Config serialized to JSON.
        /// </summary>
        public event EventHandler<string> MCSListenerConnected;
        public event EventHandler<string> MCSOnConfigChanged;

        #endregion // events

        #region debug/logging/crapola
        public bool AutoSaveConfig { get; set; }
        /// <summary>
        /// Polled by AttemptConnect before each connect; when it returns false the loop waits 60
        /// seconds and checks again.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            int Desc;
            return InternetGetConnectedState(out Desc, 0); // Check Internet Connectivity
        }
        private static void MessageDebug(string s)
        {
            VelveNex.Logger.Debug(s);
        }
        /// <summary>
        /// A missing file leaves Config null, so the first Connect registers new credentials; the
        /// file name is kept so AutoSaveConfig writes back to the same file.
        /// </summary>
        public static MCSListener FromConfigFile(string configFileName)
        {
            var res = new MCSListener(File.Exists(configFileName) ? File.ReadAllText(configFileName) : null);
            res.ConfigFileName = configFileName;
            return res;
        }
        #endregion // debug/logging/crapola

        #region support structures  

        /// <summary>
        /// Receive buffer for one frame's header and body plus any bytes already read of the next
        /// frame; ResetForNextMessage and ResetMessageData swap in a new 128000-byte array.
        /// </summary>
        private byte[] _messageData = new byte[128000];
        public string ConfigFileName { get; set; } = "config.json";
        #endregion // support structures

        /// <summary>
        /// A null or empty string leaves Config null, which makes Connect register new keys;
        /// otherwise the JSON is deserialized into MCSConfig.
        /// </summary>
        public MCSListener(string configString)
        {
            if (!string.IsNullOrEmpty(configString))
            {
                Config = JsonConvert.DeserializeObject<MCSConfig>(configString);
            }
        }

        public MCSListener(MCSConfig config)
        {
            this.Config = config;
        }


        /// <summary>
        /// Must run before Listen: it creates the heartbeat and power managers that Disconnect,
        /// ResetConnection and Dispose use without null checks. It also routes Logger output into
        /// status events.
        /// </summary>
        public void Initialize(bool isDebugLogging)
        {

            Logger.ExternalLogging = (message) => this.UpdateStatus(message);
            Logger.IsDebug = isDebugLogging;

            UpdateStatus($"Windows: {Environment.OSVersion}");
            UpdateStatus($".Net: {Environment.Version}");

            UpdateStatus("Setting SecurityProtocol to SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13");
            // ServicePointManager.SecurityProtocol is process-wide, so this also governs other
            // HttpWebRequest-based connections in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            // A loaded Config gets a persistentIds list here, because the login and data-message
            // handlers use the list without a null check.
            this.InitializePersistentIds();

            // The manager gets SendHeartbeat to send pings and ResetConnection to rebuild the
            // connection.
            _heartbeatManager = new HeartbeatManager(
                this.SendHeartbeat,
                this.ResetConnection);

            // Initialize the PowerManager
            _powerManager = new PowerManager();
            _powerManager.PowerStatusChanged += this.HandleSystemResume;

        }

        /// <summary>
        /// On resume, _suspended is cleared before ResetConnection, which otherwise refuses to run.
        /// On suspend, the flag is set first, so a reset requested while the heartbeat stops is
        /// ignored. Other power statuses are only logged.
        /// </summary>
        private void HandleSystemResume(object sender, PowerStatus e)
        {
            Logger.Debug($"{e}");
            if (e == PowerStatus.ResumeAutomatic)
            {
                _suspended = false;
                Logger.Debug("PowerStatus.ResumeAutomatic: Starting FCM Connection");
                this.ResetConnection();
            }
            else if (e == PowerStatus.Suspend)
            {
                _suspended = true;
                Logger.Debug("PowerStatus.Suspend: Stopping Heartbeat and FCM Connection");
                _heartbeatManager.Stop();

                this.Disconnect();
            }
        }

        /// <summary>
        /// Only fills a null list on an existing Config; a null Config is left alone and gets its
        /// list when Connect builds a new one.
        /// </summary>
        private void InitializePersistentIds()
        {
            if (this.Config != null && this.Config.persistentIds == null)
            {
                this.Config.persistentIds = new List<string>();
            }
        }

        /// <summary>
        /// Serializes Config once and uses the same JSON for the event and the optional file write;
        /// called after a successful login and after each data message.
        /// </summary>
        public void ConfigChanged()
        {
            var config = JsonConvert.SerializeObject(this.Config);
            MCSOnConfigChanged?.Invoke(this, config);

            if (AutoSaveConfig)
            {
                File.WriteAllText(ConfigFileName, config);
            }
        }

        /// <summary>
        /// Errors from SendMessage are caught and reported as status, so a failed ping does not
        /// throw to the caller.
        /// </summary>
        private void SendHeartbeat(int lastStreamId, string reason="")
        {
            try
            {
                UpdateStatus($"Sending heartbeat: {lastStreamId} {reason}");

                SendMessage(MCSProtoTag.kHeartbeatPingTag, new HeartbeatPing
                {
                    LastStreamIdReceived = lastStreamId
                });
            }
            catch (Exception ex)
            {
                UpdateStatus($"Error trying to send heartbeat: {ex.Message}");
            }
        }

        /// <summary>
        /// Tears down the connection and starts a fresh retry loop with a new token source; it
        /// returns early while suspended or while another reset is underway.
        /// </summary>
        private void ResetConnection()
        {
            if (_suspended)
            {
                this.UpdateStatus("Power status is suspended, stopping connection");
                return;
            }

            if (!_isReconnecting)
            {
                _isReconnecting = true;

                try
                {
                    this.UpdateStatus("Resetting connection");

                    // Disconnect cancels the previous token source, so the old retry loop and any
                    // pending reopen see cancellation before the new loop starts.
                    this.Disconnect();

                    _connectionCancellationTokenSource = new CancellationTokenSource();
                    // Not awaited: the returned task runs on its own, and errors from Connect are
                    // handled inside its retry loop.
                    AttemptConnect(_connectionCancellationTokenSource.Token);
                }
                finally
                {
                    _isReconnecting = false;
                }
            }
        }

        private void UpdateStatus(string message)
        {
            MCSListenerStatus?.Invoke(this, message);
        }

        /// <summary>
        /// Requires Initialize and a prior Listen, since it uses the heartbeat manager and the
        /// token source without null checks.
        /// </summary>
        public void Disconnect()
        {
            // Cancelling first stops AttemptConnect from retrying and OpenTcpClient from reopening
            // once the stream fails.
            _connectionCancellationTokenSource.Cancel();

            // Set before the stream is disposed, so HandleTcpException stays silent about errors
            // that follow from disposing it.
            _isDisconnected = true;

            _heartbeatManager.Stop();

            if (_sslStream != null)
            {
                _sslStream.Dispose();
                _sslStream = null;
            }

            this.UpdateStatus("Disconnected");
        }

        /// <summary>
        /// follows protocol here: https://developers.google.com/cloud-messaging/mcs
        /// <para/>
        /// </summary>
        public async Task Listen(string firebaseAppId, string firebaseProjectId, string firebaseApiKey, string url = "mtalk.google.com", int port = 5228)
        {
            // Stores the app settings for every later Connect, including those started by
            // ResetConnection. The returned task ends when AttemptConnect leaves its loop: after a
            // Connect call returns without throwing, or on cancellation.
            _appId = firebaseAppId;
            _projectId = firebaseProjectId;
            _apiKey = firebaseApiKey;
            _url = url;
            _port = port;

            _connectionCancellationTokenSource = new CancellationTokenSource();
            await AttemptConnect(_connectionCancellationTokenSource.Token);
        }

        /// <summary>
        /// Drops Config and Credentials after disconnecting, so the next Connect registers new
        /// keys; the saved config file is not changed here.
        /// </summary>
        public void UnregisterCurrentSubscription()
        {
            UpdateStatus("Unregistering current push subscription");

            this.Disconnect();
            this.Config = null;
            this.Credentials = null;
        }

        /// <summary>
        /// Retries Connect until one call returns without throwing or the token is cancelled;
        /// Task.Delay throws TaskCanceledException on cancellation, which ends the method with a
        /// status message.
        /// </summary>
        private async Task AttemptConnect(CancellationToken cancellationToken)
        {
            _isDisconnected = false;
            try
            {
                var attempts = 0;
                while (true)
                {
                    // The counter also rises on passes spent offline, so it grows during both
                    // failures and waits for a network.
                    attempts++;
                    if (cancellationToken.IsCancellationRequested)
                    {
                        UpdateStatus("Connection attempt canceled.");
                        return;
                    }

                    if (IsConnectedToInternet())
                    {
                        try
                        {
                            await Connect(cancellationToken);
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Backoff grows by 10 seconds per attempt up to one minute: attempt 1
                            // waits 10000 ms, attempt 3 waits 30000 ms, attempt 6 and later wait
                            // 60000 ms.
                            var delay = Math.Min(60000, attempts * 10000);
                            UpdateStatus($"Error trying to set up push subscription: {ex.Message}, retrying after {delay}ms");
                            await Task.Delay(delay, cancellationToken);

                            // Once the 11th attempt has failed and its delay has passed, Config is
                            // dropped and the count restarts, so the next Connect registers new
                            // credentials instead of reusing stored ones.
                            if (attempts > 10)
                            {
                                UpdateStatus("Clearing existing config before retrying");
                                attempts = 0;
                                this.Config = null;
                            }
                        }
                    }
                    else
                    {
                        // Offline: wait a minute and check again; the counter was still raised on
                        // this pass.
                        await Task.Delay(60000, cancellationToken);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                UpdateStatus("Connection retry attempt canceled.");
            }
        }

        /// <summary>
        /// Builds Credentials from Config when it exists, otherwise registers new keys. It then
        /// refreshes an old FCM token, checks in with GCM, raises the token events and opens the
        /// TLS connection, which blocks while messages are read. Throwing here sends AttemptConnect
        /// into its backoff.
        /// </summary>
        public async Task Connect(CancellationToken cancellationToken)
        {
            this.UpdateStatus("Preparing to Listen");

            var fcm = new FCM(this._appId, this._projectId, this._apiKey);

            if (this.Config != null)
            {
                this.Credentials = new FCMCredentials
                {
                    fcm = this.Config.fcm,
                    gcm = this.Config.gcm,
                    keys = WebPushCrypto.CreateKeysFromExports(this.Config.keys),
                    fisAuth = this.Config.fisAuth,
                };
            }

            // The || short-circuit reads Credentials only when Config is non-null, which is
            // exactly when they were rebuilt above; a config with an empty fisAuth is treated like
            // no config.
            if (this.Config == null || string.IsNullOrEmpty(this.Credentials.fisAuth))
            {
                this.UpdateStatus("No valid config, getting new credentials.");

                var keys = WebPushCrypto.CreateKeys();
                Credentials = await fcm.Register(keys);
                // A registration without an FCM token throws, which AttemptConnect reports and
                // retries.
                if (string.IsNullOrEmpty(Credentials.fcm.token))
                {
                    throw new Exception("Failed to get FCM token.");
                }

                // A cancellation here returns before Config is replaced, so the new registration
                // is discarded.
                if (cancellationToken.IsCancellationRequested)
                {
                    UpdateStatus("Connection attempt canceled.");
                    return;
                }


                // The new Config is not written out yet; ConfigChanged publishes it once the login
                // response succeeds.
                this.Config = new MCSConfig
                {
                    fcm = Credentials.fcm,
                    gcm = Credentials.gcm,
                    keys = WebPushCrypto.KeysToExportConfig(keys),
                    fisAuth = Credentials.fisAuth,

                };

                InitializePersistentIds();
            }
            else
            {
                this.UpdateStatus("Found config, using credentials.");

                // Refresh when createTime is missing or at least TokenThresholdHours old; on an
                // empty returned token the stored one is kept and the connection goes on.
                if (this.Credentials.fcm.createTime == null || (DateTime.UtcNow - this.Credentials.fcm.createTime.Value).TotalHours >= TokenThresholdHours)
                {
                    this.UpdateStatus($"FCM token is older than {TokenThresholdHours} hours, refeshing token.");
                    var fcmToken = await fcm.GetToken(this.Credentials.gcm, this.Credentials.keys, this.Credentials.fisAuth);
                    if (string.IsNullOrEmpty(fcmToken.token))
                    {
                        this.UpdateStatus("Failed to get FCM token, reusing existing token");
                    }
                    else
                    {
                        this.Credentials.fcm = fcmToken;
                        this.Config.fcm = this.Credentials.fcm;
                    }
                }
            }

            this.UpdateStatus("Refreshing tokens.");
            // Check-in uses the androidId and securityToken of the current credentials, whether
            // loaded or newly registered.
            await VelveNex.GCM.checkIn(this.Credentials.gcm.androidId, this.Credentials.gcm.securityToken, null);

            if (cancellationToken.IsCancellationRequested)
            {
                UpdateStatus("Connection attempt canceled.");
                return;
            }

            // Token events fire after check-in and before the TLS connection opens, so subscribers
            // get the tokens even if the connection later fails.
            this.GCMConnected?.Invoke(this, this.Credentials.gcm.token);
            this.FCMConnected?.Invoke(this, this.Credentials.fcm.token);

            this.UpdateStatus("Connect to mtalk.");

            OpenTcpClient(cancellationToken);
        }

        /// <summary>
        /// Opens the TCP and TLS connection, logs in, reads the version and first frame, then
        /// enters the read loop. It returns when that loop ends, when TLS authentication fails, or
        /// after a cancelled reopen; other exceptions propagate to Connect. A failed authentication
        /// returns normally, so AttemptConnect counts the attempt as done and does not retry.
        /// </summary>
        private void OpenTcpClient(CancellationToken cancellationToken)
        {
            DisposeCurrentSslStream();
            // The constructor connects at once; a connect failure throws here, outside the try,
            // and reaches AttemptConnect's retry loop.
            TcpClient client = new TcpClient(this._url, this._port);

            this.UpdateStatus("Init TLS.");
            _sslStream = CreateSslStream(client);

            try
            {
                if (AuthenticateSslStream(client))
                {
                    this.UpdateStatus("Logging in.");
                    // The login frame carries the version byte before its tag; GetVersion likewise
                    // expects a version byte before the first frame the server sends.
                    SendMessage(MCSProtoTag.kLoginRequestTag, GetLoginRequest(), true);
                    // The buffer is emptied first and then wrapped in a fresh CodedInputStream, so
                    // the version byte is read at offset 0.
                    ResetMessageData();
                    this.ResetForNextMessage();
                    // Reads the version byte plus the first frame's header and body, and handles
                    // that frame before the loop starts.
                    this.GetVersion();
                    this.ListenForMessages();

                }
            }
            catch (IOException ex)
            {
                // On an IOException the client is nulled so finally does not dispose it twice,
                // then the connection is reopened at once by calling this method again, unless
                // this connection was canceled by a disconnect or reset.
                client.Dispose();
                client = null;
                this.HandleTcpException(ex);
                if (!cancellationToken.IsCancellationRequested)
                    OpenTcpClient(cancellationToken);
            }
            finally
            {
                client?.Dispose();
            }
        }

        private void DisposeCurrentSslStream()
        {
            if (_sslStream != null)
            {
                _sslStream.Dispose();
                _sslStream = null;
            }
        }

        /// <summary>
        /// leaveInnerStreamOpen is false, so disposing the SslStream also closes the network
        /// stream; server certificates are checked by ValidateServerCertificate.
        /// </summary>
        private SslStream CreateSslStream(TcpClient client)
        {
            return new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
        }

        /// <summary>
        /// Authenticates with _url as the server name, TLS 1.2 or 1.3, no client certificates and
        /// no revocation check. Only AuthenticationException, which includes a rejected
        /// certificate, is caught; an IOException during the handshake reaches the catch in
        /// OpenTcpClient.
        /// </summary>
        private bool AuthenticateSslStream(TcpClient client)
        {
            try
            {
                _sslStream.AuthenticateAsClient(this._url, null, SslProtocols.Tls12 | SslProtocols.Tls13, checkCertificateRevocation: false);

                this.UpdateStatus("Authenticated TLS.");

                return true;
            }
            catch (AuthenticationException ex)
            {
                this.HandleTcpException(ex);
                return false;
            }
        }

        /// <summary>
        /// Reports the exception type, message and inner messages, unless Disconnect has run, in
        /// which case nothing is reported.
        /// </summary>
        private void HandleTcpException(Exception exception)
        {
            if (!_isDisconnected)
            {
                this.UpdateStatus(exception.GetType().Name + ": " + exception.Message);
                LogInnerExceptions(exception);
            }
        }

        /// <summary>
        /// Walks the InnerException chain one level at a time and reports each message; the caller
        /// reports the outer message.
        /// </summary>
        private void LogInnerExceptions(Exception exception)
        {
            Exception innerException = exception.InnerException;
            while (innerException != null)
            {
                this.UpdateStatus($"{innerException.Message}");
                innerException = innerException.InnerException;
            }
        }

        /// <summary>
        /// Starts a connection with an empty buffer so no bytes from an earlier connection are
        /// taken as frame data.
        /// </summary>
        private void ResetMessageData()
        {
            _messageDataLength = 0;
            _messageSize = 0;
            _messageData = new Byte[128000];
            _messageStart = 0;
        }

        /// <summary>
        /// Accepts a certificate only when there are no policy errors. Otherwise it logs each chain
        /// element's friendly name, or the certificate text when the name is empty, with its
        /// statuses, and returns false, which makes AuthenticateAsClient throw
        /// AuthenticationException.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            Logger.Info($"Certificate error: {sslPolicyErrors}");
            Logger.Info("ChainElements");
            //Output the ChainElements for troubleshooting.
            var enumerator = chain.ChainElements.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var element = enumerator.Current;
                Logger.Info((string.IsNullOrEmpty(element.Certificate.FriendlyName) ? element.Certificate.ToString() : element.Certificate.FriendlyName) + ": " + string.Join(",", element.ChainElementStatus));
            }

            // Do not allow this client to communicate with unauthenticated servers.
            return false;
        }

        /// <summary>
        /// Moves bytes read past the current frame to the start of a new buffer. Example: 50 bytes
        /// buffered with _messageStart 3 and _messageSize 40 give remainingsize 7, copied from
        /// offset 43 (3 + 40), and _messageDataLength becomes 7. With every counter zero, as after
        /// ResetMessageData, nothing is copied.
        /// </summary>
        private void ResetForNextMessage()
        {
            var remainingsize = _messageDataLength - _messageSize - _messageStart;
            MessageDebug($"ResetForNextMessage: remainingsize: {remainingsize}");

            var newdata = new byte[128000];

            Array.Copy(_messageData, _messageDataLength - remainingsize, newdata, 0, remainingsize);

            _messageTag = MCSProtoTag.kHeartbeatPingTag;
            _messageSize = 0;
            _messageDataLength = remainingsize;
            _messageData = newdata;

            // The stream must wrap the new array, since later reads write into _messageData and
            // header parsing reads through this stream from offset 0.
            _codedInputStream = new CodedInputStream(_messageData);

            _messageStart = 0;
        }

        /// <summary>
        /// Each pass carries leftover bytes forward, reads one header and one body, and handles the
        /// frame; an exception from a read, such as the IOException for a closed connection, leaves
        /// the loop.
        /// </summary>
        private void ListenForMessages()
        {

            while (_sslStream.CanRead)
            {
                this.ResetForNextMessage();
                MessageDebug("GetMessageTagAndSize.Start");
                this.GetMessageTagAndSize();
                MessageDebug("GetMessageTagAndSize.End");
                MessageDebug("GetMessageData.Start");
                this.GetMessageData();
                MessageDebug("GetMessageData.End");
            }
        }

        /// <summary>
        /// Maps each tag to its protobuf parser; an unknown tag throws, which OnGotMessageBytes
        /// reports, and the frame is still skipped because its size is already known.
        /// </summary>
        private IMessage BuildProtoBufFromTag(MCSProtoTag tag, byte[] data)
        {
            switch (tag)
            {
                case MCSProtoTag.kHeartbeatPingTag: return HeartbeatPing.Parser.ParseFrom(data);
                case MCSProtoTag.kHeartbeatAckTag: return HeartbeatAck.Parser.ParseFrom(data);
                case MCSProtoTag.kLoginRequestTag: return LoginRequest.Parser.ParseFrom(data);
                case MCSProtoTag.kLoginResponseTag: return LoginResponse.Parser.ParseFrom(data);
                case MCSProtoTag.kCloseTag: return Close.Parser.ParseFrom(data);
                case MCSProtoTag.kIqStanzaTag: return IqStanza.Parser.ParseFrom(data);
                case MCSProtoTag.kDataMessageStanzaTag: return DataMessageStanza.Parser.ParseFrom(data);
                case MCSProtoTag.kStreamErrorStanzaTag: return StreamErrorStanza.Parser.ParseFrom(data);
            }

            throw new Exception("unknown tag");
        }

        private void GetVersion()
        {
            // Version byte, tag byte and a length varint of 1 to 5 bytes: 3 to 7 bytes. After the
            // header is parsed, GetMessageData reads and handles the first body.
            int min_bytes_needed = 3;
            int max_bytes_needed = 7;

            ReadFromStream(min_bytes_needed, max_bytes_needed, () => this.OnGotVersion());

            GetMessageData();
        }

        private void GetMessageTagAndSize()
        {
            // The tag byte plus a length varint of 1 to 5 bytes: 2 to 6 bytes. Each buffered
            // varint byte with its high bit set means one more byte is needed.
            int min_bytes_needed = 2;
            int max_bytes_needed = 6;
            // Example: a buffered tag byte followed by 0x80, 0x81, 0x02 gives 2, then 3 because
            // 0x80 has the high bit, then 4 because 0x81 does too, and stops at 0x02. Only bytes
            // already buffered are inspected.
            while (min_bytes_needed < max_bytes_needed && min_bytes_needed <= _messageDataLength && (_messageData[min_bytes_needed - 1] & 0x80) != 0)
                min_bytes_needed++;

            ReadFromStream(min_bytes_needed, max_bytes_needed, () => this.OnGotMessageTagAndSize());
        }

        private void GetMessageData()
        {
            // A body of any size is read into _messageData, which holds 128000 bytes. When the
            // body is already in the buffer, it is parsed without reading from the stream.
            var minsize = _messageSize;
            var maxsize = _messageSize;
            // Example: _messageStart 3, _messageDataLength 50 and size 40 leave 47 buffered body
            // bytes, enough to parse at once; size 1000 needs reads until 1003 bytes are buffered.
            if (minsize > _messageDataLength - _messageStart)
            {
                MessageDebug("Need extra data");
                // The buffer also holds the header, so the body is complete at _messageStart + size.
                this.ReadFromStream((int)_messageStart + minsize, maxsize, () => this.OnGotMessageBytes());
            }
            else
            {
                MessageDebug("Data available");
                OnGotMessageBytes();
            }
        }

        /// <summary>
        /// Reads into _messageData at _messageDataLength until the total buffered count, including
        /// bytes left over from earlier reads, reaches min_bytes_needed; when the buffer already
        /// holds that many, nothing is read. A read of 0 bytes means the server closed the
        /// connection and throws an IOException. Each Read asks for at most
        /// max minus what this call has already read, so a single call never takes more than
        /// max_bytes_needed bytes. This matters because the bytes that follow belong to the next
        /// frame section.
        /// </summary>
        private void ReadFromStream(int min_bytes_needed, int max_bytes_needed, Action afterRead)
        {
            var totalbytesread = 0;

            MessageDebug($"ReadFromStream: min_bytes_needed: {min_bytes_needed}, max_bytes_needed: {max_bytes_needed}");
            MessageDebug("Waiting...");

            while (_messageDataLength < min_bytes_needed)
            {
                // Each pass asks for what is left of the maximum for this call; with max 1000 and
                // 600 already read in this call, it asks for 400.
                var buffer = new byte[max_bytes_needed - totalbytesread];
                var bytesRead = _sslStream.Read(buffer, 0, (max_bytes_needed - totalbytesread));
                if (bytesRead == 0)
                {
                    throw new IOException("The server closed the connection.");
                }
                totalbytesread = totalbytesread + bytesRead;

                // The whole temporary array is copied, but only bytesRead bytes are counted, so
                // unfilled zeros lie past _messageDataLength and are overwritten by the next read.
                buffer.CopyTo(_messageData, _messageDataLength);
                _messageDataLength = _messageDataLength + bytesRead;
            }

            MessageDebug($"ReadFromStream complete: _messageDataLength: {_messageDataLength}");

            afterRead();
        }

        /// <summary>
        /// Copies the body out of the shared buffer, parses it by tag and dispatches it. Any
        /// exception, such as a parse error, missing app data or failed decryption, is reported and
        /// swallowed, so the read loop moves on to the next frame.
        /// </summary>
        private void OnGotMessageBytes()
        {
            try
            {
                var data = new byte[_messageSize];
                Array.Copy(_messageData, _messageStart, data, 0, _messageSize);

                var message = this.BuildProtoBufFromTag(_messageTag, data);
                UpdateStatus($"Received message {_messageTag} at {DateTime.Now:HH:mm:ss}");

                // Runs for every frame: the as-cast yields null for other message types, which
                // HandleHeartbeatAck turns into id 0 and ignores.
                this.HandleHeartbeatAck(message as HeartbeatAck);

                // Tags not listed here are parsed and reported only.
                switch (_messageTag)
                {
                    case MCSProtoTag.kHeartbeatPingTag:
                        this.HandleHeartbeatPing((HeartbeatPing)message);
                        break;
                    case MCSProtoTag.kLoginResponseTag:
                        this.HandleLoginResponse((LoginResponse)message);
                        break;
                    case MCSProtoTag.kDataMessageStanzaTag:
                        this.HandleDataMessage((DataMessageStanza)message);
                        break;
                }
            }
            catch (Exception ex)
            {
                this.UpdateStatus("Error processing message: " + ex.Message);
            }

        } //OnGotMessageBytes

        /// <summary>
        /// Answers a server ping with an ack echoing the ping's LastStreamIdReceived.
        /// </summary>
        private void HandleHeartbeatPing(HeartbeatPing message)
        {
            this.SendMessage(MCSProtoTag.kHeartbeatAckTag, new HeartbeatAck
            {
                LastStreamIdReceived = message.LastStreamIdReceived
            });
        }

        /// <summary>
        /// Only ids above zero reach the heartbeat manager, so a null message or a zero id has no
        /// effect.
        /// </summary>
        private void HandleHeartbeatAck(HeartbeatAck message)
        {
            var id = message?.LastStreamIdReceived ?? 0;
            if (id > 0)
            {
                UpdateStatus($"Received heartbeat ack: {id}");
                _heartbeatManager.ReceiveAck(id);
            }
        }

        /// <summary>
        /// Success means an empty or missing error message. The stored persistent ids were sent in
        /// the login request, so they are cleared and the config is saved; then heartbeats start
        /// from the server's LastStreamIdReceived.
        /// </summary>
        private void HandleLoginResponse(LoginResponse message)
        {
            if (string.IsNullOrEmpty(message.Error?.Message))
            {
                this.Config.persistentIds.Clear();
                this.ConfigChanged();
                _heartbeatManager.Start(message.LastStreamIdReceived);
                MCSListenerStatus?.Invoke(this, "Listening for messages");
                MCSListenerConnected?.Invoke(this, JsonConvert.SerializeObject(this.Config));
            }
            else
            {
                MCSListenerStatus?.Invoke(this, "Error logging in: " + message.Error.Message);
            }
        }

        /// <summary>
        /// Reads the key and salt from the app data, decrypts the raw body with the stored keys,
        /// records the persistent id and saves the config before raising MessageReceived.
        /// </summary>
        private void HandleDataMessage(DataMessageStanza message)
        {
            var cryptoKey = message.AppData.FirstOrDefault(item => item.Key.Equals("crypto-key"));
            if (cryptoKey == null)
            {
                throw new Exception("crypto-key is missing");
            }
            var cryptoValue = cryptoKey.Value;

            var encryption = message.AppData.FirstOrDefault(item => item.Key.Equals("encryption"));
            if (encryption == null)
            {
                throw new Exception("salt is missing");
            }
            var saltValue = encryption.Value;

            // Substring drops a fixed 5-character prefix from the salt value and a 3-character
            // prefix from the key value; a shorter value throws, which OnGotMessageBytes reports.
            var salt = Convert.FromBase64String(WebPushCrypto.DecodeBase64(saltValue.Substring(5)));
            var cryptoKeyBytes = Convert.FromBase64String(WebPushCrypto.DecodeBase64(cryptoValue.Substring(3)));

            var decryptedMessage = WebPushCrypto.Decrypt(message.RawData.ToByteArray(), cryptoKeyBytes, salt, this.Credentials.keys);
            var decryptedMessageString = Encoding.UTF8.GetString(decryptedMessage);

            // A persistent id is added once and a repeated id is not duplicated, though
            // ConfigChanged still runs for every message.
            if (!string.IsNullOrEmpty(message.PersistentId) && !this.Config.persistentIds.Contains(message.PersistentId))
            {
                this.Config.persistentIds.Add(message.PersistentId);
            }
            this.ConfigChanged();

            // Raised after ConfigChanged, so if writing the config file throws, the message is
            // reported as an error and not delivered.
            MessageReceived?.Invoke(this, decryptedMessageString);

        }

        /// <summary>
        /// Reads the tag byte straight from the buffer at the stream's Position, steps past it,
        /// then decodes the length varint; the Position after that is where the body starts.
        /// </summary>
        private void OnGotMessageTagAndSize()
        {
            this._messageTag = (MCSProtoTag)this._messageData[this._codedInputStream.Position];
            // ReadBool is used only to advance: for a byte below 0x80 it consumes exactly one
            // byte.
            this._codedInputStream.ReadBool();
            this._messageSize = this._codedInputStream.ReadLength();
            this._messageStart = this._codedInputStream.Position;

            MessageDebug(string.Format("OnGotMessageTagAndSize: _messageDataLength: {0}, _messageTag: {1}, _messageSize: {2}, _messageStart: {3}, isAtEnd: {4}", this._messageDataLength, this._messageTag, this._messageSize, _messageStart, this._codedInputStream.IsAtEnd));
        }

        /// <summary>
        /// The server's first frame is preceded by a version byte; a value below kMCSVersion other
        /// than 38 is rejected. That exception is not an IOException, so it leaves OpenTcpClient
        /// and reaches AttemptConnect's retry loop.
        /// </summary>
        private void OnGotVersion()
        {
            var version = this._messageData[this._codedInputStream.Position];
            this._codedInputStream.ReadBool();

            if (version < MCSConsts.kMCSVersion && version != 38)
            {
                throw new Exception($"Invalid GCM version response: {version}");
            }

            this.OnGotMessageTagAndSize();
        }

        /// <summary>
        /// Builds the login from the GCM androidId and securityToken and lists every stored
        /// persistent id, so ids received earlier are reported to the server.
        /// </summary>
        private LoginRequest GetLoginRequest()
        {
            var chromeVersion = "chrome-63.0.3234.0";
            var request = new LoginRequest
            {
                AdaptiveHeartbeat = false,
                AuthService = LoginRequest.Types.AuthService.AndroidId,
                AuthToken = this.Credentials.gcm.securityToken.ToString(),
                Id = chromeVersion,
                Domain = "mcs.android.com",
                DeviceId = $"android-{Credentials.gcm.androidId:x}",
                NetworkType = 1,
                Resource = this.Credentials.gcm.androidId.ToString(),
                User = this.Credentials.gcm.androidId.ToString(),
                UseRmq2 = true
            };

            request.Setting.Add(new Setting
            {
                Name = "new_vc",
                Value = "1"
            });

            request.ReceivedPersistentId.Clear();
            request.ReceivedPersistentId.AddRange(this.Config.persistentIds);

            return request;
        }

        /// <summary>
        /// Frames a message as an optional version byte, the tag byte, then WriteDelimitedTo's
        /// varint length and body, written in one Write and flushed. With no stream it triggers
        /// ResetConnection and sends nothing.
        /// </summary>
        private void SendMessage(MCSProtoTag tag, IMessage message, bool includeVersion = false)
        {
            if (_sslStream == null)
            {
                this.UpdateStatus("Failed to SendMessage, SSLStream is null.");
                this.ResetConnection();
                return;
            }
            using (var stream = new MemoryStream())
            {
                if (includeVersion)
                {
                    stream.WriteByte(MCSConsts.kMCSVersion);
                }

                stream.WriteByte((byte)tag);
                message.WriteDelimitedTo(stream);

                _sslStream.Write(stream.ToArray());
                _sslStream.Flush();
            }
        }


        /// <summary>
        /// Releases the heartbeat manager, then unsubscribes from and releases the power manager;
        /// it does not close the TLS stream, which Disconnect does. Requires Initialize to have
        /// run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _heartbeatManager.Dispose();   
                    _powerManager.PowerStatusChanged -= HandleSystemResume;
                    _powerManager.Dispose();
                    _powerManager = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
