/*
 * Forwards each format-enumerator operation to the matching native DirectShow function. The handle
 * from CreateFormatEnumerator is passed to the count and per-index queries and must be released
 * with DeleteFormatEnumerator. GetFormat fills the caller's struct in place through ref.
 */
using System;

namespace SytaLia
{
    class NativeCapturerFormatEnumeratorDirectShow : INativeCapturerFormatEnumerator
    {
        public IntPtr CreateFormatEnumerator(string deviceId)
        {
            return NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_format_enumerator_new(deviceId);
        }

        public int GetNumberOfFormats(IntPtr formatEnumerator)
        {
            return NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_format_enumerator_number_of_formats(formatEnumerator);
        }

        public int DeleteFormatEnumerator(IntPtr formatEnumerator)
        {
            return NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_format_enumerator_delete(formatEnumerator);
        }

        public int GetFormat(IntPtr formatEnumerator, int formatIndex, ref CapturerFormat output)
        {
            return NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_format_enumerator_get_format(formatEnumerator, formatIndex, ref output);
        }
    }
}
