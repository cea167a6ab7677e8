/*
 * Sequential-layout record of one capture mode, which GetFormat fills through its ref parameter.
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
    };
}
