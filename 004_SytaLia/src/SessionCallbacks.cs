/*
 * Callback table passed by ref to otc_session_new_with_settings. Its entries cover connection,
 * stream, signal, reconnection, archive, error and forced-mute events, plus user data.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    /// <summary>
    /// Field order fixes the native layout, so entries cannot be reordered or removed unless the
    /// native struct changes to match.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SessionCallbacks
    {
        internal on_connected_delegate on_connected;

        internal on_disconnected_delegate on_disconnected;

        internal on_connection_created_delegate on_connection_created;

        internal on_connection_dropped_delegate on_connection_dropped;

        internal on_stream_received_delegate on_stream_received;

        internal on_stream_dropped_delegate on_stream_dropped;

        internal on_stream_has_audio_changed_delegate on_stream_has_audio_changed;

        internal on_stream_has_video_changed_delegate on_stream_has_video_changed;

        internal on_stream_has_captions_changed_delegate on_stream_has_captions_changed;

        internal on_stream_video_dimensions_changed_delegate on_stream_video_dimensions_changed;

        internal on_stream_video_type_changed_delegate on_stream_video_type_changed;

        internal on_signal_received_delegate on_signal_received;

        internal on_reconnection_started_delegate on_reconnection_started;

        internal on_reconnected_delegate on_reconnected;

        internal on_archive_started on_archive_started;

        internal on_archive_stopped on_archive_stopped;

        internal on_error_delegate on_error;

        internal on_mute_forced_delegate on_mute_forced;

        internal IntPtr userData;

        /// <summary>
        /// Unlike the private reserved slot in the other callback tables, this one is internal, so
        /// other code in the assembly can assign it.
        /// </summary>
        internal IntPtr reserved;
    }
}
