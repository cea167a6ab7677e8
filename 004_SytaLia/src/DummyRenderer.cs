/*
 * Discards every video frame it receives by disposing it at once, without drawing anything.
 */
namespace SytaLia
{
    class DummyRenderer : IVideoRenderer
    {
        public void RenderFrame(VideoFrame frame)
        {
            if (frame != null)
            {
                frame.Dispose();
            }
        }
    }
}
