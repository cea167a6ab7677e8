/*
 * Wraps a native publisher object in a managed class that streams a local audio and video source
 * and turns native callbacks into .NET events. The constructor fills two callback structs with
 * static methods, stores a handle to this Publisher in each as userData, and creates the native
 * publisher from a temporary settings object. Each static callback resolves that userData back to
 * the Publisher and either passes the event to the Context's dispatcher or calls the capturer or
 * renderer directly. Properties read and write native state through publisherPtr on every access.
 * Dispose deletes the native object, frees both handles and releases the library reference taken
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
namespace SytaLia
{
    /// <summary>
    /// The Publisher class defines a WebRTC publisher that can stream audio and/or video to a session.
    /// You can publish only one stream to a session for each Publisher object. To publish video to 
    /// a session, you set use a video capturer to set the Publisher's VideoCapturer property.
    /// To receive audio or video from the publisher, create a Subscriber object for the stream.
    /// </summary>
    public class Publisher : IDisposable
    {        
        /// <summary>
        /// Reason codes arrive as raw ints from the native video enabled and disabled callbacks.
        /// The cast there does not validate, so a value other than 1 or 3 still arrives as a
        /// VideoReason with no named member.
        /// </summary>
        public enum VideoReason
        {
            PublishVideo = 1,
            Quality = 3
        };

        /// <summary>
        /// Native publisher handle, set by the constructor and reset to IntPtr.Zero in Dispose.
        /// Properties and native calls pass it on without checking it.
        /// </summary>
        internal IntPtr publisherPtr;
        /// <summary>
        /// Kept in a field so the delegates it holds stay reachable for the Publisher's lifetime
        /// while native code keeps the function pointers made from them. Its userData handle is
        /// freed in Dispose.
        /// </summary>
        private PublisherCallbacks publisherCallbacks;
        /// <summary>
        /// Plays the same lifetime role as publisherCallbacks, but it is filled only when a
        /// capturer exists. Otherwise its userData stays IntPtr.Zero and Dispose skips freeing it.
        /// </summary>
        private VideoCaptureCallbacks videoCaptureCallbacks;
        /// <summary>
        /// Set once in the constructor. Every event callback reads its Dispatcher and drops the
        /// event when that is null.
        /// </summary>
        private Context context;
        /// <summary>
        /// Created in VideoCaptureOnInit around the native capturer pointer. Storing it here keeps
        /// the consumer referenced while the capturer pushes frames into it.
        /// </summary>
        private IVideoFrameConsumer frameConsumer;

        /// <summary>
        /// Type of the audio-level slot in PublisherCallbacks and of the callback registered
        /// through the AudioLevel event. It is Cdecl like every native entry point in this class.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_publisher_audio_level_delegate(IntPtr publisher, IntPtr user_data, float audio_level);

        //================================================
        // STATIC CLASS - CALLBACKS FROM NATIVE CODE
        //================================================
        internal static class PublisherStaticCallbacks
        {
            #region PublisherCallbacks
            /// <summary>
            /// Shared pattern for the event callbacks below. Resolve userData to the Publisher,
            /// copy the dispatcher and the event delegate into locals, and return early if either
            /// is null. An event with no subscribers therefore costs nothing, and a handler removed
            /// meanwhile cannot leave a null delegate to invoke.
            /// </summary>
            internal static void PublisherOnStreamCreated(IntPtr publisher_cb, IntPtr userData, IntPtr stream)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?.StreamCreated;
                if (dispatcher == null || ev == null)
                    return;

                var args = new StreamEventArgs();
                // The native stream pointer is wrapped in a new Stream for each event, so handlers
                // get a fresh wrapper object every time.
                args.Stream = new Stream(stream);
                dispatcher.DispatchEvent(publisher, ev, args);
            }
            internal static void PublisherOnStreamDestroyed(IntPtr publisher_cb, IntPtr userData, IntPtr stream)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?.StreamDestroyed;
                if (dispatcher == null || ev == null)
                    return;

                var args = new StreamEventArgs();
                args.Stream = new Stream(stream);
                dispatcher.DispatchEvent(publisher, ev, args);
            }
            /// <summary>
            /// Unlike the other callbacks, this one calls the renderer directly inside the native
            /// callback instead of going through the dispatcher. It returns when userData does not
            /// resolve or no renderer is set.
            /// </summary>
            internal static void PublisherOnRenderFrame(IntPtr publisher_cb, IntPtr userData, IntPtr frame)
            {
                var renderer = IntPtrHelper.FromIntPtr<Publisher>(userData)?.VideoRenderer;
                if (renderer == null)
                    return;

                // DummyRenderer disposes every frame it is given, which shows that releasing each
                // VideoFrame is left to the renderer.
                var videoFrame = new VideoFrame(frame, true, true);                
                renderer.RenderFrame(videoFrame);
            }
            /// <summary>
            /// ErrorCode is the native int cast to the enum. ErrorDescription is then looked up
            /// from that code by SytaLiaException.GetDescriptionFromError.
            /// </summary>
            internal static void PublisherOnError(IntPtr publisher_cb, IntPtr userData, string error_string, int error)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?.Error;
                if (dispatcher == null || ev == null)
                    return;
                var args = new ErrorEventArgs();
                args.ErrorCode = (ErrorCode)error;
                args.ErrorDescription = SytaLiaException.GetDescriptionFromError(args.ErrorCode);
                dispatcher.DispatchEvent(publisher, ev, args);
            }
            /// <summary>
            /// Copies every native entry into a managed AudioNetworkStats before dispatch, so
            /// handlers receive managed values rather than native pointers. When numStats is 0 an
            /// empty array is still dispatched.
            /// </summary>
            internal static void PublisherOnAudioNetworkStats(IntPtr publisher_cb, IntPtr userData, IntPtr stats_array, UIntPtr numStats)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?.AudioStatsUpdated;
                if (dispatcher == null || ev == null)
                    return;

                var argObject = new AudioNetworkStatsEventArgs();

                // Example: numStats of 3 gives a three-element array, and the loop fetches entries
                // 0, 1 and 2 from the native array by index.
                int numObjs = (int)numStats.ToUInt32();
                argObject.Stats = new AudioNetworkStats[numObjs];
                for (int i = 0; i < numObjs; i++)
                {
                    var nativeStats = NativeMethods.otc_publisher_audio_network_stats_get_stat_for_index(stats_array, i);
                    argObject.Stats[i] = new AudioNetworkStats();
                    // A null native id pointer becomes an empty string, so ConnectionId and
                    // SubscriberId are never null. Non-null pointers are read as ANSI strings.
                    argObject.Stats[i].ConnectionId = nativeStats.connection_id != IntPtr.Zero ? Marshal.PtrToStringAnsi(nativeStats.connection_id) : "";
                    argObject.Stats[i].SubscriberId = nativeStats.subscriber_id != IntPtr.Zero ? Marshal.PtrToStringAnsi(nativeStats.subscriber_id) : "";
                    argObject.Stats[i].PacketsLost = nativeStats.packets_lost;
                    argObject.Stats[i].PacketsSent = nativeStats.packets_sent;
                    argObject.Stats[i].BytesSent = nativeStats.bytes_sent;
                    argObject.Stats[i].Timestamp = nativeStats.timestamp;
                    argObject.Stats[i].StartTime = nativeStats.start_time;
                }
                dispatcher.DispatchEvent(publisher, ev, argObject);
            }
            /// <summary>
            /// Mirrors the audio version: the same null checks, the same per-index copy and the
            /// same empty-string handling for null ids, but it fills VideoNetworkStats and raises
            /// VideoStatsUpdated.
            /// </summary>
            internal static void PublisherOnVideoNetworkStats(IntPtr publisher_cb, IntPtr userData, IntPtr stats_array, UIntPtr numStats)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?.VideoStatsUpdated;
                if (dispatcher == null || ev == null)
                    return;

                var argObject = new VideoNetworkStatsEventArgs();

                // Example: numStats of 0 gives an empty Stats array, which is still dispatched to
                // VideoStatsUpdated handlers.
                int numObjs = (int)numStats.ToUInt32();
                argObject.Stats = new VideoNetworkStats[numObjs];
                for (int i = 0; i < numObjs; i++)
                {
                    var nativeStats = NativeMethods.otc_publisher_video_network_stats_get_stat_for_index(stats_array, i);
                    argObject.Stats[i] = new VideoNetworkStats();
                    argObject.Stats[i].ConnectionId = nativeStats.connection_id != IntPtr.Zero ? Marshal.PtrToStringAnsi(nativeStats.connection_id) : "";
                    argObject.Stats[i].SubscriberId = nativeStats.subscriber_id != IntPtr.Zero ? Marshal.PtrToStringAnsi(nativeStats.subscriber_id) : "";
                    argObject.Stats[i].PacketsLost = nativeStats.packets_lost;
                    argObject.Stats[i].PacketsSent = nativeStats.packets_sent;
                    argObject.Stats[i].BytesSent = nativeStats.bytes_sent;
                    argObject.Stats[i].Timestamp = nativeStats.timestamp;
                    argObject.Stats[i].StartTime = nativeStats.start_time;
                }
                dispatcher.DispatchEvent(publisher, ev, argObject);
            }

            #endregion

            #region AudioLevel
            /// <summary>
            /// The native side only calls this while AudioLevel has subscribers, because the event
            /// accessors register and clear it. It reads the private backing delegate
            /// _audioLevelEvent, since AudioLevel has custom accessors and no field of its own.
            /// </summary>
            internal static void PublisherAudioLevelCallback(IntPtr publisher_cb, IntPtr userData, float audio_level)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?._audioLevelEvent;
                if (dispatcher == null || ev == null)
                    return;

                var ev_arg = new AudioLevelArgs();
                ev_arg.AudioLevel = audio_level;
                dispatcher.DispatchEvent(publisher, ev, ev_arg);
            }
            #endregion

            #region RtcStatsReport
            /// <summary>
            /// Delivers the result of GetRtcStatsReport. ConvertStats copies the native entries
            /// into managed objects before the event is dispatched.
            /// </summary>
            internal static void PublisherRtcStatsReportCallback(
                System.IntPtr publisher_cb, System.IntPtr userData, System.IntPtr stats, int entries)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?._rtcStatsReportEvent;
                if (dispatcher == null || ev == null)
                    return;

                var arg = new RtcStatsReportArgs();
                // When entries is 0, ConvertStats returns an empty array and the event is still
                // raised.
                arg.stats = NativePublisherRtcStatsReportCallback.ConvertStats(stats, entries);
                dispatcher.DispatchEvent(publisher, ev, arg);
            }
            #endregion

            #region VideoCallbacks
            /// <summary>
            /// MuteForced and the two warning events below carry no data, so the dispatcher
            /// overload without event args is used.
            /// </summary>
            internal static void PublisherOnMuteForced(IntPtr publisher_cb, IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?.MuteForced;
                if (dispatcher == null || ev == null)
                    return;

                dispatcher.DispatchEvent(publisher, ev);
            }
            internal static void PublisherOnVideoDisabledWarning(System.IntPtr publisher_cb, System.IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?.VideoDisableWarning;
                if (dispatcher == null || ev == null)
                    return;

                dispatcher.DispatchEvent(publisher, ev);
            }
            internal static void PublisherOnVideoDisabledWarningLifted(System.IntPtr publisher_cb, System.IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?.VideoDisableWarningLifted;
                if (dispatcher == null || ev == null)
                    return;

                dispatcher.DispatchEvent(publisher, ev);
            }
            /// <summary>
            /// The raw reason is cast to VideoReason without validation. VideoDisabled below works
            /// the same way.
            /// </summary>
            internal static void PublisherOnVideoEnabled(System.IntPtr publisher_cb, System.IntPtr userData, int reason)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?.VideoEnabled;
                if (dispatcher == null || ev == null)
                    return;

                var args = new VideoEventArgs();
                args.Reason = (VideoReason)reason;
                dispatcher.DispatchEvent(publisher, ev, args);
            }
            internal static void PublisherOnVideoDisabled(System.IntPtr publisher_cb, System.IntPtr userData, int reason)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var dispatcher = publisher?.context?.Dispatcher;
                var ev = publisher?.VideoDisabled;
                if (dispatcher == null || ev == null)
                    return;

                var args = new VideoEventArgs();
                args.Reason = (VideoReason)reason;
                dispatcher.DispatchEvent(publisher, ev, args);
            }
            #endregion
        }

        //================================================
        // STATIC CLASS - VIDEO CAPTURE CALLBACKS
        //================================================
        internal static class VideoCaptureStaticCallbacks
        {
            /// <summary>
            /// Each capture callback returns true on success and false if the Publisher or capturer
            /// cannot be found or the capturer throws. Exceptions are caught and logged here so
            /// they do not unwind into the native caller. The frame consumer is created and stored
            /// on the Publisher before capturer.Init runs, so it is kept even when Init throws.
            /// </summary>
            internal static bool VideoCaptureOnInit(IntPtr native_capturer, IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var capturer = publisher?.VideoCapturer;
                // This method checks publisher as well as capturer because it writes
                // publisher.frameConsumer. The other capture callbacks only touch the capturer.
                if (publisher == null || capturer == null)
                    return false;
                publisher.frameConsumer = new SytaLiaFrameConsumer(native_capturer);
                try
                {
                    capturer.Init(publisher.frameConsumer);
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Error(nameof(Publisher), nameof(VideoCaptureOnInit), "Error: {0}", e.ToString());
                }                
                return false;
            }
            /// <summary>
            /// Forwards the native start request to capturer.Start. It returns false when userData
            /// does not resolve or no capturer is set.
            /// </summary>
            internal static bool VideoCaptureOnStart(IntPtr native_capturer, IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var capturer = publisher?.VideoCapturer;
                if (capturer == null)
                    return false;
                try
                {
                    capturer.Start();
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Error(nameof(Publisher), nameof(VideoCaptureOnStart), "Error: {0}", e.ToString());
                }                  
                return false;
            }

            /// <summary>
            /// After stopping capture, sends one blank frame to the renderer if one is set. The
            /// return value reports whether Stop and that render completed without throwing.
            /// </summary>
            internal static bool VideoCaptureOnStop(IntPtr native_capturer, IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var capturer = publisher?.VideoCapturer;
                var renderer = publisher?.VideoRenderer;
                if (capturer == null)
                    return false;
                try
                {
                    capturer.Stop();
                    if (renderer != null)
                    {
                        // The blank frame is 8 by 6 pixels at 4 bytes per ARGB32 pixel, which is
                        // 192 zero bytes.
                        byte[] buf = new byte[192];
                        unsafe
                        {
                            // fixed pins buf, so the address passed to CreateFrameFromBuffer stays
                            // valid through the RenderFrame call. The pin is released when the
                            // block exits.
                            fixed (byte* p = buf)
                            {
                                var tmpFrame = VideoFrame.CreateFrameFromBuffer(PixelFormat.FormatArgb32, 8, 6, (IntPtr)p);
                                renderer.RenderFrame(tmpFrame);
                            }
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Error(nameof(Publisher), nameof(VideoCaptureOnStop), "Error: {0}", e.ToString());
                }
                return false;
            }

            /// <summary>
            /// Forwards the native destroy request to capturer.Destroy. The capturer stays assigned
            /// to VideoCapturer afterwards.
            /// </summary>
            internal static bool VideoCaptureOnDestroy(IntPtr native_capturer, IntPtr userData)
            {
                var publisher = IntPtrHelper.FromIntPtr<Publisher>(userData);
                var capturer = publisher?.VideoCapturer;
                if (capturer == null)
                    return false;
                try
                {
                    capturer.Destroy();
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Error(nameof(Publisher), nameof(VideoCaptureOnDestroy), "Error: {0}", e.ToString());
                }
                return false;
            }

            /// <summary>
            /// Fills the native-owned struct passed by ref from the capturer's settings. Either all
            /// six fields are written or, if GetCaptureSettings throws, none of them are.
            /// PixelFormat is stored as its int value.
            /// </summary>
            internal static bool VideoCaptureOnCaptureSettings(IntPtr native_capturer, IntPtr userData, ref OTCVideoCaptureSettings settings)
            {
                var capturer = IntPtrHelper.FromIntPtr<Publisher>(userData)?.VideoCapturer;
                if (capturer == null)
                    return false;

                try
                {
                    var capSettings = capturer.GetCaptureSettings();
                    settings.format = (int)capSettings.PixelFormat;
                    settings.width = capSettings.Width;
                    settings.height = capSettings.Height;
                    settings.fps = capSettings.Fps;
                    settings.expected_capture_delay = capSettings.ExpectedCaptureDelay;
                    settings.mirror_on_local_render = capSettings.MirrorOnLocalRender;
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Error(nameof(Publisher), nameof(VideoCaptureOnCaptureSettings), "Error: {0}", e.ToString());
                }
                return false;
           }
        }

        //================================================
        // PUBLIC INTERFACE
        //================================================
        #region Events
        /// <summary>
        /// Defines the MuteForced callback delegate.
        /// </summary>
        public event EventHandler MuteForced;
        /// <summary>
        /// Defines a StreamCreated event.
        /// </summary>
        public event EventHandler<StreamEventArgs> StreamCreated;
        /// <summary>
        /// Defines a StreamDestroyed event.
        /// </summary>
        public event EventHandler<StreamEventArgs> StreamDestroyed;
        /// <summary>
        /// Defines the Error callback delegate.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Defines a delegate that will be called for audio stats udpates for a Publisher.
        /// This data is used for the new Out of Band Information available to
        /// the client. This will allow developers to know when there are network issues concerning their calls.
        /// </summary>
        public event EventHandler<AudioNetworkStatsEventArgs> AudioStatsUpdated;
        /// <summary>
        /// Defines a delegate that will be called for Video stats udpates for a Publisher.
        /// This data is used for the new Out of Band Information available to
        /// the client. This will allow developers to know when there are network issues concerning their calls.
        /// </summary>
        public event EventHandler<VideoNetworkStatsEventArgs> VideoStatsUpdated;

        /// <summary>
        /// Backing delegate for AudioLevel. It becomes null when the last handler is removed, and
        /// the remove accessor uses that to clear the native callback.
        /// </summary>
        private EventHandler<AudioLevelArgs> _audioLevelEvent;
        /// <summary>
        /// Non-null while a native audio-level callback is registered. It keeps the delegate handed
        /// to native code reachable.
        /// </summary>
        private AudioLevelHolder _audioLevelHolder;
        /// <summary>
        /// Defines the AudioLevel callback delegate.
        /// This event is triggered at a regular interval when the audio input volume is detected.
        /// This event provides a way for a user interface to provide visual feedback in the form of 
        /// an audio level meter. 
        /// </summary>
        public event EventHandler<AudioLevelArgs> AudioLevel
        {
            add
            {
                // lock(this) serializes add and remove, so first-subscriber registration and
                // last-subscriber cleanup cannot interleave. Example: adding two handlers
                // registers natively once, and removing both clears it only after the second
                // removal.
                lock (this)
                {
                    if (_audioLevelHolder == null)
                    {
                        _audioLevelHolder = new AudioLevelHolder(PublisherStaticCallbacks.PublisherAudioLevelCallback);
                        NativeMethods.otc_publisher_set_audio_level_callback(
                            publisherPtr, _audioLevelHolder.Callback);
                    }
                    _audioLevelEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    // The native callback is cleared before the holder is dropped, so native code
                    // never keeps a pointer to a delegate that is no longer referenced. Removing a
                    // handler that was never added leaves the delegate unchanged. If the delegate
                    // is null, the native clear is issued anyway.
                    _audioLevelEvent -= value;
                    if (_audioLevelEvent == null)
                    {
                        NativeMethods.otc_publisher_set_audio_level_callback(publisherPtr, null);
                        _audioLevelHolder = null;
                    }
                }
            }
        }

        /// <summary>
        /// Owns the delegate instance passed to otc_publisher_set_audio_level_callback, so it stays
        /// referenced while it is registered.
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
        /// Backing delegate for RtcStatsReport. While it is null, no native report callback is
        /// active.
        /// </summary>
        private EventHandler<RtcStatsReportArgs> _rtcStatsReportEvent;
        /// <summary>
        /// Keeps the delegate inside the native callback struct referenced. After the last
        /// unsubscribe it remains with a null function slot and its userData.
        /// </summary>
        private NativePublisherRtcStatsReportCallback _rtcStatsCallback;
        /// <summary>
        /// Defines the RtcStatsReport callback delegate.
        /// </summary>
        public event EventHandler<RtcStatsReportArgs> RtcStatsReport
        {
            add
            {
                lock (this)
                {
                    // Registration depends on the backing delegate being null. Each first
                    // subscription builds a new struct with a fresh userData from
                    // IntPtrHelper.ToIntPtr and passes it to native code by value.
                    if (_rtcStatsReportEvent == null)
                    {
                        _rtcStatsCallback = new NativePublisherRtcStatsReportCallback
                        {
                            userData = IntPtrHelper.ToIntPtr(this),
                            on_rtc_stats_report = PublisherStaticCallbacks.PublisherRtcStatsReportCallback
                        };
                        NativeMethods.otc_publisher_set_rtc_stats_report_cb(
                            publisherPtr, _rtcStatsCallback);
                    }
                    _rtcStatsReportEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _rtcStatsReportEvent -= value;
                    // The native callback is cleared only when the last handler is removed.
                    if (_rtcStatsReportEvent == null)
                    {
                        // Passing the same struct again with a null function slot clears the
                        // native callback while the userData stays in place.
                        _rtcStatsCallback.on_rtc_stats_report = null;
                        NativeMethods.otc_publisher_set_rtc_stats_report_cb(
                            publisherPtr, _rtcStatsCallback);
                    }
                }
            }
        }

        /// <summary>
        /// Delegate type for a event which will be triggered when the video is intentionally disabled.
        /// </summary>
        public event EventHandler<VideoEventArgs> VideoDisabled;
        /// <summary>
        /// Delegate type for a event which will be triggered when the video is intentionally enabled.
        /// </summary>
        public event EventHandler<VideoEventArgs> VideoEnabled;
        /// <summary>
        /// Delegate type for a event which will be triggered when the video is about to be disabled due to a poor
        /// network quality.
        /// </summary>
        public event EventHandler VideoDisableWarning;
        /// <summary>
        /// Delegate type for a event which will be triggered when the video conditions are again actions to being able to 
        /// guarantee good quality video.
        /// </summary>
        public event EventHandler VideoDisableWarningLifted;        
        #endregion

        #region Properties

        /// <summary>
        /// Backing list for VideoTransformers. The getter returns this same list, so changing it in
        /// place has no native effect until the property is set again.
        /// </summary>
        private List<VideoTransformer> _VideoTransformers;
        /// <summary>
        /// The video transformers applied to the published video. Setting this list passes the
        /// native transformer pointers to the native layer; an empty list removes all transformers.
        /// </summary>
        public List<VideoTransformer> VideoTransformers{
            get { return _VideoTransformers; }
            set {
                _VideoTransformers = value;
                // An empty list sends null with size 0, which removes every transformer. Example:
                // a list of three transformers becomes an array of their three c_transformer
                // pointers with size 3.
                if (_VideoTransformers.Count == 0)
                {
                    NativeMethods.otc_publisher_set_video_transformers(publisherPtr, null, 0);
                }
                else
                {
                    IntPtr[] arr = new IntPtr[VideoTransformers.Count];
                    for (int i = 0; i < VideoTransformers.Count; i++) {
                        arr[i] = VideoTransformers[i].c_transformer;
                    }
                    // The count is passed as a byte, as the native signature declares.
                    NativeMethods.otc_publisher_set_video_transformers(publisherPtr, arr, (byte)VideoTransformers.Count);
                }
            }
        }

        /// <summary>
        /// Backing list for AudioTransformers, handled the same way as the video list. Changes made
        /// in place are not sent until the property is assigned again.
        /// </summary>
        private List<AudioTransformer> _AudioTransformers;
        /// <summary>
        /// The audio transformers applied to the published audio. Setting this list passes the
        /// native transformer pointers to the native layer; an empty list removes all transformers.
        /// </summary>
        public List<AudioTransformer> AudioTransformers{
            get { return _AudioTransformers; }
            set {
                _AudioTransformers = value;
                // An empty list clears the audio transformers natively. Otherwise each entry's
                // c_transformer pointer is copied in list order.
                if (_AudioTransformers.Count == 0)
                {
                    NativeMethods.otc_publisher_set_audio_transformers(publisherPtr, null, 0);
                }
                else
                {
                    IntPtr[] arr = new IntPtr[AudioTransformers.Count];
                    for (int i = 0; i < AudioTransformers.Count; i++) {
                        arr[i] = AudioTransformers[i].c_transformer;
                    }
                    NativeMethods.otc_publisher_set_audio_transformers(publisherPtr, arr, (byte)AudioTransformers.Count);
                }
            }
        }

        /// <summary>
        /// The video renderer used by the Publisher.
        /// </summary>
        public IVideoRenderer VideoRenderer { get; internal set; }
        /// <summary>
        /// The video capturer used by the Publisher.
        /// </summary>
        public IVideoCapturer VideoCapturer { get; internal set; }
        /// <summary>
        /// The Stream that was successfully published, of type Session.Stream, 
        /// or null if the publisher is not streaming.
        /// </summary>
        public Stream Stream {
            get{
                // Queried from native code on every read, so two reads give two distinct Stream
                // wrappers. It returns null while native code reports no stream.
                IntPtr nativeStream = NativeMethods.otc_publisher_get_stream(publisherPtr);
                if (nativeStream == IntPtr.Zero)
                    return null;

                return new Stream(nativeStream);
            }
        }

        /// <summary>
        /// Whether the audio-captions-received event will be sent to all
        /// subscribers. This is set to false by default.
        /// </summary>
        public bool PublishCaptions {
            // PublishCaptions and the properties below cache nothing. Each get and set is a direct
            // native call on publisherPtr.
            get { return NativeMethods.otc_publisher_get_publish_captions(publisherPtr);  }
            set {
                NativeMethods.otc_publisher_set_publish_captions(publisherPtr, value);
            }
        }

        /// <summary>
        /// Whether the microphone is publishing audio (true) or not (false). You can
        /// enable the microphone and begin streaming audio by setting this property to true for
        /// a disabled microphone. You can stop publishing audio by setting this property to false
        /// for an enabled microphone.
        /// </summary>
        public bool PublishAudio {
            get { return NativeMethods.otc_publisher_get_publish_audio(publisherPtr); }
            set {
                NativeMethods.otc_publisher_set_publish_audio(publisherPtr, value);
            }
        }

        /// <summary>
        /// Whether the camera is publishing video (true) or not (false). You can enable the camera
        /// and begin streaming video by setting this property to true for a disabled camera.
        /// You can stop publishing video by setting this property to false for an enabled camera.
        /// </summary>
        public bool PublishVideo {
            get { return NativeMethods.otc_publisher_get_publish_video(publisherPtr); }
            set {
                NativeMethods.otc_publisher_set_publish_video(publisherPtr, value);
            }
        }

        /// <summary>
        /// VideoSourceType
        /// </summary>
        public VideoSourceType VideoSourceType
        {
            get {
                // The native int is cast to VideoSourceType, and the setter sends the enum's int
                // value.
                return (VideoSourceType)NativeMethods.otc_publisher_get_video_type(publisherPtr);
            }
            set {
                NativeMethods.otc_publisher_set_video_type(publisherPtr, (int)value);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a publisher. 
        /// THIS CONSTRUCTOR IS NOW DEPRECATED AND WILL BE REMOVED in the next version. Please use Publisher.Builder instead
        /// You can then provide the publisher as an argument to the Session.Publish method
        /// to have the publisher stream audio and video to other clients connected to the session.
        /// </summary>
        /// <param name="context">Context associated with this publisher.</param>
        /// <param name="capturer">
        /// The video capturer to use with the Publisher. If hasVideoTrack is true and no capturer
        /// is specified, a capturer for the first detected camera is used.
        /// </param>
        /// <param name="name">
        /// The initial name assigned to the publisher.
        /// </param>
        /// <param name="renderer">
        /// The video renderer to use with the Publisher. If none is specified, a platform
        /// renderer is used when available.
        /// </param>
        /// <param name="hasAudioTrack">
        /// Whether the publisher has an audio track. The default value is true.
        /// </param>
        /// <param name="hasVideoTrack">
        /// Whether the publisher has a video track. The default value is true.
        /// </param>
        /// <param name="stereo">
        /// Whether the published audio should use OPUS stereo (true) or not (false).
        /// </param>
        /// <param name="opusDtx">
        /// Whether the publisher should use OPUS DTX (discontinues transmission) extension (true) or not (false = default).
        /// </param>
        /// <param name="subscriberAudioFallback">
        /// Whether subscribers should automatically downgrade to audio-only in bad network conditions.
        /// (Default = true).
        /// </param>
        /// <param name="publisherAudioFallback">
        /// Whether this publisher should automatically downgrade to audio-only in bad network conditions.
        /// (Default = false).
        /// </param>              
        /// <remarks>
        /// The publisher will be attached to the session once it starts publishing.
        /// </remarks>
        [Obsolete("This constructor IS NOW DEPRECATED AND WILL BE REMOVED in the next version. Please use Publisher.Builder instead", false)]
        public Publisher(Context context, IVideoCapturer capturer = null, string name = null, IVideoRenderer renderer = null, bool hasAudioTrack = true, bool hasVideoTrack = true, bool stereo = false, bool opusDtx = false, bool subscriberAudioFallback = true, bool publisherAudioFallback = false, bool scalableScreenshare = false)
        {
            // These checks require a context and at least one track. They run before
            // AddOtkitReference, so failing them does not change the library reference count.
            ArgumentChecker.CheckArgument<ArgumentNullException>(context != null, "");
            ArgumentChecker.CheckArgument<ArgumentException>(hasAudioTrack || hasVideoTrack, "");
            // This library reference is released in Dispose. The camera and native-creation
            // failure paths below release it before they throw.
            Context.AddOtkitReference();
            // When video is requested without a capturer, the first enumerated device is opened at
            // Medium resolution and 30 fps. With no devices, the reference is released and a
            // SytaLiaException is thrown.
            if (hasVideoTrack && capturer == null)
            {
                var devices = SytaLia.VideoCapturer.EnumerateDevices();
                if (devices.Count > 0)
                {
                    capturer = devices[0].CreateVideoCapturer(SytaLia.VideoCapturer.Resolution.Medium, SytaLia.VideoCapturer.FrameRate.Fps30);
                }
                else if (devices.Count == 0 && hasVideoTrack)
                {
                    Context.RemoveOtkitReference();
                    throw new SytaLiaException("No camera detected, but publisher is set to send video. Cannot capture video.");
                }
            }

            if (hasVideoTrack && renderer == null)
            {
                // Looks up a platform renderer through the context by type name. The result may be
                // null, in which case the fallback below applies.
                renderer = context.instantiateClassIfAvailable<IVideoRenderer>("SytaLia.VideoRenderer");

            }

            // Reached with a null capturer only when CreateVideoCapturer returned null, because
            // the zero-device case has already thrown above.
            if (hasVideoTrack && capturer == null)
            {
                throw new ArgumentNullException("capturer", "For extensibility reasons a default Windows capturer will no longer be provided.\n"
                    + "Please provide a video capturer specific to this platform with either of these methods:\n"
                    + "A) If working on a regular windows platofrm use VideoCapturer.EnumerateDevices()[0].CreateVideoCapturer().\n"
                    + "B) If using any other NetStandard compatible framework (ie. Unity), use any specific video capturer provided for that platform.");
            }

            if (renderer == null)
            {
                // Audio-only publishers and platforms without a renderer get DummyRenderer, which
                // disposes frames without drawing them.
                renderer = new DummyRenderer();
            }

            this.context = context;
            //Publisher Callbacks
            publisherCallbacks = new PublisherCallbacks();
            // Every slot except on_audio_level is set to a static callback. Audio level is
            // registered separately and only while the AudioLevel event has subscribers.
            publisherCallbacks.on_stream_created = PublisherStaticCallbacks.PublisherOnStreamCreated;
            publisherCallbacks.on_stream_destroyed = PublisherStaticCallbacks.PublisherOnStreamDestroyed;
            publisherCallbacks.on_render_frame = PublisherStaticCallbacks.PublisherOnRenderFrame;
            publisherCallbacks.on_error = PublisherStaticCallbacks.PublisherOnError;
            publisherCallbacks.on_audio_network_stats = PublisherStaticCallbacks.PublisherOnAudioNetworkStats;
            publisherCallbacks.on_video_network_stats = PublisherStaticCallbacks.PublisherOnVideoNetworkStats; 
            publisherCallbacks.on_mute_forced = PublisherStaticCallbacks.PublisherOnMuteForced; 
            publisherCallbacks.on_audio_level = null;
            publisherCallbacks.on_video_disabled = PublisherStaticCallbacks.PublisherOnVideoDisabled;
            publisherCallbacks.on_video_enabled = PublisherStaticCallbacks.PublisherOnVideoEnabled;
            publisherCallbacks.on_video_disable_warning = PublisherStaticCallbacks.PublisherOnVideoDisabledWarning;
            publisherCallbacks.on_video_disable_warning_lifted = PublisherStaticCallbacks.PublisherOnVideoDisabledWarningLifted;
            // A handle to this Publisher that every static callback resolves back to the instance.
            // Dispose frees it.
            publisherCallbacks.userData = IntPtrHelper.ToIntPtr(this);

            //External renderer
            VideoRenderer = renderer;
            // Both are assigned before the native publisher is created, so any callback from then
            // on finds them set.
            VideoCapturer = capturer;

            // The settings object lives only across the configuration calls and the creation call.
            // It is deleted right after creation, whether or not creation succeeded.
            var settings = NativeMethods.otc_publisher_settings_new();
            if (capturer != null)
            {
                //External Video Capturer Callbacks
                videoCaptureCallbacks = new VideoCaptureCallbacks();
                // Explicit delegate instances stored in the videoCaptureCallbacks field. They stay
                // referenced as long as the Publisher does, because native code holds pointers to
                // them.
                videoCaptureCallbacks.on_init = new on_init_delegate(VideoCaptureStaticCallbacks.VideoCaptureOnInit);
                videoCaptureCallbacks.on_start = new on_start_delegate(VideoCaptureStaticCallbacks.VideoCaptureOnStart);
                videoCaptureCallbacks.on_stop = new on_stop_delegate(VideoCaptureStaticCallbacks.VideoCaptureOnStop);
                videoCaptureCallbacks.on_destroy = new on_destroy_delegate(VideoCaptureStaticCallbacks.VideoCaptureOnDestroy);
                videoCaptureCallbacks.on_capture_settings = new on_capture_settings_delegate(VideoCaptureStaticCallbacks.VideoCaptureOnCaptureSettings);
                // This is a second, separate handle to this Publisher, freed independently in
                // Dispose.
                videoCaptureCallbacks.userData = IntPtrHelper.ToIntPtr(this);
                NativeMethods.otc_publisher_settings_set_video_capturer(settings, ref videoCaptureCallbacks);
            }
            // The name is marshalled as ANSI. A null name is passed through as a null pointer.
            NativeMethods.otc_publisher_settings_set_name(settings, name);
            NativeMethods.otc_publisher_settings_set_audio_track(settings, hasAudioTrack);
            NativeMethods.otc_publisher_settings_set_video_track(settings, hasVideoTrack);
            NativeMethods.otc_publisher_settings_set_stereo(settings, stereo);
            NativeMethods.otc_publisher_settings_set_opus_dtx(settings, opusDtx);
            NativeMethods.otc_publisher_settings_set_publisher_audio_fallback_enabled(settings, publisherAudioFallback);
            NativeMethods.otc_publisher_settings_set_subscriber_audio_fallback_enabled(settings, subscriberAudioFallback);
            NativeMethods.otc_publisher_settings_set_scalable_screenshare(settings, scalableScreenshare);
            
            // The callback struct is passed by ref, so native code reads the current field values,
            // including userData.
            publisherPtr = NativeMethods.otc_publisher_new_with_settings(ref publisherCallbacks, settings);

            NativeMethods.otc_publisher_settings_delete(settings);
                        
            // A zero handle means native creation failed. The library reference is released and
            // PublisherWebRTCError is thrown.
            if (publisherPtr == IntPtr.Zero)
            {
                Context.RemoveOtkitReference();
                throw new SytaLiaException(ErrorCode.PublisherWebRTCError);
            }
        }
        #endregion

        /// <summary>
        /// Requests the RTC stats report for all peer connections of this publisher.
        /// The RtcStatsReport event is triggered on completion.
        /// </summary>
        public void GetRtcStatsReport()
        {
            // The report arrives later through the RtcStatsReport event. Without a subscriber, the
            // report has no managed handler to reach.
            NativeMethods.otc_publisher_get_rtc_stats_report(publisherPtr);
        }

        //================================================
        // NATIVE METHODS
        //================================================
        private static class NativeMethods
        {
            /// <summary>
            /// Every import targets "sytalia" with Cdecl. On Windows, BestFitMapping=false with
            /// ThrowOnUnmappableChar=true makes an ANSI string argument with unmappable characters
            /// throw instead of being replaced by a look-alike character.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr otc_publisher_settings_new();

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr otc_publisher_settings_delete(IntPtr settings);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr otc_publisher_settings_set_name(IntPtr settings, string name);

            /// <summary>
            /// The capture callback struct is passed by ref, so native code receives the address of
            /// the videoCaptureCallbacks field.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr otc_publisher_settings_set_video_capturer(IntPtr settings, ref VideoCaptureCallbacks capturer);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr otc_publisher_settings_set_audio_track(IntPtr settings, bool enabled);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr otc_publisher_settings_set_video_track(IntPtr settings, bool enabled);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr otc_publisher_settings_set_stereo(IntPtr settings, bool enabled);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern int otc_publisher_settings_set_opus_dtx(IntPtr settings, bool enabled);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern int otc_publisher_settings_set_scalable_screenshare(IntPtr settings, bool enabled);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr otc_publisher_new(string name, IntPtr capturer, ref PublisherCallbacks callbacks);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr otc_publisher_new_with_settings(ref PublisherCallbacks callbacks, IntPtr settings);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_delete(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_publisher_get_stream(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_set_publish_captions(IntPtr publisher, bool publish_captions);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_set_publish_video(IntPtr publisher, bool publish_video);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_set_publish_audio(IntPtr publisher, bool publish_audio);

            /// <summary>
            /// bool parameters and returns in these imports use default P/Invoke marshalling, a
            /// 4-byte value.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern bool otc_publisher_get_publish_video(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_set_video_type(IntPtr publisher, int video_type);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_get_video_type(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern bool otc_publisher_get_publish_audio(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern bool otc_publisher_get_publish_captions(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_publisher_get_session(IntPtr publisher);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_publisher_set_audio_level_callback(IntPtr publisher,
                on_publisher_audio_level_delegate audioLevelCb);

            /// <summary>
            /// Returns the native stats struct by value. The managed struct's field order must
            /// therefore match what the native side returns.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern PublisherAudioNetworkStats otc_publisher_audio_network_stats_get_stat_for_index(IntPtr stats, int num);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern PublisherVideoNetworkStats otc_publisher_video_network_stats_get_stat_for_index(IntPtr stats, int num);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void otc_publisher_set_simulcast_level(IntPtr publisher, int simulcastLevel);
            
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_get_rtc_stats_report(IntPtr publisher);

            /// <summary>
            /// The callback struct is passed by value, so native code gets a copy of userData and a
            /// function pointer made from the delegate field.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_set_rtc_stats_report_cb(
                IntPtr publisher, NativePublisherRtcStatsReportCallback callback);

            /// <summary>
            /// The pointer array is marshalled as a pointer to its first element, or as a null
            /// pointer when null is passed, and size gives the element count.
            /// </summary>
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_set_video_transformers(IntPtr publisher, IntPtr[] transformers, byte size);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_set_audio_transformers(IntPtr publisher, IntPtr[] transformers, byte size);           

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_settings_set_publisher_audio_fallback_enabled(IntPtr settings, bool enabled);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_publisher_settings_set_subscriber_audio_fallback_enabled(IntPtr settings, bool enabled);
        }

        //================================================
        // CALLBACK STRUCTS
        //================================================
        internal struct PublisherCallbacks
        {
            /// <summary>
            /// The delegate types below give each callback slot its Cdecl signature. Native code
            /// calls the static methods through pointers made from them.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_audio_network_stats_delegate(IntPtr publisher, IntPtr user_data, IntPtr audio_stats, UIntPtr num_stats);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_error_delegate(IntPtr publisher, IntPtr userData, string error_string, int error);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_mute_forced_delegate(IntPtr publisher, IntPtr userData);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_render_frame_delegate(IntPtr publisher, IntPtr userData, IntPtr frame);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_stream_created_delegate(IntPtr publisher, IntPtr userData, IntPtr stream);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_stream_destroyed_delegate(IntPtr publisher, IntPtr userData, IntPtr stream);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_video_disable_warning_delegate(IntPtr subscriber, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_video_disable_warning_lifted_delegate(IntPtr subscriber, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_video_disabled_delegate(IntPtr subscriber_cb, IntPtr user_data, int reason);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_video_enabled_delegate(IntPtr subscriber_cb, IntPtr user_data, int reason);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_video_network_stats_delegate(IntPtr publisher, IntPtr user_data, IntPtr video_stats, UIntPtr num_stats);
            
            /// <summary>
            /// Field order defines the marshalled layout of this struct. Reordering, adding or
            /// removing fields, including the trailing reserved pointer, changes what native code
            /// reads.
            /// </summary>
            public on_stream_created_delegate on_stream_created;
            public on_stream_destroyed_delegate on_stream_destroyed;
            public on_render_frame_delegate on_render_frame;
            public on_publisher_audio_level_delegate on_audio_level;
            public on_mute_forced_delegate on_mute_forced;
            public on_audio_network_stats_delegate on_audio_network_stats;
            public on_video_network_stats_delegate on_video_network_stats;
            public on_error_delegate on_error;
            public on_video_disabled_delegate on_video_disabled;
            public on_video_enabled_delegate on_video_enabled;
            public on_video_disable_warning_delegate on_video_disable_warning;
            public on_video_disable_warning_lifted_delegate on_video_disable_warning_lifted;
            /// <summary>
            /// Handle resolved by every publisher callback, and freed in Dispose when it is
            /// non-zero.
            /// </summary>
            public IntPtr userData;
            private IntPtr reserved;            
        }

        /// <summary>
        /// Uses default sequential layout. Field order and types must match the native record read
        /// by otc_publisher_audio_network_stats_get_stat_for_index.
        /// </summary>
        internal struct PublisherAudioNetworkStats
        {
            public IntPtr connection_id;
            public IntPtr subscriber_id;
            public long packets_lost;
            public long packets_sent;
            public long bytes_sent;
            /// <summary>
            /// Part of the native layout. Removing it would shift the timestamp and start_time
            /// offsets.
            /// </summary>
            public float audio_level;
            public double timestamp;
            public double start_time;
        };

        /// <summary>
        /// Sequential layout matching the native video stats record. It has no audio_level field,
        /// so its offsets differ from the audio struct after bytes_sent.
        /// </summary>
        internal struct PublisherVideoNetworkStats
        {
            public IntPtr connection_id;
            public IntPtr subscriber_id;
            public long packets_lost;
            public long packets_sent;
            public long bytes_sent;
            public double timestamp;
            public double start_time;
        };

        /// <summary>
        /// Carries the reason for VideoEnabled and VideoDisabled. The setter is internal because
        /// values come only from the native callbacks.
        /// </summary>
        public class VideoEventArgs : EventArgs
        {
            public VideoReason Reason { get; internal set; }
        }

        /// <summary>
        /// Publisher initialization using builder pattern
        /// </summary>
        public class Builder
        {            
            /// <summary>
            /// Builder defaults match the constructor's defaults. Leaving Capturer or Renderer null
            /// lets the constructor choose a camera or a renderer.
            /// </summary>
            public IVideoCapturer Capturer { get; set; }
            public string Name { get; set; }
            public IVideoRenderer Renderer { get; set; }
            public bool HasAudioTrack { get; set; } = true;
            public bool HasVideoTrack { get; set; } = true;
            public bool Stereo { get; set; } = false;
            public bool OpusDtx { get; set; } = false;
            public bool SubscriberAudioFallback { get; set; } = true;
            public bool ScalableScreenshare { get; set; } = false;
            /// <summary>
            /// Set by the Builder constructor but still writable. A null Context fails the
            /// constructor's argument check when Build is called.
            /// </summary>
            public Context Context { get; set; }
            public bool PublisherAudioFallback { get; set; } = false;

            public Builder(Context context)
            {
                this.Context = context;
            }

            public Publisher Build()
            {
                // Arguments are positional and in constructor order, with PublisherAudioFallback
                // before ScalableScreenshare. Reordering the constructor's bool parameters would
                // silently swap these values.
                return new Publisher(Context, this.Capturer, this.Name,
                    this.Renderer, this.HasAudioTrack, this.HasVideoTrack,
                    this.Stereo, this.OpusDtx, this.SubscriberAudioFallback, this.PublisherAudioFallback, this.ScalableScreenshare);
            }
        }

        public class StreamEventArgs : EventArgs
        {
            /// <summary>
            /// A new Stream wrapper created for each event from the native stream pointer.
            /// </summary>
            public Stream Stream { get; internal set; }
        }

        public class ErrorEventArgs : EventArgs
        {
            /// <summary>
            /// Text looked up from ErrorCode, not taken from the native error string.
            /// </summary>
            public string ErrorDescription { get; internal set; }
            public ErrorCode ErrorCode { get; internal set; }
        }

        public class AudioLevelArgs : EventArgs
        {
            /// <summary>
            /// The float reported by the native audio-level callback, passed through unchanged.
            /// </summary>
            public float AudioLevel { get; internal set; }
        }

        public class AudioNetworkStats
        {
            /// <summary>
            /// Public mutable fields, filled with an empty string instead of null when the native
            /// id pointer is null.
            /// </summary>
            public string ConnectionId;
            public string SubscriberId;
            /// <summary>
            /// PacketsLost, PacketsSent, BytesSent, Timestamp and StartTime are copied directly
            /// from the native struct with no unit conversion.
            /// </summary>
            public long PacketsLost { get; internal set; }
            public long PacketsSent { get; internal set; }
            public long BytesSent { get; internal set; }
            public double Timestamp { get; internal set; }
            public double StartTime { get; internal set; }
        };
        public class AudioNetworkStatsEventArgs : EventArgs
        {
            /// <summary>
            /// Public field holding one entry per native stat, in native index order. It may be
            /// empty.
            /// </summary>
            public AudioNetworkStats[] Stats;
        }
        public class VideoNetworkStats
        {
            /// <summary>
            /// Set to an empty string when the native pointer is null, the same as in
            /// AudioNetworkStats.
            /// </summary>
            public string ConnectionId;
            public string SubscriberId;
            public long PacketsLost { get; internal set; }
            public long PacketsSent { get; internal set; }
            public long BytesSent { get; internal set; }
            public double Timestamp { get; internal set; }
            public double StartTime { get; internal set; }
        };
        public class VideoNetworkStatsEventArgs : EventArgs
        {
            /// <summary>
            /// One entry per native video stat, in index order. It is empty when native code
            /// reports none.
            /// </summary>
            public VideoNetworkStats[] Stats;
        }

        public class PublisherRtcStats
        {
            /// <summary>
            /// ConnectionId and JsonArrayOfReports are copied as strings straight from the native
            /// record. The report text is not parsed here.
            /// </summary>
            public string ConnectionId { get; internal set; }
            public string JsonArrayOfReports { get; internal set; }
        }

        public class RtcStatsReportArgs : EventArgs
        {
            /// <summary>
            /// One element per native entry, in native order, built by ConvertStats.
            /// </summary>
            public PublisherRtcStats[] stats { get; internal set; }
        }

        /// <summary>
        /// The marshalled layout is userData, then the function pointer, then a reserved pointer.
        /// The order must not change, because the struct is passed by value to
        /// otc_publisher_set_rtc_stats_report_cb.
        /// </summary>
        internal struct NativePublisherRtcStatsReportCallback
        {
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void on_rtc_stats_report_delegate(
                IntPtr publisher, IntPtr user_data, IntPtr stats, int entries);

            public IntPtr userData;
            public on_rtc_stats_report_delegate on_rtc_stats_report;
            private IntPtr reserved;

            /// <summary>
            /// Both string fields are read from native char pointers when PtrToStructure copies an
            /// entry.
            /// </summary>
            internal struct otc_publisher_rtc_stats
            {
                public string connection_id;
                public string json_array_of_reports;
            }

            /// <summary>
            /// Walks a native array of otc_publisher_rtc_stats records by computing each element's
            /// address. Example: in a 64-bit process each string field marshals as an 8-byte
            /// pointer, so size is 16 and entry 2 is read at stats + 32. An entries value of 0
            /// returns an empty array.
            /// </summary>
            public static PublisherRtcStats[] ConvertStats(System.IntPtr stats, int entries)
            {
                var output = new PublisherRtcStats[entries];
                var size = Marshal.SizeOf(typeof(otc_publisher_rtc_stats));
                foreach (var index in Enumerable.Range(0, entries))
                {
                    var current = (otc_publisher_rtc_stats)Marshal.PtrToStructure(
                        stats + index * size, typeof(otc_publisher_rtc_stats));
                    output[index] = new PublisherRtcStats()
                    {
                        ConnectionId = current.connection_id,
                        JsonArrayOfReports = current.json_array_of_reports
                    };
                }
                return output;
            }

        }

        //================================================
        // DISPOSE PATTERN
        //================================================
        private class DummyRenderer : IVideoRenderer
        {
            /// <summary>
            /// Used when no real renderer exists. It disposes each frame without drawing it, and a
            /// null frame is tolerated.
            /// </summary>
            public void RenderFrame(VideoFrame frame)
            {
                frame?.Dispose();
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Set before any cleanup, so a second Dispose call, or the finalizer after Dispose, does
        /// nothing.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Both the Dispose and finalizer paths run the same native cleanup. The disposing flag is
        /// only logged.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Logger.Info(nameof(Publisher), nameof(Dispose), "Disposing: {0}", disposing);
                disposedValue = true;
                try
                {
                    if (publisherPtr != IntPtr.Zero)
                    {
                        // The native object is deleted before the userData handles are freed, so
                        // the handles are released only after the object that holds them is gone.
                        NativeMethods.otc_publisher_delete(publisherPtr);
                        publisherPtr = IntPtr.Zero;
                    }
                    // These zero checks cover a partly built Publisher whose callback structs
                    // never received a handle.
                    if (publisherCallbacks.userData != IntPtr.Zero)
                    {
                        IntPtrHelper.Free(publisherCallbacks.userData);
                    }
                    if (videoCaptureCallbacks.userData != IntPtr.Zero)
                    {
                        IntPtrHelper.Free(videoCaptureCallbacks.userData);
                    }

                }
                catch (Exception e)
                {
                    // Cleanup exceptions are logged at Info level and swallowed, so the library
                    // reference below is still released.
                    Logger.Info(nameof(Publisher), nameof(Dispose), "Error: {0}", e.ToString());
                }
                //Decrement the native library reference count to be able to 
                //clean up when all references are removed
                Context.RemoveOtkitReference();                
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~Publisher()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Cleanup runs first, then SuppressFinalize stops the finalizer from repeating it.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
