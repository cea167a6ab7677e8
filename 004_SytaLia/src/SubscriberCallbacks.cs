/*
 * Callback table passed by ref to otc_subscriber_new. It covers connection, frame rendering,
 * errors, video state changes and stream attachment, plus user data.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct SubscriberCallbacks
    {
        public on_connected_delegate on_connected;

        public on_disconnected_delegate on_disconnected;

        public on_render_frame_delegate on_render_frame;

        public on_error_delegate on_error;

        public on_video_disabled_delegate on_video_disabled;

        public on_video_enabled_delegate on_video_enabled;

        public on_video_disable_warning_delegate on_video_disable_warning;

        public on_video_disable_warning_lifted_delegate on_video_disable_warning_lifted;

        public on_subscriber_connected_to_stream_delegate on_connected_to_stream;

        public on_subscriber_disconnected_from_stream_delegate on_disconnected_from_stream;


        /// <summary>
        /// Fields are public but the struct is internal, so they stay invisible outside the
        /// assembly; reserved stays IntPtr.Zero.
        /// </summary>
        public IntPtr userData;

        private IntPtr reserved;
    }
}
