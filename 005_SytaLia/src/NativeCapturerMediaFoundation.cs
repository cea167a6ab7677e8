/*
 * Drives a capturer through the MediaFoundation native entry points. Unlike the DirectShow version
 * it keeps no device ID, because starting needs only the handle and a format index.
 */
using System;
using static SytaLia.NativeCapturerImpMediaFoundation;

namespace SytaLia
{
    internal class NativeCapturerMediaFoundation : INativeCapturer
    {
        public IntPtr CreateCapturer(string capturerId, CapturerOnFrame onFrame)
        {
            return NativeMethods.mf_capturer_new(capturerId, onFrame);
        }

        public int StartCapturer(IntPtr capturer, int formatIndex)
        {
            // Returns the native result code unchanged, and NativeCapturer passes it on to its own
            // caller.
            return NativeMethods.mf_capturer_start(capturer, formatIndex);
        }

        public int StopCapturer(IntPtr capturer)
        {
            return NativeMethods.mf_capturer_stop(capturer);
        }

        public int DeleteCapturer(IntPtr capturer)
        {
            return NativeMethods.mf_capturer_delete(capturer);
        }
    }
}
