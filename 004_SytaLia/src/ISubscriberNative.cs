/*
 * Native subscriber surface. It creates a subscriber from a stream handle and a
 * SubscriberCallbacks table, toggles and reads audio, video and captions subscription, sets
 * preferred resolution, frame rate and volume, and registers audio and stats callbacks.
 */
using System;
using System.Drawing;

namespace SytaLia
{
    internal interface ISubscriberNative
    {
        IntPtr otc_subscriber_new(IntPtr stream, ref SubscriberCallbacks callbacks);

        int otc_subscriber_delete(IntPtr subscriber);

        IntPtr otc_subscriber_get_stream(IntPtr subscriber);

        int otc_subscriber_set_subscribe_to_audio(IntPtr subscriber, bool subscribeToAudio);

        int otc_subscriber_set_subscribe_to_video(IntPtr subscriber, bool subscribeToVideo);

        int otc_subscriber_set_subscribe_to_captions(IntPtr subscriber, bool subscribeToCaptions);

        bool otc_subscriber_get_subscribe_to_audio(IntPtr subscriber);

        bool otc_subscriber_get_subscribe_to_video(IntPtr subscriber);

        bool otc_subscriber_get_subscribe_to_captions(IntPtr subscriber);

        string otc_subscriber_get_subscriber_id(IntPtr subscriber);

        /// <summary>
        /// Width and height go in as UInt32 but come back as a System.Drawing.Size with int fields,
        /// so the setter and getter use different types and values above int.MaxValue have no
        /// matching read-back.
        /// </summary>
        void otc_subscriber_set_preferred_resolution(IntPtr subscriber, UInt32 width, UInt32 height);

        System.Drawing.Size otc_subscriber_get_preferred_resolution(IntPtr subscriber);

        void otc_subscriber_set_preferred_framerate(IntPtr subscriber, float framerate);

        float otc_subscriber_get_preferred_framerate(IntPtr subscriber);

        void otc_subscriber_set_audio_volume(IntPtr subscriber, double volume);

        double otc_subscriber_get_audio_volume(IntPtr subscriber);

        /// <summary>
        /// The audio-level setter returns an IntPtr, while the audio-data and stats-report setters
        /// return an int.
        /// </summary>
        IntPtr otc_subscriber_set_audio_level_callback(IntPtr subscriber, on_subscriber_audio_level_delegate audioLevelCb);

        int otc_subscriber_set_audio_data_callback(IntPtr subscriber, on_subscriber_audio_data_delegate audioDataCb);

        int otc_subscriber_get_rtc_stats_report(IntPtr subscriber);

        int otc_subscriber_set_rtc_stats_report_callback(IntPtr subscriber, SubscriberRtcStatsReportCallback callback);
    }
}
