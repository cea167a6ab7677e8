namespace SytaLia
{
    /// <summary>
    /// Represents pixel format.
    /// This enum value is used in <seealso cref="VideoFrame"/>, which is captured(or generated)
    /// by the video capturer(or any other component) and consumed by <seealso cref="PublisherKit"/>.
    /// The value of PixelFormat can be set by custom video capturer.
    /// Note that video renderer(or any other component) may require a specific pixel format.
    /// </summary>
    public enum PixelFormat
    {
        /// <summary>
        /// Numeric values cross to native code, so they must stay fixed. Unknown is zero, so a
        /// default-initialized frame reports no format.
        /// </summary>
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
        /// <summary>
        /// A compressed format; the others are raw pixel layouts.
        /// </summary>
        FormatMjpeg = 10,
        FormatRgba32 = 11,
    }
}
