// Stand-in for the push service that VelveNex talks to, on loopback: check-in, register3, Firebase
// installations and FCM registrations over HTTPS (reached as an HTTP proxy that takes CONNECT and
// serves those hosts itself), the MCS listener over TLS, and a plain "POST /send?token=…" on the
// proxy port that pushes each line of its body to the client holding that FCM token, encrypted in
// the web-push "aesgcm" encoding with that client's keys ("&then=ping" adds a heartbeat ping to the
// same write, "&then=close" ends the connection after them), and "POST /register3?error=CODE" that
// makes the next register3 answer "Error=CODE". Its certificates are signed by a CA of its own,
// written to <dir>/ca.pem for `cert-sync --user`.
//
//   mono PushService.exe <dir> [proxy port, default 18080] [MCS port, default 15228]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using CheckinProto;
using Google.Protobuf;
using McsProto;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using VelveNex;

namespace PushService
{
    class Program
    {
        static readonly string[] Hosts = { "android.clients.google.com", "firebaseinstallations.googleapis.com", "fcmregistrations.googleapis.com", "localhost" };
        static readonly SecureRandom Random = new SecureRandom();
        static readonly object Lock = new object();
        static X509Certificate2 serverCertificate;

        class Registration { public ulong AndroidId; public string Auth, P256dh; }
        class Pending { public string PersistentId; public byte[] Frame; }

        static readonly Dictionary<ulong, ulong> devices = new Dictionary<ulong, ulong>();
        static readonly Dictionary<string, ulong> gcmTokens = new Dictionary<string, ulong>();
        static readonly HashSet<string> fisTokens = new HashSet<string>();
        static readonly Dictionary<string, Registration> fcmTokens = new Dictionary<string, Registration>();
        static readonly Dictionary<ulong, Stream> connections = new Dictionary<ulong, Stream>();
        static readonly Dictionary<ulong, List<Pending>> unacknowledged = new Dictionary<ulong, List<Pending>>();
        static string registerError;

        static void Main(string[] args)
        {
            var dir = args.Length > 0 ? args[0] : ".";
            var proxyPort = args.Length > 1 ? int.Parse(args[1]) : 18080;
            var mcsPort = args.Length > 2 ? int.Parse(args[2]) : 15228;
            Directory.CreateDirectory(dir);
            serverCertificate = MakeCertificates(Path.Combine(dir, "ca.pem"));
            var proxy = new TcpListener(IPAddress.Loopback, proxyPort);
            var mcs = new TcpListener(IPAddress.Loopback, mcsPort);
            proxy.Start();
            mcs.Start();
            new Thread(() => Accept(mcs, ServeMcs)) { IsBackground = true }.Start();
            Log($"listening: proxy http://127.0.0.1:{proxyPort}, MCS localhost:{mcsPort}, CA {Path.GetFullPath(Path.Combine(dir, "ca.pem"))}");
            Accept(proxy, ServeProxy);
        }

        static void Log(string line)
        {
            lock (Lock) Console.WriteLine(line);
        }

        static void Accept(TcpListener listener, Action<TcpClient> serve)
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() =>
                {
                    try { using (client) serve(client); }
                    catch (Exception e) when (e is IOException || e is AuthenticationException || e is ObjectDisposedException || e.InnerException is ObjectDisposedException) { }
                    catch (Exception e) { Log("error: " + e.Message); }
                }) { IsBackground = true }.Start();
            }
        }

        // A CA of its own, and a server certificate for the hosts it serves, localhost and 127.0.0.1.
        static X509Certificate2 MakeCertificates(string caPath)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(Random, 2048));
            var caKey = generator.GenerateKeyPair();
            var caName = new X509Name("CN=Push Service Stand-in CA");
            var ca = new X509V3CertificateGenerator();
            ca.SetSerialNumber(BigInteger.ProbablePrime(64, Random));
            ca.SetIssuerDN(caName);
            ca.SetSubjectDN(caName);
            ca.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            ca.SetNotAfter(DateTime.UtcNow.AddYears(1));
            ca.SetPublicKey(caKey.Public);
            ca.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            ca.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));
            var caCert = ca.Generate(new Asn1SignatureFactory("SHA256WITHRSA", caKey.Private));
            File.WriteAllText(caPath, "-----BEGIN CERTIFICATE-----\n" +
                Convert.ToBase64String(caCert.GetEncoded(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");

            var key = generator.GenerateKeyPair();
            var leaf = new X509V3CertificateGenerator();
            leaf.SetSerialNumber(BigInteger.ProbablePrime(64, Random));
            leaf.SetIssuerDN(caName);
            leaf.SetSubjectDN(new X509Name("CN=localhost"));
            leaf.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            leaf.SetNotAfter(DateTime.UtcNow.AddYears(1));
            leaf.SetPublicKey(key.Public);
            var names = Hosts.Select(h => new GeneralName(GeneralName.DnsName, h)).ToList();
            names.Add(new GeneralName(GeneralName.IPAddress, "127.0.0.1"));
            leaf.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(names.ToArray()));
            leaf.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
            var cert = leaf.Generate(new Asn1SignatureFactory("SHA256WITHRSA", caKey.Private));

            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("server", new AsymmetricKeyEntry(key.Private), new[] { new X509CertificateEntry(cert), new X509CertificateEntry(caCert) });
            using (var pfx = new MemoryStream())
            {
                store.Save(pfx, "standin".ToCharArray(), Random);
                return new X509Certificate2(pfx.ToArray(), "standin", X509KeyStorageFlags.Exportable);
            }
        }

        static SslStream ServerTls(Stream inner)
        {
            var tls = new SslStream(inner, false);
            tls.AuthenticateAsServer(serverCertificate, false, SslProtocols.Tls12, false);
            return tls;
        }

        static string ReadLine(Stream stream)
        {
            var line = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') line.Add((byte)b);
            return b < 0 && line.Count == 0 ? null : Encoding.ASCII.GetString(line.ToArray());
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var data = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(data, read, count - read)) <= 0) throw new IOException("connection closed");
            return data;
        }

        class Request { public string Method, Target, Host; public Dictionary<string, string> Headers; public byte[] Body; }

        static Request ReadRequest(Stream stream)
        {
            var first = ReadLine(stream);
            if (string.IsNullOrEmpty(first)) return null;
            var parts = first.Split(' ');
            var request = new Request { Method = parts[0], Target = parts[1], Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
            for (var line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
            {
                var colon = line.IndexOf(':');
                request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            request.Headers.TryGetValue("Host", out request.Host);
            request.Host = request.Host?.Split(':')[0];
            if (request.Headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            request.Headers.TryGetValue("Content-Length", out var length);
            request.Body = ReadExactly(stream, length == null ? 0 : int.Parse(length));
            return request;
        }

        static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        static void Respond(Stream stream, int status, string contentType, byte[] body)
        {
            var head = $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\nContent-Type: {contentType}\r\nContent-Length: {body.Length}\r\n\r\n";
            Write(stream, Encoding.ASCII.GetBytes(head).Concat(body).ToArray());
        }

        static void Respond(Stream stream, int status, string text) => Respond(stream, status, "text/plain", Encoding.UTF8.GetBytes(text));

        // CONNECT opens a tunnel to one of the hosts it serves itself; POST /send pushes messages.
        static void ServeProxy(TcpClient client)
        {
            var stream = client.GetStream();
            var request = ReadRequest(stream);
            if (request == null) return;
            if (request.Method == "CONNECT")
            {
                Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                using (var tls = ServerTls(stream))
                    for (var inner = ReadRequest(tls); inner != null; inner = ReadRequest(tls))
                        Serve(tls, inner);
                return;
            }
            if (request.Method == "POST" && request.Target.StartsWith("/send?"))
                Send(stream, request);
            else if (request.Method == "POST" && request.Target.StartsWith("/register3?error="))
            {
                lock (Lock) registerError = request.Target.Substring(17);
                Respond(stream, 200, "next register3: Error=" + registerError);
            }
            else
                Respond(stream, 404, "not found");
        }

        static void Serve(Stream stream, Request request)
        {
            var path = request.Target.Split('?')[0];
            if (request.Host == "android.clients.google.com" && path == "/checkin")
                Checkin(stream, request);
            else if (request.Host == "android.clients.google.com" && path == "/c2dm/register3")
                Register(stream, request);
            else if (request.Host == "firebaseinstallations.googleapis.com" && path.EndsWith("/installations"))
                Installation(stream, request);
            else if (request.Host == "fcmregistrations.googleapis.com" && path.Contains("/registrations"))
                FcmRegistration(stream, request);
            else
                Respond(stream, 404, "not found");
        }

        static ulong NewId()
        {
            var bytes = new byte[8];
            Random.NextBytes(bytes);
            return BitConverter.ToUInt64(bytes, 0) >> 1;
        }

        static string NewToken(int length = 24)
        {
            var bytes = new byte[length];
            Random.NextBytes(bytes);
            return Base64Url(bytes);
        }

        // A new device for id 0 (or an unknown one), the same device again for a known id and token.
        static void Checkin(Stream stream, Request request)
        {
            var checkin = AndroidCheckinRequest.Parser.ParseFrom(request.Body);
            ulong androidId = (ulong)checkin.Id, securityToken = checkin.SecurityToken;
            lock (Lock)
            {
                if (!devices.TryGetValue(androidId, out var known) || known != securityToken)
                {
                    androidId = NewId();
                    securityToken = NewId();
                    devices[androidId] = securityToken;
                    Log($"checkin: new device {androidId}");
                }
                else
                    Log($"checkin: device {androidId} again");
            }
            var response = new AndroidCheckinResponse { StatsOk = true, AndroidId = androidId, SecurityToken = securityToken, TimeMsec = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            Respond(stream, 200, "application/x-protobuf", response.ToByteArray());
        }

        static ulong? CheckedInDevice(Request request)
        {
            if (!request.Headers.TryGetValue("Authorization", out var authorization) || !authorization.StartsWith("AidLogin ")) return null;
            var parts = authorization.Substring(9).Split(':');
            lock (Lock)
                return parts.Length == 2 && ulong.TryParse(parts[0], out var id) && ulong.TryParse(parts[1], out var token)
                    && devices.TryGetValue(id, out var known) && known == token ? id : (ulong?)null;
        }

        static void Register(Stream stream, Request request)
        {
            var form = Encoding.ASCII.GetString(request.Body).Split('&').Select(p => p.Split('='))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p.Length > 1 ? p[1].Replace('+', ' ') : ""));
            var device = CheckedInDevice(request);
            if (device == null || !form.ContainsKey("app") || !form.ContainsKey("X-subtype") || !form.ContainsKey("sender")
                || !form.TryGetValue("device", out var id) || id != device.ToString())
            {
                Log("register3: refused");
                Respond(stream, 401, "Error=AUTHENTICATION_FAILED");
                return;
            }
            string error;
            lock (Lock) { error = registerError; registerError = null; }
            if (error != null)
            {
                Log("register3: Error=" + error);
                Respond(stream, 200, "Error=" + error);
                return;
            }
            var token = NewToken(16) + ":" + NewToken(48);
            lock (Lock) gcmTokens[token] = device.Value;
            Log($"register3: device {device} for {form["X-subtype"]}");
            Respond(stream, 200, "token=" + token);
        }

        static void Installation(Stream stream, Request request)
        {
            // Any non-empty x-goog-api-key is accepted here and the request body is never read,
            // whereas the real Firebase Installations service checks the key against a project.
            if (!request.Headers.TryGetValue("x-goog-api-key", out var key) || string.IsNullOrEmpty(key))
            {
                Respond(stream, 403, "application/json", Encoding.UTF8.GetBytes("{\"error\":{\"code\":403,\"message\":\"API key missing\"}}"));
                return;
            }
            var fid = NewToken(16);
            var token = NewToken(48);
            lock (Lock) fisTokens.Add(token);
            Log($"installations: {fid}");
            var json = new JObject { ["name"] = request.Target.TrimStart('/') + "/" + fid, ["fid"] = fid, ["refreshToken"] = NewToken(),
                ["authToken"] = new JObject { ["token"] = token, ["expiresIn"] = "604800s" } };
            Respond(stream, 200, "application/json", Encoding.UTF8.GetBytes(json.ToString()));
        }

        static void FcmRegistration(Stream stream, Request request)
        {
            request.Headers.TryGetValue("x-goog-firebase-installations-auth", out var fis);
            var web = JObject.Parse(Encoding.UTF8.GetString(request.Body))["web"];
            var endpoint = (string)web?["endpoint"] ?? "";
            ulong device;
            lock (Lock)
                if (fis == null || !fis.StartsWith("FIS ") || !fisTokens.Contains(fis.Substring(4))
                    || !gcmTokens.TryGetValue(endpoint.Substring(endpoint.LastIndexOf('/') + 1), out device))
                {
                    Respond(stream, 401, "application/json", Encoding.UTF8.GetBytes("{\"error\":{\"code\":401,\"message\":\"not authorized\"}}"));
                    return;
                }
            var token = NewToken(16) + ":" + NewToken(64);
            lock (Lock) fcmTokens[token] = new Registration { AndroidId = device, Auth = (string)web["auth"], P256dh = (string)web["p256dh"] };
            Log($"registrations: device {device} token {token}");
            var json = new JObject { ["name"] = "registrations/" + NewToken(8), ["token"] = token, ["web"] = web };
            Respond(stream, 200, "application/json", Encoding.UTF8.GetBytes(json.ToString()));
        }

        static byte[] Frame(MCSProtoTag tag, IMessage message)
        {
            using (var frame = new MemoryStream())
            {
                frame.WriteByte((byte)tag);
                message.WriteDelimitedTo(frame);
                return frame.ToArray();
            }
        }

        static void ServeMcs(TcpClient client)
        {
            using (var tls = ServerTls(new NetworkStream(client.Client, true)))
            {
                var version = tls.ReadByte();
                ulong device = 0;
                try
                {
                    while (true)
                    {
                        var tag = tls.ReadByte();
                        if (tag < 0) return;
                        var body = ReadExactly(tls, ReadVarint(tls));
                        switch ((MCSProtoTag)tag)
                        {
                            case MCSProtoTag.kLoginRequestTag:
                                device = Login(tls, version, LoginRequest.Parser.ParseFrom(body));
                                break;
                            case MCSProtoTag.kHeartbeatPingTag:
                                var ping = HeartbeatPing.Parser.ParseFrom(body);
                                Log($"heartbeat from device {device}");
                                lock (tls) Write(tls, Frame(MCSProtoTag.kHeartbeatAckTag, new HeartbeatAck { LastStreamIdReceived = ping.LastStreamIdReceived }));
                                break;
                        }
                    }
                }
                finally
                {
                    lock (Lock)
                        if (connections.TryGetValue(device, out var current) && current == tls) connections.Remove(device);
                }
            }
        }

        static int ReadVarint(Stream stream)
        {
            int value = 0;
            for (int shift = 0; ; shift += 7)
            {
                var b = stream.ReadByte();
                if (b < 0) throw new IOException("connection closed");
                value |= (b & 0x7f) << shift;
                if ((b & 0x80) == 0) return value;
            }
        }

        // Checked against the check-in records; messages not reported as received are sent again.
        static ulong Login(SslStream tls, int version, LoginRequest login)
        {
            ulong.TryParse(login.User, out var device);
            ulong.TryParse(login.AuthToken, out var token);
            bool known;
            lock (Lock) known = devices.TryGetValue(device, out var securityToken) && securityToken == token;
            var response = new LoginResponse { Id = login.Id, LastStreamIdReceived = 1, StreamId = 1, ServerTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            if (!known)
                response.Error = new ErrorInfo { Code = 401, Message = "authentication failed" };
            Log($"login: device {device} version {version} {(known ? "accepted" : "refused")}, received ids: [{string.Join(", ", login.ReceivedPersistentId)}]");
            lock (tls) Write(tls, new byte[] { 41 }.Concat(Frame(MCSProtoTag.kLoginResponseTag, response)).ToArray());
            if (!known) return 0;
            List<Pending> resend;
            lock (Lock)
            {
                connections[device] = tls;
                if (!unacknowledged.TryGetValue(device, out resend)) unacknowledged[device] = resend = new List<Pending>();
                resend.RemoveAll(p => login.ReceivedPersistentId.Contains(p.PersistentId));
                resend = resend.ToList();
            }
            foreach (var pending in resend)
                lock (tls) Write(tls, pending.Frame);
            return device;
        }

        // Each line of the body is one message; the messages of one call go out in one write, and a
        // lone message goes out as its header, then its body in two parts.
        static void Send(Stream stream, Request request)
        {
            var query = request.Target.Substring(6).Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : ""));
            Registration registration;
            lock (Lock)
                if (!query.TryGetValue("token", out var token) || !fcmTokens.TryGetValue(token, out registration))
                {
                    Respond(stream, 404, "unknown token");
                    return;
                }
            query.TryGetValue("without", out var without);
            query.TryGetValue("then", out var then);
            var lines = Encoding.UTF8.GetString(request.Body).Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToList();
            var frames = new List<byte[]>();
            var ids = new List<string>();
            foreach (var line in lines)
            {
                var persistentId = $"0:{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}%{NewToken(6)}";
                frames.Add(Frame(MCSProtoTag.kDataMessageStanzaTag, Encrypt(line, registration, persistentId, without)));
                ids.Add(persistentId);
            }
            if (then == "ping")
                frames.Add(Frame(MCSProtoTag.kHeartbeatPingTag, new HeartbeatPing()));
            Stream connection;
            lock (Lock)
            {
                if (!unacknowledged.TryGetValue(registration.AndroidId, out var list)) unacknowledged[registration.AndroidId] = list = new List<Pending>();
                list.AddRange(ids.Select((id, i) => new Pending { PersistentId = id, Frame = frames[i] }));
                connections.TryGetValue(registration.AndroidId, out connection);
            }
            if (connection != null)
                lock (connection)
                {
                    if (frames.Count == 1)
                    {
                        var frame = frames[0];
                        var header = 1 + CodedOutputStream.ComputeLengthSize(frame.Length - 1 - CodedOutputStream.ComputeLengthSize(frame.Length));
                        Write(connection, frame.Take(header).ToArray());
                        Write(connection, frame.Skip(header).Take(frame.Length - header - 1).ToArray());
                        Write(connection, frame.Skip(frame.Length - 1).ToArray());
                    }
                    else
                        Write(connection, frames.SelectMany(f => f).ToArray());
                    if (then == "close")
                        connection.Dispose();
                }
            Log($"send: {lines.Count} message(s) to device {registration.AndroidId}{(connection == null ? " (queued)" : "")}{(then != null ? ", then " + then : "")}: {string.Join(", ", ids)}");
            Respond(stream, 200, string.Join("\n", ids));
        }

        static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        static byte[] FromBase64Url(string value) => Convert.FromBase64String(WebPushCrypto.DecodeBase64(value));

        // The "aesgcm" content encoding: a new sender key pair and salt for each message.
        static DataMessageStanza Encrypt(string text, Registration registration, string persistentId, string without)
        {
            var receiverKey = FromBase64Url(registration.P256dh);
            var sender = WebPushCrypto.CreateKeys();
            var agreement = new ECDHBasicAgreement();
            agreement.Init(sender.KeyPair.Private);
            var curve = ((ECPublicKeyParameters)sender.KeyPair.Public).Parameters;
            var secret = BigIntegers.AsUnsignedByteArray(32, agreement.CalculateAgreement(new ECPublicKeyParameters(curve.Curve.DecodePoint(receiverKey), curve)));
            var salt = new byte[16];
            Random.NextBytes(salt);
            var ikm = HKDF.GetBytes(FromBase64Url(registration.Auth), secret, Encoding.ASCII.GetBytes("Content-Encoding: auth\0"), 32);
            var context = Encoding.ASCII.GetBytes("P-256\0").Concat(new byte[] { 0, (byte)receiverKey.Length }).Concat(receiverKey)
                .Concat(new byte[] { 0, (byte)sender.PublicKeyBytes.Length }).Concat(sender.PublicKeyBytes).ToArray();
            var key = HKDF.GetBytes(salt, ikm, Encoding.ASCII.GetBytes("Content-Encoding: aesgcm\0").Concat(context).ToArray(), 16);
            var nonce = HKDF.GetBytes(salt, ikm, Encoding.ASCII.GetBytes("Content-Encoding: nonce\0").Concat(context).ToArray(), 12);
            var cipher = new GcmBlockCipher(new AesEngine());
            cipher.Init(true, new AeadParameters(new KeyParameter(key), 128, nonce));
            var plain = new byte[] { 0, 0 }.Concat(Encoding.UTF8.GetBytes(text)).ToArray();
            var sealedData = new byte[cipher.GetOutputSize(plain.Length)];
            cipher.DoFinal(sealedData, cipher.ProcessBytes(plain, 0, plain.Length, sealedData, 0));

            var message = new DataMessageStanza { Id = NewToken(8), From = "push-service-stand-in", Category = "org.chromium.linux", PersistentId = persistentId,
                Sent = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), RawData = ByteString.CopyFrom(sealedData) };
            if (without != "crypto-key")
                message.AppData.Add(new AppData { Key = "crypto-key", Value = "dh=" + Base64Url(sender.PublicKeyBytes) });
            if (without != "encryption")
                message.AppData.Add(new AppData { Key = "encryption", Value = "salt=" + Base64Url(salt) });
            return message;
        }
    }
}
