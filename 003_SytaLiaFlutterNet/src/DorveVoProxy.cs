/*
 * Wraps a video session SDK in one object that reports back to the caller through two callbacks.
 * InitSession ends any earlier session and builds a context. If a capture device is found, it also
 * builds a publisher on the first device. It then builds the session, attaches its event handlers
 * and connects with the token. On connection, the publisher is published, or the error callback
 * gets -1 when no device was found, and the connected callback then runs in either case. The
 * session, publisher, context and camera index are shared state for the camera, audio and video
 * toggles, EndSession and Dispose.
 */
using SytaLia;
using System;

namespace SytaLiaFlutterNet
{
    public class DorveVoProxy : IDisposable
    {
        private Context? _context;
        private bool disposedValue;
        private ISessionConnectedCallback? _sessionConnected;
        private ISessionErrorCallback? _sessionError;
        /// <summary>
        /// Position in the device list of the camera feeding the publisher; InitSession sets it to
        /// 0 and ToggleCamera advances it.
        /// </summary>
        private int _cameraIndex;

        public static DorveVoProxy Instance { get; } = new DorveVoProxy();

        private Session? Session
        {
            get;
            set;
        }

        private Publisher? Publisher
        {
            get;
            set;
        }

        public DorveVoProxy()
        {
        }

        public void InitSession(SytaLiaConfig? config, ISessionConnectedCallback? sessionConnected,
            ISessionErrorCallback? sessionError)
        {
            // The callbacks are stored before the try block so that a failure anywhere in the
            // setup below can still reach the error callback.
            _sessionConnected = sessionConnected;
            _sessionError = sessionError;
            try
            {
                // Ending any earlier session first disposes its session and publisher, so a
                // repeated InitSession call replaces them.
                EndSession();
                _context = new Context(null);
                var devices = VideoCapturer.EnumerateDevices();
                // With no device, Publisher stays null after EndSession, and Session_Connected
                // reports the missing device once the connection is made.
                if (devices != null && devices.Count > 0)
                {
                    _cameraIndex = 0;
                    var capturer = devices[0].CreateVideoCapturer(VideoCapturer.Resolution.High,
                        VideoCapturer.FrameRate.Fps30);
                    Publisher = new Publisher.Builder(_context)
                    {
                        Capturer = capturer
                    }.Build();
                }
                Session = new Session.Builder(_context, config.ApiKey, config.SessionId).Build();
                // The handlers are attached before Connect so that they are in place for every
                // event the connection raises.
                Session.Signal += Session_Signal;
                Session.Connected += Session_Connected;
                Session.Disconnected += Session_Disconnected;
                Session.Error += Session_Error;
                Session.StreamReceived += Session_StreamReceived;
                Session.Connect(config.Token);
            }
            catch (Exception ex)
            {
                // A failure before or while connecting reaches the error callback, with the SDK's
                // error code where it has one.
                _sessionError?.Invoke((int)((ex as SytaLiaException)?.ErrorCode ?? ErrorCode.GenericSDKError), ex.Message);
            }
        }

        private void Session_Signal(object? sender, Session.SignalEventArgs e)
        {

        }

        public void EndSession()
        {
            if (null != Session)
            {
                Session.Disconnect();
                Session.Dispose();
                Session = null;
            }

            if (null != Publisher)
            {
                Publisher.Dispose();
                Publisher = null;
            }
        }

        public void ToggleCamera()
        {
            var devices = VideoCapturer.EnumerateDevices();
            // Nothing happens until a publisher has a stream, and the empty-list check keeps the
            // modulo below from dividing by zero. With three devices and index 2, the index
            // becomes (2 + 1) % 3 = 0, the first camera.
            if (null == Publisher?.Stream || devices.Count == 0)
                return;
            // The next camera after the last is the first; its publisher replaces the old one and
            // keeps its audio and video toggles.
            _cameraIndex = (_cameraIndex + 1) % devices.Count;
            bool audio = Publisher.PublishAudio, video = Publisher.PublishVideo;
            // The old publisher is unpublished before it is disposed. The new one is published
            // only after its audio and video flags are set, and it is not published at all when
            // there is no session.
            Session?.Unpublish(Publisher);
            Publisher.Dispose();
            Publisher = new Publisher.Builder(_context)
            {
                Capturer = devices[_cameraIndex].CreateVideoCapturer(VideoCapturer.Resolution.High,
                    VideoCapturer.FrameRate.Fps30)
            }.Build();
            Publisher.PublishAudio = audio;
            Publisher.PublishVideo = video;
            Session?.Publish(Publisher);
        }

        public void ToggleAudio(bool enabled)
        {
            if (null != Publisher)
                Publisher.PublishAudio = enabled;
        }

        public void ToggleVideo(bool enabled)
        {
            if (null != Publisher)
                Publisher.PublishVideo = enabled;
        }

        public void OnPause()
        {

        }

        public void OnResume()
        {

        }

        public void OnStop()
        {

        }

        private void Session_StreamReceived(object? sender, Session.StreamEventArgs e)
        {

        }

        private void Session_Error(object? sender, Session.ErrorEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Session error:" + e.ErrorCode);
            _sessionError?.Invoke((int)e.ErrorCode, e.ErrorDescription);
        }

        private void Session_Disconnected(object? sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Session disconnected.");
        }

        private void Session_Connected(object? sender, EventArgs e)
        {
            if (null != Publisher)
            {
                Session?.Publish(Publisher);
            }
            else
            {
                // The -1 is passed as it stands rather than taken from the SDK's error codes.
                _sessionError?.Invoke(-1, "No recording device was accessible.");
            }
            _sessionConnected?.Invoke();
        }

        /// <summary>
        /// Unlike EndSession, disposal releases the session without calling Disconnect. The
        /// disposedValue flag turns every later call into a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (null != Session)
                    {
                        Session.Dispose();
                        Session = null;
                    }

                    if (null != Publisher)
                    {
                        Publisher.Dispose();
                        Publisher = null;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
