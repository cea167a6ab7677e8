/*
 * Native publisher surface. It creates a publisher either directly or from a settings handle,
 * toggles and reads audio, video and captions publishing, reads stats entries, registers
 * audio-level and stats-report callbacks, and installs transformers. Each settings setter takes
 * the handle from otc_publisher_settings_new, and that same handle is what
 * otc_publisher_new_with_settings accepts.
 */
using System;

namespace SytaLia
{
    internal interface IPublisherNative
    {
        /// <summary>
        /// Both constructors take the PublisherCallbacks table by ref. This one takes a name and a
        /// capturer pointer directly instead of a settings handle.
        /// </summary>
        IntPtr otc_publisher_new(string name, IntPtr capturer, ref PublisherCallbacks callbacks);

        IntPtr otc_publisher_new_with_settings(ref PublisherCallbacks callbacks, IntPtr settings);

        int otc_publisher_delete(IntPtr publisher);

        IntPtr otc_publisher_get_stream(IntPtr publisher);

        int otc_publisher_set_publish_video(IntPtr publisher, bool publish_video);

        int otc_publisher_set_publish_audio(IntPtr publisher, bool publish_audio);

        int otc_publisher_set_publish_captions(IntPtr publisher, bool publish_captions);

        bool otc_publisher_get_publish_video(IntPtr publisher);

        bool otc_publisher_get_publish_audio(IntPtr publisher);

        bool otc_publisher_get_publish_captions(IntPtr publisher);

        int otc_publisher_set_video_type(IntPtr publisher, int video_type);

        int otc_publisher_get_video_type(IntPtr publisher);

        IntPtr otc_publisher_get_session(IntPtr publisher);

        IntPtr otc_publisher_settings_new();

        IntPtr otc_publisher_settings_delete(IntPtr settings);

        IntPtr otc_publisher_settings_set_name(IntPtr settings, string name);

        IntPtr otc_publisher_settings_set_video_capturer(IntPtr settings, ref VideoCaptureCallbacks capturer);

        IntPtr otc_publisher_settings_set_audio_track(IntPtr settings, bool enabled);

        IntPtr otc_publisher_settings_set_video_track(IntPtr settings, bool enabled);

        IntPtr otc_publisher_set_audio_level_callback(IntPtr publisher, on_publisher_audio_level_delegate audioLevelCb);

        IntPtr otc_publisher_settings_set_stereo(IntPtr settings, bool enabled);

        int otc_publisher_settings_set_publisher_audio_fallback_enabled(IntPtr settings, bool enabled);

        int otc_publisher_settings_set_subscriber_audio_fallback_enabled(IntPtr settings, bool enabled);

        int otc_publisher_settings_set_opus_dtx(IntPtr settings, bool enabled);

        int otc_publisher_settings_set_scalable_screenshare(IntPtr settings, bool enabled);

        /// <summary>
        /// Returns one stats entry by value, chosen by index, from a native stats pointer such as
        /// the ones the network stats callbacks in PublisherCallbacks receive together with a
        /// count.
        /// </summary>
        PublisherAudioNetworkStats otc_publisher_audio_network_stats_get_stat_for_index(IntPtr stats, int num);

        PublisherVideoNetworkStats otc_publisher_video_network_stats_get_stat_for_index(IntPtr stats, int num);

        void otc_publisher_set_simulcast_level(IntPtr publisher, int simulcastLevel);

        int otc_publisher_get_rtc_stats_report(IntPtr publisher);

        int otc_publisher_set_rtc_stats_report_callback(IntPtr publisher, PublisherRtcStatsReportCallback callback);

        /// <summary>
        /// The transformer count is a Byte, so one call can describe at most 255 handles. For three
        /// transformers the array holds three handles and size is 3.
        /// </summary>
        int otc_publisher_set_video_transformers(IntPtr publisher, IntPtr[] transformers, Byte size);

        int otc_publisher_set_audio_transformers(IntPtr publisher, IntPtr[] transformers, Byte size);
    }
}
