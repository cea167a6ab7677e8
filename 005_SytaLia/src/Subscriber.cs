/*
 * Wraps a native subscriber handle from the sytalia library in a disposable managed object. The
 * constructor fills a SubscriberCallbacks struct with static callbacks and a user-data pointer for
 * this instance, then creates the native subscriber from a stream. When native code fires a
 * callback, SubscriberStaticCallbacks turns that pointer back into the Subscriber, builds event
 * args and passes the handler to the context's dispatcher; video frames go straight to
 * VideoRenderer instead. Audio level, audio data and RTC stats callbacks are registered with
 * native code only when the first handler attaches, and cleared when the last one leaves. Dispose
 * deletes the native object, frees the user-data pointer and gives back the shared library
 * reference.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SytaLia
{
    /// <summary>
    /// Each instance owns one native subscriber pointer and one library reference. Calling Dispose
    /// releases both at a known time; otherwise they wait for the finalizer's Dispose(false).
    /// </summary>
    public class Subscriber : IDisposable
    {
        #region fields

        /// <summary>
        /// Handle returned by otc_subscriber_new. Every property, event accessor and
        /// GetRtcStatsReport passes it straight to native code. Dispose resets it to IntPtr.Zero
        /// after deleting the native object.
        /// </summary>
        internal IntPtr subscriberPtr;
        /// <summary>
        /// Kept as an instance field so the delegates stored in it stay referenced by this object
        /// for as long as native code may call them. It is passed by ref to otc_subscriber_new.
        /// </summary>
        private SubscriberCallbacks subscriberCallbacks;
        /// <summary>
        /// Supplies the dispatcher for every event callback. Dispose(true) sets it to null. After
        /// that, every callback except the frame renderer returns without raising anything.
        /// </summary>
        private Context context;
        /// <summary>
        /// Backing multicast delegate for the AudioLevel event. While it is null,
        /// SubscriberAudioLevelCallback returns early.
        /// </summary>
        private EventHandler<AudioLevelArgs> _audioLevelEvent;
        /// <summary>
        /// Created by the first AudioLevel add and dropped when the last handler is removed. It
        /// keeps the delegate handed to native code reachable from this object in the meantime.
        /// </summary>
        private AudioLevelHolder _audioLevelHolder;
        /// <summary>
        /// Backing delegate for the AudioData event. SubscriberAudioDataCallback reads it directly,
        /// because a custom event has no field of its own.
        /// </summary>
        private EventHandler<AudioDataEventArgs> _audioDataEvent;
        /// <summary>
        /// Same role as _audioLevelHolder, for the audio-data callback. Dispose also clears that
        /// native callback, whether or not this holder exists.
        /// </summary>
        private AudioDataHolder _audioDataHolder;
        /// <summary>
        /// Its null or non-null state decides when the native RTC stats callback is registered. No
        /// separate holder object is used.
        /// </summary>
        private EventHandler<RtcStatsReportArgs> _rtcStatsReportEvent;
        /// <summary>
        /// Struct handed to otc_subscriber_set_rtc_stats_report_cb. It is stored here so its
        /// delegate stays referenced, and so removal can send it again with on_rtc_stats_report
        /// cleared.
        /// </summary>
        private SubscriberRtcStatsReportCallback _rtcStatsCallback;
        #endregion

        #region constructors

        /// <summary>
        /// Builder.Build goes through this constructor as well. The renderer argument is optional,
        /// and only context and stream are checked.
        /// </summary>
        [Obsolete("This constructor IS NOW DEPRECATED AND WILL BE REMOVED in the next version. Please use Subscriber.Builder instead")]
        public Subscriber(Context context, Stream stream, IVideoRenderer renderer = null) {
            // Both checks run before AddOtkitReference. If either one throws, no library reference
            // has been taken, and the object is never fully constructed.
            ArgumentChecker.CheckArgument<ArgumentNullException>(context != null, "");
            ArgumentChecker.CheckArgument<ArgumentNullException>(stream != null, "");

            // Each Subscriber takes one reference on the shared native library here. Dispose gives
            // it back exactly once, guarded by disposedValue. When the count reaches zero, all
            // SytaLia instances are destroyed, so an extra release would tear down other live
            // objects.
            Context.AddOtkitReference();

            // A null renderer is replaced so the render callback always has a target.
            // DummyRenderer does nothing but dispose each frame.
            if (renderer == null) {
                renderer = new DummyRenderer();
            }

            this.context = context;

            // Each assignment creates a new delegate over a static method. Because the struct
            // lives in an instance field, these delegates stay reachable as long as this
            // Subscriber does.
            subscriberCallbacks.on_connected = SubscriberStaticCallbacks.SubscriberOnConnected;
            subscriberCallbacks.on_stream_disconnected = SubscriberStaticCallbacks.SubscriberOnStreamDisconnected;
            subscriberCallbacks.on_stream_reconnected = SubscriberStaticCallbacks.SubscriberOnStreamReconnected;
            subscriberCallbacks.on_render_frame = SubscriberStaticCallbacks.SubscriberOnRenderFrame;
            subscriberCallbacks.on_video_disabled = SubscriberStaticCallbacks.SubscriberOnVideoDisabled;
            subscriberCallbacks.on_video_enabled = SubscriberStaticCallbacks.SubscriberOnVideoEnabled;
            // The audio enable and disable slots are left unset, so native code gets null function
            // pointers for them.
            subscriberCallbacks.on_audio_disabled = null;
            subscriberCallbacks.on_audio_enabled = null;
            subscriberCallbacks.on_error = SubscriberStaticCallbacks.SubscriberOnError;
            subscriberCallbacks.on_video_disable_warning = SubscriberStaticCallbacks.SubscriberOnVideoDisabledWarning;
            subscriberCallbacks.on_caption_text = SubscriberStaticCallbacks.SubscriberOnCaptionText;
            subscriberCallbacks.on_video_disable_warning_lifted = SubscriberStaticCallbacks.SubscriberOnVideoDisabledWarningLifted;
            subscriberCallbacks.on_audio_network_stats = SubscriberStaticCallbacks.SubscriberOnAudioNetworkStats;
            subscriberCallbacks.on_video_network_stats = SubscriberStaticCallbacks.SubscriberOnVideoNetworkStats;
            // The video-data slot is also null. No managed path in this class fills it later.
            subscriberCallbacks.on_video_data_received = null;
            // Audio level and audio data stay null at creation. The AudioLevel and AudioData
            // accessors register them later through their own native setters, only when a handler
            // attaches.
            subscriberCallbacks.on_audio_level = null;
            subscriberCallbacks.on_audio_data = null;
            // Native code passes this value back as user_data on each struct callback. The static
            // handlers turn it back into this Subscriber with IntPtrHelper.FromIntPtr, and Dispose
            // releases it with IntPtrHelper.Free.
            subscriberCallbacks.userData = IntPtrHelper.ToIntPtr(this);

            // The renderer is set before the native subscriber exists. That way, the render
            // callback finds a renderer as soon as otc_subscriber_new returns.
            VideoRenderer = renderer;

            // The stream's native pointer and the filled struct go in together, and the struct's
            // delegates are marshaled as function pointers. If this returns IntPtr.Zero, Dispose
            // skips the delete step.
            subscriberPtr = NativeMethods.otc_subscriber_new(stream.streamPtr, ref subscriberCallbacks);
        }

        #endregion

        #region Destruction management

        /// <summary>
        /// Guards the whole body of Dispose(bool). Only the first call, from Dispose() or from the
        /// finalizer, does any work.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// disposing is true when called from Dispose() and false when called from the finalizer.
        /// Only the true path clears the managed context field. The order is: detach audio data,
        /// delete the native subscriber, free user data, then release the library reference.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                Logger.Info("Subscriber", "Dispose", "Disposing [{0}]", disposing);
                // Set before any cleanup runs, so a repeated or re-entrant call returns at once.
                // This also holds if an exception below cuts cleanup short.
                disposedValue = true;

                try
                {
                    // Context is cleared only on the explicit path. With context null, every
                    // dispatcher lookup in the static callbacks yields null and event dispatch
                    // stops.
                    if (disposing) {
                        // Note: we can't dispose video render in sync because on_render_frame might return
                        //       while something is still rendering.
                        this.context = null;
                    }

                    // A zero handle means construction produced no native object, or it was
                    // already deleted. In both cases native cleanup is skipped.
                    if (subscriberPtr != IntPtr.Zero)
                    {
                        // The audio-data callback is cleared while the handle is still valid,
                        // before the native subscriber is deleted.
                        NativeMethods.otc_subscriber_set_audio_data_callback(subscriberPtr, null);
                        NativeMethods.otc_subscriber_delete(subscriberPtr);
                        // Zeroed so the check above fails on any later pass through this method.
                        subscriberPtr = IntPtr.Zero;
                    }

                    // Freed only after the native object is deleted, because until then native
                    // callbacks may still hand this value back and resolve it to this object.
                    if (subscriberCallbacks.userData != IntPtr.Zero)
                    {
                        IntPtrHelper.Free(subscriberCallbacks.userData);
                    }
                }
                // The following exception catching are a workaround to handle app crash on Disconnect from callback
                // The cause of the problem seems to be a race condition in which the events are dispatched before this region finishes
                catch (Exception ex)
                {
                    // The error is logged at Info level and swallowed, so the library reference
                    // release after this block still runs.
                    Logger.Info("Subscriber", "Dispose", "Error: {0}", ex.ToString());
                }

                // This decrements the reference counter, if numbers we get to 0, it will destroy ALL SytaLia instances
                Context.RemoveOtkitReference();
            }
        }

        // override a finalizer only if Dispose(bool disposing) above has code to free unmanaged resources.
        ~Subscriber() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        
        /// <summary>
        /// Public entry point for deterministic cleanup. Suppressing finalization afterwards stops
        /// the finalizer from calling Dispose(false), although disposedValue would also stop it.
        /// </summary>
        public void Dispose() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Called after Dispose(true) returns. If cleanup threw past the catch, finalization
            // stays registered.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        ///  Whether the subscriber is receiving captions data.
        /// </summary>
        /// <value>
        /// <c>true</c> if the subscriber is receiving captions data, otherwise <c>false</c>.
        /// </value>
        public bool SubscribeToCaptions
        {
            // Reads the live native setting on every access. Nothing is cached on the managed
            // side.
            get
            {
                return NativeMethods.otc_subscriber_get_subscribe_to_captions(subscriberPtr);
            }
            set
            {
                // A nonzero native result is raised as a SytaLiaException carrying that code. Zero
                // returns normally.
                int error = NativeMethods.otc_subscriber_set_subscribe_to_captions(subscriberPtr, value);
                if (error != 0)
                {
                    throw new SytaLiaException(error);
                }
            }
        }

        /// <summary>
        /// Whether the subscriber is subscribing to audio.
        /// </summary>
        /// <value>
        /// <c>true</c> if the subscriber is subscribing to audio, otherwise <c>false</c>.
        /// </value>
        public bool SubscribeToAudio
        {
            // Like the other subscribe flags, this getter reports whatever the native side
            // returns, with no error path.
            get
            {
                return NativeMethods.otc_subscriber_get_subscribe_to_audio(subscriberPtr);
            }
            set
            {
                // Throws SytaLiaException on any nonzero native result.
                int error = NativeMethods.otc_subscriber_set_subscribe_to_audio(subscriberPtr, value);
                if (error != 0)
                {
                    throw new SytaLiaException(error);
                }
            }
        }

        /// <summary>
        /// Whether the subscriber is subscribing to video.
        /// </summary>
        /// <value>
        /// <c>true</c> if the subscriber is subscribing to video, otherwise <c>false</c>.
        /// </value>
        public bool SubscribeToVideo
        {
            get
            {
                return NativeMethods.otc_subscriber_get_subscribe_to_video(subscriberPtr);
            }
            set
            {
                // Throws SytaLiaException on any nonzero native result.
                int error = NativeMethods.otc_subscriber_set_subscribe_to_video(subscriberPtr, value);
                if (error != 0)
                {
                    throw new SytaLiaException(error);
                }
            }
        }

        /// <summary>
        /// Renderer for video data.
        /// </summary>
        public IVideoRenderer VideoRenderer { get; internal set; }

        /// <summary>
        /// The SytaLia stream instance for the subscriber.
        /// </summary>
        public Stream Stream
        {
            get
            {
                // Builds a new Stream wrapper around the native pointer on each read, so two reads
                // give two managed objects. A zero pointer gives null.
                var ptr = NativeMethods.otc_subscriber_get_stream(subscriberPtr);
                if (ptr != IntPtr.Zero)
                {
                    return new Stream(ptr);
                }
                return null;
            }
        }

        /// <summary>
        /// The subscriber ID
        /// </summary>
        /// <value>
        /// A string containing the ID of the subscriber
        /// </value>
        public string Id
        {
            get
            {
                // Marshal.PtrToStringAnsi returns null for IntPtr.Zero, so Id can be null.
                // Otherwise the ANSI text is copied into a new managed string.
                return Marshal.PtrToStringAnsi(NativeMethods.otc_subscriber_get_subscriber_id(subscriberPtr));
            }
        }

        /// <summary>
        /// A <see cref="Size"/> describing the preferred video resolution.
        /// </summary>
        /// <value>
        /// A <see cref="Size"/> describing the preferred video resolution.
        /// </value>
        public Size PreferredResolution
        {
            get
            {
                // Both start at 0. If the native call fails without writing them, the getter logs
                // the code and returns Size 0x0 instead of throwing.
                uint width = 0;
                uint height = 0;
                int error = NativeMethods.otc_subscriber_get_preferred_resolution(subscriberPtr, ref width, ref height);
                if (error != 0)
                {
                    Logger.Error("Subscriber", "PreferredResolution", "Error: {0}", error);
                }
                // The unsigned values are cast back to int for System.Drawing.Size.
                return new Size((int)width, (int)height);
            }
            set
            {
                // Width and Height are cast to uint in the default unchecked context, so a
                // negative value wraps: -1 becomes 4294967295.
                NativeMethods.otc_subscriber_set_preferred_resolution(subscriberPtr, (uint)value.Width, (uint)value.Height);
            }
        }

        /// <summary>
        /// The audio volume (arbitrary number valued between 0 (silent) - 100 (the default volume)).
        /// </summary>
        /// <value>
        /// The audio volume (arbitrary number valued between 0 (silent) - 100 (the default volume)).
        /// </value>
        public double AudioVolume
        {
            get
            {
                // Starts at 0, so a failing call that writes nothing logs the error and returns 0,
                // the silent end of the documented range.
                double volume = 0;
                int result = NativeMethods.otc_subscriber_get_audio_volume(subscriberPtr, ref volume);
                if (result != 0)
                {
                    Logger.Error("Subscriber", "AudioVolume", "Error: {0}", result);
                }
                return volume;
            }
            set
            {
                NativeMethods.otc_subscriber_set_audio_volume(subscriberPtr, value);
            }
        }

        /// <summary>
        /// The preferred framerate
        /// </summary>
        /// <value>
        /// The preferred framerate.
        /// </value>
        public float PreferredFramerate
        {
            get
            {
                // Same pattern as AudioVolume: start at 0, log a nonzero result, and return
                // whatever the native side wrote.
                float framerate = 0;
                int result = NativeMethods.otc_subscriber_get_preferred_framerate(subscriberPtr, ref framerate);
                if (result != 0)
                {
                    Logger.Error("Subscriber", "PreferredFramerate", "Error: {0}", result);
                }
                return framerate;
            }
            set
            {
                NativeMethods.otc_subscriber_set_preferred_framerate(subscriberPtr, value);
            }
        }

        /// <summary>
        /// Event to listen, indicates when the subscriber joins a {@link Session}.
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Event to listen, indicates when the subscribed stream stops publishing to the session.
        /// </summary>
        public event EventHandler StreamDisconnected;

        /// <summary>
        /// Event to listen, indicates when the subscriber successfully reconnected to the publisher's stream
        /// </summary>
        public event EventHandler StreamReconnected;

        /// <summary>
        /// Event to listen, indicates there is new data on a captions transcript
        /// </summary>
        public event EventHandler<CaptionTextArgs> CaptionText;

        /// <summary>
        /// Event to listen, triggered when the subscriber video is disabled due to bad quality.
        /// </summary>
        public event EventHandler<VideoEventArgs> VideoDisabled;

        /// <summary>
        /// Event to listen, triggered when the subscriber video is enabled.
        /// </summary>
        public event EventHandler<VideoEventArgs> VideoEnabled;

        /// <summary>
        /// Event to listen, when an error on session occurs.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Event to listen, triggered when the subscriber video is starting to goes bad.
        /// Depending on the warning state, the subscriber may or may not get some undesired effects, such as frame drops..
        /// And it doesn't mean necessarily that he subscriber will get his video lifted.
        /// </summary>
        public event EventHandler VideoDisableWarning;

        /// <summary>
        /// Event to listen, triggered when the subscriber video is drop warning has been lifted.
        /// Meaning that his video quality has improve and the warning is over.
        /// </summary>
        public event EventHandler VideoDisableWarningLifted;

        /// <summary>
        /// Event to listen, provides current audio network stats that are received
        /// </summary>
        public event EventHandler<AudioNetworkStatsEventArgs> AudioStatsUpdated;

        /// <summary>
        /// Event to listen, provides current video network stats that are received
        /// </summary>
        public event EventHandler<VideoNetworkStatsEventArgs> VideoStatsUpdated;

        /// <summary>
        /// Event to listen, provides current audio levels of the Subscriber
        /// </summary>
        public event EventHandler<AudioLevelArgs> AudioLevel
        {
            // lock(this) serializes add and remove across threads, so the holder is created and
            // registered with native code only once before handlers join.
            add
            {
                lock (this)
                {
                    if (_audioLevelHolder == null)
                    {
                        // The holder wraps a new delegate over the static callback. It keeps that
                        // delegate referenced from this object while native code holds its
                        // function pointer.
                        _audioLevelHolder = new AudioLevelHolder(SubscriberStaticCallbacks.SubscriberAudioLevelCallback);
                        NativeMethods.otc_subscriber_set_audio_level_callback(subscriberPtr, _audioLevelHolder.Callback);
                    }

                    // The handler is added after registration. A callback arriving between the two
                    // finds _audioLevelEvent null and returns early.
                    _audioLevelEvent += value;
                }
            }

            remove
            {
                lock (this)
                {
                    // Removing a handler that was never added leaves a null delegate null, which
                    // still takes the branch below.
                    _audioLevelEvent -= value;
                    // Once the last handler is gone, native code is told to stop before the holder
                    // is dropped. It then no longer holds a pointer to a delegate that is about to
                    // lose its last reference.
                    if (_audioLevelEvent == null)
                    {
                        NativeMethods.otc_subscriber_set_audio_level_callback(subscriberPtr, null);
                        _audioLevelHolder = null;
                    }
                }
            }
        }

        /// <summary>
        /// Event to listen, provides the current audio data of the subscriber stream
        /// </summary>
        public event EventHandler<AudioDataEventArgs> AudioData
        {
            add
            {
                // Mirrors AudioLevel's add accessor: register once, under the same lock, then add
                // the handler.
                lock (this)
                {
                    if (_audioDataHolder == null)
                    {
                        _audioDataHolder = new AudioDataHolder(SubscriberStaticCallbacks.SubscriberAudioDataCallback);
                        // The holder's delegate is what native code calls. Later adds reuse this
                        // registration until the last remove clears it.
                        NativeMethods.otc_subscriber_set_audio_data_callback(subscriberPtr, _audioDataHolder.Callback);
                    }

                    _audioDataEvent += value;
                }
            }

            remove
            {
                lock (this)
                {
                    // After this line, a null backing delegate means no handlers remain.
                    _audioDataEvent -= value;
                    if (_audioDataEvent == null)
                    {
                        // Dispose sends the same null clear again before deleting the native
                        // subscriber, so clearing twice is part of normal flow.
                        NativeMethods.otc_subscriber_set_audio_data_callback(subscriberPtr, null);
                        _audioDataHolder = null;
                    }
                }
            }
        }

        /// <summary>
        /// If this session uses the SytaLia Media Router (has the media mode set to
        /// routed), this option sets a Real Time Connection Statistics (RTCStatsReports) callback.
        /// This callback periodically receives an array of reports for stats.
        /// The reports are defined in the W3C RTCStatsReport specification.
        /// We suggest collecting stats once every 60s to avoid unnecessary battery drain.
        /// Important: For detailed information about RTCStatsReport objects and how to process data contained
        /// in them, see the following resources: {https://w3c.github.io/webrtc-stats/#rtcstatsreport-dictionary}.
        /// </summary>
        public event EventHandler<RtcStatsReportArgs> RtcStatsReport
        {
            add
            {
                lock (this)
                {
                    // Registration depends on the event being null rather than on a holder. Each
                    // first handler builds a fresh struct with a new user-data pointer for this
                    // object.
                    if (_rtcStatsReportEvent == null)
                    {
                        _rtcStatsCallback = new SubscriberRtcStatsReportCallback
                        {
                            userData = IntPtrHelper.ToIntPtr(this),
                            on_rtc_stats_report = SubscriberStaticCallbacks.SubscriberRtcStatsReportCallback,
                        };

                        // The struct is marshaled by value. Keeping it in _rtcStatsCallback keeps
                        // its delegate referenced.
                        NativeMethods.otc_subscriber_set_rtc_stats_report_cb(subscriberPtr, _rtcStatsCallback);
                    }

                    _rtcStatsReportEvent += value;
                }
            }

            remove
            {
                lock (this)
                {
                    // Shares the same lock as add, so a concurrent add cannot see a half-cleared
                    // struct.
                    _rtcStatsReportEvent -= value;
                    // The native callback is cleared only when the last handler is removed.
                    if (_rtcStatsReportEvent == null)
                    {
                        // Instead of passing null, the same struct is sent again with only its
                        // function pointer cleared. userData keeps its earlier value.
                        _rtcStatsCallback.on_rtc_stats_report = null;
                        NativeMethods.otc_subscriber_set_rtc_stats_report_cb(subscriberPtr, _rtcStatsCallback);
                    }
                }
            }
        }

        #region Subscriber Callbacks

        /// <summary>
        /// Entry points that native code calls. Each one resolves user_data to the Subscriber and
        /// copies the handler into a local. It returns early when the object, its context's
        /// dispatcher or the handler is null; only the frame callback skips the dispatcher.
        /// </summary>
        internal static class SubscriberStaticCallbacks
        {
            internal static void SubscriberOnConnected(IntPtr subscriber_cb, IntPtr userData, IntPtr stream_cb)
            {
                // get subscriber object
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                // After Dispose(true), context is null, so this yields null and the callback
                // returns without dispatching.
                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                // Copied into a local, so a handler removed on another thread after this point
                // cannot make the delegate null before it is dispatched.
                EventHandler eventHandler = thisSubscriber?.Connected;

                if (dispatcher == null || eventHandler == null)
                    return;

                // DispatchEvent receives the Subscriber as sender along with the handler. When and
                // where the handler runs is up to the dispatcher.
                dispatcher.DispatchEvent(thisSubscriber, eventHandler);
            }

            /// <summary>
            /// Same resolve-and-dispatch steps as SubscriberOnConnected, without a stream argument.
            /// </summary>
            internal static void SubscriberOnStreamDisconnected(IntPtr subscriber_cb, IntPtr userData)
            {
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                EventHandler eventHandler = thisSubscriber?.StreamDisconnected;

                if (dispatcher == null || eventHandler == null)
                    return;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler);
            }

            /// <summary>
            /// Identical shape to the disconnect callback, raising StreamReconnected instead.
            /// </summary>
            internal static void SubscriberOnStreamReconnected(IntPtr subscriber_cb, IntPtr userData)
            {
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                EventHandler eventHandler = thisSubscriber?.StreamReconnected;

                if (dispatcher == null || eventHandler == null)
                    return;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler);
            }

            /// <summary>
            /// Unlike the event callbacks, it ignores context and dispatcher, so frames still reach
            /// VideoRenderer after Dispose(true). The renderer runs synchronously on the thread
            /// that invoked the callback.
            /// </summary>
            internal static void SubscriberOnRenderFrame(IntPtr subscriber_cb, IntPtr userData, IntPtr frame)
            {
                // get subscriber object
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IVideoRenderer renderer = thisSubscriber?.VideoRenderer;

                if (renderer == null)
                    return;

                // Each native frame is wrapped in a new VideoFrame and handed over. DummyRenderer
                // disposes each one it receives.
                renderer.RenderFrame(new VideoFrame(frame, true, true));
            }

            /// <summary>
            /// The argument object is built only after the null checks, so captions with no
            /// listener allocate nothing.
            /// </summary>
            internal static void SubscriberOnCaptionText(IntPtr subscriber_cb, IntPtr userData, string text, bool isFinal)
            {
                // get subscriber object
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                EventHandler<CaptionTextArgs> eventHandler = thisSubscriber?.CaptionText;

                if (dispatcher == null || eventHandler == null)
                    return;

                CaptionTextArgs args = new CaptionTextArgs();
                args.Text = text;
                args.IsFinal = isFinal;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler, args);
            }

            internal static void SubscriberOnVideoDisabled(IntPtr subscriber_cb, IntPtr userData, int reason)
            {
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                EventHandler<VideoEventArgs> eventHandler = thisSubscriber?.VideoDisabled;

                if (dispatcher == null || eventHandler == null)
                    return;

                VideoEventArgs args = new VideoEventArgs();
                // The int is cast directly. A native value outside 1 to 3 gives an undefined
                // VideoReason value rather than an error.
                args.Reason = (VideoReason)reason;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler, args);
            }

            internal static void SubscriberOnVideoEnabled(IntPtr subscriber_cb, IntPtr userData, int reason)
            {
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                EventHandler<VideoEventArgs> eventHandler = thisSubscriber?.VideoEnabled;

                if (dispatcher == null || eventHandler == null)
                    return;

                VideoEventArgs args = new VideoEventArgs();
                // Same direct cast as the disabled path, so both events report reasons on the same
                // scale.
                args.Reason = (VideoReason)reason;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler, args);
            }

            internal static void SubscriberOnError(IntPtr subscriber_cb, IntPtr userData, string error_string, int error)
            {
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                EventHandler<ErrorEventArgs> eventHandler = thisSubscriber?.Error;

                if (dispatcher == null || eventHandler == null)
                    return;

                ErrorEventArgs args = new ErrorEventArgs();
                // The native int becomes an ErrorCode by direct cast.
                args.ErrorCode = (ErrorCode)error;
                // The description comes from GetDescriptionFromError applied to the code, not from
                // error_string.
                args.ErrorDescription = SytaLiaException.GetDescriptionFromError(args.ErrorCode);

                dispatcher.DispatchEvent(thisSubscriber, eventHandler, args);
            }

            internal static void SubscriberOnVideoDisabledWarning(IntPtr subscriber_cb, IntPtr userData)
            {
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                EventHandler eventHandler = thisSubscriber?.VideoDisableWarning;

                if (dispatcher == null || eventHandler == null)
                    return;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler);
            }

            internal static void SubscriberOnVideoDisabledWarningLifted(IntPtr subscriber_cb, IntPtr userData)
            {
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                EventHandler eventHandler = thisSubscriber?.VideoDisableWarningLifted;

                if (dispatcher == null || eventHandler == null)
                    return;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler);
            }

            internal static void SubscriberOnAudioNetworkStats(IntPtr subscriber_cb, IntPtr userData, AudioNetworkStats stats)
            {
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                EventHandler<AudioNetworkStatsEventArgs> eventHandler = thisSubscriber?.AudioStatsUpdated;

                if (dispatcher == null || eventHandler == null)
                    return;

                // The packet and byte counters and the timestamp are copied. The struct's
                // audio_level field is not carried into the args.
                AudioNetworkStatsEventArgs args = new AudioNetworkStatsEventArgs();
                args.PacketsLost = stats.packets_lost;
                args.PacketsReceived = stats.packets_received;
                args.BytesReceived = stats.bytes_received;
                args.Timestamp = stats.timestamp;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler, args);
            }

            internal static void SubscriberOnVideoNetworkStats(IntPtr subscriber_cb, IntPtr userData, VideoNetworkStats stats)
            {
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                EventHandler<VideoNetworkStatsEventArgs> eventHandler = thisSubscriber?.VideoStatsUpdated;

                if (dispatcher == null || eventHandler == null)
                    return;

                // Copies the same four fields as the audio path, from VideoNetworkStats.
                VideoNetworkStatsEventArgs args = new VideoNetworkStatsEventArgs();
                args.PacketsLost = stats.packets_lost;
                args.PacketsReceived = stats.packets_received;
                args.BytesReceived = stats.bytes_received;
                args.Timestamp = stats.timestamp;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler, args);
            }

            internal static void SubscriberAudioLevelCallback(IntPtr subscriber_cb, IntPtr userData, float audio_level)
            {
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                // Reads the private backing delegate, because handlers of a custom event are
                // visible only through that field.
                EventHandler<AudioLevelArgs> eventHandler = thisSubscriber?._audioLevelEvent;

                if (dispatcher == null || eventHandler == null)
                    return;

                AudioLevelArgs args = new AudioLevelArgs();
                args.AudioLevel = audio_level;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler, args);
            }

            internal static void SubscriberAudioDataCallback(IntPtr subscriber_cb, IntPtr userData, ref AudioData audioData)
            {
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                EventHandler<AudioDataEventArgs> eventHandler = thisSubscriber?._audioDataEvent;

                if (dispatcher == null || eventHandler == null)
                    return;

                AudioDataEventArgs args = new AudioDataEventArgs();
                // Size in bytes is bytes per sample × channels × samples. For example, 16 bits, 2
                // channels and 480 samples gives 2 × 2 × 480 = 1920. BitsPerSample/8 uses integer
                // division.
                args.SampleBuffer = new byte[audioData.BitsPerSample / 8 * (int)(uint)audioData.NumberOfChannels * (int)(uint)audioData.NumberOfSamples];
                // Copies out of the native buffer, so handlers get a managed array that stays
                // valid after this callback returns.
                Marshal.Copy(audioData.SampleBuffer, args.SampleBuffer, 0, args.SampleBuffer.Length);
                args.BitsPerSample = audioData.BitsPerSample;
                args.SampleRate = audioData.SampleRate;
                // Channel and sample counts are converted through uint to int, the same way as in
                // the length calculation above.
                args.NumberOfChannels = (int)(uint)audioData.NumberOfChannels;
                args.NumberOfSamples = (int)(uint)audioData.NumberOfSamples;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler, args);
            }

            internal static void SubscriberRtcStatsReportCallback(IntPtr subscriber_cb, IntPtr userData, string jsonArrayOfReports)
            {
                // get subscriber object
                Subscriber thisSubscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                IDispatcher dispatcher = thisSubscriber?.context?.Dispatcher;
                // Reads _rtcStatsReportEvent directly. After the last handler is removed, it is
                // null and any late report is dropped here.
                EventHandler<RtcStatsReportArgs> eventHandler = thisSubscriber?._rtcStatsReportEvent;

                if (dispatcher == null || eventHandler == null)
                    return;

                RtcStatsReportArgs args = new RtcStatsReportArgs();
                // The JSON text is forwarded unchanged. Any parsing is left to the handlers.
                args.JsonArrayOfReports = jsonArrayOfReports;

                dispatcher.DispatchEvent(thisSubscriber, eventHandler, args);
            }
        }

        /// <summary>
        /// Setters are internal, so these args are filled only by the callbacks in this assembly.
        /// </summary>
        public class ErrorEventArgs : EventArgs
        {
            public ErrorCode ErrorCode { get; internal set; }

            public string ErrorDescription { get; internal set; }
        }

        public class VideoEventArgs : EventArgs
        {
            public VideoReason Reason { get; internal set; }
        }

        public class CaptionTextArgs : EventArgs
        {
            public string Text { get; internal set; }

            public bool IsFinal { get; internal set; }
        }

        /// <summary>
        /// Same four fields as VideoNetworkStatsEventArgs, copied from AudioNetworkStats.
        /// </summary>
        public class AudioNetworkStatsEventArgs : EventArgs
        {
            public ulong PacketsLost { get; internal set; }

            public ulong PacketsReceived { get; internal set; }
            public ulong BytesReceived { get; internal set; }
            public double Timestamp { get; internal set; }
        }

        public class VideoNetworkStatsEventArgs : EventArgs
        {
            public ulong PacketsLost { get; internal set; }

            public ulong PacketsReceived { get; internal set; }
            public ulong BytesReceived { get; internal set; }
            public double Timestamp { get; internal set; }
        }

        public class AudioLevelArgs : EventArgs
        {
            public float AudioLevel { get; internal set; }
        }

        /// <summary>
        /// SampleBuffer holds BitsPerSample/8 × NumberOfChannels × NumberOfSamples bytes copied
        /// from native memory.
        /// </summary>
        public class AudioDataEventArgs : EventArgs
        {
            public byte[] SampleBuffer { get; internal set; }
            public int BitsPerSample { get; internal set; }
            public int SampleRate { get; internal set; }
            public int NumberOfChannels { get; internal set; }
            public int NumberOfSamples { get; internal set; }
        }

        public class RtcStatsReportArgs : EventArgs
        {
            public string JsonArrayOfReports { get; internal set; }
        }

        #endregion

        /// <summary>
        /// Requests an RTC stats report for the subscriber.
        /// </summary>
        public void GetRtcStatsReport()
        {
            // Nothing comes back to the caller. Without an RtcStatsReport handler, no managed RTC
            // stats callback is registered.
            NativeMethods.otc_subscriber_get_rtc_stats_report(subscriberPtr);
        }

        #region NativeMethods

        /// <summary>
        /// Every import binds to the sytalia library with cdecl and ANSI strings. bool parameters
        /// and returns use the default P/Invoke marshaling, a 4-byte Win32 BOOL.
        /// </summary>
        private static class NativeMethods {
            /// <summary>
            /// The ref struct is marshaled with its delegate fields converted to native function
            /// pointers.
            /// </summary>
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_new")]
            internal extern static IntPtr otc_subscriber_new(IntPtr stream, ref SubscriberCallbacks callbacks);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_delete")]
            internal extern static int otc_subscriber_delete(IntPtr subscriber);

            /// <summary>
            /// Returns a raw pointer. The Stream getter treats IntPtr.Zero as no stream.
            /// </summary>
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_get_stream")]
            internal extern static IntPtr otc_subscriber_get_stream(IntPtr subscriber);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_set_subscribe_to_audio")]
            internal extern static int otc_subscriber_set_subscribe_to_audio(IntPtr subscriber, bool subscribeToAudio);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_set_subscribe_to_captions")]
            internal extern static int otc_subscriber_set_subscribe_to_captions(IntPtr subscriber, bool subscribeToCaptions);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_set_subscribe_to_video")]
            internal extern static int otc_subscriber_set_subscribe_to_video(IntPtr subscriber, bool subscribeToVideo);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_get_subscribe_to_audio")]
            internal extern static bool otc_subscriber_get_subscribe_to_audio(IntPtr subscriber);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_get_subscribe_to_captions")]
            internal extern static bool otc_subscriber_get_subscribe_to_captions(IntPtr subscriber);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_get_subscribe_to_video")]
            internal extern static bool otc_subscriber_get_subscribe_to_video(IntPtr subscriber);

            /// <summary>
            /// Returns a pointer to ANSI text that the Id getter copies with
            /// Marshal.PtrToStringAnsi.
            /// </summary>
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_get_subscriber_id")]
            internal extern static IntPtr otc_subscriber_get_subscriber_id(IntPtr subscriber);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_set_preferred_resolution")]
            internal extern static int otc_subscriber_set_preferred_resolution(IntPtr subscriber, uint width, uint height);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_get_preferred_resolution")]
            internal extern static int otc_subscriber_get_preferred_resolution(IntPtr subscriber, ref uint width, ref uint height);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_set_preferred_framerate")]
            internal extern static int otc_subscriber_set_preferred_framerate(IntPtr subscriber, float framerate);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_get_preferred_framerate")]
            internal extern static int otc_subscriber_get_preferred_framerate(IntPtr subscriber, ref float framerate);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_set_audio_volume")]
            internal extern static int otc_subscriber_set_audio_volume(IntPtr subscriber, double volume);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_get_audio_volume")]
            internal extern static int otc_subscriber_get_audio_volume(IntPtr subscriber, ref double volume);

            /// <summary>
            /// Accepts null to clear. The AudioLevel remove accessor relies on that.
            /// </summary>
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_set_audio_level_callback")]
            internal extern static IntPtr otc_subscriber_set_audio_level_callback(IntPtr subscriber, on_subscriber_audio_level_delegate audioLevelCb);

            /// <summary>
            /// Also accepts null to clear. Both the AudioData remove accessor and Dispose pass null
            /// here.
            /// </summary>
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_set_audio_data_callback")]
            internal extern static int otc_subscriber_set_audio_data_callback(IntPtr subscriber, on_subscriber_audio_data_delegate audioLevelCb);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_get_rtc_stats_report")]
            internal extern static int otc_subscriber_get_rtc_stats_report(IntPtr subscriber);

            /// <summary>
            /// Takes the struct by value. Clearing on_rtc_stats_report inside it is how removal
            /// unregisters.
            /// </summary>
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, EntryPoint = "otc_subscriber_set_rtc_stats_report_cb")]
            internal extern static int otc_subscriber_set_rtc_stats_report_cb(IntPtr subscriber, SubscriberRtcStatsReportCallback callback);
        }

        #endregion


        #region callbacks structs
        /// <summary>
        /// Field order mirrors the native callback table given by the index comments. C# structs
        /// default to sequential layout, so reordering fields would shift which pointer native code
        /// reads.
        /// </summary>
        private struct SubscriberCallbacks
        {
            //	on_connected = 0,
            public on_connected_delegate on_connected;
            //	on_stream_disconnected = 1,
            public on_stream_disconnected_delegate on_stream_disconnected;
            //	on_stream_reconnected = 2,
            public on_stream_reconnected_delegate on_stream_reconnected;
            //	on_render_frame = 3,
            public on_render_frame_delegate on_render_frame;
            //	on_video_disabled = 4,
            public on_video_disabled_delegate on_video_disabled;
            //	on_video_enabled = 5,
            public on_video_enabled_delegate on_video_enabled;
            //	on_audio_disabled = 6,
            public on_audio_disabled_delegate on_audio_disabled;
            //	on_audio_enabled = 7,
            public on_audio_enabled_delegate on_audio_enabled;
            //	on_video_data_received = 8,
            public on_video_data_received_delegate on_video_data_received;
            //	on_video_disable_warning = 9,
            public on_video_disable_warning_delegate on_video_disable_warning;
            //	on_caption_text = 10,
            public on_caption_text_delegate on_caption_text;
            //	on_video_disable_warning_lifted = 11,
            public on_video_disable_warning_lifted_delegate on_video_disable_warning_lifted;
            //	on_audio_network_stats = 12,
            public on_audio_network_stats_delegate on_audio_network_stats;
            //	on_video_network_stats = 13,
            public on_video_network_stats_delegate on_video_network_stats;
            //	on_audio_level = 14,
            public on_subscriber_audio_level_delegate on_audio_level;
            //	on_error = 15,
            public on_error_delegate on_error;
            //	on_audio_data = 16
            public on_subscriber_audio_data_delegate on_audio_data;

            /// <summary>
            /// Set from IntPtrHelper.ToIntPtr(this) and returned to every callback as user_data.
            /// </summary>
            public IntPtr userData;
            /// <summary>
            /// Never assigned, so it stays IntPtr.Zero. It fills the slot after userData.
            /// </summary>
            private IntPtr reserved;

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_audio_disabled_delegate(IntPtr subscriber_cb, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_audio_enabled_delegate(IntPtr subscriber_cb, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_audio_network_stats_delegate(IntPtr subscriber, IntPtr user_data, AudioNetworkStats audio_stats);

            /// <summary>
            /// The text parameter is marshaled into a managed string before SubscriberOnCaptionText
            /// sees it.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_caption_text_delegate(IntPtr subscriber, IntPtr user_data, string text, bool isFinal);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_connected_delegate(IntPtr subscriber_cb, IntPtr user_data, IntPtr stream);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_disconnected_delegate(IntPtr subscriber_cb, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_error_delegate(IntPtr subscriber, IntPtr user_data, string error_string, int error);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_render_frame_delegate(IntPtr subscriber_cb, IntPtr user_data, IntPtr frame);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_stream_disconnected_delegate(IntPtr subscriber_cb, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_stream_reconnected_delegate(IntPtr subscriber_cb, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_video_data_received_delegate(IntPtr subscriber, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_video_disable_warning_delegate(IntPtr subscriber, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_video_disable_warning_lifted_delegate(IntPtr subscriber, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_video_disabled_delegate(IntPtr subscriber_cb, IntPtr user_data, int reason);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_video_enabled_delegate(IntPtr subscriber_cb, IntPtr user_data, int reason);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_video_network_stats_delegate(IntPtr subscriber, IntPtr user_data, VideoNetworkStats video_stats);
        }

        // The `on_subscriber_audio_data` function type. This defines a callback prototype
        // that you can use to receive audio data sent from another client in a session.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_subscriber_audio_data_delegate(IntPtr subscriber, IntPtr user_data, ref AudioData audio_data);

        // The `on_subscriber_audio_level` function type. This defines a callback prototype
        // that you can use to receive audio level data for a subscriber.
        // @param subscriber The subscriber.
        // @param The user data passed in otc_subscriber_set_audio_level_callback().
        // @param audio_level The audio level normalized between 0.0 and 1.0.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_subscriber_audio_level_delegate(IntPtr subscriber, IntPtr user_data, float audio_level);

        /// <summary>
        /// Same user data, callback and reserved parts as SubscriberCallbacks, but with userData
        /// first. It travels by value to otc_subscriber_set_rtc_stats_report_cb.
        /// </summary>
        internal struct SubscriberRtcStatsReportCallback
        {
            public IntPtr userData;

            public on_rtc_stats_report_delegate on_rtc_stats_report;

            private IntPtr reserved;

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_rtc_stats_report_delegate(IntPtr subscriber, IntPtr user_data, string jsonArrayOfReports);
        }

        #endregion

        #region Enums

        /// <summary>
        /// Numbered from 1 to match the reason int that SubscriberOnVideoDisabled and
        /// SubscriberOnVideoEnabled cast directly.
        /// </summary>
        public enum VideoReason
        {
            PublishVideo = 1,
            SubscriberToVideo = 2,
            Quality = 3
        }

        #endregion

        #region structs

        /// <summary>
        /// Layout follows the native audio stats struct, including audio_level between the counters
        /// and the timestamp.
        /// </summary>
        internal struct AudioNetworkStats {
            public ulong packets_lost;
            public ulong packets_received;
            public ulong bytes_received;
            public float audio_level;
            public double timestamp;
        }

        /// <summary>
        /// The video counterpart without audio_level. It is read field by field into
        /// VideoNetworkStatsEventArgs.
        /// </summary>
        internal struct VideoNetworkStats {
            public ulong packets_lost;
            public ulong packets_received;
            public ulong bytes_received;
            public double timestamp;
        }

        #endregion

        #region Builder

        /// <summary>
        /// Stores the arguments only. Validation happens in Build, through the constructor's null
        /// checks, and Renderer may be left null to get DummyRenderer.
        /// </summary>
        public class Builder
        {
            public IVideoRenderer Renderer { get; set; }
            public Context Context { get; set; }
            public Stream Stream { get; set; }

            public Builder(Context context, Stream stream)
            {
                this.Context = context;
                this.Stream = stream;
            }

            public Subscriber Build()
            {
                // Goes through the obsolete constructor, so each Build takes its own library
                // reference and creates its own native subscriber.
                return new Subscriber(Context, Stream, Renderer);
            }
        }

        #endregion

        /// <summary>
        /// Default renderer used when none is supplied. It disposes every frame at once, so frames
        /// with nothing to draw them are still released.
        /// </summary>
        private class DummyRenderer: IVideoRenderer {
            public void RenderFrame(VideoFrame frame) {
                frame?.Dispose();
            }
        }

        /// <summary>
        /// Wraps the audio-level delegate so a single field keeps the exact instance passed to
        /// native code reachable until the last handler is removed.
        /// </summary>
        private class AudioLevelHolder
        {
            public AudioLevelHolder(on_subscriber_audio_level_delegate callback)
            {
                Callback = callback;
            }

            public on_subscriber_audio_level_delegate Callback { get; }
        }

        /// <summary>
        /// Plays the same role for the audio-data delegate, created by the first AudioData add.
        /// </summary>
        private class AudioDataHolder
        {
            public AudioDataHolder(on_subscriber_audio_data_delegate callback)
            {
                Callback = callback;
            }

            public on_subscriber_audio_data_delegate Callback { get; }
        }
    }
}
