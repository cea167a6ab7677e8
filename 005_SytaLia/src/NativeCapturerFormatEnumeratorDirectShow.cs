/*
 * Forwards format enumeration to the DirectShow native entry points. The handle that
 * CreateFormatEnumerator returns for a device ID is passed to the count and lookup calls and is
 * released with DeleteFormatEnumerator.
 */
using System;
using static SytaLia.NativeCapturerImpDirectShow;

namespace SytaLia
{
    internal class NativeCapturerFormatEnumeratorDirectShow : INativeCapturerFormatEnumerator
    {
        public IntPtr CreateFormatEnumerator(string deviceId)
        {
            return NativeMethods.dshow_capturer_format_enumerator_new(deviceId);
        }

        public int GetNumberOfFormats(IntPtr formatEnumerator)
        {
            return NativeMethods.dshow_capturer_format_enumerator_number_of_formats(formatEnumerator);
        }

        public int DeleteFormatEnumerator(IntPtr formatEnumerator)
        {
            return NativeMethods.dshow_capturer_format_enumerator_delete(formatEnumerator);
        }

        public int GetFormat(IntPtr formatEnumerator, int formatIndex, ref CapturerFormat output)
        {
            // Fills the caller's CapturerFormat in place and returns the native result code.
            return NativeMethods.dshow_capturer_format_enumerator_get_format(formatEnumerator, formatIndex, ref output);
        }
    }
}
