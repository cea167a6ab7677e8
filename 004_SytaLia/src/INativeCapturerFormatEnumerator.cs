/*
 * Format listing for one device id: create an enumerator, read the count, fill a CapturerFormat by
 * index through ref, then delete the enumerator.
 */
using System;

namespace SytaLia
{
    internal interface INativeCapturerFormatEnumerator
    {
        IntPtr CreateFormatEnumerator(string deviceId);

        int GetNumberOfFormats(IntPtr formatEnumerator);

        int GetFormat(IntPtr formatEnumerator, int formatIndex, ref CapturerFormat output);

        int DeleteFormatEnumerator(IntPtr formatEnumerator);
    }
}
