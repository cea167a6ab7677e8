using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    /* Callbacks for OTCVideoCapture
     */
    internal struct VideoCaptureCallbacks
    {
        /// <summary>
        /// Native code reads these fields as function pointers in declaration order, so reordering,
        /// inserting or removing a field shifts every later callback onto the wrong slot.
        /// </summary>
        public on_init_delegate on_init;
        public on_destroy_delegate on_destroy;
        public on_start_delegate on_start;
        public on_stop_delegate on_stop;
        public on_capture_settings_delegate on_capture_settings;

        /// <summary>
        /// Passed back unchanged as the user_data argument of every callback in this table; it is
        /// how a static callback finds its managed owner.
        /// </summary>
        public IntPtr userData;
        /// <summary>
        /// Present only to keep the struct the same size as the native layout; it stays zero and is
        /// never read here.
        /// </summary>
        private IntPtr reserved;
    };

    /* Callbacks for OTCSubscriber
     */
    internal struct SubscriberCallbacks
    {
        /// <summary>
        /// Field order must match the native subscriber callback table exactly; a field in the
        /// wrong place makes native code call a delegate with the wrong signature.
        /// </summary>
        public on_connected_delegate on_connected;
        public on_stream_disconnected_delegate on_stream_disconnected;
        public on_stream_reconnected_delegate on_stream_reconnected;
        public on_render_frame_delegate on_render_frame;
        public on_video_disabled_delegate on_video_disabled;
        public on_video_enabled_delegate on_video_enabled;
        public on_audio_disabled_delegate on_audio_disabled;
        public on_audio_enabled_delegate on_audio_enabled;

        /// <summary>
        /// These fields continue the native layout after the enable/disable pair; placing them by
        /// meaning instead of slot position would break the mapping.
        /// </summary>
        public on_video_data_received_delegate on_video_data_received;
        public on_video_disable_warning_delegate on_video_disable_warning;
        public on_caption_text_delegate on_caption_text;
        public on_video_disable_warning_lifted_delegate on_video_disable_warning_lifted;

        public on_audio_network_stats_delegate on_audio_network_stats;
        public on_video_network_stats_delegate on_video_network_stats;

        /// <summary>
        /// The audio level and audio data callbacks use delegate types declared at namespace level,
        /// not the nested ones, so their signatures are defined further down.
        /// </summary>
        public on_subscriber_audio_level_delegate on_audio_level;
        /// <summary>
        /// This resolves to the nested on_error_delegate, whose first argument is the subscriber,
        /// not the namespace-level session error delegate of the same name.
        /// </summary>
        public on_error_delegate on_error;
        public on_subscriber_audio_data_delegate on_audio_data;

        /// <summary>
        /// Handed back as user_data on every subscriber callback.
        /// </summary>
        public IntPtr userData;
        /// <summary>
        /// Padding that keeps the managed struct the same size as the native one; it is not
        /// assigned anywhere here.
        /// </summary>
        private IntPtr reserved;

        /// <summary>
        /// Delegate called when the state of an OTCSubscriber has been updated and the frame has been rendered.
        /// </summary>
        /// <param name="subscriber_cb">Can be cast to an OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        /// <param name="frame">A video frame represented by an OTCVideoFrame.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_render_frame_delegate(IntPtr subscriber_cb,
            IntPtr user_data,
            IntPtr frame);

        /// <summary>
        /// Delegate called when the connection to the session is successful.
        /// </summary>
        /// <param name="subscriber_cb">Can be cast to an OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        /// <param name="stream">The OTCStream.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_connected_delegate(IntPtr subscriber_cb,
            IntPtr user_data,
            IntPtr stream);

        /// <summary>
        /// Not referenced by any field of SubscriberCallbacks; it shadows the namespace-level
        /// on_disconnected_delegate only inside this struct.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_disconnected_delegate(IntPtr subscriber_cb,
            IntPtr user_data);

        /// <summary>
        /// Delegate called when there is error during connection or server error.
        /// </summary>
        /// <param name="subscriber">An OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        /// <param name="error_string">A short description of the error.</param>
        /// <param name="error">The reason the error occurred.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_error_delegate(IntPtr subscriber,
            IntPtr user_data,
            string error_string,
            int error);

        /// <summary>
        /// Delegate called when the video for the subscribed stream has been disabled.
        /// The subscriber will send a black frame thereafter, every 3 seconds.
        /// Note that the "subscriberVideoDisableWarning" event may be sent multiple times (every 3 seconds by default).
        /// </summary>
        /// <param name="subscriber">An OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_video_disable_warning_delegate(IntPtr subscriber,
            IntPtr user_data);

        /// <summary>
        /// Delegate called when the publisher video had been re-enabled.
        /// </summary>
        /// <param name="subscriber">An OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_video_disable_warning_lifted_delegate(IntPtr subscriber,
            IntPtr user_data);

        /// <summary>
        /// Delegate called when the subscriber video has been disabled due to bad network conditions.
        /// </summary>
        /// <param name="subscriber_cb">Can be cast to an OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        /// <param name="reason">The reason this happened.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_video_disabled_delegate(IntPtr subscriber_cb,
            IntPtr user_data,
            int reason);

        /// <summary>
        /// Delegate called when when the subscriber video has be re-enabled due to change in bad network conditions.
        /// </summary>
        /// <param name="subscriber_cb">Can be cast to an OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        /// <param name="reason">The reason this happened.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_video_enabled_delegate(IntPtr subscriber_cb,
            IntPtr user_data,
            int reason);

        /// <summary>
        /// Delegate called when the subscriber audio has been disabled due to bad network conditions.
        /// </summary>
        /// <param name="subscriber_cb">Can be cast to an OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_audio_disabled_delegate(IntPtr subscriber_cb,
            IntPtr user_data);

        /// <summary>
        /// Delegate called when when the subscriber audio has been re-enabled due to change in bad network conditions.
        /// </summary>
        /// <param name="subscriber_cb">Can be cast to an OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_audio_enabled_delegate(IntPtr subscriber_cb,
            IntPtr user_data);

        /// <summary>
        /// Delegate called when when the subscriber receive video data for stream without video.
        /// </summary>
        /// <param name="subscriber">An OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_video_data_received_delegate(IntPtr subscriber,
            IntPtr user_data);

        /// <summary>
        /// Delegate called when the stream of stream has been disconnected.
        /// </summary>
        /// <param name="subscriber_cb">Can be cast to an OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_stream_disconnected_delegate(IntPtr subscriber_cb,
            IntPtr user_data);

        /// <summary>
        /// Delegate called when when the stream of stream has been re-connected.
        /// </summary>
        /// <param name="subscriber_cb">Can be cast to an OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_stream_reconnected_delegate(IntPtr subscriber_cb,
            IntPtr user_data);

        /// <summary>
        /// Delegate called when receiving real time transcription text.
        /// </summary>
        /// <param name="subscriber">The OTCSubscriber for which the caption is notified of.</param>
        /// <param name="user_data">Userdata.</param>
        /// <param name="text">The caption text.</param>
        /// <param name="isFinal">Indiciate whether the caption text is final or partial.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_caption_text_delegate(IntPtr subscriber,
            IntPtr user_data,
            string text,
            bool isFinal);

        /// <summary>
        /// Delegate called with updated audio statistics about the OTCSubscriber. 
        /// </summary>
        /// <param name="subscriber">The OTCSubscriber, being subscribed to the stream.</param>
        /// <param name="user_data">Userdata.</param> 
        /// <param name="audio_stats">The stats.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_audio_network_stats_delegate(IntPtr subscriber, IntPtr user_data, AudioNetworkStats audio_stats);

        /// <summary>
        /// Delegate called with updated statistics about the OTCSubscriber.
        /// </summary>
        /// <param name="subscriber">The OTCSubscriber.</param>
        /// <param name="user_data">Userdata.</param>
        /// <param name="video_stats">Stats.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_video_network_stats_delegate(IntPtr subscriber, IntPtr user_data, VideoNetworkStats video_stats);
    };

    /// <summary>
    /// Unlike the other callback tables, userData comes before the function pointer here, so this
    /// order must be kept to match the native struct.
    /// </summary>
    internal struct SubscriberRtcStatsReportCallback
    {
        /// <summary>
        /// Handed back as user_data when the stats report arrives.
        /// </summary>
        public IntPtr userData;
        /// <summary>
        /// Invoked once per stats request; the report is delivered as a single JSON array string
        /// rather than as a marshalled struct.
        /// </summary>
        public on_rtc_stats_report_delegate on_rtc_stats_report;

        /// <summary>
        /// Reserved slot that keeps the native size; it is not written here.
        /// </summary>
        private IntPtr reserved;

        /// <summary>
        /// The string argument is marshalled by the default rules, so the managed copy is made
        /// during the call and the native buffer need not outlive it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_rtc_stats_report_delegate(IntPtr subscriber,
            IntPtr user_data,
            string jsonArrayOfReports);
    };

    #region Delegates

    #region Session Callbacks
    /// <summary>
    /// Delegate called when the connection to the session is successful.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="userData">Userdata.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_connected_delegate(IntPtr session, IntPtr userData);


    /// <summary>
    /// Delegate called when a client drops the connection to the session gracefully.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="user_data">Userdata.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_disconnected_delegate(IntPtr session, IntPtr user_data);

        /// <summary>
    /// Delegate called when there is error during connection or server error.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="user_data">Userdata.</param>
    /// <param name="error_string">A short description of the error.</param>
    /// <param name="error_code">The reason the error occurred.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_error_delegate(IntPtr session,
        IntPtr user_data,
        string error_string,
        int error_code);

    /// <summary>
    /// Delegate called when another client's stream is received.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="user_data">Userdata.</param>
    /// <param name="stream">The OTCStream.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_stream_received_delegate(IntPtr session,
        IntPtr user_data,
        IntPtr stream);

    /// <summary>
    /// Delegate called when another client's stream is no longer available.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="user_data">Userdata.</param>
    /// <param name="stream">The OTCStream.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_stream_dropped_delegate(IntPtr session,
        IntPtr user_data,
        IntPtr stream);

    /// <summary>
    /// Delegate called when the tracked state of a stream's video change, whether it has video.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="user_data">Userdata.</param>
    /// <param name="stream">The OTCStream.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_stream_has_video_changed_delegate(IntPtr session,
        IntPtr user_data,
        IntPtr stream,
        bool has_video);

    /// <summary>
    /// Delegate called when the tracked state of a stream's video change, events for whether it has audio.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="user_data">Userdata.</param>
    /// <param name="stream">The OTCStream.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_stream_has_audio_changed_delegate(IntPtr session,
        IntPtr user_data,
        IntPtr stream,
        bool has_audio);

    /// <summary>
    /// Delegate called when the tracked state of a stream's video change, whether it has captions.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="user_data">Userdata.</param>
    /// <param name="stream">The OTCStream.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_stream_has_captions_changed_delegate(IntPtr session,
        IntPtr user_data,
        IntPtr stream,
        bool has_captions);

    /// <summary>
    /// Delegate called when the tracked state of a stream's video change, events for whether the video dimensions have changed.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="user_data">Userdata.</param>
    /// <param name="stream">The OTCStream.</param>
    /// <param name="width">The current width of the stream's video track. Taking into account the stream's orientation.</param>
    /// <param name="height">The current height of the stream's video track. Taking into account the stream's orientation.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_stream_video_dimensions_changed_delegate(IntPtr session,
        IntPtr user_data,
        IntPtr stream,
        int width,
        int height);

    /// <summary>
    /// Delegate called when the tracked state of a stream's video type change, events for whether it is a screen track.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="user_data">Userdata.</param>
    /// <param name="stream">The OTCStream.</param>
    /// <param name="type">The stream video type.</param>
    /// <remarks>Valid values are:
    /// <list type="bullet">
    /// <item>
    /// <description>0 - OTC_VIDEO_TYPE_CAMERA: A camera video type.</description>
    /// </item>
    /// <item>
    /// <description>1 - OTC_VIDEO_TYPE_SCREEN: A screen sharing video type.</description>
    /// </item>
    /// <item>
    /// <description>2 - OTC_VIDEO_TYPE_CUSTOM: A custom video type.</description>
    /// </item>
    /// </list>
    /// </remarks>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_stream_video_type_changed_delegate(IntPtr session,
        IntPtr user_data,
        IntPtr stream,
        int type);

    /// <summary>
    /// Delegate called when a signal of this type has been sent successfully.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="user_data">Userdata.</param>
    /// <param name="type">The type of the signal, or the NULL value if one wasn't specified.</param>
    /// <param name="signal">The data payload of the signal, or the NULL value if one wasn't specified.</param>
    /// <param name="connection">The OTCConnection.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_signal_received_delegate(IntPtr session,
        IntPtr user_data,
        IntPtr type,
        IntPtr signal,
        IntPtr connection);

    /// <summary>
    /// Delegate  called when connection created event is being called.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="userData">Userdata.</param>
    /// <param name="connection">The Connection taht is created.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_connection_created_delegate(IntPtr session, IntPtr userData, IntPtr connection);

    /// <summary>
    /// Delegate called when connection dropped event is being called.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="userData">Userdata.</param>
    /// <param name="connection">The Connection taht is dropped.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_connection_dropped_delegate(IntPtr session, IntPtr userData, IntPtr connection);

    /// <summary>
    /// Delegate called when there is a reconnection-related update of the current session.
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="userData">Userdata.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_reconnection_started_delegate(IntPtr session, IntPtr userData);


    /// <summary>
    /// Delegate called when there is successful reconnection-related update of the current session
    /// </summary>
    /// <param name="session">An opaque handler representing an SytaLia Session.</param>
    /// <param name="userData">Userdata.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_reconnected_delegate(IntPtr session, IntPtr userData);

    /// <summary>
    /// Declared without the _delegate suffix used elsewhere; any code that refers to it must use
    /// this exact name.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_archive_started(IntPtr session,
        IntPtr user_data,
        string archive_id,
        string name);
        
    /// <summary>
    /// Receives only the archive id; the archive name is delivered by the started callback and not
    /// repeated here.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_archive_stopped(IntPtr session,
        IntPtr user_data,
        string archive_id);

    /// <summary>
    /// Each field is a char so the struct matches a native layout of small flag fields; treat any
    /// nonzero value as the capability being granted.
    /// </summary>
    internal struct otc_session_capabilities
    {
        /// <summary>
        /// True when the local client may publish.
        /// </summary>
        public char publish;
        /// <summary>
        /// True when the local client may force other participants to mute.
        /// </summary>
        public char force_mute;
    }

    /// <summary>
    /// Passed by value to on_mute_forced_delegate; a bool field is marshalled by default as a
    /// four-byte value, which must match the native field width.
    /// </summary>
    internal struct otc_on_mute_forced_info
    {
        /// <summary>
        /// True when the forced mute is being applied, false when it is lifted.
        /// </summary>
        public bool active;
    }

    /// <summary>
    /// The info struct arrives by value, so changes made to it in the callback are not seen by
    /// native code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_mute_forced_delegate(IntPtr session, IntPtr userData, otc_on_mute_forced_info muteInfo);

    /// <summary>
    /// Additional options for sending a signal.
    /// </summary>
    internal struct otc_signal_options
    {
        /// <summary>
        /// Value is 1 to indicate that the signal should be re-sent if the
        /// client initially fails to send the signal because it is in the
        /// process of reconnecting to the session after a temporary
        /// disconnection. It is set to 0 otherwise.
        /// </summary>
        public int retry_after_reconnect;
    }
    #endregion

    #region Publisher Callbacks
    /// <summary>
    /// Delegate called when an OTCPublisher has been transformed in order to set the current audio buffer.
    /// </summary>
    /// <param name="userData">Userdata.</param>
    /// <param name="audioData">An OTCAudioData.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_publisher_audio_data_transform_delegate(IntPtr userData, AudioData audioData);

    /// <summary>
    /// The frame pointer is only valid during the call; it must be used or copied before returning.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_publisher_video_frame_transform_delegate(IntPtr userData, IntPtr frame);

    /// <summary>
    /// audio_level is the publisher level as sampled by the engine; this layer does not scale it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_publisher_audio_level_delegate(IntPtr publisher, IntPtr user_data, float audio_level);
    #endregion

    #region Subscriber Callbacks
    /// <summary>
    /// Uses a plain float rather than a struct, so no layout has to be kept in step for this
    /// callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_subscriber_audio_level_delegate(IntPtr subscriber,
            IntPtr user_data,
            float audio_level);

    /// <summary>
    /// AudioData is passed by ref, so native code and the handler share one buffer description;
    /// changes written here are visible to the engine after the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_subscriber_audio_data_delegate(IntPtr subscriber,
            IntPtr user_data,
            ref AudioData audio_data);

    /// <summary>
    /// Field order and types must match the native video stats struct exactly, because it is passed
    /// by value to on_video_network_stats_delegate.
    /// </summary>
    internal struct VideoNetworkStats
    {
        /// <summary>
        /// Cumulative counters are 64-bit unsigned; narrowing them to int would wrap on long
        /// sessions.
        /// </summary>
        public ulong packets_lost;
        public ulong packets_received;
        public ulong bytes_received;
        /// <summary>
        /// A double in the native layout; changing its type would shift the struct size and break
        /// the by-value copy.
        /// </summary>
        public double timestamp;
    };
    #endregion

    #region VideoCapture Callbacks
    /// <summary>
    /// Called when OTCVideoCapture is initialized.
    /// </summary>
    /// <param name="capturer">OTCVideoCapture.</param>
    /// <param name="user_data">Userdata.</param>
    /// <returns>False if something goes wrong while setting up. It'll dispose builder afterwards.</returns>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool on_init_delegate(IntPtr capturer, IntPtr user_data);

    /// <summary>
    /// Called when OTCVideoCapture is destroyed.
    /// </summary>
    /// <param name="capturer">OTCVideoCapture.</param>
    /// <param name="user_data">Userdata.</param>
    /// <returns>False if something goes wrong while releasing OTCVideoCapture resources.</returns>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool on_destroy_delegate(IntPtr capturer, IntPtr user_data);

    /// <summary>
    /// Called when capturing starts.
    /// </summary>
    /// <param name="capturer">OTCVideoCapture.</param>
    /// <param name="user_data">Userdata.</param>
    /// <returns>False if something goes wrong and capturing can't start.</returns>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool on_start_delegate(IntPtr capturer, IntPtr user_data);

    /// <summary>
    /// Called when capturing stops.
    /// </summary>
    /// <param name="capturer">OTCVideoCapture.</param>
    /// <param name="user_data">Userdata.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool on_stop_delegate(IntPtr capturer, IntPtr user_data);

    /// <summary>
    /// Called when OTCVideoCapture needs to know which capture format and size we are feeding it.
    /// </summary>
    /// <param name="capturer">OTCVideoCapture</param>
    /// <param name="user_data">Userdata</param>
    /// <param name="settings">OTCVideoCaptureSettings to be filled by the source. The size fields
    /// should all be filled in indicating the actual frame size the capturer will be passing over
    /// to SytaLia.</param>
	/// <returns>
	/// True - settings object has been filled by this user. 
	/// False - settings object has not been filled by this user, and the SDK should use the internal default.
	/// </returns>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool on_capture_settings_delegate(IntPtr capturer,
        IntPtr user_data,
        ref OTCVideoCaptureSettings settings);
    #endregion
    #endregion

    /// <summary>
    /// Camera, Screen or Custom respectively.
    /// </summary>
    public enum VideoSourceType
    {
        /// <summary>
        /// Numbering starts at 1, unlike the 0-based video type values reported by
        /// on_stream_video_type_changed_delegate; convert when mapping between them.
        /// </summary>
        Camera = 1,
        Screen = 2,
        Custom = 3
    };

    /// <summary>
    /// Specifies the desired optomization for the capturer.
    /// </summary>
    public enum VideoContentHint
    {
        /// <summary>
        /// These values are passed through to the native engine as integers, so existing numbers
        /// must not change.
        /// </summary>
        NONE = 0,
        MOTION = 1,
        DETAIL = 2,
        TEXT = 3
    }

    /// <summary>
    /// The returned string is marshalled back to native code by the default rules; both arguments
    /// arrive as ANSI strings because of LPStr.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate string on_get_models_path_delegate(IntPtr userData,
        [MarshalAs(UnmanagedType.LPStr)] string fileNamePtr,
        [MarshalAs(UnmanagedType.LPStr)] string fileExtensionPtr);
}
