/*
 * Custom capturer contract. Init hands it the IVideoFrameConsumer it passes frames to, and Start,
 * Stop and Destroy then drive its lifecycle.
 */
namespace SytaLia
{
    public interface IVideoCapturer
    {
        void Init(IVideoFrameConsumer frameConsumer);
        void SetVideoContentHint(VideoContentHint contentHint);
        VideoContentHint GetVideoContentHint();
        void Start();
        void Stop();
        void Destroy();
        VideoCaptureSettings GetCaptureSettings();
    }
}
