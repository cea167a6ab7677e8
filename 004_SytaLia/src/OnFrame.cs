/*
 * Cdecl callback type taking a frame pointer, with the same shape as CapturerOnFrame.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnFrame(IntPtr frame);
}
