using System;
using static SytaLia.NativeCapturerImpDirectShow;

namespace SytaLia
{
    internal class NativeCapturerDirectShow : INativeCapturer
    {
        /// <summary>
        /// Kept from CreateCapturer because StartCapturer builds a DirectShow format enumerator
        /// from it. Starting before creating would pass null.
        /// </summary>
        string capturerId;

        public IntPtr CreateCapturer(string capturerId, CapturerOnFrame onFrame)
        {
            this.capturerId = capturerId;
            return NativeMethods.dshow_capturer_new(capturerId, onFrame);
        }

        public int StartCapturer(IntPtr capturer, int formatIndex)
        {
            // We need to create a format enumerator to manually release it after starting the capturer
            // since we can't let the capturer pointer to create its own format enumerator due to its main API is MediaFoundation
            // so we can't point to a DirectShow format enumerator.
            INativeCapturerFormatEnumerator formatEnumerator = NativeCapturerFormatEnumeratorFactory.CreateFormatEnumerator(NativeAPI.DirectShow);
            // formatIndex indexes this enumerator's list, so it must come from a DirectShow format
            // listing of the same device.
            IntPtr nativeFormatEnumeratorPtr = formatEnumerator.CreateFormatEnumerator(this.capturerId);
            int res = NativeMethods.dshow_capturer_start(capturer, nativeFormatEnumeratorPtr, formatIndex);
            // Released right after the start call, whatever its result.
            formatEnumerator.DeleteFormatEnumerator(nativeFormatEnumeratorPtr);

            return res;
        }

        public int StopCapturer(IntPtr capturer)
        {
            return NativeMethods.dshow_capturer_stop(capturer);
        }

        public int DeleteCapturer(IntPtr capturer)
        {
            return NativeMethods.dshow_capturer_delete(capturer);
        }
    }
}
