/*
 * Forwards format enumeration to the MediaFoundation native entry points, following the same
 * create, query and delete order as the DirectShow version.
 */
using System;
using static SytaLia.NativeCapturerImpMediaFoundation;

namespace SytaLia
{
    internal class NativeCapturerFormatEnumeratorMediaFoundation : INativeCapturerFormatEnumerator
    {
        public IntPtr CreateFormatEnumerator(string deviceId)
        {
            return NativeMethods.mf_capturer_format_enumerator_new(deviceId);
        }

        public int GetNumberOfFormats(IntPtr formatEnumerator)
        {
            return NativeMethods.mf_capturer_format_enumerator_number_of_formats(formatEnumerator);
        }

        public int DeleteFormatEnumerator(IntPtr formatEnumerator)
        {
            return NativeMethods.mf_capturer_format_enumerator_delete(formatEnumerator);
        }

        /// <summary>
        /// The format index is passed through as given. Valid indexes come from GetNumberOfFormats,
        /// and the native call writes its result into the ref argument.
        /// </summary>
        public int GetFormat(IntPtr formatEnumerator, int formatIndex, ref CapturerFormat output)
        {
            return NativeMethods.mf_capturer_format_enumerator_get_format(formatEnumerator, formatIndex, ref output);
        }
    }
}
