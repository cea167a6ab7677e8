/*
 * Callback table handed by ref to both publisher constructors in IPublisherNative. Its entries
 * cover stream creation and destruction, rendered frames, audio level, forced mute, network stats,
 * errors, and video disable, enable and warning events, and each takes a pointer plus user_data.
 * The sequential layout follows field order, which differs from the order in which the nested
 * delegate types are declared.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct PublisherCallbacks
    {
        /// <summary>
        /// Pairs a stats pointer with a count; IPublisherNative reads single entries from such a
        /// pointer by index.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_audio_network_stats_delegate(
            IntPtr publisher, 
            IntPtr user_data, 
            IntPtr audio_stats, 
            UIntPtr num_stats);

        /// <summary>
        /// Carries both a message string and an int code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_error_delegate(
            IntPtr publisher,
            IntPtr userData,
            string error_string,
            int error);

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

        /// <summary>
        /// The disabled and enabled delegates add an int reason, while the two warning delegates
        /// take only the two pointers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_video_disabled_delegate(IntPtr subscriber_cb, IntPtr user_data, int reason);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_video_enabled_delegate(IntPtr subscriber_cb, IntPtr user_data, int reason);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_video_network_stats_delegate(
            IntPtr publisher,
            IntPtr user_data,
            IntPtr video_stats,
            UIntPtr num_stats);

        /// <summary>
        /// If native code holds these function pointers beyond the constructor call, the delegates
        /// assigned here must stay referenced from managed code for as long as it does.
        /// </summary>
        internal on_stream_created_delegate on_stream_created;

        internal on_stream_destroyed_delegate on_stream_destroyed;

        internal on_render_frame_delegate on_render_frame;

        internal on_publisher_audio_level_delegate on_audio_level;

        internal on_mute_forced_delegate on_mute_forced;

        internal on_audio_network_stats_delegate on_audio_network_stats;

        internal on_video_network_stats_delegate on_video_network_stats;

        internal on_error_delegate on_error;

        internal on_video_disabled_delegate on_video_disabled;

        internal on_video_enabled_delegate on_video_enabled;

        internal on_video_disable_warning_delegate on_video_disable_warning;

        internal on_video_disable_warning_lifted_delegate on_video_disable_warning_lifted;

        internal IntPtr userData;

        /// <summary>
        /// Private and never assigned, so it is always IntPtr.Zero.
        /// </summary>
        private IntPtr reserved;
    }
}
