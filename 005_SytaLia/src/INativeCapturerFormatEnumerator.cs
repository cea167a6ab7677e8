/*
 * Lists a device's capture formats through a native handle: create per device id, count them, copy
 * each into a CapturerFormat, delete.
 */
using System;
using Microsoft.Win32.SafeHandles;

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
