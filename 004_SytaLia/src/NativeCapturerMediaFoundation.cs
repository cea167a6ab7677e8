/*
 * Implements the native capturer interface by forwarding each call unchanged to the Media
 * Foundation native methods. The handle from CreateCapturer is what start, stop and delete
 * receive, and their integer results come straight back.
 */
using System;

namespace SytaLia
{
    class NativeCapturerMediaFoundation : INativeCapturer
    {
        public IntPtr CreateCapturer(string capturerId, CapturerOnFrame onFrame)
        {
            return NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_new(capturerId, onFrame);
        }

        /// <summary>
        /// formatIndex goes through without any range check on this side.
        /// </summary>
        public int StartCapturer(IntPtr capturer, int formatIndex)
        {
            return NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_start(capturer, formatIndex);
        }

        public int StopCapturer(System.IntPtr capturer)
        {
            return NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_stop(capturer);
        }

        public int DeleteCapturer(System.IntPtr capturer)
        {
            return NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_delete(capturer);
        }
    }
}
