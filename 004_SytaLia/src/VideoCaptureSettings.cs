namespace SytaLia
{
    /// <summary>
    /// Video capture properties for SytaLia Native Capturer on Desktop,
    /// to control how frames are captured on the library and sent to SytaLia.
    /// </summary>
    public class VideoCaptureSettings
    {
        public PixelFormat PixelFormat;

        public int Width;
        public int Height;
        public int Fps;
        public int ExpectedCaptureDelay;

        /// <summary>
        /// Mirror video when rendered on local nativescreen. Video is NOT mirrored when sent to remote clients.
        /// Default = true.
        /// </summary>
        public bool MirrorOnLocalRender;

        public VideoCaptureSettings()
        {
            // Defaults are 640x480 at 30 fps with mirroring on; PixelFormat.Unknown leaves the
            // pixel format undecided.
            Width = 640;
            Height = 480;
            Fps = 30;
            ExpectedCaptureDelay = 0;
            MirrorOnLocalRender = true;
            PixelFormat = PixelFormat.Unknown;
        }
    }
}
