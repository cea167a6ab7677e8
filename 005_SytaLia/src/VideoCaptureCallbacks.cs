/*
 * Sequential table of capture lifecycle callbacks plus a user data pointer; when the struct is
 * marshalled, each delegate field becomes a native function pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct VideoCaptureCallbacks
    {
        public on_init_delegate on_init;
        public on_destroy_delegate on_destroy;
        public on_start_delegate on_start;
        public on_stop_delegate on_stop;
        public on_capture_settings_delegate on_capture_settings;
        public IntPtr userData;
        private IntPtr reserved;
    }
}
