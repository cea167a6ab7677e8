namespace SytaLia
{
    /// <summary>
    /// Picks the native capture backend; the comments below give the Windows version each one
    /// needs.
    /// </summary>
    internal enum NativeAPI
    {
        // Supported only on Windows 7 and above
        MediaFoundation,

        // Less performant but Windows XP compatible
        DirectShow
    }
}
