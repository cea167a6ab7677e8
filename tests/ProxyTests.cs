/*
 * Drives DorveVoProxy the way a host would, through InitSession, the toggles, EndSession and
 * Dispose, and checks the results from two sides. Host records the proxy's connected and error
 * callbacks. A second Session in the same room, made by SdkTest.Connected, records the streams and
 * connections the proxy creates. Most checks wait on Events queues; Drain collects a burst of
 * events whose order matters.
 */
using System;
using SytaLia;
using SytaLiaFlutterNet;
using Xunit;

namespace Tests
{
    public class ProxyTests : SdkTest
    {
        /// <summary>
        /// One object serves as both callbacks and writes to a single queue, so the order of
        /// connect and error reports can be asserted.
        /// </summary>
        class Host : ISessionConnectedCallback, ISessionErrorCallback
        {
            public readonly Events<string> Calls = new Events<string>();

            public void Invoke() => Calls.Add("connected");
            public void Invoke(int errorCode, string description) => Calls.Add($"error {errorCode}: {description}");
        }

        readonly Host host = new Host();
        readonly DorveVoProxy proxy = new DorveVoProxy();

        /// <summary>
        /// The proxy is not in the owned list, so it is disposed here, before the base disposes the
        /// sessions and the context.
        /// </summary>
        public override void Dispose()
        {
            proxy.Dispose();
            base.Dispose();
        }

        static SytaLiaConfig Config(string sessionId, string token = "token") =>
            new SytaLiaConfig { ApiKey = "key", SessionId = sessionId, Token = token };

        [Fact]
        public void InitSessionConnectsAndPublishesTheFirstCamera()
        {
            var streams = new Events<Stream>();
            // The watching session joins the room first, so the proxy's stream reaches it as
            // StreamReceived.
            Connected("proxy", before: s => s.StreamReceived += (o, e) => streams.Add(e.Stream));
            proxy.InitSession(Config("proxy"), host, host);
            Assert.Equal("connected", host.Calls.Next());
            var stream = streams.Next();
            Assert.Equal((1280, 720), (stream.Width, stream.Height));
        }

        [Fact]
        public void ErrorsReachTheHost()
        {
            proxy.InitSession(Config("proxy errors", token: ""), host, host);
            // An empty token comes back through the error callback as authorization failure 1004,
            // not as an exception.
            Assert.Equal("error 1004: Authorization Failure - Invalid credentials were provided.", host.Calls.Next());
            proxy.InitSession(Config("proxy errors", token: null), host, host);
            // A null token is also reported through the callback, as code 1 with the null-argument
            // message.
            Assert.StartsWith("error 1: Value cannot be null.", host.Calls.Next());

            // With this variable set, no camera is available. The test expects error -1 and then,
            // still, a connected report.
            Environment.SetEnvironmentVariable("SYTALIA_STANDIN_NO_CAMERA", "1");
            try
            {
                proxy.InitSession(Config("proxy errors"), host, host);
                Assert.Equal("error -1: No recording device was accessible.", host.Calls.Next());
                Assert.Equal("connected", host.Calls.Next());
            }
            finally
            {
                // Cleared in finally so that later tests find a camera even if an assertion above
                // fails.
                Environment.SetEnvironmentVariable("SYTALIA_STANDIN_NO_CAMERA", null);
            }
        }

        [Fact]
        public void TogglesChangeWhatTheOtherSessionSees()
        {
            var seen = new Events<string>();
            Connected("proxy toggles", before: s =>
            {
                s.StreamReceived += (o, e) => seen.Add($"received {e.Stream.Width}x{e.Stream.Height} {e.Stream.HasAudio} {e.Stream.HasVideo}");
                s.StreamDropped += (o, e) => seen.Add("dropped");
                s.StreamHasAudioChanged += (o, e) => seen.Add("audio " + e.Stream.HasAudio);
                s.StreamHasVideoChanged += (o, e) => seen.Add("video " + e.Stream.HasVideo);
            });
            proxy.InitSession(Config("proxy toggles"), host, host);
            Assert.Equal("received 1280x720 True True", seen.Next());

            proxy.ToggleAudio(false);
            Assert.Equal("audio False", seen.Next());
            proxy.ToggleVideo(false);
            Assert.Equal("video False", seen.Next());
            // Each camera switch unpublishes and republishes, so the other side sees a drop and
            // then a new stream. Audio and video stay off across switches.
            proxy.ToggleCamera();
            Assert.Equal("dropped", seen.Next());
            // Camera B's format nearest to 1280x720 at 30 fps, audio and video still off.
            Assert.Equal("received 640x480 False False", seen.Next());
            proxy.ToggleCamera();
            Assert.Equal("dropped", seen.Next());
            Assert.Equal("received 1024x768 False False", seen.Next());
            // The third switch brings back 1280x720, so the cameras cycle through three entries.
            proxy.ToggleCamera();
            Assert.Equal("dropped", seen.Next());
            Assert.Equal("received 1280x720 False False", seen.Next());
        }

        [Fact]
        public void EndSessionAndDisposeLeaveTheRoomAndInitSessionReplaces()
        {
            var seen = new Events<string>();
            Connected("proxy end", before: s =>
            {
                s.ConnectionCreated += (o, e) => seen.Add("joined");
                s.ConnectionDropped += (o, e) => seen.Add("left");
                s.StreamReceived += (o, e) => seen.Add("stream");
                s.StreamDropped += (o, e) => seen.Add("stream dropped");
            });
            proxy.InitSession(Config("proxy end"), host, host);
            Assert.Equal("joined", seen.Next());
            Assert.Equal("stream", seen.Next());
            proxy.EndSession();
            // EndSession leaves the room. The stream goes first, then the connection.
            Assert.Equal(new[] { "stream dropped", "left" }, seen.Drain().ToArray());

            proxy.InitSession(Config("proxy end"), host, host);
            Assert.Equal("joined", seen.Next());
            Assert.Equal("stream", seen.Next());
            proxy.InitSession(Config("proxy end"), host, host);
            // InitSession on a live proxy ends the old session before joining again, so the leave
            // and the join both appear, in that order.
            Assert.Equal(new[] { "stream dropped", "left", "joined", "stream" }, seen.Drain().ToArray());

            proxy.Dispose();
            Assert.Equal(new[] { "stream dropped", "left" }, seen.Drain().ToArray());
        }
    }
}
