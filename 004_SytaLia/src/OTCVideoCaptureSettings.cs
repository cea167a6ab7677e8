/*
 * Capture format, size, frame rate and delay filled by the capture_settings callback. The Boolean
 * field marshals as a 4-byte BOOL by default.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct OTCVideoCaptureSettings
    {
        public int format;
        public int width;
        public int height;
        public int fps;
        public int expected_capture_delay;
        public Boolean mirror_on_local_render;
    }
}
