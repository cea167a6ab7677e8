/*
 * Pixel format codes from 0 to 11. The native frame calls return this type and take the same
 * numbers as int format arguments.
 */
namespace SytaLia
{
    public enum PixelFormat
    {
        Unknown = 0,
        FormatYuv420p = 1,
        FormatNv12 = 2,
        FormatNv21 = 3,
        FormatYuy2 = 4,
        FormatUyvy = 5,
        FormatArgb32 = 6,
        FormatBgra32 = 7,
        FormatRgb24 = 8,
        FormatAbgr32 = 9,
        FormatMjpeg = 10,
        FormatRgba32 = 11
    }
}
