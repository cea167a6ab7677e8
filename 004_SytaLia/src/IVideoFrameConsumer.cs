/*
 * Takes frames, with or without an int orientation, and sets or reads the content hint.
 */
namespace SytaLia
{
    public interface IVideoFrameConsumer
    {
        void Consume(VideoFrame frame);

        void Consume(VideoFrame frame, int orientation);

        void SetVideoContentHint(VideoContentHint contentHint);

        VideoContentHint GetVideoContentHint();
    }
}
