/*
 * Callback table given by ref to otc_publisher_settings_set_video_capturer, letting native code
 * initialise, start, stop, destroy and query a managed capturer. Unlike the audio and publisher
 * tables, its only pointer argument is user_data, with no capturer handle.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct VideoCaptureCallbacks
    {
        /// <summary>
        /// Reports width, height, frame rate and format by writing through the ref ints, so the
        /// caller reads them after the call returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool init_capturer_whole_delegate(
            IntPtr userData,
            ref int capture_width,
            ref int capture_height,
            ref int capture_fps,
            ref int capture_format
        );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean start_capturer_delegate(IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean stop_capturer_delegate(IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean destroy_capturer_delegate(IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool capture_settings_delegate(
            IntPtr user_data,
            ref OTCVideoCaptureSettings out_settings
        );
        public init_capturer_whole_delegate init_capturer_whole;

        public start_capturer_delegate start_capturer;

        public stop_capturer_delegate stop_capturer;

        public destroy_capturer_delegate destroy_capturer;

        public capture_settings_delegate capture_settings;

        public IntPtr userData;

        /// <summary>
        /// Private and never assigned, so it is always IntPtr.Zero.
        /// </summary>
        private IntPtr reserved;
    }
}
