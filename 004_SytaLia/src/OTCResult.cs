namespace SytaLia
{
    /// <summary>
    /// Status codes returned by the native library.
    /// </summary>
    internal enum OTC_Result
    {
        OTC_SUCCESS = 0,
        OTC_UNSUPPORTED_OPERATION = 2
    }

    /// <summary>
    /// Native frame formats; each number is the number of the same format in PixelFormat.
    /// </summary>
    internal enum OTC_FRAME_FORMAT
    {
        OTC_FRAME_FORMAT_ARGB = 6
    }
}
