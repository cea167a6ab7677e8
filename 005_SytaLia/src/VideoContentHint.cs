namespace SytaLia
{
    /// <summary>
    /// Indicates the type of video content being captured.
    /// </summary>
    public enum VideoContentHint
    {
        /// <summary>
        /// The capturer type has no effect on the video quality. This is the default.
        /// </summary>
        NONE,

        /// <summary>
        /// Describes a video that needs to preserve the motion quality (frame rate).
        /// For example, when clients send video of gaming content or other content that
        /// includes high motion.
        /// </summary>
        MOTION,

        /// <summary>
        /// Describes video that needs to preserve the detail quality (frame resolution).
        /// For example, when clients send video of documents, presentations, or other
        /// content that must maintain the quality of text to be legible.
        /// Note also, that you should set the <c>videoSource</c> property
        /// of the <see cref="PublisherProperties"/> to <c>VideoSourceType.Screen</c>
        /// when publishing from a screen-capturing video source.
        /// </summary>
        DETAIL,

        /// <summary>
        /// A hint to WebRTC that optimizes video content for legibility at the expense of
        /// a frame rate. using this option may yield lower frame rates and higher resolution frames.
        /// </summary>
        /// <remarks>(see <seealso cref="DETAIL"/>.</remarks>
        TEXT,
    };
}
