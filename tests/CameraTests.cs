/*
 * Checks camera enumeration and how the SDK picks a capture format, then follows camera frames to
 * a local renderer and to a subscriber in another session. Camera picks the single enumerated
 * device with a given name, and Chosen prints the format a capturer settled on. The frame tests
 * publish, subscribe, then unpublish and dispose, and expect frames to stop at each step. The
 * content-hint test needs the capturer to belong to a built publisher before the hint can be set.
 */
using System;
using System.Linq;
using SytaLia;
using Xunit;

namespace Tests
{
    public class CameraTests : SdkTest
    {
        /// <summary>
        /// Single throws when the name matches no device or more than one.
        /// </summary>
        static VideoCapturer.VideoDevice Camera(string name) => VideoCapturer.EnumerateDevices().Single(d => d.Name == name);

        static string Chosen(VideoCapturer capturer)
        {
            var s = capturer.GetCaptureSettings();
            // For example "640x480@15 FormatYuv420p".
            return $"{s.Width}x{s.Height}@{s.Fps} {s.PixelFormat}";
        }

        [Fact]
        public void EnumeratesEachCameraOnceWithItsFormats()
        {
            var devices = VideoCapturer.EnumerateDevices();
            // Camera A is listed by both back ends and kept once, from Media Foundation; the virtual camera is left out.
            Assert.Equal(new[] { "Stand-in Camera A", "Stand-in Camera B", "Stand-in Camera C" }, devices.Select(d => d.Name));
            // Each id carries the prefix of the back end the device came from.
            Assert.Equal(new[] { "mf:standin-camera-a", "mf:standin-camera-b", "dshow:standin-camera-c" }, devices.Select(d => d.Id));
            Assert.Equal(4, devices[0].ListFormats().Count);
            Assert.Equal(new[] { "1920x1080@30", "640x480@30" }, devices[1].ListFormats().Select(f => $"{f.Width}x{f.Height}@{f.Fps}"));
        }

        [Fact]
        public void CreatesTheCapturerOfTheNearestFormat()
        {
            var a = Camera("Stand-in Camera A");
            var b = Camera("Stand-in Camera B");
            using (var byFormat = a.CreateVideoCapturer(a.ListFormats()[3]))
                Assert.Equal("320x240@30 FormatArgb32", Chosen(byFormat));
            // An exact size match keeps the requested 15 fps rather than a listed rate.
            using (var bySize = a.CreateVideoCapturer(640, 480, 15))
                Assert.Equal("640x480@15 FormatYuv420p", Chosen(bySize));
            // The height weighs most: 700 rows is nearer 720 than 480 whatever the width.
            using (var byNearest = a.CreateVideoCapturer(100, 700, 1))
                Assert.Equal("1280x720@30 FormatYuv420p", Chosen(byNearest));
            using (var byResolution = b.CreateVideoCapturer(VideoCapturer.Resolution.Medium, VideoCapturer.FrameRate.Fps30))
                Assert.Equal("640x480@30 FormatArgb32", Chosen(byResolution));
            // A format listed by another camera is rejected.
            Assert.Throws<ArgumentException>(() => a.CreateVideoCapturer(b.ListFormats()[0]));
        }

        [Fact]
        public void CameraFramesReachTheRendererAndASubscriberUntilUnpublished()
        {
            var first = Connected("camera");
            var streams = new Events<Stream>();
            var second = Connected("camera", before: s => s.StreamReceived += (o, e) => streams.Add(e.Stream));
            // Camera C runs on the DirectShow back end.
            var capturer = Camera("Stand-in Camera C").CreateVideoCapturer(VideoCapturer.Resolution.Low, VideoCapturer.FrameRate.Fps30);
            var renderer = new FrameRenderer();
            var publisher = new Publisher.Builder(context) { Capturer = capturer, Renderer = renderer }.Build();

            first.Publish(publisher);
            var (_, seen) = Subscribed(second, streams.Next());
            Assert.Equal((320, 240), (renderer.Frames.Next().Width, renderer.Frames.Next().Height));
            var frame = seen.Frames.Next();
            Assert.Equal((320, 240), (frame.Width, frame.Height));
            // The Y planes of consecutive frames differ, so the camera is sending new pictures
            // rather than one repeated frame.
            Assert.NotEqual(frame.Y, seen.Frames.Next().Y);

            first.Unpublish(publisher);
            // Frames already queued before the unpublish are discarded first.
            renderer.Frames.Drain();
            // For 500 ms after that, the renderer must get no more 320-wide camera frames.
            Assert.Empty(renderer.Frames.Drain(500).Where(f => f.Width == 320));
            publisher.Dispose();
            // Once the publisher is disposed, the subscriber receives nothing further.
            Assert.Empty(seen.Frames.Drain());
        }

        [Fact]
        public void PublisherWithoutACapturerTakesTheFirstCameraAtMedium()
        {
            var session = Connected("default camera");
            var publisher = Own(new Publisher.Builder(context) { Renderer = new FrameRenderer() }.Build());
            var created = new Events<Stream>();
            publisher.StreamCreated += (s, e) => created.Add(e.Stream);
            session.Publish(publisher);
            var stream = created.Next();
            // With no capturer given, the stream comes out at 640x480.
            Assert.Equal((640, 480), (stream.Width, stream.Height));
            Assert.Equal(640, ((FrameRenderer)publisher.VideoRenderer).Frames.Next().Width);
        }

        [Fact]
        public void ContentHintIsReadBackOnceThePublisherExists()
        {
            var capturer = Camera("Stand-in Camera B").CreateVideoCapturer(VideoCapturer.Resolution.Low);
            // Setting the hint throws while the capturer belongs to no publisher.
            Assert.Throws<InvalidOperationException>(() => capturer.SetVideoContentHint(VideoContentHint.TEXT));
            Own(new Publisher.Builder(context) { Capturer = capturer }.Build());
            capturer.SetVideoContentHint(VideoContentHint.DETAIL);
            Assert.Equal(VideoContentHint.DETAIL, capturer.GetVideoContentHint());
        }
    }
}
