/*
 * Single-method contract for drawing a VideoFrame.
 */
namespace SytaLia
{
    public interface IVideoRenderer
    {
        void RenderFrame(VideoFrame frame);
    }
}
