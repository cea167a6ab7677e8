namespace SytaLia
{
    /// <summary>
    /// Receives decoded frames for display; implementations choose how the pixels are drawn.
    /// </summary>
    public interface IVideoRenderer
    {
        /// <summary>
        /// Renders a video frame.
        /// </summary>
        void RenderFrame(VideoFrame frame);
    }
}
