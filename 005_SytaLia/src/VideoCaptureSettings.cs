namespace SytaLia
{
    /// <summary>
    ///  Class containing settings to be used to initialize and configure the VideoCapturer.
    /// </summary>
    public class VideoCaptureSettings
    { 
		/// <summary>
    	/// The width of the capture, in pixels. The default is 640.
		/// </summary>
    	public int Width; 
		
		/// <summary>
        /// The height of the capture, in pixels. The default is 480.
		/// </summary>
        public int Height;
		
		/// <summary>
        /// The expected frame rate, in frames per second. The default is 30.
		/// </summary>
        public int Fps;

		/// <summary>
        /// Expected capture delay in milliseconds. Can be used to sync with external high-delay audio source.
		/// </summary>
        public int ExpectedCaptureDelay;

		/// <summary>
        /// True if you want the local video preview to be mirrored. The default is true. 
		/// The capture is never mirrored, so the remote user is never affected.
		/// </summary>
        public bool MirrorOnLocalRender;

		/// <summary>
        /// Expected camera PixelFormat.
		/// </summary>
        public PixelFormat PixelFormat;

        /// <summary>
        /// VideoCaptureSettings constructor setting defaults.
        /// </summary>
        public VideoCaptureSettings() 
        {
            // Defaults request 640 by 480 at 30 fps. That is 307200 pixels per frame and 9216000
            // pixels per second.
            this.Width = 640;
            this.Height = 480;
            this.Fps = 30;
            // No extra capture delay is assumed unless one is set.
            this.ExpectedCaptureDelay = 0;
            this.MirrorOnLocalRender = true;
            this.PixelFormat = PixelFormat.Unknown;
        }
    }
}
