/*
 * Cdecl callback type that native capture code can call with a frame pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CapturerOnFrame(IntPtr frame);
}
