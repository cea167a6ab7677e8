using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SytaLia
{
    /**
      * This should be created using Subscriber.Builder
      * @sa Subscriber.Builder
    */
    public class Subscriber : IDisposable
    {
        /// <summary>
        /// Native subscriber handle. Every property and method passes it to the native library;
        /// Dispose sets it back to IntPtr.Zero.
        /// </summary>
        internal IntPtr subscriberPtr;
        /// <summary>
        /// Kept as a field so the delegates it holds stay reachable for as long as this object
        /// lives, since native code calls them through function pointers.
        /// </summary>
        private SubscriberCallbacks subscriberCallbacks;
        private Context context;

        private EventHandler<AudioLevelArgs> _audioLevelEvent;
        /// <summary>
        /// Holds the audio level delegate while it is registered with native code, so the garbage
        /// collector cannot reclaim it. It is non-null only while at least one handler is attached.
        /// </summary>
        private AudioLevelHolder _audioLevelHolder;

        private EventHandler<AudioDataEventArgs> _audioDataEvent;
        /// <summary>
        /// Holds the audio data delegate while it is registered with native code. It is non-null
        /// only while at least one handler is attached.
        /// </summary>
        private AudioDataHolder _audioDataHolder;

        private EventHandler<RtcStatsReportArgs> _rtcStatsReportEvent;
        /// <summary>
        /// Kept as a field so the delegate inside it stays reachable while native code may call it.
        /// </summary>
        private SubscriberRtcStatsReportCallback _rtcStatsCallback;

        private bool disposedValue;

        /// <summary>
        /// All native calls go through this interface rather than through the DllImport
        /// declarations directly.
        /// </summary>
        ISubscriberNative otkit { get; set; } = new NativeMethods();

        /**
            * @sa Stream
        */
        public Stream Stream
        {
            get
            {
                // A new Stream wrapper is built on each read, so two reads do not return the same
                // instance. Returns null when the native subscriber has no stream.
                IntPtr streamPtr = otkit.otc_subscriber_get_stream(subscriberPtr);
                if (streamPtr != IntPtr.Zero)
                {
                    return new Stream(streamPtr);
                }

                return null;
            }
        }

        /// <summary>
        /// Values are cast straight from the native integer reason in the video enabled and
        /// disabled callbacks, so they must match the native codes. Any other integer becomes an
        /// unnamed VideoReason value.
        /// </summary>
        public enum VideoReason
        {
            PublishVideo = 1,
            SubscriberToVideo = 2,
            Quality = 3
        }
        #region Events
        /**
            * @event Indicates that a connection has been established with the publisher.
        */
        public event EventHandler Connected;
        /**
            * @event
            * The subscriber receives this event if the stream it is subscribed to has gone.
            * As a result of the stream having been destroyed or the connection having been lost.
            * Also called after SytaLia.Session.Unpublish() is called by the publisher of `this` stream.
        */
        public event EventHandler StreamDisconnected;
        /**
            * @event
            * The subscriber receives this event after it automatically reconnects after
            * it has previously lost connection.
        */
        public event EventHandler StreamReconnected;

        /**
            * @event
            * The subscriber receives this event when Captions are available.
        */
        public event EventHandler<CaptionTextArgs> CaptionText;

        /**
            * @event
            * Video was stopped on this Subscriber.
            *
            * This could happen:
            *  - Because bandwidth has dropped and the stream has been prioritized for
            *    audio only.
            *  - Because video was disabled by the publisher.
            *  - Because video was disabled by the subscriber.
        */
        public event EventHandler<VideoEventArgs> VideoDisabled;

        /**
            * @event
            * Video was resumed on this Subscriber.
            *
            * This could happen:
            *  - Because bandwidth has improved and the stream has been un-prioritized to
            *    audio only.
            *  - Because video was enabled by the publisher.
            *  - Because video was enabled by the subscriber.
        */
        public event EventHandler<VideoEventArgs> VideoEnabled;

        /**
            * @event
            * There was some error on the subscriber.
        */
        public event EventHandler<ErrorEventArgs> Error;

        /**
            * @event
            * Video was losing quality due to degraded network conditions.
        */
        public event EventHandler VideoDisableWarning;

        /**
            * @event
            * Video has recovered from losing quality due to degraded network conditions.
        */
        public event EventHandler VideoDisableWarningLifted;

        /**
            * @event
            * This event is periodically fired with your audio network stats.
        */
        public event EventHandler<AudioNetworkStatsEventArgs> AudioStatsUpdated;

        /**
            * @event
            * This event is periodically fired with your video network stats.
        */
        public event EventHandler<VideoNetworkStatsEventArgs> VideoStatsUpdated;

        /**
            * @event
            * This event is periodically fired with the remote stream’s audio level (ranged from 0.0 to 1.0).
        */
        public event EventHandler<AudioLevelArgs> AudioLevel
        {
            add
            {
                // Adding and removing handlers is serialized on this object, so registering and
                // unregistering the native callback cannot interleave.
                lock (this)
                {
                    // The native callback is registered only when the first handler is added.
                    // Later handlers just join the multicast delegate.
                    if (_audioLevelHolder == null)
                    {
                        _audioLevelHolder = new AudioLevelHolder(SubscriberStaticCallbacks.SubscriberAudioLevelCallback);
                        otkit.otc_subscriber_set_audio_level_callback(subscriberPtr, _audioLevelHolder.Callback);
                    }
                    _audioLevelEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    // Once the last handler is gone, the native callback is cleared before the
                    // holder is dropped, so native code never keeps a pointer to a delegate that
                    // can be collected.
                    _audioLevelEvent -= value;
                    if (_audioLevelEvent == null)
                    {
                        otkit.otc_subscriber_set_audio_level_callback(subscriberPtr, null);
                        _audioLevelHolder = null;
                    }
                }
            }
        }

        /** @event
            * The Subscriber receives this event when audio sample buffers are available. You can use the sample buffers
            * as you wish, with a caveat that you must finish processing them before returning. You can convert the
            * unmanaged sample buffer into managed one by using and unsafe code embedded in your application.
            */
        public event EventHandler<AudioDataEventArgs> AudioData
        {
            add
            {
                lock (this)
                {
                    if (_audioDataHolder == null)
                    {
                        // The native audio data callback is registered only when the first handler
                        // is added.
                        _audioDataHolder = new AudioDataHolder(SubscriberStaticCallbacks.SubscriberAudioDataCallback);
                        otkit.otc_subscriber_set_audio_data_callback(subscriberPtr, _audioDataHolder.Callback);
                    }
                    _audioDataEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _audioDataEvent -= value;
                    if (_audioDataEvent == null)
                    {
                        // Unregistered from native code before the holder is released, for the
                        // same reason as the audio level callback.
                        otkit.otc_subscriber_set_audio_data_callback(subscriberPtr, null);
                        _audioDataHolder = null;
                    }
                }
            }
        }

        /**
            * @event
            * The subscriber receives this event when WebRTC stats are available.
        */
        public event EventHandler<RtcStatsReportArgs> RtcStatsReport
        {
            add
            {
                lock (this)
                {
                    // Registers with native code only when no handler is attached. userData lets
                    // the static callback find this instance again.
                    if (_rtcStatsReportEvent == null)
                    {
                        _rtcStatsCallback = new SubscriberRtcStatsReportCallback
                        {
                            userData = IntPtrHelper.ToIntPtr(this),
                            on_rtc_stats_report = SubscriberStaticCallbacks.SubscriberRtcStatsReportCallback
                        };
                        otkit.otc_subscriber_set_rtc_stats_report_callback(subscriberPtr, _rtcStatsCallback);
                    }
                    _rtcStatsReportEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    // Removing the last handler clears the native callback. The next add registers
                    // the callback again.
                    _rtcStatsReportEvent -= value;
                    if (_rtcStatsReportEvent == null)
                    {
                        _rtcStatsCallback.on_rtc_stats_report = null;
                        otkit.otc_subscriber_set_rtc_stats_report_callback(subscriberPtr, _rtcStatsCallback);
                    }
                }
            }
        }
        #endregion

        #region *** internal static callback functions ***

        /// <summary>
        /// Entry points invoked by native code. Each one maps userData back to its Subscriber and
        /// ignores the call when that lookup gives null, for example after the handle has been
        /// freed.
        /// </summary>
        internal static class SubscriberStaticCallbacks
        {
            internal static void SubscriberOnConnected(IntPtr subscriber_cb, IntPtr userData, IntPtr stream_cb)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    // Events are raised through the context's dispatcher rather than invoked
                    // directly on the native calling thread.
                    sub.context.Dispatcher.DispatchEvent(sub, sub.Connected);
                }
            }

            internal static void SubscriberOnStreamDisconnected(IntPtr subscriber_cb, IntPtr userData)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    sub.context.Dispatcher.DispatchEvent(sub, sub.StreamDisconnected);
                }
            }

            internal static void SubscriberOnStreamReconnected(IntPtr subscriber_cb, IntPtr userData)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    sub.context.Dispatcher.DispatchEvent(sub, sub.StreamReconnected);
                }
            }

            internal static void SubscriberOnRenderFrame(IntPtr subscriber_cb, IntPtr userData, IntPtr frame)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);

                // Frames go straight to the renderer on the native calling thread, without the
                // dispatcher. The renderer owns each frame it receives; DummyRenderer disposes it.
                if (sub != null && sub.VideoRenderer != null)
                {

                    sub.VideoRenderer.RenderFrame(new VideoFrame(frame, true));
                }
            }

            internal static void SubscriberOnCaptionText(IntPtr subscriber_cb, IntPtr userData, string text, bool isFinal)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    // Event arguments are built only when a handler is attached.
                    if (sub.CaptionText != null)
                    {
                        CaptionTextArgs captionEvent = new CaptionTextArgs();
                        captionEvent.Text = text;
                        captionEvent.IsFinal = isFinal;
                        sub.context.Dispatcher.DispatchEvent(
                            sub, sub.CaptionText, captionEvent);
                    }
                }
            }

            internal static void SubscriberOnVideoDisabled(IntPtr subscriber_cb, IntPtr userData, int reason)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    if (sub.VideoDisabled != null)
                    {
                        VideoEventArgs videoEvent = new VideoEventArgs();
                        // The native reason is cast without range checking; see VideoReason.
                        videoEvent.Reason = (VideoReason)reason;
                        sub.context.Dispatcher.DispatchEvent(
                            sub, sub.VideoDisabled, videoEvent);
                    }
                }
            }

            internal static void SubscriberOnVideoEnabled(IntPtr subscriber_cb, IntPtr userData, int reason)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    if (sub.VideoEnabled != null)
                    {
                        VideoEventArgs videoEvent = new VideoEventArgs();
                        videoEvent.Reason = (VideoReason)reason;
                        sub.context.Dispatcher.DispatchEvent(
                            sub, sub.VideoEnabled, videoEvent);
                    }
                }
            }

            internal static void SubscriberOnError(IntPtr subscriber_cb, IntPtr userData, string error_string, int error)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    if (sub.Error != null)
                    {
                        ErrorEventArgs errorEvent = new ErrorEventArgs();
                        errorEvent.ErrorCode = (ErrorCode)error;
                        // The description is derived from the error code, not taken from the
                        // native error string.
                        errorEvent.ErrorDescription = SytaLiaException.GetDescriptionFromError(errorEvent.ErrorCode);
                        sub.context.Dispatcher.DispatchEvent(
                            sub, sub.Error, errorEvent);
                    }
                }
            }

            internal static void SubscriberOnVideoDisabledWarning(IntPtr subscriber_cb, IntPtr userData)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    sub.context.Dispatcher.DispatchEvent(sub, sub.VideoDisableWarning);
                }
            }

            internal static void SubscriberOnVideoDisabledWarningLifted(IntPtr subscriber_cb, IntPtr userData)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    sub.context.Dispatcher.DispatchEvent(sub, sub.VideoDisableWarningLifted);
                }
            }

            internal static void SubscriberOnAudioNetworkStats(IntPtr subscriber_cb, IntPtr userData, AudioNetworkStats stats)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    if (sub.AudioStatsUpdated != null)
                    {
                        AudioNetworkStatsEventArgs statsEvent = new AudioNetworkStatsEventArgs();
                        statsEvent.PacketsLost = stats.packets_lost;
                        statsEvent.PacketsReceived = stats.packets_received;
                        statsEvent.BytesReceived = stats.bytes_received;
                        statsEvent.Timestamp = stats.timestamp;
                        sub.context.Dispatcher.DispatchEvent(
                            sub, sub.AudioStatsUpdated, statsEvent);
                    }
                }
            }

            internal static void SubscriberOnVideoNetworkStats(IntPtr subscriber_cb, IntPtr userData, VideoNetworkStats stats)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    if (sub.VideoStatsUpdated != null)
                    {
                        VideoNetworkStatsEventArgs statsEvent = new VideoNetworkStatsEventArgs();
                        statsEvent.PacketsLost = stats.packets_lost;
                        statsEvent.PacketsReceived = stats.packets_received;
                        statsEvent.BytesReceived = stats.bytes_received;
                        statsEvent.Timestamp = stats.timestamp;
                        sub.context.Dispatcher.DispatchEvent(
                            sub, sub.VideoStatsUpdated, statsEvent);
                    }
                }
            }
            /// <summary>
            /// Native code calls this only while an AudioLevel handler is attached.
            /// </summary>
            internal static void SubscriberAudioLevelCallback(IntPtr subscriber_cb, IntPtr userData, float audio_level)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    AudioLevelArgs audioLevelEvent = new AudioLevelArgs();
                    audioLevelEvent.AudioLevel = audio_level;
                    sub.context.Dispatcher.DispatchEvent(
                        sub, sub._audioLevelEvent, audioLevelEvent);
                }
            }

            internal static void SubscriberAudioDataCallback(IntPtr subscriber_cb, IntPtr userData, ref AudioData audioData)
            {
                Subscriber subscriber = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (subscriber != null)
                {
                    AudioDataEventArgs eventArgs = new AudioDataEventArgs();
                    // The byte count is bytes per sample times channels times samples. For
                    // example, 16 bits, 2 channels and 441 samples give 2 * 2 * 441 = 1764 bytes.
                    eventArgs.SampleBuffer = new byte[(audioData.BitsPerSample / 8) * (int)(uint)audioData.NumberOfChannels * (int)(uint)audioData.NumberOfSamples];
                    // The samples are copied into a managed array, so handlers never read the
                    // native buffer itself.
                    Marshal.Copy(audioData.SampleBuffer, eventArgs.SampleBuffer, 0, eventArgs.SampleBuffer.Length);
                    eventArgs.BitsPerSample = audioData.BitsPerSample;
                    eventArgs.SampleRate = audioData.SampleRate;
                    eventArgs.NumberOfChannels = (int)(uint)audioData.NumberOfChannels;
                    eventArgs.NumberOfSamples = (int)(uint)audioData.NumberOfSamples;

                    subscriber.context.Dispatcher.DispatchEvent(
                        subscriber, subscriber._audioDataEvent, eventArgs);
                }
            }

            /// <summary>
            /// The report arrives as one JSON array string and is passed through unparsed.
            /// </summary>
            internal static void SubscriberRtcStatsReportCallback(IntPtr subscriber_cb, IntPtr userData, string jsonArrayOfReports)
            {
                Subscriber sub = IntPtrHelper.FromIntPtr<Subscriber>(userData);
                if (sub != null)
                {
                    RtcStatsReportArgs rtcStatsReportArgs = new RtcStatsReportArgs();
                    rtcStatsReportArgs.JsonArrayOfReports = jsonArrayOfReports;
                    sub.context.Dispatcher.DispatchEvent(sub, sub._rtcStatsReportEvent, rtcStatsReportArgs);
                }
            }
        }

        #endregion

        #region *** constructors ***

        /**
            *  Do not use this constructor. SytaLia.Subscriber.Builder should be used instead.
            *  This constructor will be removed completely in the next version.
        */
        [Obsolete("This constructor IS NOW DEPRECATED AND WILL BE REMOVED in the next version. Please use Subscriber.Builder instead")]
        public Subscriber(Context context, Stream stream, IVideoRenderer renderer = null)
        {
            // Both context and stream are required. A null value throws ArgumentNullException.
            ArgumentChecker.CheckArgument<ArgumentNullException>((context != null), "");
            ArgumentChecker.CheckArgument<ArgumentNullException>((stream != null), "");

            // Without a renderer, frames go to DummyRenderer, which releases them immediately.
            if (renderer == null)
            {
                renderer = new DummyRenderer();
            }

            this.context = context;

            // Callbacks that are set here are fixed for the life of the subscriber. Audio level,
            // audio data and WebRTC stats are registered separately, when handlers are attached to
            // their events.
            subscriberCallbacks.on_connected = SubscriberStaticCallbacks.SubscriberOnConnected;
            subscriberCallbacks.on_stream_disconnected = SubscriberStaticCallbacks.SubscriberOnStreamDisconnected;
            subscriberCallbacks.on_stream_reconnected = SubscriberStaticCallbacks.SubscriberOnStreamReconnected;

            subscriberCallbacks.on_render_frame = SubscriberStaticCallbacks.SubscriberOnRenderFrame;

            subscriberCallbacks.on_video_disabled = SubscriberStaticCallbacks.SubscriberOnVideoDisabled;
            subscriberCallbacks.on_video_enabled = SubscriberStaticCallbacks.SubscriberOnVideoEnabled;
            // A null entry means native code has no managed function to call for that
            // notification.
            subscriberCallbacks.on_audio_disabled = null;
            subscriberCallbacks.on_audio_enabled = null;
            subscriberCallbacks.on_error = SubscriberStaticCallbacks.SubscriberOnError;

            subscriberCallbacks.on_video_disable_warning = SubscriberStaticCallbacks.SubscriberOnVideoDisabledWarning;
            subscriberCallbacks.on_caption_text = SubscriberStaticCallbacks.SubscriberOnCaptionText;
            subscriberCallbacks.on_video_disable_warning_lifted = SubscriberStaticCallbacks.SubscriberOnVideoDisabledWarningLifted;
            subscriberCallbacks.on_audio_network_stats = SubscriberStaticCallbacks.SubscriberOnAudioNetworkStats;
            subscriberCallbacks.on_video_network_stats = SubscriberStaticCallbacks.SubscriberOnVideoNetworkStats;
            subscriberCallbacks.on_video_data_received = null;
            subscriberCallbacks.on_audio_level = null;
            subscriberCallbacks.on_audio_data = null;
            // A handle to this object that native code passes back to every callback. Dispose
            // frees it.
            subscriberCallbacks.userData = IntPtrHelper.ToIntPtr(this);

            // Assigned before the native subscriber is created, so frames delivered as soon as it
            // exists can reach the renderer.
            VideoRenderer = renderer;

            subscriberPtr = otkit.otc_subscriber_new(stream.streamPtr, ref subscriberCallbacks);
        }
        #endregion

        #region *** internal class for callbacks ***

        /// <summary>
        /// Wraps the audio level delegate so that one reference keeps it alive while it is
        /// registered.
        /// </summary>
        class AudioLevelHolder
        {
            public AudioLevelHolder(on_subscriber_audio_level_delegate callback)
            {
                Callback = callback;
            }
            public on_subscriber_audio_level_delegate Callback { get; }
        }

        /// <summary>
        /// Wraps the audio data delegate so that one reference keeps it alive while it is
        /// registered.
        /// </summary>
        class AudioDataHolder
        {
            public AudioDataHolder(on_subscriber_audio_data_delegate callback)
            {
                Callback = callback;
            }

            public on_subscriber_audio_data_delegate Callback { get; }
        }

        /**
            * @event
            * Subscriber error event handler
        */
        public class ErrorEventArgs : EventArgs
        {
            /**
                * @event
                * The error code
            */
            public ErrorCode ErrorCode { get; internal set; }
            /**
                * @event
                * The error description
            */
            public string ErrorDescription { get; internal set; }
        }

        /**
            * @event
            * Video Enabled/Disabled event handler
        */
        public class VideoEventArgs : EventArgs
        {
            /**
                * @event
                * Event reason
            */
            public VideoReason Reason { get; internal set; }
        }

        /**
            * @event
            * Caption Text event handler
        */
        public class CaptionTextArgs : EventArgs
        {
            /**
                * @event
                * Caption text
            */
            public string Text { get; internal set; }

            /**
                * @event
                * Specifies if caption text is final or interim
            */
            public bool IsFinal { get; internal set; }
        }

        /**
            * @event
            * Audio Network Stats event handler
        */
        public class AudioNetworkStatsEventArgs : EventArgs
        {
            /**
                * @event
                * A count of the total number of audio packets
                * lost by the subscriber since the start of the
                * subscriber's connection to the session
            */
            public UInt64 PacketsLost { get; internal set; }

            /**
                * @event
                * A count of the total number of audio packets
                * received by the subscriber since the start of the
                * subscriber's connection to the session
            */
            public UInt64 PacketsReceived { get; internal set; }

            /**
                * @event
                * A count of the total number of audio bytes
                * received by the subscriber since the start of the
                * subscriber's connection to the session
            */
            public UInt64 BytesReceived { get; internal set; }

            /**
                * @event
                * Time in seconds
            */
            public double Timestamp { get; internal set; }
        }

        /**
            * @event
            * Video Network Stats event handler
        */
        public class VideoNetworkStatsEventArgs : EventArgs
        {
            /**
                * @event
                * A count of the total number of video packets that
                * were lost since the start of the stream.
            */
            public UInt64 PacketsLost { get; internal set; }

            /**
                * @event
                * A count of the total number of video packets
                * received since the start of the stream.
            */
            public UInt64 PacketsReceived { get; internal set; }

            /**
                * @event
                * A count of the total number of video bytes
                * received since the start of the stream.
            */
            public UInt64 BytesReceived { get; internal set; }

            /**
                * @event
                * Time in seconds
            */
            public double Timestamp { get; internal set; }
        }

        /**
            * @event
            * Audio Level event handler
        */
        public class AudioLevelArgs : EventArgs
        {
            /**
                * @event
                * Audio level (0.0 - 1.0)
            */
            public float AudioLevel { get; internal set; }
        }

        /**
            * @event
            * Audio Data event handler
        */
        public class AudioDataEventArgs : EventArgs
        {
            /**
                * @event
                * Raw Audio Sample Buffer. You can convert it using unsafe code.
            */
            public byte[] SampleBuffer { get; internal set; }

            /**
                * @event
                * Number of bits per sample (fixed to 16).
            */
            public int BitsPerSample { get; internal set; }

            /**
                * @event
                * Sampling rate (fixed to 44.1K).
            */
            public int SampleRate { get; internal set; }

            /**
                * @event
                * Either 1 (mono) or 2 (stereo).
            */
            public int NumberOfChannels { get; internal set; }

            /**
                * @event
                * Actual number of samples in sampleBuffer.
            */
            public int NumberOfSamples { get; internal set; }
        }

        /// <summary>
        /// Carries the WebRTC stats as a JSON array string.
        /// </summary>
        public class RtcStatsReportArgs : EventArgs
        {
            public string JsonArrayOfReports { get; internal set; }
        }
        #endregion

        #region *** destructors ***

        protected virtual void Dispose(bool disposing)
        {
            // Marked disposed before any release work, so later calls, including the finalizer, do
            // nothing.
            if (!disposedValue)
            {
                Logger.Info("Subscriber", "Dispose", "Disposing [{0}]", disposing);
                disposedValue = true;
                try
                {
                    if (subscriberPtr != IntPtr.Zero)
                    {
                        // The audio data callback is cleared before the native subscriber is
                        // deleted.
                        otkit.otc_subscriber_set_audio_data_callback(subscriberPtr, null);
                        otkit.otc_subscriber_delete(subscriberPtr);
                        // Reset so the handle is never deleted twice.
                        subscriberPtr = IntPtr.Zero;
                    }

                    // Frees the handle that callbacks use to find this object. After this,
                    // callbacks cannot resolve it and are ignored.
                    if (subscriberCallbacks.userData != IntPtr.Zero)
                    {
                        IntPtrHelper.Free(subscriberCallbacks.userData);
                    }

                    // The context is dropped only on an explicit Dispose, and only once the native
                    // subscriber is deleted, so a callback already under way still finds it. A
                    // finalizer run leaves managed references alone.
                    if (disposing)
                    {
                        context = null;
                    }
                }
                catch (Exception ex)
                {
                    // Failures during release are logged and not rethrown.
                    Logger.Info("Subscriber", "Dispose", "Error: {0}", ex.ToString());
                }
            }
        }

        ~Subscriber()
        {
            // Finalizer path: releases only the native handle and the callback handle.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // The finalizer is skipped because all release work has already run.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region *** Public properties ***

        /**
            * @property
            * Whether the subscriber is subscribing to captions for its stream(default true).
            * @exception SytaLiaException If the value cannot be set
            */
        public bool SubscribeToCaptions
        {
            get
            {
                return otkit.otc_subscriber_get_subscribe_to_captions(subscriberPtr);
            }
            set
            {
                // A non-success native status on any of these setters is turned into an
                // SytaLiaException.
                int error = otkit.otc_subscriber_set_subscribe_to_captions(subscriberPtr, value);
                if (error != SytaLiaException.OTC_SUCCESS)
                {
                    throw new SytaLiaException(error);
                }
            }
        }

        /**
            * @property
            * * Whether the subscriber is subscribing to its streams's audio (default true).
            * @exception SytaLiaException If the value cannot be set
            */
        public bool SubscribeToAudio
        {
            get
            {
                return otkit.otc_subscriber_get_subscribe_to_audio(subscriberPtr);
            }
            set
            {
                int error = otkit.otc_subscriber_set_subscribe_to_audio(subscriberPtr, value);
                if (error != SytaLiaException.OTC_SUCCESS)
                {
                    throw new SytaLiaException(error);
                }
            }
        }

        /**
            * @property
            * Whether the subscriber is subscribing to its stream's video (default true).
            * @exception SytaLiaException If the value cannot be set
            */
        public bool SubscribeToVideo
        {
            get
            {
                return otkit.otc_subscriber_get_subscribe_to_video(subscriberPtr);
            }
            set
            {
                int error = otkit.otc_subscriber_set_subscribe_to_video(subscriberPtr, value);
                if (error != SytaLiaException.OTC_SUCCESS)
                {
                    throw new SytaLiaException(error);
                }
            }
        }

        /**
            * @property
            * @sa IVideoRenderer
            */
        public IVideoRenderer VideoRenderer { get; internal set; }

        public string Id
        {
            get
            {
                // The native string is converted as ANSI text.
                return otkit.otc_subscriber_get_subscriber_id(subscriberPtr);
            }
        }

        /**
            * @brief Set the preferred resolution for your subscriber.
            * @param resolution The new Size.
            */
        public Size PreferredResolution
        {
            get
            {
                return otkit.otc_subscriber_get_preferred_resolution(subscriberPtr);
            }
            set
            {
                // Width and height are passed to native code as unsigned values.
                otkit.otc_subscriber_set_preferred_resolution(subscriberPtr, (uint)value.Width, (uint)value.Height);
            }
        }

        /**
            * @property
            * Sets the audio volume. Range [0.0, 1.0]
            */
        public double AudioVolume
        {
            get
            {
                return otkit.otc_subscriber_get_audio_volume(subscriberPtr);
            }
            set
            {
                // The native wrapper throws SytaLiaException when the volume cannot be set.
                otkit.otc_subscriber_set_audio_volume(subscriberPtr, value);
            }
        }

        /**
            * @property Sets the preferred framerate.
            */
        public float PreferredFramerate
        {
            get
            {
                return otkit.otc_subscriber_get_preferred_framerate(subscriberPtr);
            }
            set
            {
                // The native wrapper throws SytaLiaException when the frame rate cannot be set.
                otkit.otc_subscriber_set_preferred_framerate(subscriberPtr, value);
            }
        }

        #endregion

        #region *** Public methods ***

        /// <summary>
        /// The result arrives only through RtcStatsReport, which registers the native callback, so
        /// a handler must be attached before this call.
        /// </summary>
        public void GetRtcStatsReport()
        {
            otkit.otc_subscriber_get_rtc_stats_report(subscriberPtr);
        }
        #endregion

        #region *** builder ***
        /// <summary>
        /// Renderer is optional; when it is null, Build falls back to DummyRenderer.
        /// </summary>
        public class Builder
        {
            public IVideoRenderer Renderer { get; set; }
            public Context Context { get; set; }
            public Stream Stream { get; set; }

            public Builder(Context context, Stream stream)
            {
                Context = context;
                Stream = stream;
            }

            /// <summary>
            /// Context and Stream are checked here, not when the builder is created.
            /// </summary>
            public Subscriber Build()
            {
                return new Subscriber(this.Context, this.Stream, this.Renderer);
            }

        }
        #endregion

        #region *** Native methods ***
        /// <summary>
        /// Thin P/Invoke wrappers over the native library, all using the Cdecl calling convention.
        /// Some return the raw status, while others throw SytaLiaException when it is not success.
        /// </summary>
        internal class NativeMethods : ISubscriberNative
        {
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_subscriber_new(IntPtr stream, ref SubscriberCallbacks callbacks);
            IntPtr ISubscriberNative.otc_subscriber_new(IntPtr stream, ref SubscriberCallbacks callbacks)
            {
                return otc_subscriber_new(stream, ref callbacks);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_delete(IntPtr subscriber);
            int ISubscriberNative.otc_subscriber_delete(IntPtr subscriber)
            {
                return otc_subscriber_delete(subscriber);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_subscriber_get_stream(IntPtr subscriber);
            IntPtr ISubscriberNative.otc_subscriber_get_stream(IntPtr subscriber)
            {
                return otc_subscriber_get_stream(subscriber);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_set_subscribe_to_audio(IntPtr subscriber, bool subscribeToAudio);
            /// <summary>
            /// Each interface method calls the extern with the same name, whatever order the
            /// declarations appear in.
            /// </summary>
            int ISubscriberNative.otc_subscriber_set_subscribe_to_captions(IntPtr subscriber, bool subscribeToCaptions)
            {
                return otc_subscriber_set_subscribe_to_captions(subscriber, subscribeToCaptions);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_set_subscribe_to_captions(IntPtr subscriber, bool subscribeToCaptions);
            int ISubscriberNative.otc_subscriber_set_subscribe_to_audio(IntPtr subscriber, bool subscribeToAudio)
            {
                return otc_subscriber_set_subscribe_to_audio(subscriber, subscribeToAudio);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_set_subscribe_to_video(IntPtr subscriber, bool subscribeToVideo);
            int ISubscriberNative.otc_subscriber_set_subscribe_to_video(IntPtr subscriber, bool subscribeToVideo)
            {
                return otc_subscriber_set_subscribe_to_video(subscriber, subscribeToVideo);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern bool otc_subscriber_get_subscribe_to_audio(IntPtr subscriber);
            bool ISubscriberNative.otc_subscriber_get_subscribe_to_audio(IntPtr subscriber)
            {
                return otc_subscriber_get_subscribe_to_audio(subscriber);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern bool otc_subscriber_get_subscribe_to_captions(IntPtr subscriber);
            bool ISubscriberNative.otc_subscriber_get_subscribe_to_captions(IntPtr subscriber)
            {
                return otc_subscriber_get_subscribe_to_captions(subscriber);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern bool otc_subscriber_get_subscribe_to_video(IntPtr subscriber);
            bool ISubscriberNative.otc_subscriber_get_subscribe_to_video(IntPtr subscriber)
            {
                return otc_subscriber_get_subscribe_to_video(subscriber);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_subscriber_get_subscriber_id(IntPtr subscriber);
            string ISubscriberNative.otc_subscriber_get_subscriber_id(IntPtr subscriber)
            {
                // A null native pointer gives a null string.
                return Marshal.PtrToStringAnsi(otc_subscriber_get_subscriber_id(subscriber));
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_set_preferred_resolution(IntPtr subscriber, uint width, uint height);
            void ISubscriberNative.otc_subscriber_set_preferred_resolution(IntPtr subscriber, uint width, uint height)
            {
                int error = otc_subscriber_set_preferred_resolution(subscriber, width, height);
                if (error != SytaLiaException.OTC_SUCCESS)
                {
                    throw new SytaLiaException(error);
                }
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_get_preferred_resolution(IntPtr subscriber, ref uint width, ref uint height);
            Size ISubscriberNative.otc_subscriber_get_preferred_resolution(IntPtr subscriber)
            {
                // Out values start at zero and are used only when the call succeeds.
                uint width = 0;
                uint height = 0;
                int error = otc_subscriber_get_preferred_resolution(subscriber, ref width, ref height);
                if (error != SytaLiaException.OTC_SUCCESS)
                {
                    throw new SytaLiaException(error);
                }

                // The unsigned native sizes are cast to int for Size.
                return new Size((int)width, (int)height);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_set_audio_volume(IntPtr subscriber, double volume);
            void ISubscriberNative.otc_subscriber_set_audio_volume(IntPtr subscriber, double volume)
            {
                int error = otc_subscriber_set_audio_volume(subscriber, volume);
                if (error != SytaLiaException.OTC_SUCCESS)
                {
                    throw new SytaLiaException(error);
                }
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_get_audio_volume(IntPtr subscriber, ref double volume);
            double ISubscriberNative.otc_subscriber_get_audio_volume(IntPtr subscriber)
            {
                double volume = 0;
                int error = otc_subscriber_get_audio_volume(subscriber, ref volume);
                if (error != SytaLiaException.OTC_SUCCESS)
                {
                    throw new SytaLiaException(error);
                }

                return volume;
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_set_preferred_framerate(IntPtr subscriber, float framerate);
            void ISubscriberNative.otc_subscriber_set_preferred_framerate(IntPtr subscriber, float framerate)
            {
                int error = otc_subscriber_set_preferred_framerate(subscriber, framerate);
                if (error != SytaLiaException.OTC_SUCCESS)
                {
                    throw new SytaLiaException(error);
                }
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_get_preferred_framerate(IntPtr subscriber, ref float framerate);
            float ISubscriberNative.otc_subscriber_get_preferred_framerate(IntPtr subscriber)
            {
                float framerate = 0;
                int error = otc_subscriber_get_preferred_framerate(subscriber, ref framerate);
                if (error != SytaLiaException.OTC_SUCCESS)
                {
                    throw new SytaLiaException(error);
                }

                return framerate;
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_subscriber_set_audio_level_callback(IntPtr subscriber, on_subscriber_audio_level_delegate audioLevelCb);
            IntPtr ISubscriberNative.otc_subscriber_set_audio_level_callback(IntPtr subscriber, on_subscriber_audio_level_delegate audioLevelCb)
            {
                return otc_subscriber_set_audio_level_callback(subscriber, audioLevelCb);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_set_audio_data_callback(IntPtr subscriber, on_subscriber_audio_data_delegate audioLevelCb);
            int ISubscriberNative.otc_subscriber_set_audio_data_callback(IntPtr subscriber, on_subscriber_audio_data_delegate audioDataCb)
            {
                return otc_subscriber_set_audio_data_callback(subscriber, audioDataCb);
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_get_rtc_stats_report(IntPtr subscriber);
            int ISubscriberNative.otc_subscriber_get_rtc_stats_report(IntPtr subscriber)
            {
                return otc_subscriber_get_rtc_stats_report(subscriber);
            }

            /// <summary>
            /// The native export name ends in "_cb", unlike the interface method that calls it.
            /// </summary>
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_subscriber_set_rtc_stats_report_cb(IntPtr subscriber, SubscriberRtcStatsReportCallback callback);
            int ISubscriberNative.otc_subscriber_set_rtc_stats_report_callback(IntPtr subscriber, SubscriberRtcStatsReportCallback callback)
            {
                return otc_subscriber_set_rtc_stats_report_cb(subscriber, callback);
            }
        }
        #endregion
    }
}
