/*
 * Sequential-layout capture settings that on_capture_settings_delegate fills by reference: pixel
 * format, size, frame rate, expected capture delay and a local mirroring flag.
 */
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
        public bool mirror_on_local_render;
    };
}
