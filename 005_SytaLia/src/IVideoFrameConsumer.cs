namespace SytaLia
{
    /// <summary>
    /// The sink a capturer pushes frames into; the content hint set here applies to the stream as
    /// it is encoded.
    /// </summary>
    public interface IVideoFrameConsumer
    {
        /// <summary>
        /// Consumes video frames captured(or generated) by the video capturer
        /// </summary>
        /// <param name="frame">Contains pixels and meta info about format and resolution</param>
        void Consume(VideoFrame frame);

        /// <summary>
        /// Consumes video frames captured(or generated) by the video capturer
        /// </summary>
        /// <param name="frame">Contains pixels and meta info about format and resolution</param>
        /// <param name="orientation">the recommended frame orientation</param>
        void Consume(VideoFrame frame, int orientation);

        /// <summary>
        /// Sets the video content hint.
        /// </summary>
        /// <param name="contentHint">Video content hint value.</param>
        void SetVideoContentHint(VideoContentHint contentHint);

        /// <summary>
        /// The video content hint value.
        /// </summary>
        VideoContentHint GetVideoContentHint();
    }
}
