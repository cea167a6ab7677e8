/*
 * Declares the same set of native calls as the DirectShow declarations, here in "MFCapturer".
 * Device and format enumerators and a capturer are each created by a _new function, used through
 * the returned handle and released by the matching _delete. The one difference in shape is
 * mf_capturer_start, which takes only the capturer and a format index and no format enumerator
 * handle.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    /// <summary>
    /// P/Invoke declarations of the Media Foundation capture back end, in the native library "MFCapturer".
    /// Strings come back as raw pointers; the callers copy them.
    /// </summary>
    class NativeCapturerImpMediaFoundation
    {
        internal static class NativeMethods
        {
            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr mf_capturer_device_enumerator_new();

            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int mf_capturer_device_enumerator_number_of_devices(IntPtr cap_enum);

            /// <summary>
            /// An IntPtr return keeps the marshaller from freeing the native string buffer, which
            /// it would do with CoTaskMemFree for a string return.
            /// </summary>
            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr mf_capturer_device_enumerator_get_device_id(IntPtr cap_enum, int device);

            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr mf_capturer_device_enumerator_get_device_name(IntPtr cap_enum, int device);

            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int mf_capturer_device_enumerator_delete(IntPtr cap_enum);

            /// <summary>
            /// A device id with characters outside the ANSI code page throws here rather than
            /// reaching MFCapturer with best-fit substitutes.
            /// </summary>
            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern IntPtr mf_capturer_format_enumerator_new([In][MarshalAs(UnmanagedType.LPStr)] string device_id);

            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int mf_capturer_format_enumerator_number_of_formats(IntPtr format_enum);

            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int mf_capturer_format_enumerator_get_format(IntPtr format_enum, int index, ref CapturerFormat output);

            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int mf_capturer_format_enumerator_delete(IntPtr format_enum);

            /// <summary>
            /// The frame callback delegate must stay reachable from managed code while the capturer
            /// lives. The garbage collector does not see the function pointer held natively, and
            /// collecting the delegate leaves that pointer invalid.
            /// </summary>
            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern IntPtr mf_capturer_new([In][MarshalAs(UnmanagedType.LPStr)] string capturer_id, CapturerOnFrame framecallback);

            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int mf_capturer_start(IntPtr capturer, int format_index);

            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int mf_capturer_stop(IntPtr capturer);

            [DllImport("MFCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int mf_capturer_delete(IntPtr capturer);
        }
    }
}
