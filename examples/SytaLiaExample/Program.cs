/*
 * Main wires event handlers into a chain. The first session publishes once its Connected event
 * fires, and the second builds and subscribes a Subscriber when StreamReceived fires. Meanwhile
 * the main thread only waits, with fixed sleeps and the ManualResetEvent set by the Signal
 * handler, before unpublishing, disconnecting and disposing. Both sessions, the publisher and the
 * subscriber share one Context built on a DedicatedWorkerDispatcher.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using SytaLia;

namespace SytaLiaExample
{
    // Two sessions of one room: the first publishes frames from its own capturer and sends a signal,
    // the second subscribes and counts the frames its renderer gets.
    class Program
    {
        class Capturer : IVideoCapturer
        {
            IVideoFrameConsumer consumer;
            Timer timer;
            byte shade;

            public void Init(IVideoFrameConsumer frameConsumer) => consumer = frameConsumer;
            /// <summary>
            /// These forward to the consumer stored by Init, so Init has to run first.
            /// </summary>
            public void SetVideoContentHint(VideoContentHint contentHint) => consumer.SetVideoContentHint(contentHint);
            public VideoContentHint GetVideoContentHint() => consumer.GetVideoContentHint();
            /// <summary>
            /// The timer fires SendFrame at once and then every 33 ms, about 30 frames a second,
            /// matching the Fps of 30 that GetCaptureSettings reports.
            /// </summary>
            public void Start() => timer = new Timer(_ => SendFrame(), null, 0, 33);
            public void Stop() => timer?.Dispose();
            public void Destroy() => timer?.Dispose();
            public VideoCaptureSettings GetCaptureSettings() =>
                new VideoCaptureSettings { PixelFormat = PixelFormat.FormatArgb32, Width = 320, Height = 240, Fps = 30 };

            void SendFrame()
            {
                // One ARGB frame is 320 x 240 x 4 = 307,200 bytes, all set to the same shade,
                // alpha included. The shade rises by 8 per frame and, as byte arithmetic, wraps to
                // 0 after 32 frames.
                var pixels = new byte[320 * 240 * 4];
                for (var i = 0; i < pixels.Length; i++) pixels[i] = shade;
                shade += 8;
                // The buffer is pinned so that the address passed to CreateFrameFromBuffer stays
                // valid while the frame is consumed. The handle is freed only after the frame has
                // been disposed.
                var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                using (var frame = VideoFrame.CreateFrameFromBuffer(PixelFormat.FormatArgb32, 320, 240, handle.AddrOfPinnedObject()))
                    consumer.Consume(frame);
                handle.Free();
            }
        }

        class CountingRenderer : IVideoRenderer
        {
            public int Frames;

            public void RenderFrame(VideoFrame frame)
            {
                // Increment returns the new count, so only the call that takes it from 0 to 1
                // prints.
                if (Interlocked.Increment(ref Frames) == 1)
                    Console.WriteLine($"Subscriber: first frame {frame.Width}x{frame.Height}");
                frame.Dispose();
            }
        }

        static void Main()
        {
            using (var context = new Context(new DedicatedWorkerDispatcher()))
            using (var first = new Session.Builder(context, "example-key", "example-room").Build())
            using (var second = new Session.Builder(context, "example-key", "example-room").Build())
            {
                var renderer = new CountingRenderer();
                // Stays null if the second session never receives a stream, which the ?. before
                // Dispose at the end covers.
                Subscriber subscriber = null;
                var done = new ManualResetEvent(false);

                second.Connected += (s, e) => Console.WriteLine("Second session connected");
                second.StreamReceived += (s, e) =>
                {
                    Console.WriteLine($"Second session received stream '{e.Stream.Name}' {e.Stream.Width}x{e.Stream.Height}");
                    subscriber = new Subscriber.Builder(context, e.Stream) { Renderer = renderer }.Build();
                    subscriber.Connected += (o, a) => Console.WriteLine("Subscriber connected");
                    second.Subscribe(subscriber);
                };
                second.Signal += (s, e) =>
                {
                    Console.WriteLine($"Second session got signal '{e.Type}': {e.Data}");
                    done.Set();
                };

                var publisher = new Publisher.Builder(context) { Capturer = new Capturer(), Name = "example camera" }.Build();
                publisher.StreamCreated += (s, e) => Console.WriteLine($"Publisher stream created: {e.Stream.Id}");
                first.Connected += (s, e) =>
                {
                    Console.WriteLine($"First session connected as {first.Connection.Id}");
                    first.Publish(publisher);
                };

                second.Connect("example-token");
                first.Connect("example-token");
                // A fixed two-second wait lets the connect, publish and subscribe chain run before
                // the signal. WaitOne then waits at most five seconds, and its false result on
                // timeout is ignored, so the frame count is printed either way.
                Thread.Sleep(2000);
                first.SendSignal("chat", "hello from the first session");
                done.WaitOne(5000);
                Console.WriteLine($"Subscriber rendered {renderer.Frames} frames");

                first.Unpublish(publisher);
                first.Disconnect();
                second.Disconnect();
                Thread.Sleep(300);
                subscriber?.Dispose();
                publisher.Dispose();
            }
        }
    }
}
