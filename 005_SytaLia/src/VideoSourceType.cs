namespace SytaLia
{
    /// <summary>
    /// Describes types of video source(mainly defined for iOS and Android)
    /// One can use value of this enum to describe where the video frames are
    /// coming from.
    /// </summary>
    public enum VideoSourceType
    {
        /// <summary>
        /// Frames are captured from camera
        /// </summary>
        Camera = 1,

        /// <summary>
        /// Frames are captured from screen(screencast)
        /// </summary>
        Screen = 2,

        /// <summary>
        /// Frames are not captured but rather generated
        /// </summary>
        Custom = 3,
    };
}
