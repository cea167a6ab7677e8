/*
 * Cdecl delegate types for native video capture: a frame callback, lifecycle hooks for init,
 * start, stop and destroy, and a hook that fills an OTCVideoCaptureSettings by reference. Every
 * hook receives the native capturer and a user data pointer and returns a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnFrame(IntPtr frame);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool on_start_delegate(IntPtr capturer, IntPtr user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool on_stop_delegate(IntPtr capturer, IntPtr user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool on_capture_settings_delegate(IntPtr capturer, IntPtr user_data, ref OTCVideoCaptureSettings settings);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool on_init_delegate(IntPtr capturer, IntPtr user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool on_destroy_delegate(IntPtr capturer, IntPtr user_data);
}
