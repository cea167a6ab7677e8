/*
 * Sequential native-layout record of one capture format: size, frame rate, pixel format code and
 * its index.
 */
using System.Runtime.InteropServices;

namespace SytaLia
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct CapturerFormat
    {
        public int width;
        public int height;
        public int fps;
        public int pixel_format;
        public int index;
    }
}
