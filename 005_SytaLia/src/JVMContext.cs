/*
 * Sequential pair of native pointers holding a JVM and a context.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct JVMContext
    {
        public IntPtr jvm;
        public IntPtr context;
    }
}
