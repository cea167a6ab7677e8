/*
 * Exercises publishing and subscribing end to end in one process. A TestCapturer pushes I420
 * frames whose Y samples hold a chosen byte, and a FrameRenderer queues the size and first Y byte
 * of whatever it renders. Sessions come from SdkTest.Connected, publishers from Published and
 * subscribers from Subscribed; each helper waits for its event before returning, so a test can act
 * at once. Events on the publisher, the subscriber and a second session in the same room check
 * that streams, frames, stats and mutes reach exactly the parties expected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaLia;
using Xunit;

namespace Tests
{
    public class PublishTests : SdkTest
    {
        [Fact]
        public void PublishesWithACustomCapturer()
        {
            var session = Connected("publish");
            var capturer = new TestCapturer();
            var renderer = new FrameRenderer();
            var publisher = Own(new Publisher.Builder(context) { Capturer = capturer, Renderer = renderer, Name = "cam" }.Build());
            // Building the publisher calls the capturer's Init at once, before the publisher is
            // published.
            Assert.Equal("init", capturer.Calls.Next());
            var created = new Events<Stream>();
            var destroyed = new Events<Stream>();
            publisher.StreamCreated += (s, e) => created.Add(e.Stream);
            publisher.StreamDestroyed += (s, e) => destroyed.Add(e.Stream);

            session.Publish(publisher);
            var stream = created.Next();
            // The stream's size comes from the capturer's settings, 64x48.
            Assert.Equal(("cam", 64, 48), (stream.Name, stream.Width, stream.Height));
            Assert.Equal("start", capturer.Calls.Next());
            capturer.Send(7);
            // The publisher's own renderer gets the captured frame, so the byte sent shows up as
            // its first Y sample.
            Assert.Equal((64, 48, (byte)7), renderer.Frames.Next());

            session.Unpublish(publisher);
            Assert.Equal(stream.Id, destroyed.Next().Id);
            Assert.Equal("stop", capturer.Calls.Next());
        }

        [Fact]
        public void SubscriberGetsThePublishersFramesAndItsVideoSwitches()
        {
            var first = Connected("subscribe");
            var received = new Events<Stream>();
            var dropped = new Events<Stream>();
            var second = Connected("subscribe", before: s =>
            {
                s.StreamReceived += (o, e) => received.Add(e.Stream);
                s.StreamDropped += (o, e) => dropped.Add(e.Stream);
            });
            // The second session's StreamReceived fires once the first session publishes. The
            // subscriber is built from that stream.
            var (publisher, capturer, _) = Published(first);
            var stream = received.Next();
            var (subscriber, renderer) = Subscribed(second, stream);

            capturer.Send(42);
            Assert.Equal((64, 48, (byte)42), renderer.Frames.Next());

            var video = new Events<string>();
            subscriber.VideoDisabled += (s, e) => video.Add("disabled " + e.Reason);
            subscriber.VideoEnabled += (s, e) => video.Add("enabled " + e.Reason);
            subscriber.SubscribeToVideo = false;
            // Turning video off is reported with the reason SubscriberToVideo.
            Assert.Equal("disabled SubscriberToVideo", video.Next());
            capturer.Send(1);
            // Drain waits out its pause and finds nothing: while video is off, no frame is
            // rendered.
            Assert.Empty(renderer.Frames.Drain());
            subscriber.SubscribeToVideo = true;
            Assert.Equal("enabled SubscriberToVideo", video.Next());

            // The defaults are full volume and captions on.
            Assert.Equal((1.0, true), (subscriber.AudioVolume, subscriber.SubscribeToCaptions));
            subscriber.PreferredResolution = new System.Drawing.Size(320, 240);
            subscriber.PreferredFramerate = 15;
            subscriber.AudioVolume = 0.5;
            // Each setter's value is read back exactly as it was set.
            Assert.Equal((320, 240, 15f, 0.5), (subscriber.PreferredResolution.Width, subscriber.PreferredResolution.Height, subscriber.PreferredFramerate, subscriber.AudioVolume));

            first.Unpublish(publisher);
            Assert.Equal(stream.Id, dropped.Next().Id);
        }

        [Fact]
        public void FramesReachOnlySubscribersOfTheStreamInTheRoom()
        {
            var first = Connected("delivery");
            var streams = new Events<Stream>();
            var second = Connected("delivery", before: s => s.StreamReceived += (o, e) => streams.Add(e.Stream));
            var (_, capturer, _) = Published(first, "one");
            var (_, _, _) = Published(first, "two");
            var one = streams.Next();
            var two = streams.Next();
            // The two StreamReceived events may come in either order, so the streams are swapped
            // by name.
            if (one.Name != "one") (one, two) = (two, one);
            var (_, ofOne) = Subscribed(second, one);
            var (_, ofTwo) = Subscribed(second, two);
            var elsewhere = new Events<Stream>();
            Connected("other room", before: s => s.StreamReceived += (o, e) => elsewhere.Add(e.Stream));

            capturer.Send(9);
            // Only the first stream's subscriber renders the frame carrying 9.
            Assert.Equal(9, ofOne.Frames.Next().Y);
            Assert.Empty(ofTwo.Frames.Drain());
            // A session in another room is told of neither stream.
            Assert.Empty(elsewhere.Drain());
        }

        [Fact]
        public void PublishAudioAndVideoReachTheOtherSession()
        {
            var first = Connected("media");
            var changes = new Events<string>();
            var second = Connected("media", before: s =>
            {
                s.StreamHasAudioChanged += (o, e) => changes.Add("audio " + e.Stream.HasAudio);
                s.StreamHasVideoChanged += (o, e) => changes.Add("video " + e.Stream.HasVideo);
            });
            var (publisher, _, _) = Published(first);

            publisher.PublishAudio = false;
            Assert.Equal("audio False", changes.Next());
            // Each change on the publisher reaches the other session as a has-audio or has-video
            // event.
            Assert.False(publisher.PublishAudio);
            publisher.PublishVideo = false;
            Assert.Equal("video False", changes.Next());
            Assert.False(publisher.PublishVideo);
            publisher.PublishVideo = true;
            Assert.Equal("video True", changes.Next());
        }

        [Fact]
        public void RtcStatsReportsWhatWasCarried()
        {
            var first = Connected("stats");
            var streams = new Events<Stream>();
            var second = Connected("stats", before: s => s.StreamReceived += (o, e) => streams.Add(e.Stream));
            var (publisher, capturer, _) = Published(first);
            var (subscriber, renderer) = Subscribed(second, streams.Next());
            capturer.Send(1);
            capturer.Send(2);
            renderer.Frames.Next();
            renderer.Frames.Next();

            var reports = new Events<string>();
            var counts = new Events<long>();
            // Single asserts that the publisher's list holds exactly one report.
            publisher.RtcStatsReport += (s, e) => reports.Add(e.stats.Single().JsonArrayOfReports);
            publisher.VideoStatsUpdated += (s, e) => counts.Add(e.Stats.Single().PacketsSent);
            subscriber.RtcStatsReport += (s, e) => reports.Add(e.JsonArrayOfReports);
            // The subscriber reports bytes received, cast to long so that both counts share one
            // queue.
            subscriber.VideoStatsUpdated += (s, e) => counts.Add((long)e.BytesReceived);
            // Removing another handler leaves these attached.
            EventHandler<Publisher.RtcStatsReportArgs> other = (s, e) => { };
            EventHandler<Subscriber.RtcStatsReportArgs> otherSubscriber = (s, e) => { };
            publisher.RtcStatsReport += other;
            publisher.RtcStatsReport -= other;
            subscriber.RtcStatsReport += otherSubscriber;
            subscriber.RtcStatsReport -= otherSubscriber;
            publisher.GetRtcStatsReport();
            // Two frames were carried before the request, so the publisher's report counts 2 sent
            // and its packet count is 2.
            Assert.Contains("\"framesSent\":2", reports.Next());
            Assert.Equal(2, counts.Next());
            subscriber.GetRtcStatsReport();
            Assert.Contains("\"framesReceived\":2", reports.Next());
            // Two 64x48 I420 frames of 64*48*3/2 = 4608 bytes each make 9216 bytes.
            Assert.Equal(2 * 64 * 48 * 3 / 2, counts.Next());
        }

        /// <summary>
        /// A transformer that records the first Y byte it is given and overwrites that byte with
        /// 200.
        /// </summary>
        class Brighten : ICustomVideoTransformer
        {
            public readonly Events<byte> Seen = new Events<byte>();

            public void Transform(VideoFrame frame)
            {
                Seen.Add(System.Runtime.InteropServices.Marshal.ReadByte(frame.GetPlane(0)));
                System.Runtime.InteropServices.Marshal.WriteByte(frame.GetPlane(0), 200);
            }
        }

        [Fact]
        public void CustomVideoTransformerChangesWhatTheSubscriberSees()
        {
            var first = Connected("transform");
            var streams = new Events<Stream>();
            var second = Connected("transform", before: s => s.StreamReceived += (o, e) => streams.Add(e.Stream));
            var (publisher, capturer, _) = Published(first);
            var (_, renderer) = Subscribed(second, streams.Next());
            var brighten = new Brighten();
            // The transformer is set after subscribing and is owned, so it is disposed at the end.
            // The frame sent next passes through it.
            publisher.VideoTransformers = new List<VideoTransformer> { Own(new VideoTransformer("brighten", brighten)) };

            capturer.Send(5);
            Assert.Equal(5, brighten.Seen.Next());
            // The transformer saw 5 and the subscriber renders 200, so transformed frames are what
            // get sent.
            Assert.Equal(200, renderer.Frames.Next().Y);
        }

        [Fact]
        public void ForceMuteReachesTheOtherPublishersAndSessions()
        {
            var muter = Connected("mute");
            var sessionMutes = new Events<bool>();
            var other = Connected("mute", before: s => s.MuteForced += (o, e) => sessionMutes.Add(e.IsActive));
            var (kept, _, _) = Published(other, "kept");
            var (muted, _, _) = Published(other, "muted");
            var publisherMutes = new Events<string>();
            kept.MuteForced += (s, e) => publisherMutes.Add("kept");
            muted.MuteForced += (s, e) => publisherMutes.Add("muted");

            // Mutes every stream in the room except those listed, so only the publisher named
            // muted is told.
            muter.ForceMuteAll(new[] { kept.Stream });
            Assert.Equal("muted", publisherMutes.Next());
            // The other session also hears that force mute is active.
            Assert.True(sessionMutes.Next());
            Assert.Empty(publisherMutes.Drain());
            Assert.True(kept.PublishAudio);
            Assert.False(muted.PublishAudio);

            // Muting one stream reaches that publisher alone and turns its audio off.
            muter.ForceMuteStream(kept.Stream);
            Assert.Equal("kept", publisherMutes.Next());
            Assert.False(kept.PublishAudio);

            muter.DisableForceMute();
            // Lifting the mute is reported to the session with IsActive false.
            Assert.False(sessionMutes.Next());
        }
    }
}
