/*
 * Drives a DirectShow capturer. CreateCapturer remembers the device id, and StartCapturer opens a
 * short-lived DirectShow format enumerator for that id so the native start call can pick the
 * format at the given index. Stop and delete forward the handle unchanged.
 */
using System;

namespace SytaLia
{
    class NativeCapturerDirectShow: INativeCapturer
    {
        /// <summary>
        /// Set by CreateCapturer and read by StartCapturer, so CreateCapturer must run on this
        /// instance first.
        /// </summary>
        string capturerId = null;

        public IntPtr CreateCapturer(string capturerId, CapturerOnFrame onFrame)
        {
            this.capturerId = capturerId;
            return NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_new(capturerId, onFrame);
        }

        public int StartCapturer(IntPtr capturer, int formatIndex)
        {
            INativeCapturerFormatEnumerator nativeCapturerFormat = NativeCapturerFormatEnumeratorFactory.CreateFormatEnumerator(NativeAPI.DirectShow);

            // Within the current scope, it is safe to use a local format enumerator for devices, since it will be needed only briefly
            IntPtr formatEnumerator = nativeCapturerFormat.CreateFormatEnumerator(capturerId);
            var result = NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_start(capturer, formatEnumerator, formatIndex);
            nativeCapturerFormat.DeleteFormatEnumerator(formatEnumerator);
            return result;
        }

        public int StopCapturer(IntPtr capturer)
        {
            return NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_stop(capturer);
        }

        public int DeleteCapturer(IntPtr capturer)
        {
            return NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_delete(capturer);
        }
    }
}
