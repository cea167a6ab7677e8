/*
 * Covers the Context, the dispatchers, Logger and Session directly. The tests check starting and
 * stopping the shared engine, event delivery through each dispatcher, log filtering and format,
 * connect and disconnect, connection events within a room, signals and a refused ICE setting. Most
 * tests get connected sessions from SdkTest.Connected; the engine and dispatcher tests build their
 * own contexts. The logger tests disable logging in finally so later tests get no lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaLia;
using Xunit;

namespace Tests
{
    public class SessionTests : SdkTest
    {
        [Fact]
        public void ContextStartsTheEngineOnceAndTheLastDisposeEndsIt()
        {
            var lines = new Events<string>();
            // The test's own context is disposed first, so that only the two contexts made below
            // hold the engine.
            context.Dispose();
            // Contexts that earlier tests left undisposed give their count back when finalized.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Info level without timestamps; every line goes to the queue.
            Logger.Enable(Logger.Level.Info, false, lines.Add);
            try
            {
                var first = new Context();
                var second = new Context();
                // Two contexts start the engine only once.
                Assert.Single(lines.Drain(), l => l.Contains("engine started"));
                first.Dispose();
                // One context still holds the engine, so disposing the first does not stop it.
                Assert.DoesNotContain(lines.Drain(), l => l.Contains("engine stopped"));
                second.Dispose();
                // The last dispose stops the engine.
                Assert.Single(lines.Drain(), l => l.Contains("engine stopped"));
            }
            finally
            {
                Logger.Disable();
            }
        }

        [Fact]
        public void EachDispatcherDeliversTheEvents()
        {
            // The same checks run on each of three dispatchers. Each pass uses its own context,
            // disposed at the end of that pass.
            foreach (var dispatcher in new IDispatcher[] { new DirectDispatcher(), new ThreadPoolDispatcher(), new DedicatedWorkerDispatcher() })
            {
                using (var own = new Context(dispatcher))
                using (var session = new Session.Builder(own, "key", "dispatch").Build())
                {
                    // Every handler of an event runs, of both the plain and the typed events.
                    var heard = new Events<string>();
                    session.Connected += (s, e) => heard.Add("connected 1");
                    session.Connected += (s, e) => heard.Add("connected 2");
                    session.Signal += (s, e) => heard.Add("signal 1");
                    session.Signal += (s, e) => heard.Add("signal 2");
                    session.Connect("token");
                    // The reports are sorted before comparing, so the test does not depend on the
                    // order in which handlers run under any dispatcher.
                    var connected = new[] { heard.Next(), heard.Next() };
                    session.SendSignal("type", "data");
                    Assert.Equal(new[] { "connected 1", "connected 2", "signal 1", "signal 2" },
                        connected.Concat(new[] { heard.Next(), heard.Next() }).OrderBy(h => h));
                }
            }
        }

        [Fact]
        public void LoggerPassesLinesOfItsLevelWithTimestampsUntilDisabled()
        {
            var lines = new Events<string>();
            // The test expects level value 7 to be refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => Logger.Enable((Logger.Level)7, false, lines.Add));
            Logger.Enable(Logger.Level.Info, true, lines.Add);
            try
            {
                var session = Connected("log");
                session.SendSignal("debug-only", "x");
                var got = lines.Drain();
                Assert.Contains(got, l => l.Contains("[INFO] Session.Connect - Connecting"));
                Assert.Contains(got, l => l.Contains("[INFO] sytalia - session log connected"));
                // At Info level no debug lines are passed on.
                Assert.DoesNotContain(got, l => l.Contains("[DEBUG]"));
                // With timestamps on, each line begins with year/month/day and then
                // hours:minutes:seconds.milliseconds.
                Assert.All(got, l => Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3} ", l));
            }
            finally
            {
                Logger.Disable();
            }
            Connected("log");
            // After Disable, connecting again passes no lines.
            Assert.Empty(lines.Drain());
        }

        [Fact]
        public void ConnectsAndDisconnects()
        {
            var session = Connected("one");
            Assert.False(string.IsNullOrEmpty(session.Connection.Id));
            Assert.True(session.Capabilities.CanPublish);
            Assert.True(session.Capabilities.CanForceMute);
            var disconnected = new Events<bool>();
            session.Disconnected += (s, e) => disconnected.Add(true);
            session.Disconnect();
            disconnected.Next();
            // Connection is null once the session has disconnected.
            Assert.Null(session.Connection);

            // A null token throws at once. An empty token is reported later through Error as
            // AuthorizationFailure.
            Assert.Throws<ArgumentNullException>(() => session.Connect(null));
            var errors = new Events<Session.ErrorEventArgs>();
            session.Error += (s, e) => errors.Add(e);
            session.Connect("");
            Assert.Equal(ErrorCode.AuthorizationFailure, errors.Next().ErrorCode);
        }

        [Fact]
        public void MembersOfARoomSeeEachOthersConnectionsUnlessSuppressed()
        {
            var created = new Events<string>();
            var dropped = new Events<string>();
            var first = Connected("room", before: s =>
            {
                s.ConnectionCreated += (o, e) => created.Add(e.Connection.Id);
                s.ConnectionDropped += (o, e) => dropped.Add(e.Connection.Id);
            });
            var second = Connected("room");
            var secondId = second.Connection.Id;
            Assert.Equal(secondId, created.Next());
            second.Disconnect();
            // The first session hears the second join and leave, with the same connection id both
            // times.
            Assert.Equal(secondId, dropped.Next());

            var quiet = new Events<string>();
            Connected("quiet", suppressed: true, before: s => s.ConnectionCreated += (o, e) => quiet.Add(e.Connection.Id));
            Connected("quiet", suppressed: true);
            // With connection events suppressed, the first session is not told that the second
            // joined.
            Assert.Empty(quiet.Drain());
        }

        [Fact]
        public void SignalsReachTheRoomOrTheOneConnectionGiven()
        {
            var toFirst = new Events<Session.SignalEventArgs>();
            var toSecond = new Events<Session.SignalEventArgs>();
            var first = Connected("signals", before: s => s.Signal += (o, e) => toFirst.Add(e));
            var second = Connected("signals", before: s => s.Signal += (o, e) => toSecond.Add(e));

            first.SendSignal("greeting", "hello");
            // A room signal also comes back to its sender and carries the sender's connection.
            foreach (var got in new[] { toFirst.Next(), toSecond.Next() })
            {
                Assert.Equal("greeting", got.Type);
                Assert.Equal("hello", got.Data);
                Assert.Equal(first.Connection.Id, got.Connection.Id);
            }

            first.SendSignal("private", "only you", second.Connection);
            Assert.Equal("only you", toSecond.Next().Data);
            // A signal sent to one connection reaches only that connection.
            Assert.Empty(toFirst.Drain());
        }

        [Fact]
        public void CustomIceServerWithoutUrlIsRefused()
        {
            var config = new IceConfig(new List<IceServer> { new IceServer("", "user", "secret") }, ICETransport.Relayed, ICEIncludeServers.Custom);
            // A custom ICE server with an empty URL makes Build throw.
            var error = Assert.Throws<SytaLiaException>(() => new Session.Builder(context, "key", "ice") { IceConfig = config }.Build());
            Assert.Equal("Invalid ICE Settings", error.Message);
        }
    }
}
