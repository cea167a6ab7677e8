/*
 * Lifecycle of a native capturer handle: create it for a device id with a Cdecl frame callback,
 * start it at a format index, stop it, then delete it.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CapturerOnFrame(IntPtr frame);

    internal interface INativeCapturer
    {
        IntPtr CreateCapturer(string capturerId, CapturerOnFrame onFrame);
        int StartCapturer(IntPtr capturer, int formatIndex);
        int StopCapturer(IntPtr capturer);
        int DeleteCapturer(IntPtr capturer);
    }
}
