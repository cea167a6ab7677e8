using Microsoft.Win32.SafeHandles;

namespace SytaLia
{
    /// <summary>
    /// Lifecycle is Init, then Start and Stop as often as needed, then Destroy; the consumer passed
    /// to Init is the one that receives captured frames.
    /// </summary>
    public interface IVideoCapturer
    {
        /// <summary>
        /// Initializes the capturer.
        /// </summary>
        void Init(IVideoFrameConsumer frameConsumer);

        /// <summary>
        /// Sets the video content hint.
        /// </summary>
        /// <param name="contentHint">Video content hint value.</param>
        void SetVideoContentHint(VideoContentHint contentHint);

        /// <summary>
        /// The video content hint value.
        /// </summary>
        VideoContentHint GetVideoContentHint();

        /// <summary>
        /// Starts video capture.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops video capture.
        /// </summary>
        void Stop();

        /// <summary>
        /// Destroys the video capturer and releases any used resource.
        /// </summary>
        void Destroy();

        /// <summary>
        /// Reports the format, size and rate the capturer produces, so native code can set up its
        /// pipeline before frames arrive.
        /// </summary>
        VideoCaptureSettings GetCaptureSettings();
    }
}
