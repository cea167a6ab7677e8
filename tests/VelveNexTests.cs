/*
 * Runs VelveNexExample.exe as a child process against a local push service and checks it from
 * outside. The test reads the client's output line by line, writes commands to its input, and
 * reads both the JSON config the client keeps and the service's own log. PushServiceFixture starts
 * the service once for the test class and offers Send and Post, which push messages or set up the
 * next failure. Run replaces any earlier client with a new one, and Until skips output until the
 * expected line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // The push service stand-in on free loopback ports, its CA trusted in a configuration folder of its own.
    public class PushServiceFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "push-" + Guid.NewGuid().ToString("N"));
        public readonly int ProxyPort = FreePort(), McsPort = FreePort();
        public readonly Events<string> Log = new Events<string>();
        readonly Process service;

        /// <summary>
        /// The OS picks a free port for port 0. The listener is then closed so the service can bind
        /// that port.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public PushServiceFixture()
        {
            Directory.CreateDirectory(Folder);
            // Started through mono with the folder and both ports. The constructor then waits up
            // to 30 seconds for the first line, which must start with listening.
            service = Start("PushService.exe", $"\"{Folder}\" {ProxyPort} {McsPort}", Log);
            Assert.StartsWith("listening", Log.Next(30));
            // cert-sync, run with ca.pem from the folder, must finish before any client starts.
            Start("cert-sync", $"--user \"{Path.Combine(Folder, "ca.pem")}\"", new Events<string>()).WaitForExit();
        }

        public Process Start(string program, string arguments, Events<string> lines)
        {
            // Programs named with .exe run through mono from the test's base directory. Other
            // programs are started by name with the arguments as given.
            var exe = program.EndsWith(".exe");
            var info = new ProcessStartInfo(exe ? "mono" : program, exe ? $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program)}\" {arguments}" : arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = Folder
            };
            // Every child process keeps its configuration under the folder and sends HTTPS traffic
            // through the service's proxy port.
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Folder, "config");
            info.EnvironmentVariables["https_proxy"] = $"http://127.0.0.1:{ProxyPort}";
            var process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            return process;
        }

        // Pushes the lines to the token in one call and answers their persistent ids.
        public string[] Send(string token, string lines, string query = "") =>
            Post($"/send?token={Uri.EscapeDataString(token)}{query}", lines).Split('\n');

        public string Post(string target, string body = "")
        {
            using (var client = new WebClient { Proxy = null })
                return client.UploadString($"http://127.0.0.1:{ProxyPort}{target}", body);
        }

        public void Dispose()
        {
            service.Kill();
            service.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    public class VelveNexTests : IClassFixture<PushServiceFixture>, IDisposable
    {
        readonly PushServiceFixture push;
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own random config
        /// name and starts without a config.
        /// </summary>
        readonly string config = Path.GetRandomFileName() + ".json";
        Process example;
        Events<string> output;

        public VelveNexTests(PushServiceFixture push)
        {
            this.push = push;
        }

        public void Dispose()
        {
            if (example != null && !example.HasExited) example.Kill();
        }

        string ConfigPath => Path.Combine(push.Folder, config);
        JObject Config => JObject.Parse(File.ReadAllText(ConfigPath));

        void Run()
        {
            // Kills any earlier client, then starts a new one with the config name, localhost and
            // the service's port.
            Dispose();
            output = new Events<string>();
            example = push.Start("VelveNexExample.exe", $"{config} localhost {push.McsPort}", output);
        }

        // Waits for a line of the example's that starts with the text, and answers the rest of it.
        string Until(string start, int seconds = 20)
        {
            // Each wait takes the seconds left, but at least one. For example, with 0.4 s left,
            // (int)Math.Max(1, 0.4) waits 1 s. Lines that don't start with the text are discarded,
            // and Next's own assertion fails the test if nothing arrives.
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                var line = output.Next((int)Math.Max(1, (end - DateTime.Now).TotalSeconds));
                if (line.StartsWith(start)) return line.Substring(start.Length);
            }
            // Reached only when lines keep arriving until the deadline but none of them match.
            throw new Exception("no line " + start);
        }

        void Command(string line)
        {
            example.StandardInput.WriteLine(line);
            example.StandardInput.Flush();
        }

        string Registered()
        {
            Run();
            Until("GCM token: ");
            var token = Until("FCM token: ");
            Until("Status: Listening for messages");
            return token;
        }

        [Fact]
        public void RegistersAndWritesItsConfigAfterARegistrationError()
        {
            // Tells the service to fail the next registration with this error. The client is
            // expected to report the error, retry, and still get a token within 30 seconds.
            push.Post("/register3?error=TOO_MANY_REGISTRATIONS");
            Run();
            Until("Status: Error trying to set up push subscription: Failed to get GCM token. Reponse: Error=TOO_MANY_REGISTRATIONS");
            var token = Until("FCM token: ", 30);
            Until("Status: Listening for messages");
            Assert.Equal(token, (string)Config["fcm"]["token"]);
            Assert.NotEqual(0UL, (ulong)Config["gcm"]["androidId"]);
            Assert.NotNull((string)Config["keys"]["publicKey"]);
        }

        [Fact]
        public void ReceivesMessagesOfAnySizeInOneReadAndSplitAcrossReadsAndReportsTheirIds()
        {
            var token = Registered();
            var ids = push.Send(token, "first\nsecond");
            Assert.Equal("first", Until("Message: "));
            Assert.Equal("second", Until("Message: "));
            ids = ids.Concat(push.Send(token, "third, split")).ToArray();
            Assert.Equal("third, split", Until("Message: "));
            // A 4000-character message followed by a short one checks that the long message and
            // the next one are both read whole.
            var large = new string('x', 4000);
            ids = ids.Concat(push.Send(token, large)).Concat(push.Send(token, "after the large one")).ToArray();
            Assert.Equal(large, Until("Message: "));
            Assert.Equal("after the large one", Until("Message: "));
            // The then=ping query makes the service send a heartbeat ping after the message.
            ids = ids.Concat(push.Send(token, "and a ping", "&then=ping")).ToArray();
            Assert.Equal("and a ping", Until("Message: "));
            Until("Status: Received message kHeartbeatPingTag");
            Assert.Equal(ids, Config["persistentIds"].Select(i => (string)i));

            Run();
            Until("Status: Listening for messages");
            // Drain(0) takes the service log without waiting. The last login line must carry every
            // id, and afterwards the config's list is empty.
            var login = push.Log.Drain(0).Last(l => l.StartsWith("login:"));
            Assert.All(ids, id => Assert.Contains(id, login));
            Assert.Empty(Config["persistentIds"]);
        }

        [Fact]
        public void ReusesItsConfigAndRefreshesAnOldToken()
        {
            var token = Registered();
            push.Log.Drain(0);
            Run();
            Until("Status: Found config, using credentials.");
            Assert.Equal(token, Until("FCM token: "));
            Until("Status: Listening for messages");
            // A reused config makes no register3 or registrations request.
            Assert.DoesNotContain(push.Log.Drain(0), l => l.StartsWith("register3") || l.StartsWith("registrations"));

            example.Kill();
            var old = Config;
            // Backdating createTime by 24 hours makes the next run fetch a new token and save it.
            old["fcm"]["createTime"] = DateTime.UtcNow.AddHours(-24);
            File.WriteAllText(ConfigPath, old.ToString());
            Run();
            Until("Status: FCM token is older than 24 hours");
            var refreshed = Until("FCM token: ");
            Assert.NotEqual(token, refreshed);
            Until("Status: Listening for messages");
            Assert.Equal(refreshed, (string)Config["fcm"]["token"]);
        }

        [Fact]
        public void MessageWithoutCryptoKeyOrAClosedConnectionIsReportedAndListeningGoesOn()
        {
            var token = Registered();
            // Sent without crypto-key, the message cannot be processed. The client reports this
            // and keeps listening.
            push.Send(token, "unreadable", "&without=crypto-key");
            Until("Status: Error processing message: crypto-key is missing");
            push.Send(token, "still here");
            Assert.Equal("still here", Until("Message: "));
            // then=close closes the connection after this message. The client reports it, then
            // listens again and receives the next message.
            push.Send(token, "closing", "&then=close");
            Until("Status: IOException: The server closed the connection.");
            Until("Status: Listening for messages");
            push.Send(token, "reconnected");
            Assert.Equal("reconnected", Until("Message: "));
        }

        [Fact]
        public void DisconnectAndUnregisterEndTheConnectionAndUnregisteredRegistersAnewAndQuitEnds()
        {
            var token = Registered();
            Command("disconnect");
            Until("Status: Disconnected");
            Command("connect");
            Until("Status: Found config, using credentials.");
            Until("Status: Listening for messages");
            Command("unregister");
            // Unregister also disconnects. The next connect finds no valid config and registers
            // again, with a new token.
            Until("Status: Disconnected");
            Command("connect");
            Until("Status: No valid config, getting new credentials.");
            var renewed = Until("FCM token: ");
            Assert.NotEqual(token, renewed);
            Until("Status: Listening for messages");
            push.Send(renewed, "before quitting");
            Until("Message: ");
            Command("quit");
            Assert.True(example.WaitForExit(5000));
        }
    }
}
