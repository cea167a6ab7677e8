/*
 * Interop types for a native capturer: a record of five ints kept in field order, and a Cdecl
 * callback that takes a frame pointer.
 */
using System;
using System.Runtime.InteropServices;

using connection = System.IntPtr;

namespace SytaLia
{
    internal struct mf_capturer_format
    {
        public int width;
        public int height;
        public int fps;
        public int pixel_format;
        public int index;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void mf_capturer_cb_on_frame(IntPtr frame);
}
