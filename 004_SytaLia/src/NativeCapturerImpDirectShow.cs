/*
 * Declares the native calls for three kinds of handle: a device enumerator, a format enumerator
 * opened by device id, and a capturer that reports frames through a CapturerOnFrame callback. Each
 * handle comes from its _new function, is passed to the matching query, start or stop calls, and
 * is released by its own _delete. Here the start call takes the format enumerator handle together
 * with the format index, so that enumerator is used again when capture starts.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    /// <summary>
    /// P/Invoke declarations of the DirectShow capture back end, in the native library "DshowCapturer".
    /// Strings come back as raw pointers; the callers copy them.
    /// </summary>
    class NativeCapturerImpDirectShow
    {
        internal static class NativeMethods
        {
            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr dshow_capturer_device_enumerator_new();

            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int dshow_capturer_device_enumerator_number_of_devices(IntPtr cap_enum);

            /// <summary>
            /// Returning IntPtr rather than string matters because a string return makes the
            /// marshaller copy the text and then free the native buffer with CoTaskMemFree. An
            /// IntPtr leaves that memory untouched.
            /// </summary>
            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr dshow_capturer_device_enumerator_get_device_id(IntPtr cap_enum, int device);

            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr dshow_capturer_device_enumerator_get_device_name(IntPtr cap_enum, int device);

            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int dshow_capturer_device_enumerator_delete(IntPtr cap_enum);

            /// <summary>
            /// Best-fit mapping is off and ThrowOnUnmappableChar is on. A device id with a
            /// character the ANSI code page cannot hold therefore makes the call throw instead of
            /// passing a substituted character.
            /// </summary>
            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern IntPtr dshow_capturer_format_enumerator_new([In][MarshalAs(UnmanagedType.LPStr)] string device_id);

            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int dshow_capturer_format_enumerator_number_of_formats(IntPtr format_enum);

            /// <summary>
            /// The struct is passed by reference, so the native side writes the format at that
            /// index straight into the caller's variable.
            /// </summary>
            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int dshow_capturer_format_enumerator_get_format(IntPtr format_enum, int index, ref CapturerFormat output);

            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int dshow_capturer_format_enumerator_delete(IntPtr format_enum);

            /// <summary>
            /// The marshaller gives native code a function pointer for the delegate. The caller
            /// must keep the delegate referenced for as long as the capturer can call it, because
            /// the native copy does not stop it from being collected.
            /// </summary>
            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern IntPtr dshow_capturer_new([In][MarshalAs(UnmanagedType.LPStr)] string capturer_id, CapturerOnFrame framecallback);

            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int dshow_capturer_start(IntPtr capturer, IntPtr format_enum, int format_index);

            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int dshow_capturer_stop(IntPtr capturer);

            [DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int dshow_capturer_delete(IntPtr capturer);
        }
    }
}
