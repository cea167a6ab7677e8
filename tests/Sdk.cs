/*
 * Shared helpers for the SDK tests. The base class owns what a test creates and waits for each
 * object to be ready. A capturer turns a byte into a frame, and a renderer queues what is shown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SytaLia;

namespace Tests
{
    // A context on the DirectDispatcher and the sessions, publishers and subscribers a test makes, disposed after it.
    public abstract class SdkTest : IDisposable
    {
        protected readonly Context context = new Context(new DirectDispatcher());
        protected readonly List<IDisposable> owned = new List<IDisposable>();

        public virtual void Dispose()
        {
            // Reversed so that later objects, such as subscribers and publishers, are disposed
            // before the sessions they were built on. The context goes last.
            owned.Reverse();
            owned.ForEach(o => o.Dispose());
            context.Dispose();
        }

        protected T Own<T>(T item) where T : IDisposable
        {
            owned.Add(item);
            return item;
        }

        protected Session Connected(string sessionId, bool suppressed = false, Action<Session> before = null)
        {
            var session = Own(new Session.Builder(context, "key", sessionId) { ConnectionEventsSuppressed = suppressed }.Build());
            // The hook runs before Connect, so the handlers it attaches see events raised while
            // connecting.
            before?.Invoke(session);
            var connected = new Events<bool>();
            session.Connected += (s, e) => connected.Add(true);
            session.Connect("token");
            // Blocks until Connected, failing the test after five seconds.
            connected.Next();
            return session;
        }

        // Publishes a publisher with a TestCapturer in the session and waits for its stream.
        protected (Publisher publisher, TestCapturer capturer, FrameRenderer renderer) Published(Session session, string name = "cam")
        {
            var capturer = new TestCapturer();
            var renderer = new FrameRenderer();
            var publisher = Own(new Publisher.Builder(context) { Capturer = capturer, Renderer = renderer, Name = name }.Build());
            var created = new Events<Stream>();
            publisher.StreamCreated += (s, e) => created.Add(e.Stream);
            session.Publish(publisher);
            // Waits for StreamCreated so that the stream exists when the caller continues.
            created.Next();
            return (publisher, capturer, renderer);
        }

        protected (Subscriber subscriber, FrameRenderer renderer) Subscribed(Session session, Stream stream)
        {
            var renderer = new FrameRenderer();
            var subscriber = Own(new Subscriber.Builder(context, stream) { Renderer = renderer }.Build());
            var connected = new Events<bool>();
            subscriber.Connected += (s, e) => connected.Add(true);
            session.Subscribe(subscriber);
            // Waits for the subscriber's Connected event.
            connected.Next();
            return (subscriber, renderer);
        }
    }

    // A caller's capturer: I420 frames of 64x48 whose every Y sample is the value given to Send.
    public class TestCapturer : IVideoCapturer
    {
        /// <summary>
        /// Set by Init, which Build calls. Send before that would find it null.
        /// </summary>
        public IVideoFrameConsumer Consumer;
        public readonly Events<string> Calls = new Events<string>();

        public void Init(IVideoFrameConsumer frameConsumer) { Consumer = frameConsumer; Calls.Add("init"); }
        /// <summary>
        /// Content hints are passed to and read from the consumer given at Init.
        /// </summary>
        public void SetVideoContentHint(VideoContentHint contentHint) => Consumer.SetVideoContentHint(contentHint);
        public VideoContentHint GetVideoContentHint() => Consumer.GetVideoContentHint();
        public void Start() => Calls.Add("start");
        public void Stop() => Calls.Add("stop");
        public void Destroy() => Calls.Add("destroy");
        public VideoCaptureSettings GetCaptureSettings() =>
            new VideoCaptureSettings { PixelFormat = PixelFormat.FormatYuv420p, Width = 64, Height = 48, Fps = 30 };

        public void Send(byte y)
        {
            // An I420 64x48 frame holds 3072 Y bytes followed by 1536 chroma bytes, 4608 in all.
            // Chroma is set to 128 and every Y byte to the given value.
            var buffer = new byte[64 * 48 * 3 / 2];
            for (var i = 0; i < buffer.Length; i++) buffer[i] = i < 64 * 48 ? y : (byte)128;
            // Pinned so that the address handed to CreateFrameFromBuffer stays fixed until Consume
            // returns and the frame is disposed.
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                using (var frame = VideoFrame.CreateFrameFromBuffer(PixelFormat.FormatYuv420p, 64, 48, handle.AddrOfPinnedObject()))
                    Consumer.Consume(frame);
            }
            finally
            {
                handle.Free();
            }
        }
    }

    // Records each rendered frame as its size and its first Y sample.
    public class FrameRenderer : IVideoRenderer
    {
        public readonly Events<(int Width, int Height, byte Y)> Frames = new Events<(int, int, byte)>();

        public void RenderFrame(VideoFrame frame)
        {
            // The frame is disposed once its size and first Y byte have been read.
            using (frame)
                Frames.Add((frame.Width, frame.Height, Marshal.ReadByte(frame.GetPlane(0))));
        }
    }
}
