using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

#pragma warning disable CS0419

namespace SytaLia
{
    /// <summary>
    /// Publishes an audio-video stream to a session.
    /// </summary>
    public class Publisher : IDisposable
    {
        /// <summary>
        /// This is the native publisher handle, and it is IntPtr.Zero after Dispose. The properties
        /// pass it to native code without checking.
        /// </summary>
        internal IntPtr publisherPtr;
        private PublisherCallbacks publisherCallbacks;
        private VideoCaptureCallbacks videoCaptureCallbacks;
        private Context context;
        /// <summary>
        /// Set by VideoCaptureOnInit. It holds the consumer handed to the capturer's Init.
        /// </summary>
        private IVideoFrameConsumer frameConsumer;

        #region Private Native Methods

        /// <summary>
        /// The static callbacks read publisher.otkit, so stats are decoded through the same
        /// implementation as the instance that raised them.
        /// </summary>
        private IPublisherNative otkit { get; set; } = new NativeMethods();

        /// <summary>
        /// Every native call in this class goes through otkit, including the ones made from the
        /// static callbacks. This nested class only forwards each IPublisherNative member to its
        /// DllImport entry.
        /// </summary>
        internal class NativeMethods : IPublisherNative
        {
            /// <summary>
            /// With BestFitMapping off and ThrowOnUnmappableChar on, ANSI string marshalling throws
            /// for characters that have no ANSI equivalent instead of substituting a near match.
            /// This matters for the imports that take a string.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            private static extern IntPtr otc_publisher_settings_new();

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            private static extern IntPtr otc_publisher_settings_delete(IntPtr settings);

            /// <summary>
            /// The name is marshalled as an ANSI (LPStr) string, and a null name is passed as a
            /// null pointer.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            private static extern IntPtr otc_publisher_settings_set_name(
                IntPtr settings,
                [MarshalAs(UnmanagedType.LPStr)] string name);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            private static extern IntPtr otc_publisher_settings_set_video_capturer(
                IntPtr settings,
                ref VideoCaptureCallbacks capturer);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            private static extern IntPtr otc_publisher_settings_set_audio_track(
                IntPtr settings,
                bool enabled);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            private static extern IntPtr otc_publisher_settings_set_video_track(
                IntPtr settings,
                bool enabled);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            private static extern IntPtr otc_publisher_settings_set_stereo(
                IntPtr settings,
                bool enabled);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            private static extern int otc_publisher_settings_set_opus_dtx(
                IntPtr settings,
                bool enabled);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            private static extern int otc_publisher_settings_set_scalable_screenshare(IntPtr settings,
                bool enabled);

            /// <summary>
            /// The name is marshalled as an ANSI (LPStr) string, under the same
            /// unmappable-character rule.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            private static extern IntPtr otc_publisher_new(
                [MarshalAs(UnmanagedType.LPStr)]string name,
                IntPtr capturer,
                ref PublisherCallbacks callbacks);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            private static extern IntPtr otc_publisher_new_with_settings(
                ref PublisherCallbacks callbacks,
                IntPtr settings);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern Int32 otc_publisher_delete(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_publisher_get_stream(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_publisher_set_publish_captions(IntPtr publisher, bool publish_captions);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_publisher_set_publish_video(IntPtr publisher, bool publish_video);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_publisher_set_publish_audio(IntPtr publisher, bool publish_audio);

            /// <summary>
            /// A bool without MarshalAs is marshalled as a 4-byte Win32 BOOL, for both parameters
            /// and return values.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern bool otc_publisher_get_publish_video(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_publisher_set_video_type(IntPtr publisher, int video_type);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_publisher_get_video_type(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern bool otc_publisher_get_publish_audio(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern bool otc_publisher_get_publish_captions(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_publisher_get_session(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_publisher_set_audio_level_callback(IntPtr publisher,
                on_publisher_audio_level_delegate audioLevelCb);

            /// <summary>
            /// The struct is returned by value. The index must be below the count that the native
            /// stats callback reported.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern PublisherAudioNetworkStats otc_publisher_audio_network_stats_get_stat_for_index(
                IntPtr stats, int num);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern PublisherVideoNetworkStats otc_publisher_video_network_stats_get_stat_for_index(
                IntPtr stats, int num);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern void otc_publisher_set_simulcast_level(IntPtr publisher, int simulcastLevel);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_publisher_get_rtc_stats_report(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_publisher_set_rtc_stats_report_cb(IntPtr publisher,
                PublisherRtcStatsReportCallback callback);

            /// <summary>
            /// size is a byte, so at most 255 transformers can be described in one call.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_publisher_set_video_transformers(IntPtr publisher,
                IntPtr[] transformers, byte size);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_publisher_set_audio_transformers(IntPtr publisher,
                IntPtr[] transformers, byte size);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_publisher_settings_set_publisher_audio_fallback_enabled(
                IntPtr settings,
                bool enabled);
            
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_publisher_settings_set_subscriber_audio_fallback_enabled(
                IntPtr settings,
                bool enabled);


            #region INativeMethods delegation methods

            IntPtr IPublisherNative.otc_publisher_new(string name, IntPtr capturer, ref PublisherCallbacks callbacks)
            {
                return otc_publisher_new(name, capturer, ref callbacks);
            }

            IntPtr IPublisherNative.otc_publisher_new_with_settings(ref PublisherCallbacks callbacks, IntPtr settings)
            {
                return otc_publisher_new_with_settings(ref callbacks, settings);
            }

            int IPublisherNative.otc_publisher_delete(IntPtr publisher)
            {
                return otc_publisher_delete(publisher);
            }


            IntPtr IPublisherNative.otc_publisher_get_stream(IntPtr publisher)
            {
                return otc_publisher_get_stream(publisher);
            }

            int IPublisherNative.otc_publisher_set_publish_video(IntPtr publisher, bool publish_video)
            {
                return otc_publisher_set_publish_video(publisher, publish_video);
            }

            int IPublisherNative.otc_publisher_set_publish_captions(IntPtr publisher, bool publish_captions)
            {
                return otc_publisher_set_publish_captions(publisher, publish_captions);
            }

            bool IPublisherNative.otc_publisher_get_publish_captions(IntPtr publisher)
            {
                return otc_publisher_get_publish_captions(publisher);
            }

            int IPublisherNative.otc_publisher_set_publish_audio(IntPtr publisher, bool publish_audio)
            {
                return otc_publisher_set_publish_audio(publisher, publish_audio);
            }

            bool IPublisherNative.otc_publisher_get_publish_audio(IntPtr publisher)
            {
                return otc_publisher_get_publish_audio(publisher);
            }

            bool IPublisherNative.otc_publisher_get_publish_video(IntPtr publisher)
            {
                return otc_publisher_get_publish_video(publisher);
            }

            int IPublisherNative.otc_publisher_set_video_type(IntPtr publisher, int video_type)
            {
                return otc_publisher_set_video_type(publisher, video_type);
            }

            int IPublisherNative.otc_publisher_get_video_type(IntPtr publisher)
            {
                return otc_publisher_get_video_type(publisher);
            }

            IntPtr IPublisherNative.otc_publisher_get_session(IntPtr publisher)
            {
                return otc_publisher_get_session(publisher);
            }


            IntPtr IPublisherNative.otc_publisher_settings_new()
            {
                return otc_publisher_settings_new();
            }

            IntPtr IPublisherNative.otc_publisher_settings_delete(IntPtr settings)
            {
                return otc_publisher_settings_delete(settings);
            }

            IntPtr IPublisherNative.otc_publisher_settings_set_name(IntPtr settings, string name)
            {
                return otc_publisher_settings_set_name(settings, name);
            }

            IntPtr IPublisherNative.otc_publisher_settings_set_video_capturer(IntPtr settings,
                ref VideoCaptureCallbacks capturer)
            {
                return otc_publisher_settings_set_video_capturer(settings, ref capturer);
            }

            IntPtr IPublisherNative.otc_publisher_settings_set_audio_track(IntPtr settings, bool enabled)
            {
                return otc_publisher_settings_set_audio_track(settings, enabled);
            }

            IntPtr IPublisherNative.otc_publisher_settings_set_video_track(IntPtr settings, bool enabled)
            {
                return otc_publisher_settings_set_video_track(settings, enabled);
            }

            IntPtr IPublisherNative.otc_publisher_settings_set_stereo(IntPtr settings, bool enabled)
            {
                return otc_publisher_settings_set_stereo(settings, enabled);
            }

            int IPublisherNative.otc_publisher_settings_set_opus_dtx(IntPtr settings, bool enabled)
            {
                return otc_publisher_settings_set_opus_dtx(settings, enabled);
            }

            int IPublisherNative.otc_publisher_settings_set_scalable_screenshare(IntPtr settings, bool enabled)
            {
                return otc_publisher_settings_set_scalable_screenshare(settings, enabled);
            }

            IntPtr IPublisherNative.otc_publisher_set_audio_level_callback(IntPtr publisher,
                on_publisher_audio_level_delegate audioLevelCb)
            {
                return otc_publisher_set_audio_level_callback(publisher, audioLevelCb);
            }

            PublisherAudioNetworkStats IPublisherNative.otc_publisher_audio_network_stats_get_stat_for_index(
                IntPtr stats, int num)
            {
                return otc_publisher_audio_network_stats_get_stat_for_index(stats, num);
            }

            PublisherVideoNetworkStats IPublisherNative.otc_publisher_video_network_stats_get_stat_for_index(
                IntPtr stats, int num)
            {
                return otc_publisher_video_network_stats_get_stat_for_index(stats, num);
            }

            void IPublisherNative.otc_publisher_set_simulcast_level(IntPtr publisher, int simulcastLevel)
            {
                otc_publisher_set_simulcast_level(publisher, simulcastLevel);
            }

            int IPublisherNative.otc_publisher_get_rtc_stats_report(IntPtr publisher)
            {
                return otc_publisher_get_rtc_stats_report(publisher);
            }

            int IPublisherNative.otc_publisher_set_rtc_stats_report_callback(IntPtr publisher,
                PublisherRtcStatsReportCallback callback)
            {
                // The interface member name differs from the import; the native entry point is
                // otc_publisher_set_rtc_stats_report_cb.
                return otc_publisher_set_rtc_stats_report_cb(publisher, callback);
            }

            int IPublisherNative.otc_publisher_set_video_transformers(IntPtr publisher,
                IntPtr[] transformers, byte size)
            {
                return otc_publisher_set_video_transformers(publisher, transformers, size);
            }

            int IPublisherNative.otc_publisher_set_audio_transformers(IntPtr publisher,
                IntPtr[] transformers, byte size)
            {
                return otc_publisher_set_audio_transformers(publisher, transformers, size);
            }

            int IPublisherNative.otc_publisher_settings_set_publisher_audio_fallback_enabled(IntPtr settings,
                bool enabled)
            {
                return otc_publisher_settings_set_publisher_audio_fallback_enabled(settings, enabled);
            }
            
            int IPublisherNative.otc_publisher_settings_set_subscriber_audio_fallback_enabled(IntPtr settings,
                bool enabled)
            {
                return otc_publisher_settings_set_subscriber_audio_fallback_enabled(settings, enabled);
            }

            #endregion
        }
        #endregion

        #region Deprecated Constructor

        /// <summary>
        /// Creates a new Publisher instance.
        /// </summary>
        /// <exception cref="SytaLiaException">Throw when input parameters are not met.</exception>
        /// <param name="context">The <see cref="Context"/> instance associated with this Publisher.</param>
        /// <param name="capturer">An <see cref="VideoCapturer"/> <see cref="IVideoCapturer"/> interface implementation. Defaults to null.</param>
        /// <param name="name">The name of the Publisher. Defaults to null.</param>
        /// <param name="renderer">An <see cref="IVideoRenderer"/> interface implementation. If [null] it will try to instantiate the built in class <see cref="VideoRenderer"/>. Defaults to null.</param>
        /// <param name="hasAudioTrack">Indicates whether audio tracks will be published through this Publisher. Defaults to true.</param>
        /// <param name="hasVideoTrack">Indicates whether video tracks will be published through this Publisher. Defaults to true.</param>
        /// <param name="stereo">Whether the Publisher will publish audio in stereo. Defaults to false.</param>
        /// <param name="opusDtx">True to enable Opus discontinuous support (DTX), which attempts to detect when there is silence in the audio and reduce the bitrate in those instances. The default setting is false.</param>
        /// <param name="subscriberAudioFallback">Whether subscribers' audio is allowed to be fallback to audio-only when the network conditions are not well. Defaults to true.</param>
        /// <param name="publisherAudioFallback">Whether publishers' audio is allowed to be fallback to audio-only when the network conditions are not well. Defaults to false.</param>
        /// <param name="scalableScreenshare">Whether the Publisher will use resolution and frame rate of the screen sharing. Defaults to false.</param>
        [Obsolete("This constructor IS NOW DEPRECATED AND WILL BE REMOVED in the next version. Please use Publisher.Builder instead", false)]
        public Publisher(
            Context context,
            IVideoCapturer capturer = null,
            string name = null,
            IVideoRenderer renderer = null,
            bool hasAudioTrack = true,
            bool hasVideoTrack = true,
            bool stereo = false,
            bool opusDtx = false,
            bool subscriberAudioFallback = true,
            bool publisherAudioFallback = false,
            bool scalableScreenshare = false)
        {
            // A context is required, because every event raised later goes through
            // context.Dispatcher.
            ArgumentChecker.CheckArgument<ArgumentNullException>(context != null);

            // At least one of audio or video must be requested; passing false for both throws
            // ArgumentException.
            ArgumentChecker.CheckArgument<ArgumentException>(hasAudioTrack || hasVideoTrack); //At least one kind of track is needed

            // When video is requested without a capturer, the first enumerated device is used at
            // Medium resolution and 30 fps. With no devices, capturer stays null and the publisher
            // is created without capture callbacks.
            if (hasVideoTrack && capturer == null)
            {
                IList<VideoCapturer.VideoDevice> devices = SytaLia.VideoCapturer.EnumerateDevices();
                if (devices.Count > 0)
                {
                    capturer = devices[0].CreateVideoCapturer(SytaLia.VideoCapturer.Resolution.Medium, SytaLia.VideoCapturer.FrameRate.Fps30);
                }
            }

            if (hasVideoTrack && renderer == null) {
                // The built-in renderer is looked up by its type name. The result may be null,
                // which the next check handles.
                renderer = context.instantiateClassIfAvailable<IVideoRenderer>("SytaLia.VideoRenderer");
            }

            // DummyRenderer is the fallback, so the constructor always stores a non-null renderer.
            // It disposes every frame it receives.
            if (renderer == null) {
                renderer = new DummyRenderer();
            }

            //Initialize Publisher Types
            this.context = context;
            // The callback structs are kept in fields of this instance, so the delegates handed to
            // native code stay referenced as long as the Publisher is.
            publisherCallbacks = new PublisherCallbacks();
            publisherCallbacks.on_stream_created = PublisherStaticCallbacks.PublisherOnStreamCreated;
            publisherCallbacks.on_stream_destroyed = PublisherStaticCallbacks.PublisherOnStreamDestroyed;
            publisherCallbacks.on_render_frame = PublisherStaticCallbacks.PublisherOnRenderFrame;
            publisherCallbacks.on_error = PublisherStaticCallbacks.PublisherOnError;
            publisherCallbacks.on_audio_network_stats = PublisherStaticCallbacks.PublisherOnAudioNetworkStats;
            publisherCallbacks.on_video_network_stats = PublisherStaticCallbacks.PublisherOnVideoNetworkStats;
            publisherCallbacks.on_mute_forced = PublisherStaticCallbacks.PublisherOnMuteForced;
            // Audio level is not registered here. The AudioLevel event registers it with
            // otc_publisher_set_audio_level_callback when it gets its first handler.
            publisherCallbacks.on_audio_level = null;
            publisherCallbacks.on_video_disabled = PublisherStaticCallbacks.PublisherOnVideoDisabled;
            publisherCallbacks.on_video_enabled = PublisherStaticCallbacks.PublisherOnVideoEnabled;
            publisherCallbacks.on_video_disable_warning = PublisherStaticCallbacks.PublisherOnVideoDisabledWarning;
            publisherCallbacks.on_video_disable_warning_lifted = PublisherStaticCallbacks
                .PublisherOnVideoDisabledWarningLifted;
            // The native layer hands this value back as userData on every publisher callback, and
            // the static callbacks turn it back into this instance with IntPtrHelper.FromIntPtr.
            // Dispose releases it with IntPtrHelper.Free, but only after the native publisher is
            // deleted.
            publisherCallbacks.userData = IntPtrHelper.ToIntPtr(this);

            // store initialization params
            VideoRenderer = renderer;
            VideoCapturer = capturer;

            IntPtr publisherSettings = otkit.otc_publisher_settings_new();
            // capturer is null here when video is off or no device was found. In that case no
            // capture callbacks are registered and videoCaptureCallbacks.userData is never set.
            if (capturer != null)
            {
                // The capture callbacks forward to VideoCapturer. They get their own handle to
                // this instance, which Dispose frees separately.
                videoCaptureCallbacks = new VideoCaptureCallbacks();
                videoCaptureCallbacks.on_init = VideoCaptureStaticCallbacks.VideoCaptureOnInit;
                videoCaptureCallbacks.on_start = VideoCaptureStaticCallbacks.VideoCaptureOnStart;
                videoCaptureCallbacks.on_stop = VideoCaptureStaticCallbacks.VideoCaptureOnStop;
                videoCaptureCallbacks.on_destroy = VideoCaptureStaticCallbacks.VideoCaptureOnDestroy;
                videoCaptureCallbacks.on_capture_settings = VideoCaptureStaticCallbacks.VideoCaptureOnCaptureSettings;
                videoCaptureCallbacks.userData = IntPtrHelper.ToIntPtr(this);
                otkit.otc_publisher_settings_set_video_capturer(publisherSettings, ref videoCaptureCallbacks);
            }
            otkit.otc_publisher_settings_set_name(publisherSettings, name);
            otkit.otc_publisher_settings_set_audio_track(publisherSettings, hasAudioTrack);
            otkit.otc_publisher_settings_set_video_track(publisherSettings, hasVideoTrack);
            otkit.otc_publisher_settings_set_stereo(publisherSettings, stereo);
            otkit.otc_publisher_settings_set_opus_dtx(publisherSettings, opusDtx);
            otkit.otc_publisher_settings_set_publisher_audio_fallback_enabled(publisherSettings, publisherAudioFallback);
            otkit.otc_publisher_settings_set_subscriber_audio_fallback_enabled(publisherSettings, subscriberAudioFallback);
            otkit.otc_publisher_settings_set_scalable_screenshare(publisherSettings, scalableScreenshare);

            // All settings setters above must run before this call. The settings handle is deleted
            // on the next line and never used again, so a setter placed after this point would
            // work on a deleted handle.
            publisherPtr = otkit.otc_publisher_new_with_settings(ref publisherCallbacks, publisherSettings);
            otkit.otc_publisher_settings_delete(publisherSettings);

            // Zero means native creation failed. The constructor throws PublisherWebRTCError
            // instead of returning an instance without a native publisher.
            if (publisherPtr == IntPtr.Zero)
            {
                throw new SytaLiaException(ErrorCode.PublisherWebRTCError);
            }
        }

        #endregion

        #region Builder Constructor

        /// <summary>
        /// Class to create Publisher instances easily, with the responsibility of creating default instances for not provided parameters.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Holds the <see cref="IVideoCapturer"/> that will be used to create the <see cref="Publisher"/>.
            /// </summary>
            public IVideoCapturer Capturer { get; set; }

            /// <summary>
            /// Holds the name param of the <see cref="Publisher"/>.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Holds the <see cref="IVideoRenderer"/> param of the <see cref="Publisher"/>.
            /// </summary>
            public IVideoRenderer Renderer { get; set; }

            /// <summary>
            /// Holds the indicator whether an audio track should be present in the <see cref="Publisher"/>.
            /// </summary>
            public bool HasAudioTrack { get; set; } = true;

            /// <summary>
            /// Holds the indicator whether a video track should be present in the <see cref="Publisher"/>.
            /// </summary>
            public bool HasVideoTrack { get; set; } = true;

            /// <summary>
            /// Holds the indicator whether the Publisher will publish audio in stereo.
            /// </summary>
            public bool Stereo { get; set; } = false;

            /// <summary>
            /// Holds the indicator whether the Publisher will have its Opus DTX (discontinuous transmission) detection enabled.
            /// </summary>
            public bool OpusDtx { get; set; } = false;

            /// <summary>
            /// Holds the indicator whether the Publisher will use resolution and frame rate of the screen sharing.
            /// </summary>
            public bool ScalableScreenshare { get; set; } = false;

            /// <summary>
            /// Holds a whether the Subscriber will use audio fallback for the connected publishers.
            /// </summary>
            public bool SubscriberAudioFallback { get; set; } = true;

            /// <summary>
            /// Holds a whether the Publisher will use audio fallback.
            /// </summary>
            public bool PublisherAudioFallback { get; set; } = false;

            /// <summary>
            /// Holds the context instance that will be used, also mandatory, to build the <see cref="Publisher"/> instance.
            /// </summary>
            public Context Context { get; set; }

            /// <summary>
            /// Class to create Publisher instances easily, with the responsibility of creating default instances for not provided parameters.
            /// </summary>
            /// <param name="context">A context must be provided for the Publisher.Builder class to work properly. This is required.</param>
            public Builder(Context context)
            {
                // Context is not checked here. A null context fails only in Build, at the
                // constructor's argument check.
                this.Context = context;
            }

            /// <summary>
            /// Builds a <see cref="Publisher"/> instance with the already provided values plus the default values for the missing params.
            /// </summary>
            /// <returns>The <see cref="Publisher"/> instance.</returns>
            public Publisher Build()
            {
                // Each Build creates a separate native publisher. With no Capturer set, each one
                // picks the first camera again.
                return new Publisher(
                    this.Context,
                    Capturer,
                    Name,
                    Renderer,
                    HasAudioTrack,
                    HasVideoTrack,
                    Stereo,
                    OpusDtx,
                    SubscriberAudioFallback,
                    PublisherAudioFallback,
                    ScalableScreenshare);
            }
        }

        #endregion

        /// <summary>
        /// Event data associated with the MuteForced event.
        /// </summary>
        public event EventHandler MuteForced;

        /// <summary>
        /// This event is triggered when this Publisher started streaming, describing this stream.
        /// </summary>
        public event EventHandler<StreamEventArgs> StreamCreated;
        /// <summary>
        /// This event is triggered when this Publisher has stopped streaming.
        /// </summary>
        public event EventHandler<StreamEventArgs> StreamDestroyed;
        /// <summary>
        /// This event is triggered when this Publisher reports an error.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;
        /// <summary>
        /// This event is triggered when audio network stats are sent from media server.
        /// </summary>
        public event EventHandler<AudioNetworkStatsEventArgs> AudioStatsUpdated;
        /// <summary>
        /// This event is triggered when video network stats are sent from media server.
        /// </summary>
        public event EventHandler<VideoNetworkStatsEventArgs> VideoStatsUpdated;
        private EventHandler<AudioLevelArgs> _audioLevelEvent;
        private AudioLevelHolder _audioLevelHolder;
        /// <summary>
        /// This event is triggered when audio level is computed. The audio level is computed by averaging the volume over a period 20 ms.
        /// </summary>
        public event EventHandler<AudioLevelArgs> AudioLevel
        {
            add
            {
                // Add and remove are serialised on this instance, so the native registration and
                // the handler list always change together. RtcStatsReport locks on the same
                // object.
                lock (this)
                {
                    // The holder also serves as the "registered" flag. The native callback is set
                    // only for the first subscriber, and the holder field keeps its delegate
                    // referenced while it is registered.
                    if (_audioLevelHolder == null)
                    {
                        _audioLevelHolder = new AudioLevelHolder(PublisherStaticCallbacks.PublisherAudioLevelCallback);
                        otkit.otc_publisher_set_audio_level_callback(publisherPtr, _audioLevelHolder.Callback);
                    }
                    _audioLevelEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _audioLevelEvent -= value;
                    // The native callback is cleared before the holder is dropped. This keeps the
                    // delegate referenced for as long as the native side holds it.
                    if (_audioLevelEvent == null)
                    {
                        otkit.otc_publisher_set_audio_level_callback(publisherPtr, null);
                        _audioLevelHolder = null;
                    }
                }
            }
        }

        private EventHandler<RtcStatsReportArgs> _rtcStatsReportEvent;
        private PublisherRtcStatsReportCallback _rtcStatsCallback;

        /// <summary>
        /// This event is triggered when when an RTC stats report is retrieved by calling GetRtcStatsReport().
        /// </summary>
        public event EventHandler<RtcStatsReportArgs> RtcStatsReport
        {
            add
            {
                lock (this)
                {
                    if (_rtcStatsReportEvent == null)
                    {
                        _rtcStatsCallback = new PublisherRtcStatsReportCallback
                        {
                            userData = IntPtrHelper.ToIntPtr(this),
                            on_rtc_stats_report = PublisherStaticCallbacks.PublisherRtcStatsReportCallback
                        };
                        // _rtcStatsCallback is kept in a field so the delegate it carries stays
                        // referenced while it is registered.
                        otkit.otc_publisher_set_rtc_stats_report_callback(publisherPtr, _rtcStatsCallback);
                    }
                    _rtcStatsReportEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _rtcStatsReportEvent -= value;
                    // Removing the last handler clears the native callback. A later add then finds
                    // the event null and registers a fresh callback.
                    if (_rtcStatsReportEvent == null)
                    {
                        _rtcStatsCallback.on_rtc_stats_report = null;
                        otkit.otc_publisher_set_rtc_stats_report_callback(publisherPtr, _rtcStatsCallback);
                    }
                }
            }
        }

        /// <summary>
        /// This event is triggered when this Publisher stops publishing video for any reason.
        /// </summary>
        public event EventHandler<VideoEventArgs> VideoDisabled;

        /// <summary>
        /// This event is triggered when this Publisher re-starts publishing video for any reason.
        /// </summary>
        public event EventHandler<VideoEventArgs> VideoEnabled;

        /// <summary>
        /// This event is triggered when this Publisher starts sending a warning signal regarding
        /// publish video being disable soon.
        /// </summary>
        public event EventHandler VideoDisableWarning;

        /// <summary>
        /// This event is triggered after having sent a previous Video Disable Warning, when the
        /// publish video is back to normal.
        /// </summary>
        public event EventHandler VideoDisableWarningLifted;

        /// <summary>
        /// Publishers with video transformers setup it to transform captured data.
        /// All set VideoTransformers will be used to process video frames.
        /// </summary>
        public List<VideoTransformer> VideoTransformers
        {
            get { return _VideoTransformers; }
            set
            {
                _VideoTransformers = value;
                // A null list throws NullReferenceException here, before any native call. An empty
                // list sends a null array with size 0. The list is stored as given, so later
                // changes made to it through the getter are not sent to native code until the
                // setter is called again.
                if (_VideoTransformers.Count == 0)
                {
                    otkit.otc_publisher_set_video_transformers(publisherPtr, null, 0);
                }
                else
                {
                    IntPtr[] transformers = new IntPtr[VideoTransformers.Count];
                    for (var i = 0; i < VideoTransformers.Count; ++i)
                    {
                        transformers[i] = VideoTransformers[i].c_transformer;
                    }

                    // The count is passed as a byte, so it is taken modulo 256. For example, 300
                    // transformers arrive as 44 while the array holds 300 handles.
                    otkit.otc_publisher_set_video_transformers(publisherPtr, transformers, (byte)VideoTransformers.Count);
                }
            }
        }
        
        /// <summary>
        /// Publishers with audio transformers setup it to transform captured data.
        /// All set AudioTransformers will be used to process audio frames.
        /// </summary>
        public List<AudioTransformer> AudioTransformers
        {
            get { return _AudioTransformers; }
            set
            {
                _AudioTransformers = value;
                // A null list throws NullReferenceException here, before any native call. An empty
                // list sends a null array with size 0. Changes made later to the stored list are
                // not sent until the setter runs again.
                if (_AudioTransformers.Count == 0)
                {
                    otkit.otc_publisher_set_audio_transformers(publisherPtr, null, 0);
                }
                else
                {
                    IntPtr[] transformers = new IntPtr[AudioTransformers.Count];
                    for (var i = 0; i < AudioTransformers.Count; ++i)
                    {
                        transformers[i] = AudioTransformers[i].c_transformer;
                    }

                    // The count is passed as a byte, so it is taken modulo 256. For example, 300
                    // transformers arrive as 44.
                    otkit.otc_publisher_set_audio_transformers(publisherPtr, transformers, (byte)AudioTransformers.Count);
                }
            }
        }
        private List<VideoTransformer> _VideoTransformers;
        private List<AudioTransformer> _AudioTransformers;

        private bool disposedValue;

        /// <summary>
        /// The instance of <see cref="IVideoRenderer"/> associated with this Publisher. The value here would be either the one that is passed via the constructor or a default renderer.
        /// </summary>
        public IVideoRenderer VideoRenderer { get; internal set; }

        /// <summary>
        /// Internal instance of <see cref="IVideoCapturer"/> associated with this Publisher.
        /// You assign an object implementing the IVideoCapturer interface to customize the video capture.
        /// </summary>
        public IVideoCapturer VideoCapturer { get; internal set; }

        /// <summary>
        /// The <see cref="Stream"/> associated with this Publisher's media streaming or null if the Publisher is not streaming, for example if it is not connected to a Session.
        /// </summary>
        public Stream Stream
        {
            get
            {
                // Each read queries native code and wraps the pointer in a new Stream. Zero means
                // not streaming and yields null.
                IntPtr ptr = otkit.otc_publisher_get_stream(publisherPtr);
                return ptr != IntPtr.Zero ? new Stream(ptr) : null;
            }
        }

        /// <summary>
        /// Whether captions should be sent by this Publisher.
        /// </summary>
        public bool PublishCaptions
        {
            get { return otkit.otc_publisher_get_publish_captions(publisherPtr); }
            set { otkit.otc_publisher_set_publish_captions(publisherPtr, value); }
        }

        /// <summary>
        /// Whether this Publisher is streaming audio or not.
        /// </summary>
        public bool PublishAudio
        {
            get { return otkit.otc_publisher_get_publish_audio(publisherPtr); }
            set { otkit.otc_publisher_set_publish_audio(publisherPtr, value); }
        }

        /// <summary>
        /// Whether this Publisher is streaming video or not.
        /// </summary>
        public bool PublishVideo
        {
            get { return otkit.otc_publisher_get_publish_video(publisherPtr); }
            set { otkit.otc_publisher_set_publish_video(publisherPtr, value); }
        }

        /// <summary>
        /// Reports video source type of this Publisher.
        /// </summary>
        public VideoSourceType VideoSourceType
        {
            // The native int is cast to VideoSourceType and back with no range check.
            get { return (VideoSourceType)otkit.otc_publisher_get_video_type(publisherPtr); }
            set { otkit.otc_publisher_set_video_type(publisherPtr, (Int32)value); }
        }

        /// <summary>
        /// For debugging purposes only. Provides a dump of the WebRTC RTCStatsReport statistics.
        /// </summary>
        public void GetRtcStatsReport()
        {
            // Nothing is returned here. The report reaches RtcStatsReport handlers through the
            // callback registered when the first handler was added.
            otkit.otc_publisher_get_rtc_stats_report(publisherPtr);
        }

        #region IDisposable Implementation


        /// <summary>
        /// Disposes internal unmanaged resources associated with this instance of Publisher.
        /// </summary>
        /// <param name="disposing">Internally specifies whether managed resources should be released as well.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose() and the finalizer run the same cleanup; disposing is only logged.
            if (disposedValue) return;
            Logger.Info(nameof(Publisher), nameof(Dispose), "Disposing [{0}]", disposing);

            // This flag is set before cleanup, so a second call from Dispose or the finalizer
            // returns at the check above.
            disposedValue = true;
            // Dispose of unmanaged resources.

            try {
                // The native publisher is deleted before the userData handles are freed. This
                // keeps the handles valid for as long as the native publisher that holds them
                // exists.
                if (publisherPtr != IntPtr.Zero)
                {
                    otkit.otc_publisher_delete(publisherPtr);
                    publisherPtr = IntPtr.Zero;
                }
                if (publisherCallbacks.userData != IntPtr.Zero)
                {
                    IntPtrHelper.Free(publisherCallbacks.userData);
                }

                // This handle is only set when the constructor configured a capturer.
                if (videoCaptureCallbacks.userData != IntPtr.Zero)
                {
                    IntPtrHelper.Free(videoCaptureCallbacks.userData);
                }
            } catch (Exception e) {
                // Errors are logged, not rethrown. When disposing is false this runs on the
                // finalizer, where an escaping exception would end the process.
                Logger.Info(nameof(Publisher), nameof(Dispose), "Error: {0}", e);
            }
        }

        /// <summary>
        /// Destroys this disposable instance of Publisher.
        /// </summary>
        ~Publisher()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        /// <summary>
        /// Disposes this disposable instance of Publisher.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Cleanup has already run in Dispose(true), so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Holds the data for the <see cref="Publisher.VideoEnabled"/> and <see cref="Publisher.VideoDisabled"/> events.
        /// </summary>
        public class VideoEventArgs : EventArgs
        {
            /// <summary>
            /// Holds the reason for video being enabled or disabled.
            /// </summary>
            public VideoReason Reason { get; internal set; }
        }

        /// <summary>
        /// The reason for video starting or stopping to publish.
        /// </summary>
        public enum VideoReason
        {
            /// <summary>
            /// Video was disabled by calling the PublishVideo property.
            /// </summary>
            PublishVideo = 1,

            /// <summary>
            /// Video stopped due to a change in the stream quality.
            /// The SytaLia Media Router layer has determined that the stream quality has been impacted
            /// enough that video will stop being sent for a time period.
            /// </summary>
            Quality = 3,
        }
        
        /// <summary>
        /// Holds data for the <see cref="Publisher.StreamCreated"/> and <see cref="Publisher.StreamDestroyed"/> events.
        /// </summary>
        public class StreamEventArgs : EventArgs
        {
            /// <summary>
            /// The <see cref="Publisher.Stream"/> instance.
            /// </summary>
            public Stream Stream { get; internal set; }
        }

        /// <summary>
        /// Holds the data for the <see cref="Publisher.Error"/> event.
        /// </summary>
        public class ErrorEventArgs : EventArgs
        {
            /// <summary>
            /// The description associated with the error.
            /// </summary>
            public string ErrorDescription { get; internal set; }

            /// <summary>
            /// The error code. You'll find a list of error codes linked from the description of the <see cref="Publisher.Error"/> event.
            /// </summary>
            public ErrorCode ErrorCode { get; internal set; }
        }

        /// <summary>
        /// Holds the data for the <see cref="Publisher.AudioLevel"/> event.
        /// </summary>
        public class AudioLevelArgs : EventArgs
        {
            /// <summary>
            /// The level of the audio. Ranges from 0 to 1.0.
            /// </summary>
            public float AudioLevel { get; internal set; }
        }

        /// <summary>
        /// This holds the delegate registered with native code. It is non-null exactly while the
        /// native audio level callback is set.
        /// </summary>
        private class AudioLevelHolder
        {
            public AudioLevelHolder(on_publisher_audio_level_delegate callback)
            {
                Callback = callback;
            }

            public on_publisher_audio_level_delegate Callback { get; }
        }
        
        /// <summary>
        /// Holds the data for the <see cref="Publisher.AudioStatsUpdated"/> event.
        /// </summary>
        public class AudioNetworkStats
        {
            /// <summary>
            /// The ID of the publisher.
            /// </summary>
            public string ConnectionId;

            /// <summary>
            /// The ID of the subscriber to the stream that stats are regarding.
            /// </summary>
            public string SubscriberId;

            /// <summary>
            /// Count of audio packets sent from publisher that subscriber is missing
            /// </summary>
            public long PacketsLost { get; internal set; }
            
            /// <summary>
            /// Count of audio packets sent from publisher to subscriber
            /// </summary>
            public long PacketsSent { get; internal set; }
            
            /// <summary>
            /// Count of audio bytes sent from publisher to subscriber
            /// </summary>
            public long BytesSent { get; internal set; }
            
            /// <summary>
            /// Timestamp associated with this AudioNetworkStats structure,
            /// in milliseconds elapsed since the start of the session
            /// </summary>
            public double Timestamp { get; internal set; }
            
            /// <summary>
            /// Start time in milliseconds elapsed since the session was created
            /// </summary>
            public double StartTime { get; internal set; }
        }

        /// <summary>
        /// Holds the data for the <see cref="Publisher.AudioStatsUpdated"/> event.
        /// </summary>
        public class AudioNetworkStatsEventArgs : EventArgs
        {
            /// <summary>
            /// The stats array for the publisher.
            /// </summary>
            public AudioNetworkStats[] Stats;
        }
        
        /// <summary>
        /// Holds the data for the <see cref="Publisher.VideoStatsUpdated"/> event.
        /// </summary>
        public class VideoNetworkStats
        {
            /// <summary>
            /// The ID of the publisher.
            /// </summary>
            public string ConnectionId;

            /// <summary>
            /// The ID of the subscriber to the stream that stats are regarding.
            /// </summary>
            public string SubscriberId;

            /// <summary>
            /// Count of video packets sent from publisher that subscriber is missing
            /// </summary>
            public long PacketsLost { get; internal set; }
            
            /// <summary>
            /// Count of video packets sent from publisher to subscriber
            /// </summary>
            public long PacketsSent { get; internal set; }
            
            /// <summary>
            /// Count of video bytes sent from publisher to subscriber
            /// </summary>
            public long BytesSent { get; internal set; }
            
            /// <summary>
            /// Timestamp associated with this VideoNetworkStats structure,
            /// in milliseconds elapsed since the start of the session
            /// </summary>
            public double Timestamp { get; internal set; }
            
            /// <summary>
            /// Start time in milliseconds elapsed since the session was created
            /// </summary>
            public double StartTime { get; internal set; }
        }

        /// <summary>
        /// Holds the data for the <see cref="Publisher.VideoStatsUpdated"/> event.
        /// </summary>
        public class VideoNetworkStatsEventArgs : EventArgs
        {
            /// <summary>
            /// The stats array for the publisher.
            /// </summary>
            public VideoNetworkStats[] Stats;
        }
        
        /// <summary>
        /// Holds data need to construct Publisher Rtc Stats
        /// </summary>
        public class PublisherRtcStats
        {
            /// <summary>
            /// Holds the unique connectionId
            /// </summary>
            public string ConnectionId { get; internal set; }

            /// <summary>
            /// Holds the array of JSON reports
            /// </summary>
            public string JsonArrayOfReports { get; internal set; }
        }
        
        /// <summary>
        /// Holds data for the <see cref="Publisher.RtcStatsReport"/> event.
        /// </summary>
        public class RtcStatsReportArgs : EventArgs
        {
            /// <summary>
            /// Holds the collection of Stats
            /// </summary>
            public PublisherRtcStats[] stats{ get; internal set; }
        }
        
        #region private callbacks

        /// <summary>
        /// These are the entry points native code calls for publisher events. Each one resolves the
        /// Publisher from userData and ignores the call if it resolves to null.
        /// </summary>
        internal static class PublisherStaticCallbacks
        {
            internal static void PublisherOnStreamCreated(IntPtr publisher_cb, IntPtr userData, IntPtr stream)
            {
                // FromIntPtr can yield null. Every callback then does nothing.
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    var e = new StreamEventArgs
                    {
                        Stream = new Stream(stream)
                    };
                    // Events are raised through the context's Dispatcher rather than invoked
                    // directly inside the native callback.
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher.StreamCreated, e);
                }
            }

            internal static void PublisherOnStreamDestroyed(IntPtr publisher_cb, IntPtr userData, IntPtr stream)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    var e = new StreamEventArgs
                    {
                        Stream = new Stream(stream)
                    };
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher.StreamDestroyed, e);
                }
            }

            internal static void PublisherOnRenderFrame(IntPtr publisher_cb, IntPtr userData, IntPtr frame)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null && publisher.VideoRenderer != null) {
                    // The frame wrapper is handed to the renderer. DummyRenderer disposes it;
                    // other renderers receive it as is.
                    publisher.VideoRenderer.RenderFrame(new VideoFrame(frame, true));
                }
            }

            internal static void PublisherOnError(IntPtr publisher_cb, IntPtr userData, string error_string, int error)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    var e = new ErrorEventArgs();
                    e.ErrorCode = (ErrorCode)error;
                    // The description is looked up from the error code; the native error_string is
                    // not used.
                    e.ErrorDescription = SytaLiaException.GetDescriptionFromError(e.ErrorCode);
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher.Error, e);
                }
            }

            internal static void PublisherOnAudioNetworkStats(IntPtr publisher_cb, IntPtr userData, IntPtr stats_array, UIntPtr numStats)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                // Stats are decoded only when a handler is attached; otherwise the native array is
                // not read.
                if (publisher != null && publisher.AudioStatsUpdated != null)
                {
                    var e = new AudioNetworkStatsEventArgs();
                    // The count is narrowed to uint and then to int. For example, a count of 3
                    // gives a 3-element array filled by index 0 to 2.
                    var numberStats = (int) numStats.ToUInt32();
                    e.Stats = new AudioNetworkStats[numberStats];

                    for (var i = 0; i < numberStats; i++)
                    {
                        PublisherAudioNetworkStats stat =
                            publisher.otkit.otc_publisher_audio_network_stats_get_stat_for_index(stats_array, i);
                        e.Stats[i] = new AudioNetworkStats();
                        // Null id pointers become empty strings, so handlers never see null ids.
                        e.Stats[i].ConnectionId = stat.connection_id != IntPtr.Zero
                            ? Marshal.PtrToStringAnsi(stat.connection_id)
                            : "";
                        e.Stats[i].SubscriberId = stat.subscriber_id != IntPtr.Zero
                            ? Marshal.PtrToStringAnsi(stat.subscriber_id)
                            : "";
                        e.Stats[i].PacketsLost = stat.packets_lost;
                        e.Stats[i].PacketsSent = stat.packets_sent;
                        e.Stats[i].BytesSent = stat.bytes_sent;
                        e.Stats[i].Timestamp = stat.timestamp;
                        e.Stats[i].StartTime = stat.start_time;
                    }
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher.AudioStatsUpdated, e);
                }
            }

            internal static void PublisherOnVideoNetworkStats(IntPtr publisher_cb, IntPtr userData, IntPtr stats_array, UIntPtr numStats)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                // Stats are decoded only when a handler is attached; otherwise the native array is
                // not read.
                if (publisher != null && publisher.VideoStatsUpdated != null)
                {
                    var e = new VideoNetworkStatsEventArgs();
                    var numberStats = (int) numStats.ToUInt32();
                    e.Stats = new VideoNetworkStats[numberStats];

                    for (var i = 0; i < numberStats; i++)
                    {
                        PublisherVideoNetworkStats stat =
                            publisher.otkit.otc_publisher_video_network_stats_get_stat_for_index(stats_array, i);
                        e.Stats[i] = new VideoNetworkStats();
                        // Null id pointers become empty strings, so handlers never see null ids.
                        e.Stats[i].ConnectionId = stat.connection_id != IntPtr.Zero
                            ? Marshal.PtrToStringAnsi(stat.connection_id)
                            : "";
                        e.Stats[i].SubscriberId = stat.subscriber_id != IntPtr.Zero
                            ? Marshal.PtrToStringAnsi(stat.subscriber_id)
                            : "";
                        e.Stats[i].PacketsLost = stat.packets_lost;
                        e.Stats[i].PacketsSent = stat.packets_sent;
                        e.Stats[i].BytesSent = stat.bytes_sent;
                        e.Stats[i].Timestamp = stat.timestamp;
                        e.Stats[i].StartTime = stat.start_time;
                    }
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher.VideoStatsUpdated, e);
                }
            }

            internal static void PublisherAudioLevelCallback(IntPtr publisher_cb, IntPtr userData, float audio_level)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    var e = new AudioLevelArgs();
                    e.AudioLevel = audio_level;
                    // This reads the private handler field directly, because an event with custom
                    // accessors cannot be invoked by its name.
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher._audioLevelEvent, e);
                }
            }

            internal static void PublisherRtcStatsReportCallback(IntPtr publisher_cb, IntPtr userData, 
                IntPtr stats, int entries)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    var e = new RtcStatsReportArgs();
                    e.stats = SytaLia.PublisherRtcStatsReportCallback.ConvertStats(stats, entries);
                    // This reads the private handler field directly, because RtcStatsReport has
                    // custom accessors.
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher._rtcStatsReportEvent, e);
                }
            }

            internal static void PublisherOnMuteForced(IntPtr publisher_cb, IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher.MuteForced);
                }
            }

            internal static void PublisherOnVideoDisabledWarning(IntPtr publisher_cb, IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher.VideoDisableWarning);
                }
            }

            internal static void PublisherOnVideoDisabledWarningLifted(IntPtr publisher_cb, IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher.VideoDisableWarningLifted);
                }
            }

            internal static void PublisherOnVideoEnabled(IntPtr publisher_cb, IntPtr userData, int reason)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null && publisher.VideoEnabled != null) {
                    var e = new VideoEventArgs();
                    // reason is cast without a check. Values other than 1 (PublishVideo) and 3
                    // (Quality), for example 2, arrive as unnamed VideoReason values.
                    e.Reason = (VideoReason)reason;
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher.VideoEnabled, e);
                }
            }

            internal static void PublisherOnVideoDisabled(IntPtr publisher_cb, IntPtr userData, int reason)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null && publisher.VideoDisabled != null) {
                    var e = new VideoEventArgs();
                    // reason is cast without a check, so values other than 1 and 3 arrive as
                    // unnamed VideoReason values.
                    e.Reason = (VideoReason)reason;
                    publisher.context.Dispatcher.DispatchEvent(publisher, publisher.VideoDisabled, e);
                }
            }
        }

        /// <summary>
        /// These are the entry points native code calls to drive the capturer. Each returns true on
        /// success and false on any failure.
        /// </summary>
        internal static class VideoCaptureStaticCallbacks
        {
            /// <summary>
            /// Returning false reports failure to native code. That happens when the publisher
            /// cannot be resolved or the capturer throws. The other capture callbacks follow the
            /// same contract.
            /// </summary>
            internal static bool VideoCaptureOnInit(IntPtr native_capturer, IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    // A consumer wrapping native_capturer is created on each init and stored
                    // before Init runs, so the capturer receives it.
                    publisher.frameConsumer = new SytaLiaFrameConsumer(native_capturer);
                    try {
                        // These callbacks are registered only when a capturer was present at
                        // construction (see the capturer check in the constructor).
                        publisher.VideoCapturer.Init(publisher.frameConsumer);
                        return true;
                    } catch (Exception e) {
                        Logger.Error("Publisher", "VideoCaptureOnInit", "Error: {0}", e);
                        // ret 0
                    }
                }
                return false;
            }

            internal static bool VideoCaptureOnStart(IntPtr native_capturer, IntPtr userData) 
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    try {
                        publisher.VideoCapturer.Start();
                        return true;
                    } catch (Exception e) {
                        Logger.Error("Publisher", "VideoCaptureOnStart", "Error: {0}", e);
                        // ret 0
                    }
                }
                return false;
            }

            internal static bool VideoCaptureOnStop(IntPtr native_capturer, IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    try {
                        publisher.VideoCapturer.Stop();

                        // Sent black frame on video capture stop
                        if (publisher.VideoRenderer != null) {
                            unsafe {
                                // The frame is 8 pixels wide and 6 high at 4 bytes per ARGB32
                                // pixel, so 8 * 6 * 4 = 192 bytes. A new byte array is all zeros,
                                // which is what makes the frame black.
                                var data = new byte[8 * 6 * 4];
                                // The array is pinned only inside this block. The pointer given to
                                // CreateFrameFromBuffer is valid only until RenderFrame returns.
                                fixed (byte* ptr = data)
                                {
                                    VideoFrame frame = VideoFrame.CreateFrameFromBuffer(PixelFormat.FormatArgb32, 8, 6, (IntPtr)ptr);
                                    publisher.VideoRenderer.RenderFrame(frame);
                                }
                            }
                        }
                        return true;
                    } catch (Exception e) {
                        Logger.Error("Publisher", "VideoCaptureOnStop", "Error: {0}", e);
                        // ret 0
                    }
                }
                return false;
            }

            internal static bool VideoCaptureOnDestroy(IntPtr native_capturer, IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    try {
                        publisher.VideoCapturer.Destroy();
                        return true;
                    } catch (Exception e) {
                        Logger.Error("Publisher", "VideoCaptureOnDestroy", "Error: {0}", e);
                        // ret 0
                    }
                }
                return false;
            }

            internal static bool VideoCaptureOnCaptureSettings(IntPtr native_capturer, IntPtr userData, ref OTCVideoCaptureSettings settings)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                if (publisher != null) {
                    try {
                        // The native struct is filled in place through ref, and PixelFormat is
                        // passed as its integer value.
                        VideoCaptureSettings captureSettings = publisher.VideoCapturer.GetCaptureSettings();
                        settings.format = (int) captureSettings.PixelFormat;
                        settings.width = captureSettings.Width;
                        settings.height = captureSettings.Height;
                        settings.fps = captureSettings.Fps;
                        settings.expected_capture_delay = captureSettings.ExpectedCaptureDelay;
                        settings.mirror_on_local_render = captureSettings.MirrorOnLocalRender;
                        return true;
                    } catch (Exception e) {
                        Logger.Error("Publisher", "VideoCaptureOnCaptureSettings", "Error: {0}", e);
                        // ret 0
                    }
                }
                return false;
            }
        }

        #endregion

        #region nested types

        /// <summary>
        /// This is the fallback renderer. It draws nothing and disposes each frame, so frames are
        /// released even when nothing shows them.
        /// </summary>
        private class DummyRenderer : IVideoRenderer
        {
            public void RenderFrame(VideoFrame frame)
            {
                frame?.Dispose();
            }
        }
        #endregion

    }
}
